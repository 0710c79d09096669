/*
 * Prepares the phone before starting it. The constructor registers Keys on the server and places
 * Keys and an unregistered device near the phone, and only then starts it, so the first scan
 * already finds them. The test waits up to 65 seconds to cover the minute until the next scan,
 * whose position comes from the GPS value set after login.
 */
using Tests.Server;
using Xunit;

namespace Tests.Android
{
    public class ScanningTests : PhoneTest
    {
        private readonly string keys = NewId();
        private readonly string email;

        /// <summary>
        /// start: false keeps the phone stopped so the Bluetooth surroundings can be set first.
        /// </summary>
        public ScanningTests(ServerFixture server) : base(server, start: false)
        {
            email = Account("12345678", (keys, "Keys"));
            Do($"bluetooth nearby {keys} Keys", $"bluetooth nearby {NewId()} Unknown");
            phone.Start();
        }

        [Fact]
        public void NearbyDevicesAreReportedAtOnceAndEachMinuteAndASearchedOneIsNotified()
        {
            // The first scan, at the start, has no position; the next one, a minute later, has.
            LogIn(email, "12345678");
            // Marks Keys as searched, turns notifications on and gives the phone a GPS position,
            // all after the first scan.
            Do("click btnDeviceStatus 0", "click settingsButton", "click fragment_user_settings_switch_notifications", "gps 49.25 8.75");
            // No notification may come before the next scan.
            Assert.False(Saw("NOTIFICATION"));

            Until($"NOTIFICATION 1: Device Finder: One of your searched devices is near you.\nName: Keys\nIdentifier: {keys}", 65);
            Do("click listButton");
            // Keys is expected twice: once from the scan without a position and once with the GPS
            // position.
            string screen = Until("listView ListView 2 rows");
            Assert.Contains("address TextView \"Latitude: 49.25\\nLongitude: 8.75\"", screen);
            Assert.Contains("address TextView \"Position near your phone, but GPS was unavailable.\"", screen);
        }
    }
}
