/*
 * Tests the settings tab: changing the e-mail address and the password, deleting the account, the
 * notification switch and what it notifies, and refreshing while offline. Settings logs in and
 * opens the tab. Several tests depend on real time: the notifier's first answer comes after about
 * 30 seconds and only sets a baseline, so those tests sleep or wait with long Until timeouts. The
 * offline test stops the shared server and restarts it in a finally block.
 */
using System;
using System.Linq;
using System.Threading;
using Tests.Server;
using Xunit;

namespace Tests.Android
{
    public class SettingsTests : PhoneTest
    {
        public SettingsTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Returns the settings screen that follows the login.
        /// </summary>
        private string Settings(string email, string password)
        {
            LogIn(email, password);
            return Do("click settingsButton");
        }

        /// <summary>
        /// Reads the phone's running services again on each access.
        /// </summary>
        private bool NotificationsRun => phone.Services.RunningServices.Any(service => service.Name == "NotificationsService");

        [Fact]
        public void ChangedEmailLogsIn()
        {
            string email = Account("12345678");
            // The tab shows the logged-in address.
            Assert.Contains($"fragment_user_settings_email_text TextView \"E-mail: {email}\"", Settings(email, "12345678"));

            // Confirming untouched fields fails twice: the address is still the current one, and
            // the empty password is shorter than 8 characters.
            string screen = Do("click fragment_user_settings_button_change_email", "dialog positive");
            Assert.Contains("error: This is your current e-mail address.", screen);
            Assert.Contains("passwordText EditText \"\" hint: Password error: The password needs at least 8 characters.", screen);
            Assert.Contains("emailText EditText \"bad\" error: Please enter a valid e-mail address.", Do("type emailText bad", "dialog positive"));

            string newEmail = ServerFixture.NewEmail();
            // A well-formed address with the wrong password is refused by the server with a toast.
            Do($"type emailText {newEmail}", "type passwordText 87654321", "dialog positive");
            Until("TOAST: Password does not match.");
            // With the right password the address changes and the app logs out; logging in with
            // the new address then succeeds.
            Do("type passwordText 12345678", "dialog positive");
            Until("== LoginActivity");
            Assert.Contains($"E-mail: {newEmail}", Settings(newEmail, "12345678"));
        }

        [Fact]
        public void ChangedPasswordLogsIn()
        {
            string email = Account("12345678");
            Settings(email, "12345678");

            // A new password equal to the old one and a confirmation that doesn't match are both
            // reported at once.
            string screen = Do("click fragment_user_settings_button_change_password", "type oldPasswordText 12345678",
                "type newPasswordText1 12345678", "type newPasswordText2 1234", "dialog positive");
            Assert.Contains("newPasswordText1 EditText \"12345678\" error: The new password is the old one.", screen);
            Assert.Contains("newPasswordText2 EditText \"1234\" error: The passwords do not match.", screen);

            Do("type newPasswordText1 abcdefgh", "type newPasswordText2 abcdefgh", "dialog positive");
            Until("dialog \"Password changed\"");
            // Confirms the success dialog and logs out. The final LogIn waits for
            // NavigationActivity, so only the new password has to work.
            Do("dialog positive", "click settingsButton", "menu logout", "dialog positive");
            Until("== LoginActivity");
            LogIn(email, "abcdefgh");
        }

        [Fact]
        public void AccountIsDeletedAfterTwoConfirmations()
        {
            string email = Account("12345678");
            Settings(email, "12345678");

            // Deletion needs two confirmations, the second one warning that it is final.
            Assert.Contains("Do you want to delete your account?", Do("click fragment_user_settings_button_delete_account"));
            Assert.Contains("will be deleted for good", Do("dialog positive"));
            Do("dialog positive");
            Until("== LoginActivity");

            // After deletion the old credentials are refused.
            Do($"type activity_login_email_text {email}", "type activity_login_password_text 12345678", "click activity_login_login_button");
            Until("TOAST: E-mail or password is wrong.");
        }

        [Fact]
        public void NotificationSwitchStartsStopsAndIsKept()
        {
            string email = Account("12345678");
            Settings(email, "12345678");

            Do("click fragment_user_settings_switch_notifications");
            Assert.True(NotificationsRun);
            Do("click mapButton");
            // After a tab switch and back, the switch still shows [on].
            Assert.Contains("fragment_user_settings_switch_notifications SwitchCompat \"Notifications\" [on]", Do("click settingsButton"));

            Do("menu logout", "dialog positive");
            Until("== LoginActivity");
            // Logout stops the service but keeps the setting: logging in again starts it without
            // touching the switch.
            Assert.False(NotificationsRun);
            LogIn(email, "12345678");
            Assert.True(NotificationsRun);

            Do("click settingsButton", "click fragment_user_settings_switch_notifications");
            // Turning the switch off stops the service, and it stays off across tab switches.
            Assert.False(NotificationsRun);
            Do("click mapButton");
            Assert.Contains("SwitchCompat \"Notifications\" [off]", Do("click settingsButton"));
        }

        [Fact]
        public void NewObservationsAreNotifiedOldestFirstAndAnotherAccountStartsAfresh()
        {
            string keys = NewId();
            string email = Account("12345678", (keys, "Keys"));
            // This hour-old observation exists before notifications are on, so it belongs to the
            // baseline.
            Report((keys, 48, 8, DateTime.Now.AddHours(-1)));
            Settings(email, "12345678");
            Do("click fragment_user_settings_switch_notifications");

            // The first answer, after 30 seconds, only sets the baseline.
            Thread.Sleep(TimeSpan.FromSeconds(33));
            // The baseline answer itself must not notify anything.
            Assert.False(Saw("NOTIFICATION"));
            // Two new observations: coordinates two minutes ago, then 0,0 one minute ago.
            Report((keys, 49.5, 8.25, DateTime.Now.AddMinutes(-2)), (keys, 0, 0, DateTime.Now.AddMinutes(-1)));
            // Waits for the second notification, whose 0,0 point shows as "Position near your
            // phone".
            Until("Position near your phone", 35);
            var notifications = phone.Events.Where(line => line.StartsWith("NOTIFICATION")).ToList();
            Assert.Equal(2, notifications.Count);
            // Notified oldest first; the message gives longitude before latitude.
            Assert.Contains($"Keys ({keys}) was seen at Long: 8.25, Lat: 49.5 on", notifications[0]);
            Assert.Contains($"Keys ({keys}) was seen at Position near your phone on", notifications[1]);

            string wallet = NewId();
            // Account also replaces the token kept for AddDevice, so Wallet belongs to the second
            // account.
            string other = Account("12345678", (wallet, "Wallet"));
            Report((wallet, 47, 7, DateTime.Now));
            Do("menu logout", "dialog positive");
            Until("== LoginActivity");
            LogIn(other, "12345678");
            // After switching accounts nothing about Wallet may appear, even though its
            // observation was reported before this login.
            Thread.Sleep(TimeSpan.FromSeconds(35));
            Assert.False(Saw("Wallet"));
        }

        [Fact]
        public void OfflineRefreshShowsWhatTheLastRestoreStored()
        {
            string keys = NewId();
            string email = Account("12345678", (keys, "Keys"));
            Report((keys, 48, 8, DateTime.Now.AddHours(-1)));
            LogIn(email, "12345678");
            Until("\"Keys\"");
            // The device is renamed on the phone after the data was loaded at login.
            Do("click deviceList 0", "type textInput_name Purse", "dialog positive");
            Until("deviceName TextView \"Purse\"");
            Do("click listButton");
            Report((keys, 49, 9, DateTime.Now));
            // The newly pushed observation makes the list show two rows.
            Until("listView ListView 2 rows");

            server.Stop();
            try
            {
                // Offline, the refresh falls back to what was stored: one observation and the name
                // "Keys". The rename and the pushed observation don't count.
                Do("refresh refreshLayout");
                Until("listView ListView 1 rows");
                Do("click devicesButton", "refresh device_refreshLayout");
                Until("deviceName TextView \"Keys\"");
            }
            finally
            {
                // The server is restarted even if an assertion failed, so the other tests find it
                // running.
                server.Start();
            }
        }
    }
}
