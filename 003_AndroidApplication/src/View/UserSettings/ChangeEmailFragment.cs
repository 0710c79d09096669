/*
 * Shows a dialog for changing the account e-mail. The user enters the new address and the
 * password, both are checked locally, and the user settings controller is then asked to make the
 * change asynchronously. A non-cancelable spinner covers the screen while the request runs. A flag
 * ignores further submissions until the request fails. On success the hosting activity is finished
 * and the login screen opened; on failure a toast is shown and the form can be submitted again.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using AndroidApplication.View.Login;
using ClientApplication.Controller.Input;
using ClientApplication.Controller.UserSettings;
using Unity;
using Dialog = Android.App.Dialog;
using DialogInterface = Android.Content.IDialogInterface;

namespace AndroidApplication.View.UserSettings
{
    public class ChangeEmailFragment : DialogFragment
    {
        private IUserSettingsController _userSettingsController;
        private IInputValidater _inputValidater;

        private EditText emailText;
        private EditText passwordText;
        /// <summary>
        /// Pre-fills the e-mail field and is compared with the input in Validate. It stays null
        /// when the parameterless constructor is used.
        /// </summary>
        private string currentEmail;
        /// <summary>
        /// True while a change request is in flight. Every failure path clears it; while it is
        /// true, OnClickedChangeEmail returns early.
        /// </summary>
        private bool IsAlreadyChanged = false;
        /// <summary>
        /// Created anew by DisplayProgressDialog on each attempt. Each result path, including the
        /// catches, dismisses it.
        /// </summary>
        private Android.App.ProgressDialog progressDialog;

        /// <summary>
        /// Android recreates the fragment through this constructor after a restore; the e-mail
        /// field then starts empty.
        /// </summary>
        public ChangeEmailFragment()
        {
        }

        public ChangeEmailFragment(string currentEmail)
        {
            this.currentEmail = currentEmail;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

            var inflater = Activity.LayoutInflater;
            var view = inflater.Inflate(Resource.Layout.fragment_change_email, null);


            // Resolved on every dialog creation, so they are set whichever constructor built the
            // fragment.
            _userSettingsController = MainApplication.DIContainer.Resolve<IUserSettingsController>();
            _inputValidater = MainApplication.DIContainer.Resolve<IInputValidater>();


            SetEditTexts(view);

            builder.SetView(view)
                   .SetTitle(Resources.GetString(Resource.String.changeEmail))
                   .SetNegativeButton(Resources.GetString(Resource.String.cancel), (o, e) => { return; })
                   .SetPositiveButton(Resources.GetString(Resource.String.changeEmail), (o, e) => { OnClickedChangeEmail(); });

            return builder.Create();
        }

        private void SetEditTexts(Android.Views.View view)
        {
            emailText = view.FindViewById<EditText>(Resource.Id.emailText);
            // Fills in the current address. With a null currentEmail the field starts empty.
            emailText.Text = currentEmail;
            passwordText = view.FindViewById<EditText>(Resource.Id.passwordText);
        }

        public override void OnResume()
        {
            base.OnResume();
            // disable dismiss the dialog when the data is invalid
            AlertDialog dialog = (AlertDialog)Dialog;
            // The hard cast above already throws for a dialog of any other type, so this check
            // only skips a null Dialog.
            if (dialog is AlertDialog)
            {
                Button positive = dialog.GetButton((int)DialogButtonType.Positive);
                positive.Click += (sender, args) =>
                {
                    OnClickedChangeEmail();
                };
            }
        }

        /// <summary>
        /// Tries to request new email.
        /// </summary>
        private void OnClickedChangeEmail()
        {
            // Validate runs first, so field errors still appear if the user taps again while a
            // request is pending.
            if (!Validate() || IsAlreadyChanged)
            {
                return;
            }

            // Set before the request starts, so a second tap during the request returns early.
            IsAlreadyChanged = true;

            DisplayProgressDialog();

            var email = emailText.Text;
            var password = passwordText.Text;
            // These catches see only exceptions thrown synchronously by ChangeEmail before it
            // returns its task. Each one undoes the spinner and the in-flight flag so the user can
            // retry.
            try
            {
                // The continuation runs off the UI thread, so every view change goes through
                // RunOnUiThread. A task that failed with an error counts as a failed change.
                _userSettingsController.ChangeEmail(email, password).ContinueWith(task =>
                {
                    Activity.RunOnUiThread(() =>
                    {
                        progressDialog.Dismiss();
                        // The && short-circuits, so a faulted or cancelled task never reads
                        // Result, which would rethrow its exception here.
                        if (task.IsCompletedSuccessfully && task.Result)
                        {
                            Dialog.Dismiss();
                            // The dialog is closed before the activity is left for the login
                            // screen.
                            OnChangeEmailSuccess();
                        }
                        else
                        {
                            Toast.MakeText(Activity, "Change email failed. Are you connected to the Internet?", ToastLength.Long).Show();
                            IsAlreadyChanged = false;
                        }
                    });
                });
            }
            catch (System.ArgumentException ae)
            {
                progressDialog.Dismiss();
                Toast.MakeText(Activity, ae.Message + " is null or white space.", ToastLength.Short).Show();
                IsAlreadyChanged = false;
            }
            catch (System.InvalidOperationException ioe)
            {
                progressDialog.Dismiss();
                Toast.MakeText(Activity, ioe.Message, ToastLength.Short).Show();
                IsAlreadyChanged = false;
            }
            catch (System.UnauthorizedAccessException uae)
            {
                progressDialog.Dismiss();
                Toast.MakeText(Activity, uae.Message, ToastLength.Short).Show();
                IsAlreadyChanged = false;
            }
        }

        /// <summary>
        /// Displays the progress dialog.
        /// </summary>
        private void DisplayProgressDialog()
        {
            progressDialog = new Android.App.ProgressDialog(Activity);
            progressDialog.Indeterminate = true;
            progressDialog.SetProgressStyle(Android.App.ProgressDialogStyle.Spinner);
            progressDialog.SetMessage(Resources.GetString(Resource.String.progressDialogChangeEmail));
            // Not cancelable, so only the task's continuation or one of the catches can dismiss
            // it.
            progressDialog.SetCancelable(false);
            progressDialog.Show();
        }

        /// <summary>
        /// Navigates to login and clears backstack.
        /// </summary>
        private void OnChangeEmailSuccess()
        {
            // Starts the login screen and finishes the hosting activity, so the settings screen is
            // not kept behind it.
            Intent intent = new Intent(Activity, typeof(LoginActivity));
            StartActivity(intent);
            Activity.Finish();
        }


        /// <summary>
        /// Validates user input.
        /// </summary>
        /// <returns>True, if valid. False, otherwise.</returns>
        private bool Validate()
        {
            // All three checks run even after one fails, so every bad field shows its error at
            // once.
            var isValid = true;
            var email = emailText.Text;
            var password = passwordText.Text;


            if (!_inputValidater.IsValidEmail(email))
            {
                emailText.Error = Resources.GetString(Resource.String.invalidEmail);
                isValid = false;
            }

            if (currentEmail == email)
            {
                emailText.Error = Resources.GetString(Resource.String.emailsEqual);
                isValid = false;
            }

            if (!_inputValidater.IsValidPassword(password))
            {
                passwordText.Error = Resources.GetString(Resource.String.invalidPassword);
                isValid = false;
            }

            return isValid;
        }
    }
}
