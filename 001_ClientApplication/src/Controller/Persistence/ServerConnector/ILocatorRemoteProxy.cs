using System.Collections.Generic;
using System.Threading.Tasks;
using ClientApplication.Model.Location;
using Shared.Dto.Locator;
using Shared.ServerController;

namespace ClientApplication.Controller.Persistence.ServerConnector
{
    /// <summary>
    /// Base interface for all location controller remote proxys 
    /// </summary>
    public interface ILocatorRemoteProxy : IServerLocatorController<Task<ResultOrError<IEnumerable<ObservationDto>>>, Task<ResultOrError<VoidResponse>>>
    {
        
    }
}
