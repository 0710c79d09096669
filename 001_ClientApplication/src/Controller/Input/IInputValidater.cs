using ClientApplication.Model.Devcice;

namespace ClientApplication.Controller.Input
{
    /// <summary>
    /// This interface provides methods for input validations
    /// </summary>
    public interface IInputValidater
    {
        /// <summary>
        /// Checks whether an email is valid according to the definition of RFC5322
        /// </summary>
        /// <param name="email">The email to check</param>
        /// <returns>True if the email is valid, false else</returns>
        bool IsValidEmail(string email);

        /// <summary>
        /// Checks wether a password is valid, i.e. it has at least eight characters.
        /// </summary>
        /// <param name="password">The password to validate</param>
        /// <returns>True if the password is valid, false else</returns>
        bool IsValidPassword(string password);

        /// <summary>
        /// Checks whether the confirmation password is valid at all and also 
        /// whether password1 and password2 are equal
        /// </summary>
        /// <param name="password1">The first password</param>
        /// <param name="password2">The second password</param>
        /// <returns>True if password is valid, false else</returns>
        bool IsValidConfirmationPassword(string password1, string password2);

        /// <summary>
        /// Checks whether a name is already registered for a device
        /// </summary>
        /// <param name="name">The name to check</param>
        /// <returns>True if is already used, false else</returns>
        bool IsUsedName(string name);
    }
}
