using System.Threading.Tasks;
using ClientApplication.Model.Location;
using Newtonsoft.Json;

namespace ClientApplication.Controller.UserSettings
{
    /// <summary>
    /// A user settings controller implements a controller for changing user settings
    /// </summary>
    public interface IUserSettingsController
    {
        /// <summary>
        /// Deletes a user account and all corresponding data.
        /// </summary>
        /// <returns>true if successful, false else</returns>
        Task<bool> DeleteUserAccount();
        
        /// <summary>
        /// Changes the password. The user also has to enter his old password. This verifies that the user
        /// messed not out at the logged in location of the app.
        /// </summary>
        /// <returns>true if successful, false else</returns>
        Task<bool> ChangePassword(string oldPassword, string newPassword);
        
        /// <summary>
        /// Changes the email.
        /// </summary>
        /// <returns>true if successful, false else</returns>
        Task<bool> ChangeEmail(string newMail, string password);

        /// <summary>
        /// Logs out
        /// </summary>
        void Logout();
    }
}
