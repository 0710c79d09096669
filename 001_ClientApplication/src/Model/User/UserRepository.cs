/*
 * Holds the signed-in user and turns add, delete and update into calls on the user proxy. Each
 * command runs on a task that blocks on the proxy call and returns its status. ModelRepository
 * applies the cache change only when that status is Successful. SetLoggedInUser replaces the cache
 * content, so GetUser finds a single entry.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ClientApplication.Controller.Persistence;
using ClientApplication.Controller.Persistence.ServerConnector;
using ClientApplication.Controller.Persistence.Storage;
using Shared.Dto.User;

namespace ClientApplication.Model.User
{
    public class UserRepository : ModelRepository<string, User>, IUserRepository
    {
        private readonly IUserRemoteProxy userRemoteProxy;

        public UserRepository(ILocalStorageManager localStorageManager, IUserRemoteProxy userRemoteProxy) : base(localStorageManager)
        {
            this.userRemoteProxy = userRemoteProxy;
        }

        public void SetLoggedInUser(User user)
        {
            // Clearing first keeps at most one user in the cache, which GetUser relies on.
            this.modelCollection.Clear();
            this.modelCollection.TryAdd(user.Id, user);
        }

        public virtual User GetUser()
        {
            // SingleOrDefault returns null when no user is cached and throws if more than one is.
            return this.GetModels().SingleOrDefault();
        }


        protected override Task<ServerResponseStatus> CreateAddModelCommand(User modelToAdd)
        {
            return Task.Factory.StartNew(() =>
            {
                // New registrations are sent as unconfirmed, with only email and password.
                UserDto userDto = new UserDto
                {
                    Email = modelToAdd.Email,
                    IsConfirmed = false,
                    Password = modelToAdd.Password
                };
                Task<ResultOrError<VoidResponse>> response = this.userRemoteProxy.RegisterUser(userDto);
                response.Wait();
                return response.Result.Status;
            });
        }


        protected override Task<ServerResponseStatus> CreateDeleteModelCommand(string id)
        {
            return Task.Factory.StartNew(() =>
            {
                // The id argument is not sent; the proxy call takes no arguments.
                var response = this.userRemoteProxy.DeleteUserAccount();
                response.Wait();
                return response.Result.Status;
            });
        }

        /// <summary>
        /// Sends one change per update, and a password change wins. For example, if both password
        /// and email differ, only ChangeUserPassword runs. A rename through ChangeIdentifierOfModel
        /// keeps the password, so it reaches ChangeUserMail. Equal passwords with a null Email
        /// throw ArgumentException, which faults the task. oldUser must be non-null.
        /// </summary>
        protected override Task<ServerResponseStatus> CreateUpdateModelCommand(string id, User oldUser, User updatedModel)
        {
            return Task.Factory.StartNew(() =>
            {
                Task<ResultOrError<VoidResponse>> response = null;
  
                if (oldUser.Password != updatedModel.Password)
                {
                    UserDto userDto = new UserDto
                    {
                        Password = updatedModel.Password
                    };
                    response = userRemoteProxy.ChangeUserPassword(userDto);
                }
                else if (updatedModel.Email != null)
                {
                    UserDto userDto = new UserDto
                    {
                        Email = updatedModel.Email
                    };
                    response = userRemoteProxy.ChangeUserMail(userDto);
                }
                else
                {
                    throw new ArgumentException("updatedModel");
                }
                // Waiting inside the task lets the outer task complete with the proxy's status.
                response.Wait();
                return response.Result.Status;
            });
        }

        /// <summary>
        /// Copying the two strings is enough for an independent copy, because strings are
        /// immutable.
        /// </summary>
        protected override User CopyItem(User obj)
        {
            return new User
            {
                Email = obj.Email,
                Password = obj.Password
            };
        }
    }
}
