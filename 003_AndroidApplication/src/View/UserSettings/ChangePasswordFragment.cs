/*
 * Shows a dialog for changing the account password. The old password and the new one, typed twice,
 * are checked locally, and the user settings controller is then asked to make the change
 * asynchronously. A flag ignores further submissions until the request fails. On success the
 * dialog closes and an information alert is shown; on failure a toast appears and the form can be
 * submitted again. No progress spinner is shown, and the user stays on the current screen.
 */
using Android.Content;
using Android.OS;
using Android.App;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using AndroidApplication.View.Login;
using ClientApplication.Controller.Input;
using ClientApplication.Controller.UserSettings;
using Unity;
using static Android.App.AlertDialog;
using DialogInterface = Android.Content.IDialogInterface;


namespace AndroidApplication.View.UserSettings
{
    public class ChangePasswordFragment : Android.Support.V4.App.DialogFragment
    {
        private IUserSettingsController _userSettingsController;
        private IInputValidater _inputValidater;

        private EditText oldPasswordText;
        private EditText newPasswordText1;
        private EditText newPasswordText2;
        /// <summary>
        /// True while a change request is in flight. Every failure path resets it so the user can
        /// try again.
        /// </summary>
        private bool IsAlreadyChanged = false;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

            var inflater = Activity.LayoutInflater;
            var view = inflater.Inflate(Resource.Layout.fragment_change_password, null);

            // Resolved on every dialog creation, before the fields are bound and validated.
            _userSettingsController = MainApplication.DIContainer.Resolve<IUserSettingsController>();
            _inputValidater = MainApplication.DIContainer.Resolve<IInputValidater>();


            SetEditTexts(view);

            builder.SetView(view)
                   .SetTitle(Resources.GetString(Resource.String.changePassword))
                   .SetNegativeButton(Resources.GetString(Resource.String.cancel), (o, e) => { return; })
                   .SetPositiveButton(Resources.GetString(Resource.String.changePassword), (o, e) => { OnClickedChangePassword(); });

            return builder.Create();
        }

        private void SetEditTexts(Android.Views.View view)
        {
            oldPasswordText = view.FindViewById<EditText>(Resource.Id.oldPasswordText);
            newPasswordText1 = view.FindViewById<EditText>(Resource.Id.newPasswordText1);
            newPasswordText2 = view.FindViewById<EditText>(Resource.Id.newPasswordText2);
        }

        public override void OnResume()
        {
            base.OnResume();
            // disable dismiss the dialog when the data is invalid
            AlertDialog dialog = (AlertDialog)Dialog;
            // The hard cast above throws for any other dialog type, so this only guards against a
            // null Dialog.
            if (dialog is AlertDialog)
            {
                Button positive = dialog.GetButton((int)DialogButtonType.Positive);
                positive.Click += (sender, args) =>
                {
                    OnClickedChangePassword();
                };
            }
        }

        /// <summary>
        /// Tries to request new password.
        /// </summary>
        private void OnClickedChangePassword()
        {
            // Validation runs before the in-flight check, so field errors still appear if the user
            // taps during a pending request.
            if (!Validate() || IsAlreadyChanged)
            {
                return;
            }

            IsAlreadyChanged = true;

            var oldPassword = oldPasswordText.Text;
            // Only the first new-password field is sent. The second exists only for the
            // confirmation check in Validate.
            var newPassword = newPasswordText1.Text;

            // The catches handle only exceptions thrown synchronously by ChangePassword before its
            // task is returned. Failures inside the task reach the else branch of the continuation
            // instead.
            try
            {
                _userSettingsController.ChangePassword(oldPassword, newPassword).ContinueWith(task =>
                {
                    // The continuation leaves the UI thread, so all view and toast work is posted
                    // back to it, unless the dialog was closed meanwhile. A task that failed with
                    // an error counts as a failed change.
                    Activity?.RunOnUiThread(() =>
                    {
                        // The && short-circuits, so a faulted or cancelled task never reads
                        // Result, which would throw.
                        if (task.IsCompletedSuccessfully && task.Result)
                        {
                            // The form is dismissed first, then the success alert is built on the
                            // same Activity.
                            Dialog.Dismiss();
                            OnChangePasswordSuccess();
                        }
                        else
                        {
                            Toast.MakeText(Activity, "Change password failed. Are you connected to the Internet?", ToastLength.Long).Show();
                            IsAlreadyChanged = false;
                        }
                    });
                });
            }
            catch (System.ArgumentException ae)
            {
                Toast.MakeText(Activity, ae.Message + " is null or white space.", ToastLength.Short).Show();
                IsAlreadyChanged = false;
            }
            catch (System.InvalidOperationException ioe)
            {
                Toast.MakeText(Activity, ioe.Message, ToastLength.Short).Show();
                IsAlreadyChanged = false;
            }
            catch (System.UnauthorizedAccessException uae)
            {
                Toast.MakeText(Activity, uae.Message, ToastLength.Short).Show();
                IsAlreadyChanged = false;
            }
        }

        /// <summary>
        /// Validates user input.
        /// </summary>
        /// <returns>True, if valid. False, otherwise.</returns>
        private bool Validate()
        {
            var isValid = true;
            var oldPassword = oldPasswordText.Text;
            var newPassword1 = newPasswordText1.Text;
            var newPassword2 = newPasswordText2.Text;

            // Every check runs, so all invalid fields are flagged together.
            if (!_inputValidater.IsValidPassword(oldPassword))
            {
                oldPasswordText.Error = Resources.GetString(Resource.String.invalidPassword);
                isValid = false;
            }

            if (!_inputValidater.IsValidPassword(newPassword1))
            {
                newPasswordText1.Error = Resources.GetString(Resource.String.invalidPassword);
                isValid = false;
            }

            // Example: old and new both "secret1" may pass the validity checks but fail here. This
            // error replaces any invalid-password message already set on the new field.
            if (oldPassword == newPassword1)
            {
                newPasswordText1.Error = Resources.GetString(Resource.String.passwordsAreEqual);
                isValid = false;
            }

            // The validator compares the confirmation with the first new password. A mismatch is
            // reported on the second field.
            if (!_inputValidater.IsValidConfirmationPassword(newPassword1, newPassword2))
            {
                newPasswordText2.Error = Resources.GetString(Resource.String.invalidConfirmationPassword);
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Opens info dialog on successfull password change..
        /// </summary>
        private void OnChangePasswordSuccess()
        {
            // The alert is only informational. Its OK button just closes it, and the user stays on
            // the current screen.
            AlertDialog.Builder alert = new AlertDialog.Builder(Activity);

            alert.SetTitle(Resources.GetString(Resource.String.changePasswordSuccessful));
            alert.SetMessage(Resources.GetString(Resource.String.changePasswordSuccessfulMessage));
            alert.SetPositiveButton(Resources.GetString(Resource.String.ok), (c,ev) =>
            {
                return;
            });

            Dialog dialog = alert.Create();
            dialog.Show();
        }
    }
}
