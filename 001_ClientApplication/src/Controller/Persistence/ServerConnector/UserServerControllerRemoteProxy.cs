/*
 * Sends each user account request to the server through the client model connector and turns the
 * HTTP reply into a ResultOrError with no payload. Every method looks up its endpoint by resource
 * key, starts the request, and then runs ParseResponseAsVoid on a separate task, which blocks
 * until the reply arrives. A request that throws, such as an HttpClient timeout, yields TimeOut. A
 * status code outside ServerResponseStatus, for example 500, yields BadRequest.
 */
using System.Threading.Tasks;
using ClientApplication.Resources.Url;
using Newtonsoft.Json;
using Shared.Dto.User;

namespace ClientApplication.Controller.Persistence.ServerConnector
{
    /// <summary>
    /// The user remote proxy implements a user controller at client side
    /// </summary>
    public class UserServerControllerRemoteProxy : ServerControllerRemoteProxy<UserDto>,
        IUserRemoteProxy
    {
        /// <summary>
        /// A client model connector used for communication with the server
        /// </summary>
        private readonly IClientModelConnector clientModelConnector;

        /// <summary>
        /// A resource manager for the URLs used by the extension methods
        /// </summary>
        private readonly System.Resources.ResourceManager resourceManager = Resources.Url.Resources.ResourceManager;

        
        /// <summary>
        /// Create object from type <see cref="UserServerControllerRemoteProxy"/>
        /// </summary>
        /// <param name="clientModelConnector">A client model connector used for communication with the server</param>
        public UserServerControllerRemoteProxy(IClientModelConnector clientModelConnector)
        {
            // With ClientModelConnector, authenticated calls send the bearer token that this same
            // instance stored from its last login post, so login has to go through the same
            // instance first.
            this.clientModelConnector = clientModelConnector;
        }

        /// <inheritdoc />
        public virtual async Task<ResultOrError<VoidResponse>> ChangeUserMail(UserDto user)
        {
            string endpoint = resourceManager.GetString("user_changeemail");
            // The request is already in flight when StartNew runs; the parsing task only waits on
            // it.
            var asyncMessage = clientModelConnector.PostModelToServer(endpoint, user, true);
            return await Task.Factory.StartNew(() => ParseResponseAsVoid(asyncMessage));
        }

        /// <inheritdoc />
        public virtual async Task<ResultOrError<VoidResponse>> ChangeUserPassword(UserDto user)
        {
            string endpoint = resourceManager.GetString("user_changepassword");
            var asyncMessage = clientModelConnector.PostModelToServer(endpoint, user, true);
            return await Task.Factory.StartNew(() => ParseResponseAsVoid(asyncMessage));
        }

        /// <inheritdoc />
        public virtual async Task<ResultOrError<VoidResponse>> DeleteUserAccount()
        {
            string endpoint = resourceManager.GetString("user_delete");
            // Uses HTTP DELETE with the bearer token and no body or UserDto.
            var asyncMessage = clientModelConnector.DeleteModelInServer(endpoint);
            return await Task.Factory.StartNew(() => ParseResponseAsVoid(asyncMessage));
        }

        /// <inheritdoc />
        public virtual async Task<ResultOrError<VoidResponse>> LoginUser(UserDto user)
        {
            string endpoint = resourceManager.GetString("user_login");
            // Sent without a bearer header; ClientModelConnector stores the response body as its
            // token whenever the endpoint string contains "login".
            var asyncMessage = clientModelConnector.PostModelToServer(endpoint, user, false);
            return await Task.Factory.StartNew(() => ParseResponseAsVoid(asyncMessage));
        }

        /// <inheritdoc />
        public virtual async Task<ResultOrError<VoidResponse>> RegisterUser(UserDto user)
        {
            // create user in system
            string endpoint = resourceManager.GetString("user_register");
            // Sent without a token, like login and the password reset.
            var asyncMessage = clientModelConnector.PostModelToServer(endpoint, user, false);
            return await Task.Factory.StartNew(() => ParseResponseAsVoid(asyncMessage));
        }

        /// <inheritdoc />
        public virtual async Task<ResultOrError<VoidResponse>> ResetUserPassword(UserDto user)
        {
            string endpoint = resourceManager.GetString("user_resetpassword");
            var asyncMessage = clientModelConnector.PostModelToServer(endpoint, user, false);
            return await Task.Factory.StartNew(() => ParseResponseAsVoid(asyncMessage));
        }

        /// <inheritdoc />
        public virtual async Task<ResultOrError<VoidResponse>> LogoutUser()
        {
            string endpoint = resourceManager.GetString("user_logout");
            // No model is posted, so JsonConvert serializes null as "null"; the request still
            // carries the bearer token.
            var asyncMessage = clientModelConnector.PostModelToServer(endpoint, null, true);
            return await Task.Factory.StartNew(() => ParseResponseAsVoid(asyncMessage));
        }
    }
}
