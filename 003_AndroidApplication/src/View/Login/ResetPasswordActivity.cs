/*
 * Screen for requesting a password reset for an email address. After Validate accepts the email,
 * the button is disabled, a spinner is shown and the login controller's ResetPassword is called.
 * Its result reaches OnServerResponded, which moves to the UI thread, hides the spinner,
 * re-enables the button and turns the status into a toast. On success it also starts LoginActivity
 * and finishes this screen. OnCreate must have resolved the controllers and found the views before
 * the button is clicked.
 */
using Android.App;
using Android.Content;
using Android.Support.V7.App;
using Android.OS;
using Android.Content.PM;
using ClientApplication.Controller.Input;
using ClientApplication.Controller.Persistence.ServerConnector;
using Unity;
using ClientApplication.Controller.Login;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Views;

namespace AndroidApplication.View.Login
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class ResetPasswordActivity : AppCompatActivity
    {
        private ILoginController _loginController;

        private IInputValidater _inputValidater;

        private EditText emailText;

        private Button resetPasswordButton;

        /// <summary>
        /// Created in DisplayProgressDialog before each request and dismissed in OnServerResponded.
        /// </summary>
        private ProgressDialog progressDialog;
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_reset_password);

            _loginController = MainApplication.DIContainer.Resolve<ILoginController>();
            _inputValidater = MainApplication.DIContainer.Resolve<IInputValidater>();

            SetToolbar();
            SetEditText();
            SetButton();
        }

        private void SetToolbar()
        {
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            this.SetSupportActionBar(toolbar);
            this.SupportActionBar.Title = string.Empty;
        }

        private void SetEditText()
        {
            emailText = FindViewById<EditText>(Resource.Id.activity_reset_password_email_text);
        }

        private void SetButton()
        {
            resetPasswordButton = FindViewById<Button>(Resource.Id.activity_reset_password_button);
            resetPasswordButton.Click += (o, e) => OnClickedResetPassword();
        }

        private void OnClickedResetPassword()
        {
            if (Validate() == false)
                return;

            // Disabled while a request is pending so the reset cannot be sent twice;
            // OnServerResponded enables it again.
            resetPasswordButton.Enabled = false;
            DisplayProgressDialog();
            string email = emailText.Text;
            try
            {
                // The continuation may run off the UI thread, so OnServerResponded posts its view
                // work back to it.
                _loginController.ResetPassword(email).ContinueWith(task =>
                {
                    OnServerResponded(task.Result);
                });
            }
            catch (System.ArgumentException ane)
            {
                // Catches only an ArgumentException raised while ResetPassword is being called,
                // before a task exists; its message is placed in front of the fixed text.
                Toast.MakeText(this, ane.Message + " is null or white space.", ToastLength.Short).Show();
            }
        }

        private void DisplayProgressDialog()
        {
            // Display the progress dialog. Will wait until OnServerResponded to hide it.
            progressDialog = new ProgressDialog(this);
            progressDialog.Indeterminate = true;
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            // The spinner uses a message specific to the reset request instead of the generic
            // please-wait text.
            progressDialog.SetMessage(Resources.GetString(Resource.String.activity_reset_password_please_wait));
            progressDialog.SetCancelable(false);
            progressDialog.Show();
        }

        private bool Validate()
        {
            // Only the email is checked; the result is false exactly when the validator rejects
            // it, and the error then appears on the email field.
            bool validity = true;
            string email = emailText.Text;

            if (_inputValidater.IsValidEmail(email) == false)
            {
                emailText.Error = Resources.GetString(Resource.String.general_invalid_email);
                validity = false;
            }

            return validity;
        }

        public void OnServerResponded(ResultOrError<VoidResponse> resultOrError)
        {
            // Dismissing the dialog and touching the button must happen on the UI thread, while
            // this method is called from the task continuation.
            RunOnUiThread(() =>
            {
                progressDialog.Dismiss();
                resetPasswordButton.Enabled = true;

                // There is no separate Unauthorized branch. For example, an Unauthorized status
                // falls to the default case and shows the reset-error toast, just like any status
                // other than Successful or TimeOut.
                switch (resultOrError.Status)
                {
                    case ServerResponseStatus.Successful:
                        OnRegisterSuccess();
                        break;
                    case ServerResponseStatus.TimeOut:
                        OnNoConnectionToTheServer();
                        break;
                    default:
                        Toast.MakeText(this, Resources.GetString(Resource.String.activity_reset_password_error), ToastLength.Short).Show();
                        break;
                }
            });
        }

        private void OnRegisterSuccess()
        {
            // The confirmation toast is shown, then a fresh LoginActivity is started, and Finish
            // removes this screen from the back stack.
            Toast.MakeText(this, Resources.GetString(Resource.String.activity_reset_password_success), ToastLength.Short).Show();

            // Send user back to login screen
            Intent intent = new Intent(this, typeof(LoginActivity));
            StartActivity(intent);
            Finish();
        }

        private void OnNoConnectionToTheServer()
        {
            Toast.MakeText(this, Resources.GetString(Resource.String.general_could_not_try_again_later), ToastLength.Short).Show();
        }
    }
}
