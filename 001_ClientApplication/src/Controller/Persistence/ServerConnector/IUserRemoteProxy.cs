using System.Net.Http;
using System.Threading.Tasks;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.User;
using Shared.Dto.User;
using Shared.ServerController;

namespace ClientApplication.Controller.Persistence.ServerConnector
{
    /// <summary>
    /// Base interface for all user controller remote proxys
    /// </summary>
    public interface IUserRemoteProxy : IServerUserController<Task<ResultOrError<VoidResponse>>>
    {
    }
}
