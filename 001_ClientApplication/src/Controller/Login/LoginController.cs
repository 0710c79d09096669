using System;
using System.Threading.Tasks;
using ClientApplication.Controller.Persistence.ServerConnector;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.Location;
using ClientApplication.Model.User;
using Shared.Dto.User;

namespace ClientApplication.Controller.Login
{
    /// <summary>
    /// A login controller implements a controller for registering, loggin in and
    /// resetting logging information
    /// </summary>
    public class LoginController : ILoginController
    {
        /// <summary>
        /// A remote proxy for the user
        /// </summary>
        private readonly IUserRemoteProxy userRemoteProxy;
        
        /// <summary>
        /// A repository for the user
        /// </summary>
        private readonly IUserRepository userRepository;
        
        /// <summary>
        /// A repository for the device
        /// </summary>
        private readonly IDeviceRepository deviceRepository;
        
        /// <summary>
        /// A repository for the observations
        /// </summary>
        private readonly IObservationRepository observationRepository;

        /// <summary>
        /// Create object from type <see cref="LoginController"/>
        /// </summary>
        /// <param name="userRemoteProxy">A <see cref="IUserRemoteProxy"/></param>
        /// <param name="userRepository">A <see cref="IUserRepository"/></param>
        /// <param name="deviceRepository">A <see cref="IDeviceRepository"/></param>
        /// <param name="observationRepository">A <see cref="IObservationRepository"/></param>
        public LoginController(IUserRemoteProxy userRemoteProxy, 
            IUserRepository userRepository,
            IDeviceRepository deviceRepository,
            IObservationRepository observationRepository)
        {
            this.userRemoteProxy = userRemoteProxy;
            this.userRepository = userRepository;
            this.deviceRepository = deviceRepository;
            this.observationRepository = observationRepository;
        }

        
        /// <inheritdoc />
        public virtual Task<bool> RegisterUser(string email, string password)
        {
            if (String.IsNullOrWhiteSpace(email))
            {
                // The message passed is the parameter name, not a description of the error.
                throw new ArgumentException(nameof(email));
            }
            
            if (String.IsNullOrWhiteSpace(password))
            {
                throw new ArgumentException(nameof(password));
            }
            
            User user = new User
            {
                Email = email,
                Password = password
            };

            // Any status other than Successful, TimeOut included, becomes false, so the caller
            // cannot tell the reason.
            return userRepository.AddModel(user).ContinueWith(task =>
            {
                return task.Result == ServerResponseStatus.Successful;
            });
        }
        
        /// <inheritdoc />
        public Task<ResultOrError<VoidResponse>> LoginUser(string email, string password)
        {
            if (String.IsNullOrWhiteSpace(email))
            {
                throw new ArgumentException(nameof(email));
            }
            
            if (String.IsNullOrWhiteSpace(password))
            {
                throw new ArgumentException(nameof(password));
            }
            
            // provide interfaces
            var userDto = new UserDto
            {
                Email = email,
                Password = password
            };
            
            // This local user is the one set as logged in, and it keeps the plain password in
            // memory.
            User user = new User
            {
                Email = email,
                Password = password
            };
            
            // delete everything in memory, since no user is logged in yet
            userRepository.ClearRepository();
            // The repositories are cleared before the server answers, so a failed login still
            // leaves them empty.
            deviceRepository.ClearRepository();
            observationRepository.ClearRepository();
                
            // The continuation runs even if the login task faults; reading Result then throws an
            // AggregateException back to the caller.
            return userRemoteProxy.LoginUser(userDto).ContinueWith(result =>
            {
                if (result.Result.Status == ServerResponseStatus.Successful)
                {
                    // restore models
                    userRepository.SetLoggedInUser(user);
                    // The restores are waited on inside the continuation, so the returned task
                    // only completes after devices and observations are loaded.
                    deviceRepository.RestoreModel(user).Wait();
                    // Observations are restored after devices, one after the other.
                    observationRepository.RestoreModel(user).Wait();
                }
                
                return result.Result;
            });
        }

        /// <inheritdoc />
        public Task<ResultOrError<VoidResponse>> ResetPassword(string email)
        {
            if (String.IsNullOrWhiteSpace(email))
            {
                throw new ArgumentException(nameof(email));
            }
            
            UserDto userDto = new UserDto
            {
                Email = email,
            };
            
            // Only the email is sent; there is no local validation beyond the null or whitespace
            // check.
            return userRemoteProxy.ResetUserPassword(userDto);
        }
    }
}
