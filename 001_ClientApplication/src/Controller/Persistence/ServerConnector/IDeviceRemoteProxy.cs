using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.User;
using Shared.Dto.Device;
using Shared.Dto.User;
using Shared.ServerController;

namespace ClientApplication.Controller.Persistence.ServerConnector
{
    /// <summary>
    /// Base interface for all device controller remote proxys
    /// </summary>
    public interface IDeviceRemoteProxy : IServerDeviceController<Task<ResultOrError<IEnumerable<DeviceDto>>>, Task<ResultOrError<VoidResponse>>>
    {
    }
}
