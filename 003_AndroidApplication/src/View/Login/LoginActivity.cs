/*
 * Launcher screen that signs a user in. OnCreate resolves the login controller and input
 * validator, wires the fields and buttons, and asks for location, network, Wi-Fi, Bluetooth and
 * Internet permissions if any of them is missing. A login click validates the input, blocks the
 * button behind a spinner and calls the controller. The controller's task hands its result to
 * OnServerResponded, which moves to the UI thread, restores the screen and branches on the
 * response status. Success opens NavigationActivity and finishes this screen; the other buttons
 * open RegisterActivity and ResetPasswordActivity. OnCreate must run before any click is handled,
 * since it sets every field the handlers use.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using ClientApplication.Controller.Input;
using ClientApplication.Controller.Login;
using ClientApplication.Controller.Persistence.ServerConnector;
using System.Linq;
using Unity;

namespace AndroidApplication.View.Login
{
    /// <summary>
    /// MainLauncher makes this the activity started from the launcher icon; the screen is fixed to
    /// portrait.
    /// </summary>
    [Activity(MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class LoginActivity : AppCompatActivity
    {
        /// <summary>
        /// Resolved from the application's DI container in OnCreate and used only when a login is
        /// sent.
        /// </summary>
        private ILoginController _loginController;

        /// <summary>
        /// Used by Validate to reject bad input before any request is made.
        /// </summary>
        private IInputValidater _inputValidater;

        private EditText emailText;

        private EditText passwordText;

        private Button loginButton;

        /// <summary>
        /// Created anew by DisplayProgressDialog on each login attempt and dismissed in
        /// OnServerResponded; it stays null until the first attempt.
        /// </summary>
        private ProgressDialog progressDialog;

        // Requested on start whenever any of them is not granted yet
        readonly string[] permissionsToAskFor =
        {
            Manifest.Permission.AccessCoarseLocation,
            Manifest.Permission.AccessFineLocation,
            Manifest.Permission.AccessNetworkState,
            Manifest.Permission.AccessWifiState,
            Manifest.Permission.Bluetooth,
            Manifest.Permission.BluetoothAdmin,
            Manifest.Permission.Internet 
        };

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The layout must be set before the Set methods below, because FindViewById searches
            // it and would return null without it.
            SetContentView(Resource.Layout.activity_login);

            _loginController = MainApplication.DIContainer.Resolve<ILoginController>();
            _inputValidater = MainApplication.DIContainer.Resolve<IInputValidater>();

            SetToolbar();
            SetEditTexts();
            SetButtons();
            SetTextView();
            
            // If at least one permission is missing, the whole array is requested, not only the
            // missing ones; request code 1 is passed back to the permission-result callback.
            if (permissionsToAskFor.Any(perm => ContextCompat.CheckSelfPermission(this, perm) != (int)Permission.Granted))
            {
                ActivityCompat.RequestPermissions(this, permissionsToAskFor, 1);
            }
        }

        private void SetToolbar()
        {
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            this.SetSupportActionBar(toolbar);
            // An empty title leaves the toolbar without text.
            this.SupportActionBar.Title = string.Empty;
        }

        private void SetEditTexts()
        {
            emailText = FindViewById<EditText>(Resource.Id.activity_login_email_text);
            passwordText = FindViewById<EditText>(Resource.Id.activity_login_password_text);
        }

        private void SetButtons()
        {
            loginButton = FindViewById<Button>(Resource.Id.activity_login_login_button);
            loginButton.Click += (o, e) => OnClickedLogin();

            Button loginButtonNewUser = FindViewById<Button>(Resource.Id.activity_login_login_button_new_user);
            loginButtonNewUser.Click += (o, e) => OnClickedRegisterNewUser();
        }

        private void SetTextView()
        {
            var ssb = new SpannableString(Resources.GetString(Resource.String.activity_login_forgot_password));
            var clickableSpan = new MyClickableSpan();
            clickableSpan.Click += v => OnClickedResetPassword();

            // Only the characters from index 28 up to but not including 32 (four characters)
            // become clickable. These indices are fixed, so a change to the resource string must
            // keep them pointing at the intended word, and a string shorter than 32 characters
            // makes SetSpan throw.
            ssb.SetSpan(clickableSpan, 28, 32, SpanTypes.ExclusiveExclusive);
            
            TextView forgotPasswordTextView = FindViewById<TextView>(Resource.Id.activity_login_forgot_password);
            forgotPasswordTextView.TextFormatted = ssb;
            // Without LinkMovementMethod the TextView does not pass touches to the clickable span,
            // and the reset screen would never open.
            forgotPasswordTextView.MovementMethod = new LinkMovementMethod();
        }
        
        private void OnClickedLogin()
        {
            // Invalid input stops here with the errors already shown on the fields, so no spinner
            // appears and no request is sent.
            if (Validate() == false)
                return;

            // Disabled so a second login cannot start while one is pending; OnServerResponded
            // enables it again.
            loginButton.Enabled = false;
        
            DisplayProgressDialog();
            string email = emailText.Text;
            string password = passwordText.Text;

            try
            {
                // The continuation may run off the UI thread, which is why OnServerResponded
                // marshals its work back itself.
                _loginController.LoginUser(email, password).ContinueWith(task =>
                {
                    OnServerResponded(task.Result);
                });
            }
            catch (System.ArgumentException ane)
            {
                // Catches only an ArgumentException thrown while LoginUser is being called, before
                // it returns a task; the exception's message is placed in front of the fixed text.
                Toast.MakeText(this, ane.Message + " is null or white space.", ToastLength.Short).Show();
            }
        }

        private void OnServerResponded(ResultOrError<VoidResponse> resultOrError)
        {
            // Views, dialogs and toasts may only be touched on the UI thread, and this method is
            // called from the task continuation.
            RunOnUiThread(() =>
            {
                progressDialog.Dismiss();
                loginButton.Enabled = true;

                // Unauthorized leads to the wrong-credentials toast, TimeOut to the
                // try-again-later toast, and every other status except Successful to the generic
                // server-error toast.
                switch (resultOrError.Status)
                {
                    case ServerResponseStatus.Successful:
                        OnLoginSuccess();
                        break;
                    case ServerResponseStatus.Unauthorized:
                        OnWrongEmailOrPassword();
                        break;
                    case ServerResponseStatus.TimeOut:
                        OnNoConnectionToTheServer();
                        break;
                    default:
                        Toast.MakeText(this, Resources.GetString(Resource.String.general_unknown_server_error), ToastLength.Short).Show();
                        break;
                }
            });
        }

        private void DisplayProgressDialog()
        {
            // Display the progress dialog. Will wait until OnServerResponded to hide it.
            progressDialog = new ProgressDialog(this);
            progressDialog.Indeterminate = true;
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            progressDialog.SetMessage(Resources.GetString(Resource.String.general_please_wait));
            // Not cancelable, so Back cannot dismiss the spinner; the user stays blocked until the
            // server responds.
            progressDialog.SetCancelable(false);
            progressDialog.Show();
        }

        private void OnClickedRegisterNewUser()
        {
            Intent intent = new Intent(this, typeof(RegisterActivity));
            StartActivity(intent);
        }

        private void OnClickedResetPassword()
        {
            Intent intent = new Intent(this, typeof(ResetPasswordActivity));
            StartActivity(intent);
        }

        private bool Validate()
        {
            // Both checks always run, so each invalid field shows its own error at once; the
            // result is true only when both fields pass.
            bool validity = true;
            string email = emailText.Text;
            string password = passwordText.Text;

            if (_inputValidater.IsValidEmail(email) == false)
            {
                emailText.Error = Resources.GetString(Resource.String.general_invalid_email);
                validity = false;
            }
            if (_inputValidater.IsValidPassword(password) == false)
            {
                passwordText.Error = Resources.GetString(Resource.String.general_invalid_password);
                validity = false;
            }

            return validity;
        }

        private void OnLoginSuccess()
        {
            Intent intent = new Intent(this, typeof(NavigationActivity));
            StartActivity(intent);
            // Finish removes the login screen from the back stack, so pressing Back in
            // NavigationActivity does not return here.
            Finish();
        }

        private void OnWrongEmailOrPassword()
        {
            Toast.MakeText(this, Resources.GetString(Resource.String.activity_login_email_or_password_wrong), ToastLength.Short).Show();
        }

        private void OnNoConnectionToTheServer()
        {
            Toast.MakeText(this, Resources.GetString(Resource.String.general_could_not_try_again_later), ToastLength.Short).Show();
        }
    }
}
