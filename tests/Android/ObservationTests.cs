/*
 * Tests the observation views: the list, the map markers, lines and range circles, the device and
 * time filters, and pushed updates. The constructor runs before every test. It makes an account
 * with Keys and Bike, reports four observations and logs in, so each test starts on
 * NavigationActivity with the same data. Keys was seen at 49.01,8.4 a minute ago and at 49.02,8.41
 * two hours ago. Bike was seen at 49.01,8.4 two minutes ago and at 0,0 three days ago. The regexes
 * depend on the exact line layout of a list row.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Tests.Server;
using Xunit;

namespace Tests.Android
{
    public class ObservationTests : PhoneTest
    {
        /// <summary>
        /// NewId is static, so these initializers can call it, and they run before the constructor
        /// body uses the ids.
        /// </summary>
        private readonly string keys = NewId();
        private readonly string bike = NewId();
        private readonly string email;

        public ObservationTests(ServerFixture server) : base(server)
        {
            email = Account("12345678", (keys, "Keys"), (bike, "Bike"));
            // Bike's 0,0 point is expected to show as a position without GPS in the list and to be
            // left off the map.
            Report((keys, 49.01, 8.4, DateTime.Now.AddMinutes(-1)), (bike, 49.01, 8.4, DateTime.Now.AddMinutes(-2)),
                (keys, 49.02, 8.41, DateTime.Now.AddHours(-2)), (bike, 0, 0, DateTime.Now.AddDays(-3)));
            LogIn(email, "12345678");
        }

        [Fact]
        public void ListShowsTheNewestFirstAndRefreshes()
        {
            Do("click listButton");
            // "row 3" means all four observations are listed.
            string screen = Until("row 3");
            // Row 0 is the newest observation, Keys a minute ago, with its highlighted circle
            // seven lines above the name. The screen shows the address line break as a literal
            // backslash-n, hence the doubled escaping.
            Assert.Matches(new Regex("row 0\n.*\n.*\n.*circle ImageView background #ff1e90ff\n.*\n.*\n.*\n.*\n"
                + " *deviceName TextView \"Keys\"\n *address TextView \"Latitude: 49.01\\\\nLongitude: 8.4\""), screen);
            // The oldest row is Bike's 0,0 point, which shows the fallback text instead of
            // coordinates.
            Assert.Matches(new Regex("row 3\n(.*\n){7} *deviceName TextView \"Bike\"\n *address TextView \"Position near your phone, but GPS was unavailable.\""), screen);

            // The device is deleted on the server, so it only disappears after the refresh.
            DeleteDevice(bike);
            Do("refresh refreshLayout");
            // Only Keys' two observations remain.
            Until("listView ListView 2 rows");
            Assert.DoesNotContain("\"Bike\"", phone.Screen());
        }

        [Fact]
        public void MapMarksEachDeviceWithItsPointsLineAndRange()
        {
            string screen = Do("click mapButton");
            // Both devices were last seen at 49.01,8.4, so that marker appears twice.
            Assert.Equal(2, Regex.Matches(screen, "marker 49.01,8.4\n").Count);
            // Keys' two points are joined by a line of width 2.
            Assert.Contains("line 49.01,8.4 to 49.02,8.41 width 2", screen);
            Assert.DoesNotContain("point 0,0", screen);
            // Keys has the default range of 10 to 30 meters: about 15 Web Mercator meters at
            // latitude 49.
            var range = Regex.Match(screen, "point 49.01,8.4 size ([0-9.]+) colour #55");
            // The size is parsed with the invariant culture because the screen writes a dot as the
            // decimal separator.
            Assert.InRange(double.Parse(range.Groups[1].Value, CultureInfo.InvariantCulture), 15, 15.6);
        }

        [Fact]
        public void FiltersChooseDevicesAndTimeSpanAndComeBackAfterALogin()
        {
            Do("click listButton");
            string screen = Do("menu filterDevices");
            // The device filter lists the devices by name with their observation counts, and all
            // are checked at first.
            Assert.Contains("row 0 [x]\n      TextView \"Bike (2)\"", screen);
            Assert.Contains("row 1 [x]\n      TextView \"Keys (2)\"", screen);
            // Unchecking row 0 (Bike) leaves Keys' two observations.
            Do("click selectDevicesList 0", "dialog positive");
            Until("listView ListView 2 rows");

            // The count is 1 and not 2 because Bike is filtered out: only Keys' one-minute-old
            // observation falls in the last hour.
            Assert.Contains("TextView \"Last Hour (1)\"", Do("menu filterTimes"));
            Do("click selectTimeIntervalList 0", "dialog positive");
            Until("listView ListView 1 rows");

            // After logging out and in again, the filter is still applied and its row is still
            // checked.
            Do("click settingsButton", "menu logout", "dialog positive");
            Until("== LoginActivity");
            LogIn(email, "12345678");
            Do("click listButton");
            Until("listView ListView 1 rows");
            Assert.Contains("row 0 [x]\n      TextView \"Last Hour (1)\"", Do("menu filterTimes"));

            // Back to the map from the list: the map takes the filter changes again.
            Do("dialog negative", "click mapButton", "click listButton", "back", "menu filterTimes", "click selectTimeIntervalList 1", "dialog positive");
            Until("line 49.01,8.4 to 49.02,8.41");
        }

        [Fact]
        public void PushedObservationsReachMapAndList()
        {
            Do("click mapButton");
            // Reported while the map is open: the new marker arrives without any refresh command.
            Report((bike, 48.5, 9.5, DateTime.Now));
            Until("marker 48.5,9.5");

            Do("click listButton");
            Report((keys, 47.5, 9.25, DateTime.Now));
            Until("Latitude: 47.5\\nLongitude: 9.25");
        }
    }
}
