using System.Threading.Tasks;
using ClientApplication.Controller.Persistence.ServerConnector;
using ClientApplication.Controller.Persistence.Storage;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.Location;
using Newtonsoft.Json;

namespace ClientApplication.Controller.Login
{
    /// <summary>
    /// A login controller implements a controller for registering, loggin in and
    /// resetting logging information
    /// </summary>
    public interface ILoginController
    {
        /// <summary>
        /// Tries to register a user with the given information.
        /// </summary>
        /// <param name="email">The user identifier</param>
        /// <param name="password">The password</param>
        /// <returns>true if successful, false else</returns>
        Task<bool> RegisterUser(string email, string password);
        
        /// <summary>
        /// Tries to login a user with the given information.
        /// </summary>
        /// <param name="email">The user identifier</param>
        /// <param name="password">The password</param>
        /// <returns>The result containing the status of the login</returns>
        Task<ResultOrError<VoidResponse>> LoginUser(string email, string password);
        
        /// <summary>
        /// Requests a password reset for the given user at the server.
        /// </summary>
        /// <param name="email">The user identifier</param>
        /// <returns>The result containing the status of the request</returns>
        Task<ResultOrError<VoidResponse>> ResetPassword(string email);
    }
}
