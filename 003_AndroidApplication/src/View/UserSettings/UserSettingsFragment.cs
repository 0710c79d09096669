/*
 * Fragment that shows the signed-in user's email, with controls to change the email or password,
 * delete the account and toggle push notifications. OnCreateView subscribes to the repository's
 * ModelChanged event and OnDestroyView unsubscribes, so the email label follows repository changes
 * while the view exists. The notification switch starts or stops NotificationsService. Its state
 * is kept in private shared preferences: read on view creation and on resume, and written on each
 * toggle and when the view is destroyed. Account deletion passes two confirmation dialogs and a
 * guard flag before the settings controller is called.
 */
using AndroidApplication.Services.Notifications;
using AndroidApplication.View.Login;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using ClientApplication.Controller.UserSettings;
using ClientApplication.Model.User;
using Unity;
using System;
using Android.Support.V7.Widget;
using Android.Support.V4.App;
using Android.Views;

namespace AndroidApplication.View.UserSettings
{
    /// <summary>
    /// Implementing IOnCheckedChangeListener lets the fragment register itself as the switch
    /// listener in SetSwitch.
    /// </summary>
    public class UserSettingsFragment : Android.Support.V4.App.Fragment, CompoundButton.IOnCheckedChangeListener
    {
        private IUserRepository userRepository;

        private IUserSettingsController _userSettingsController;

        private TextView emailText;

        private SwitchCompat switchNotifications;

        /// <summary>
        /// Set to true just before a delete request and back to false when it fails, so another
        /// confirmation does nothing while a request is pending or after one succeeded.
        /// </summary>
        private bool IsAlreadyLoggedOut = false;

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            userRepository = MainApplication.DIContainer.Resolve<IUserRepository>();
            // Subscribed each time the view is created. The matching unsubscribe in OnDestroyView
            // stops handlers from piling up and from writing to a destroyed view.
            userRepository.ModelChanged += OnModelChanged;
            _userSettingsController = MainApplication.DIContainer.Resolve<IUserSettingsController>();

            Android.Views.View view = inflater.Inflate(Resource.Layout.fragment_user_settings, container, false);

            SetTextView(view);
            SetButtons(view);
            SetSwitch(view);

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            userRepository.ModelChanged -= OnModelChanged;
            // Saves the switch once more as the view goes away, so the stored value matches its
            // last state.
            StoreSwitchState();
            System.GC.Collect();
        }

        private void SetTextView(Android.Views.View view)
        {
            emailText = view.FindViewById<TextView>(Resource.Id.fragment_user_settings_email_text);
            // Shows the literal placeholder when the repository has no user or the user's email is
            // null.
            emailText.Text = Resources.GetString(Resource.String.fragment_user_settings_email) + " " + (userRepository.GetUser()?.Email ?? "<not set>");
        }

        private void SetButtons(Android.Views.View view)
        {
            Button buttonChangeEmail = view.FindViewById<Button>(Resource.Id.fragment_user_settings_button_change_email);
            buttonChangeEmail.Click += (o, e) => OnClickedChangeEmail();

            Button buttonChangePassword = view.FindViewById<Button>(Resource.Id.fragment_user_settings_button_change_password);
            buttonChangePassword.Click += (o, e) => OnClickedChangePassword();

            Button buttonDeleteAccount = view.FindViewById<Button>(Resource.Id.fragment_user_settings_button_delete_account);
            buttonDeleteAccount.Click += (o, e) => OnClickedDeleteAccount();
        }

        private void SetSwitch(Android.Views.View view)
        {
            switchNotifications = view.FindViewById<SwitchCompat>(Resource.Id.fragment_user_settings_switch_notifications);
            // The listener is attached before RecoverSwitchState. So if the stored value differs
            // from the switch's current state, restoring it fires OnCheckedChanged, which starts
            // or stops the service and writes the same value back.
            switchNotifications.SetOnCheckedChangeListener(this);
            RecoverSwitchState();
        }

        private void OnClickedChangeEmail()
        {
            // The dialog gets the current email, or the same placeholder used for the label when
            // none is known.
            ChangeEmailFragment changeEmailFragment = new ChangeEmailFragment(userRepository.GetUser()?.Email ?? "<not set>");
            changeEmailFragment.Show(FragmentManager, Resources.GetString(Resource.String.fragment_user_settings_view_tag_change_email));
        }

        private void OnClickedChangePassword()
        {
            ChangePasswordFragment changePasswordFragment = new ChangePasswordFragment();
            changePasswordFragment.Show(FragmentManager, Resources.GetString(Resource.String.fragment_user_settings_view_tag_change_password));
        }

        private void OnClickedDeleteAccount()
        {
            // Two nested dialogs are shown: the first asks, the second confirms, and only the
            // second one's Delete button sends the request. Both Cancel handlers are empty, so the
            // dialog simply closes.
            AlertDialog.Builder alert = new AlertDialog.Builder(Activity);

            alert.SetTitle(Activity.Resources.GetString(Resource.String.general_delete));
            alert.SetMessage(Activity.Resources.GetString(Resource.String.fragment_user_settings_delete_account_question));
            alert.SetPositiveButton(Activity.Resources.GetString(Resource.String.general_delete), (senderAlert, args) =>
            {
                AlertDialog.Builder alertConfirmation = new AlertDialog.Builder(Activity);
                alertConfirmation.SetTitle(Activity.Resources.GetString(Resource.String.general_delete));
                alertConfirmation.SetMessage(Activity.Resources.GetString(Resource.String.fragment_user_settings_delete_account_confirmation));

                alertConfirmation.SetPositiveButton(Activity.Resources.GetString(Resource.String.general_delete), (senderAlertConfirmation, argsConfirmation) =>
                {
                    try
                    {
                        // A confirmation that arrives while a deletion is pending or already done
                        // returns here without sending another request.
                        if (IsAlreadyLoggedOut)
                            return;

                        IsAlreadyLoggedOut = true;
                        _userSettingsController.DeleteUserAccount().ContinueWith(task =>
                        {
                            // ContinueWith runs off the UI thread, so toasts and navigation are
                            // marshalled back. A delete task that faulted counts as a failure.
                            Activity.RunOnUiThread(() =>
                            {
                                // IsCompletedSuccessfully is checked first, so task.Result is read
                                // only when the task neither faulted nor was canceled; a false
                                // result also counts as failure.
                                if (task.IsCompletedSuccessfully && task.Result)
                                {
                                    OnDeleteAccountSuccess();
                                }
                                else
                                {
                                    Toast.MakeText(Activity, "Deletion of account failed. Are you connected to the Internet?", ToastLength.Long).Show();
                                    // Resetting the flag lets the user confirm the deletion again.
                                    IsAlreadyLoggedOut = false;
                                }
                            });
                        });
                    }
                    catch (InvalidOperationException ioe)
                    {
                        // Catches an InvalidOperationException thrown while DeleteUserAccount is
                        // being called, shows its message and clears the flag so a retry is
                        // possible.
                        Toast.MakeText(Activity, ioe.Message, ToastLength.Short).Show();
                        IsAlreadyLoggedOut = false;
                    }
                });

                alertConfirmation.SetNegativeButton(Activity.Resources.GetString(Resource.String.general_cancel), (senderAlertConfirmation, argsConfirmation) =>
                {

                });

                Dialog dialogConfirmation = alertConfirmation.Create();
                dialogConfirmation.Show();
            });

            alert.SetNegativeButton(Activity.Resources.GetString(Resource.String.general_cancel), (senderAlert, args) =>
            {

            });

            Dialog dialog = alert.Create();
            dialog.Show();
        }

        private void OnDeleteAccountSuccess()
        {
            Intent intent = new Intent(Activity, typeof(LoginActivity));
            StartActivity(intent);
            // Finishes the hosting activity, not just this fragment, so the settings screen leaves
            // the back stack once the login screen is shown.
            Activity.Finish();
        }

        public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            // Runs for every change of the switch, whether from a user tap or from setting Checked
            // in RecoverSwitchState.
            if (isChecked)
            {
                EnablePushNotifications();
            }
            else
            {
                DisablePushNotifications();
            }
            // Saved after each change, so the next RecoverSwitchState restores the latest choice.
            StoreSwitchState();
        }

        private void EnablePushNotifications()
        {
            // Starting a service that is already running only delivers another start command to
            // it; no second instance is created.
            Activity.StartService(new Intent(Activity, typeof(NotificationsService)));
        }

        private void DisablePushNotifications()
        {
            Activity.StopService(new Intent(Activity, typeof(NotificationsService)));
        }

        private void RecoverSwitchState()
        {
            // The preference file name and key both come from string resources. A missing key
            // reads as false, so notifications start out off.
            ISharedPreferences prefs = Activity.GetSharedPreferences(Resources.GetString(Resource.String.fragment_user_settings_push_notifications_prefs), FileCreationMode.Private);
            switchNotifications.Checked = prefs.GetBoolean(Resources.GetString(Resource.String.fragment_user_settings_push_notifications_prefs_key), false);
        }

        private void StoreSwitchState()
        {
            ISharedPreferences prefs = Activity.GetSharedPreferences(Resources.GetString(Resource.String.fragment_user_settings_push_notifications_prefs), FileCreationMode.Private);
            ISharedPreferencesEditor editor = prefs.Edit();
            editor.PutBoolean(Resources.GetString(Resource.String.fragment_user_settings_push_notifications_prefs_key), switchNotifications.Checked);
            // Commit writes the value to storage synchronously before returning.
            editor.Commit();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Re-reads the stored state each time the fragment resumes; see SetSwitch for the
            // listener side effect when the value changes.
            RecoverSwitchState();
        }

        public void OnModelChanged()
        {
            // Rebuilds the label the same way as SetTextView, from the repository's current user.
            emailText.Text = Resources.GetString(Resource.String.fragment_user_settings_email) + " " + (userRepository.GetUser()?.Email ?? "<not set>");
        }
    }
}
