/*
 * Tests the entry screens: login, registration and password reset. None of these tests logs in
 * from its constructor, so each starts on the LoginActivity of a fresh phone. Format errors appear
 * next to their fields on the same screen. Outcomes that depend on the server arrive as toasts or
 * dialogs and are awaited with Until. One test stops the shared server and restarts it in a
 * finally block, so later tests find it running.
 */
using AndroidApplication;
using ClientApplication.Controller.Login;
using Tests.Server;
using Unity;
using Xunit;

namespace Tests.Android
{
    public class LoginTests : PhoneTest
    {
        public LoginTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Even before login, the app asks for both location permissions, which are granted, and it
        /// registers the login controller and starts the background scanner service.
        /// </summary>
        [Fact]
        public void StartShowsTheLoginScreenAndGrantsThePermissions()
        {
            Assert.StartsWith("== LoginActivity", phone.Screen());
            Assert.True(Saw("permissions granted: android.permission.ACCESS_COARSE_LOCATION, android.permission.ACCESS_FINE_LOCATION"));
            Assert.NotNull(MainApplication.DIContainer.Resolve<ILoginController>());
            Assert.Contains(phone.Services.RunningServices, service => service.Name == "DeviceScannerBackgroundService");
        }

        [Fact]
        public void RegistrationChecksTheInputAndLeadsToTheLogin()
        {
            // Three faults at once: an address with no domain, a 7-character password (one short
            // of the minimum 8), and confirmation text that doesn't match. All three errors show
            // together.
            string screen = Do("click activity_login_login_button_new_user",
                "type activity_register_email_text anna@", "type activity_register_first_password_text 1234567",
                "type activity_register_second_password_text 7654321", "click activity_register_button");
            Assert.Contains("activity_register_email_text EditText \"anna@\" error: Please enter a valid e-mail address.", screen);
            Assert.Contains("error: The password needs at least 8 characters.", screen);
            Assert.Contains("error: The passwords do not match.", screen);

            // A new address is used, so registration succeeds.
            string email = ServerFixture.NewEmail();
            Do($"type activity_register_email_text {email}", "type activity_register_first_password_text 12345678",
                "type activity_register_second_password_text 12345678", "click activity_register_button");
            Until("dialog \"Registered\"");
            // Confirming the "Registered" dialog leads back to the login screen.
            Do("dialog positive");
            Until("== LoginActivity");

            // Registering the same address a second time is refused by the server: the app shows a
            // toast and stays on RegisterActivity.
            Do("click activity_login_login_button_new_user", $"type activity_register_email_text {email}",
                "type activity_register_first_password_text 12345678", "type activity_register_second_password_text 12345678",
                "click activity_register_button");
            Until("TOAST: Registration failed.");
            Assert.StartsWith("== RegisterActivity", phone.Screen());
        }

        [Fact]
        public void LoginChecksTheInputAndOpensTheUsersDevices()
        {
            string keys = NewId();
            // The account is made on the server directly; the phone is still logged out.
            string email = Account("12345678", (keys, "Keys"));

            // "nobody" has no @ and "123" is too short; both are rejected before any request.
            string screen = Do("type activity_login_email_text nobody", "type activity_login_password_text 123", "click activity_login_login_button");
            Assert.Contains("error: Please enter a valid e-mail address.", screen);
            Assert.Contains("error: The password needs at least 8 characters.", screen);

            // This input is well formed but the password is wrong, so only the server can reject
            // it, and it answers with a toast.
            Do($"type activity_login_email_text {email}", "type activity_login_password_text 87654321", "click activity_login_login_button");
            Until("TOAST: E-mail or password is wrong.");

            // LogIn returns the first NavigationActivity screen, on which the devices tab is
            // highlighted.
            screen = LogIn(email, "12345678");
            // The device list fills in after navigation opens, so Until waits for the row.
            Assert.Contains("deviceName TextView \"Keys\"", Until($"deviceId TextView \"{keys}\""));
            Assert.Contains("devicesTextView TextView \"Devices\" colour #ff1e90ff", screen);
        }

        [Fact]
        public void LoginWithoutTheServerTellsThatItCannotConnect()
        {
            // With the server stopped, the login request cannot connect. The finally block
            // restarts the server even when Until throws.
            server.Stop();
            try
            {
                Do("type activity_login_email_text anna@example.org", "type activity_login_password_text 12345678", "click activity_login_login_button");
                Until("TOAST: The server could not be reached. Please try again later.");
            }
            finally
            {
                server.Start();
            }
        }

        [Fact]
        public void PasswordResetGoesBackToTheLogin()
        {
            string email = Account("12345678");

            // An unknown address cannot be reset.
            Do("span activity_login_forgot_password", "type activity_reset_password_email_text nobody@example.org", "click activity_reset_password_button");
            Until("TOAST: The password could not be reset.");

            // For the account's own address the reset succeeds and returns to the login screen.
            Do($"type activity_reset_password_email_text {email}", "click activity_reset_password_button");
            Until("TOAST: A new password has been sent to your e-mail address.");
            Assert.StartsWith("== LoginActivity", Until("== LoginActivity"));
        }
    }
}
