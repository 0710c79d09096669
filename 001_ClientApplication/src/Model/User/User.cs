namespace ClientApplication.Model.User
{
    /** <summary> Models a user of the NFind application. </summary>*/
    public class User: Model<string>
    {
        /** <summary> User's email (used for registration/login). </summary> */
        public string Email { get; set; }
        /** <summary> Password (used for registration/login). </summary> */
        public string Password { get; set; }


        /// <summary>
        /// Id is Email, so setting Email changes the repository key.
        /// </summary>
        public override string Id
        {
            get => this.Email;
            set => this.Email = value;
        }

        public User() { }

        /// <summary>
        /// A null copy gives a user whose Email and Password are null.
        /// </summary>
        public User(User copy)
        {
            this.Email = copy?.Email;
            this.Password = copy?.Password;
        }
    }
}
