namespace ClientApplication.Model.User
{
    /// <summary>
    /// Users are keyed by a string in the repository, and one user is also kept as the logged-in
    /// user.
    /// </summary>
    public interface IUserRepository : IModelRepository<string, User>
    {
        /// <summary>
        /// This method is responsible for updating the current logged in user.
        /// </summary>
        void SetLoggedInUser(User user);

        /// <summary>
        /// Get the current logged in user.
        /// </summary>
        User GetUser();
    }
}
