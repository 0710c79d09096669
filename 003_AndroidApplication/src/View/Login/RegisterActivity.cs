/*
 * Screen for creating an account. Validate checks the email, the password and its repetition.
 * RegisterUser is then called with the email and the first password only. The controller's task
 * yields a bool, and its continuation moves to the UI thread and hides the spinner. It then shows
 * either a success dialog or a failure toast that re-enables the button. Confirming the success
 * dialog starts LoginActivity and finishes this screen. OnCreate must have resolved the
 * controllers and found the views before any click is handled.
 */
using Android.App;
using Android.Content;
using Android.Support.V7.App;
using Android.OS;
using Android.Content.PM;
using Unity;
using ClientApplication.Controller.Login;
using ClientApplication.Controller.Input;
using ClientApplication.Controller.Persistence.ServerConnector;
using Android.Support.V7.Widget;
using Android.Widget;
using AlertDialog = Android.App.AlertDialog;

namespace AndroidApplication.View.Login
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class RegisterActivity : AppCompatActivity
    {
        private ILoginController _loginController;

        private IInputValidater _inputValidater;

        private EditText emailText;

        private EditText passwordText1;

        private EditText passwordText2;

        private Button registerButton;

        /// <summary>
        /// Replaced on every register attempt; dismissed either in the continuation or in the catch
        /// block.
        /// </summary>
        private ProgressDialog progressDialog;
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_register);

            _loginController = MainApplication.DIContainer.Resolve<ILoginController>();
            _inputValidater = MainApplication.DIContainer.Resolve<IInputValidater>();

            SetToolbar();
            SetEditTexts();
            SetButtons();
        }

        private void SetToolbar()
        {
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            this.SetSupportActionBar(toolbar);
            this.SupportActionBar.Title = string.Empty;
        }

        private void SetEditTexts()
        {
            emailText = FindViewById<EditText>(Resource.Id.activity_register_email_text);
            passwordText1 = FindViewById<EditText>(Resource.Id.activity_register_first_password_text);
            passwordText2 = FindViewById<EditText>(Resource.Id.activity_register_second_password_text);
        }

        private void SetButtons()
        {
            registerButton = FindViewById<Button>(Resource.Id.activity_register_button);
            registerButton.Click += (o, e) => OnClickedRegister();
        }

        private void OnClickedRegister()
        {
            if (Validate() == false)
                return;

            // The success path leaves this screen through the dialog and does not enable the
            // button again; only the failure branch does.
            registerButton.Enabled = false;

            DisplayProgressDialog();

            string email = emailText.Text;
            // The second password field is used only for the match check in Validate and is never
            // sent.
            string password = passwordText1.Text;
            try
            {
                _loginController.RegisterUser(email, password).ContinueWith(task =>
                {
                    // The continuation may run off the UI thread, so dismissing the spinner and
                    // showing a toast or dialog are posted back to it.
                    RunOnUiThread(() =>
                    {
                        progressDialog.Dismiss();

                        // A true result opens the success dialog. False shows a long toast and
                        // re-enables the button so the user can try again.
                        if (task.Result)
                        {
                            OnRegisterSuccess();
                        }
                        else
                        {
                            Toast.MakeText(this, "Registration failed. Are you connected to the Internet?", ToastLength.Long).Show();
                            registerButton.Enabled = true;

                        }
                    });
                });
            }
            catch(System.ArgumentException ane)
            {
                // A call that throws before returning a task has no continuation, so the spinner
                // shown above has to be dismissed here.
                progressDialog.Dismiss();
                Toast.MakeText(this, ane.Message + " is null or white space.", ToastLength.Short).Show();
            }
        }

        private void DisplayProgressDialog()
        {
            // Display the progress dialog. Hidden once the server has responded.
            progressDialog = new ProgressDialog(this);
            progressDialog.Indeterminate = true;
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            progressDialog.SetMessage(Resources.GetString(Resource.String.general_please_wait));
            progressDialog.SetCancelable(false);
            progressDialog.Show();
        }

        private bool Validate()
        {
            // Every check runs. For example, a valid email and a valid first password followed by
            // a different second password return false with an error only on passwordText2.
            bool validity = true;
            string email = emailText.Text;
            string password1 = passwordText1.Text;
            string password2 = passwordText2.Text;

            if (_inputValidater.IsValidEmail(email) == false)
            {
                emailText.Error = Resources.GetString(Resource.String.general_invalid_email);
                validity = false;
            }
            if (_inputValidater.IsValidPassword(password1) == false)
            {
                passwordText1.Error = Resources.GetString(Resource.String.general_invalid_password);
                validity = false;
            }
            // The match result from the validator is reported on the second field, where the
            // repetition was typed.
            if (_inputValidater.IsValidConfirmationPassword(password1, password2) == false)
            {
                passwordText2.Error = Resources.GetString(Resource.String.activity_register_password_mismatch);
                validity = false;
            }

            return validity;
        }

        private void OnRegisterSuccess()
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this);

            alert.SetTitle(Resources.GetString(Resource.String.activity_register_success_title));
            alert.SetMessage(Resources.GetString(Resource.String.activity_register_success_message));
            // The dialog's button handler runs on the UI thread, so it can start the activity and
            // finish this one directly.
            alert.SetPositiveButton(Resources.GetString(Resource.String.general_ok), (c, ev) =>
            {
                // Send user back to login screen
                Intent intent = new Intent(this, typeof(LoginActivity));
                StartActivity(intent);
                // Finish drops the registration form, so Back from the new login screen does not
                // come back to it.
                Finish();
            });

            Dialog dialog = alert.Create();
            dialog.Show();
        }
    }
}
