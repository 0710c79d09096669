/*
 * Carries out account actions for the user held by the user repository: deleting the account,
 * changing the password or e-mail, and logging out. Each change reads the current user and checks
 * the given password against the stored one locally. It then sends the request through the
 * repository and turns the returned server status into a bool. Logout only clears the three
 * injected repositories and makes no server call here.
 */
using ClientApplication.Controller.Persistence.ServerConnector;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.Location;
using ClientApplication.Model.User;
using System;
using System.Threading.Tasks;

namespace ClientApplication.Controller.UserSettings
{
    public class UserSettingsController : IUserSettingsController
    {
        private readonly IUserRepository userRepository;
        private readonly IDeviceRepository deviceRepository;
        private readonly IObservationRepository observationRepository;

        public UserSettingsController(IUserRepository userRepository, IDeviceRepository deviceRepository, IObservationRepository observationRepository)
        {
            this.userRepository = userRepository;
            this.deviceRepository = deviceRepository;
            this.observationRepository = observationRepository;
        }

        /// <summary>
        /// Throws at once when no user is stored. Otherwise the returned task yields true only for
        /// ServerResponseStatus.Successful; any other status yields false.
        /// </summary>
        public Task<bool> DeleteUserAccount()
        {
            User user = userRepository.GetUser();

            if (user == null)
            {
                throw new InvalidOperationException("User not present.");
            }

            // If the delete task faults, reading task.Result in the continuation rethrows, so the
            // returned task faults as well.
            return userRepository.DeleteModel(user.Id).ContinueWith(task => task.Result == ServerResponseStatus.Successful);
        }


        public Task<bool> ChangePassword(string oldPassword, string newPassword)
        {
            if (string.IsNullOrWhiteSpace(oldPassword))
            {
                throw new ArgumentException(nameof(oldPassword));
            }

            // New passwords need at least 8 characters, as IInputValidater defines a valid one.
            if (string.IsNullOrWhiteSpace(newPassword) || newPassword.Length < 8)
            {
                throw new ArgumentException(nameof(newPassword));
            }


            User user = userRepository.GetUser();

            if (user == null)
            {
                throw new InvalidOperationException("User not present.");
            }

            // A wrong old password is rejected locally before any request is sent.
            if (oldPassword != user.Password)
            {
                throw new UnauthorizedAccessException("Password does not match.");
            }

            // The update sends the current user's fields with only Password replaced, keyed by the
            // unchanged user id.
            User newVersion = new User(user)
            {
                Password = newPassword
            };

            return userRepository.UpdateModel(user.Id, newVersion).ContinueWith(task => task.Result == ServerResponseStatus.Successful);
        }

        public Task<bool> ChangeEmail(string newMail, string password)
        {
            // Argument order is new mail first, then the confirming password.
            if (string.IsNullOrWhiteSpace(newMail))
            {
                throw new ArgumentException(nameof(newMail));
            }

            // The same 8-character minimum applies to the confirming password.
            if (string.IsNullOrWhiteSpace(password) || password.Length < 8)
            {
                throw new ArgumentException(nameof(password));
            }

            User user = userRepository.GetUser();

            if (user == null)
            {
                throw new InvalidOperationException("User not present.");
            }

            if (password != user.Password)
            {
                throw new UnauthorizedAccessException("Password does not match.");
            }

            // The user's current id is passed as the key, and the new mail becomes the model's new
            // identifier.
            return userRepository.ChangeIdentifierOfModel(user.Id, newMail).
                                ContinueWith(task => task.Result == ServerResponseStatus.Successful);
        }

        /// <summary>
        /// Devices and observations are cleared before the user, so all local model data is dropped
        /// on logout.
        /// </summary>
        public void Logout()
        {
            deviceRepository.ClearRepository();
            observationRepository.ClearRepository();
            userRepository.ClearRepository();
        }
    }
}
