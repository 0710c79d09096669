/*
 * Drives the app's device screens through text commands, against the server. Each test makes a
 * fresh account on the server with the PhoneTest helpers, logs in on the phone and checks the
 * screen text, which lists widgets by id, type, quoted text and state. The tests cover sorting,
 * search and refresh; adding a paired device or this phone; renaming and deleting; the searched
 * toggle; the tab back stack; and what logout clears. Do returns the screen right after its
 * commands, so results that depend on the server are awaited with Until, which polls. Some
 * assertions read the app's local repositories through MainApplication.DIContainer.
 */
using System.Linq;
using System.Net.NetworkInformation;
using AndroidApplication;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.User;
using Tests.Server;
using Unity;
using Xunit;

namespace Tests.Android
{
    /// <summary>
    /// xUnit builds a new instance for every test, and the base constructor starts a phone with its
    /// own temporary directory, so no test sees another's app data.
    /// </summary>
    public class DeviceTests : PhoneTest
    {
        public DeviceTests(ServerFixture server) : base(server)
        {
        }

        [Fact]
        public void OverviewIsSortedByNameSearchedAndRefreshed()
        {
            string alpha = NewId();
            // Zeta is registered before Alpha, so Alpha showing first proves the order comes from
            // the names and not from registration.
            LogIn(Account("12345678", (NewId(), "Zeta"), (alpha, "Alpha")), "12345678");

            // "row 1" appears only once both devices have been rendered.
            string screen = Until("row 1");
            Assert.True(screen.IndexOf("\"Alpha\"") < screen.IndexOf("\"Zeta\""));
            // The newline and eight-space indent tie this deviceId to the deviceStatus of the same
            // row; a freshly registered device shows "found".
            Assert.Contains($"deviceId TextView \"{alpha}\"\n        deviceStatus TextView \"found\"", screen);

            // The lowercase query "ze" still matches "Zeta", and the list shrinks to that single
            // row.
            screen = Do("search ze");
            Assert.Contains("deviceList ListView 1 rows", screen);
            Assert.Contains("\"Zeta\"", screen);

            // Beta is registered on the server behind the app's back, so it can only appear after
            // the pull-to-refresh below.
            AddDevice(NewId(), "Beta");
            Do("refresh device_refreshLayout");
            Until("\"Beta\"");
        }

        [Fact]
        public void AddsAPairedDeviceOrThisPhone()
        {
            string headphones = NewId();
            LogIn(Account("12345678", (NewId(), "Keys")), "12345678");
            // Opens the add dialog with one paired phone device available, then confirms with the
            // name still empty.
            Do($"bluetooth paired {headphones} Headphones", "menu addDevice", "dialog positive");
            // The dialog stays open and marks the empty field; phone.Screen reads the screen
            // without running a command.
            Assert.Contains("deviceNameInput EditText \"\" hint: Name error: Please enter a name.", phone.Screen());
            // The account already holds "Keys", so that name collides.
            Assert.Contains("error: This name is already used.", Do("type deviceNameInput Keys", "dialog positive"));

            // Spinner index 4 is expected to store BluetoothRange.OverHundredMeters, which the
            // assertion below checks in the local repository.
            Do("type deviceNameInput Headphones", "item deviceRangeSpinner 4", "dialog positive");
            Until($"deviceId TextView \"{headphones}\"");
            Assert.Equal(BluetoothRange.OverHundredMeters, MainApplication.DIContainer.Resolve<IDeviceRepository>().GetModels().Single(device => device.Name == "Headphones").BluetoothRange);

            // Headphones is now registered, so no paired device is left; confirming with a name
            // only raises a toast.
            Assert.Contains("TextView \"No paired device left\"", Do("menu addDevice", "type deviceNameInput Tag", "dialog positive"));
            Until("TOAST: Please choose a paired device.");

            // The link span leaves the app for the system screen. The Bike device paired there
            // then shows in the dialog after "back".
            Assert.StartsWith("== SystemScreen", Do("span deviceLinkBluetoothSettings"));
            Assert.Contains("TextView \"Bike\"", Do($"bluetooth paired {NewId()} Bike", "back"));

            // Computes this phone's address from the host's wlan0 interface as two-digit lowercase
            // hex joined by colons, the same format NewId produces (bytes 0x0A, 0x1B give
            // "0a:1b"). Single throws if the host has no interface named wlan0.
            string address = string.Join(":", NetworkInterface.GetAllNetworkInterfaces().Single(nic => nic.Name == "wlan0")
                .GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("x2")));
            // deviceOwnSmartphone registers the phone itself, under the wlan0 address computed
            // above.
            Do("click deviceOwnSmartphone", "type deviceNameInput Phone", "dialog positive");
            Until($"deviceId TextView \"{address}\"");

            // The device chosen before a visit to the Bluetooth settings is the one registered.
            string speaker = NewId();
            Do($"bluetooth paired {speaker} Speaker", "menu addDevice", "item deviceChoosePairedDevice 1", "type deviceNameInput Speaker",
                "span deviceLinkBluetoothSettings", "back", "dialog positive");
            // Waiting for the speaker's identifier proves the earlier selection survived the round
            // trip.
            Until($"deviceId TextView \"{speaker}\"");
        }

        [Fact]
        public void DetailRenamesAndDeletesAfterConfirmation()
        {
            LogIn(Account("12345678", (NewId(), "Keys"), (NewId(), "Wallet")), "12345678");
            // Waits for both devices; sorted by name, row 0 is Keys.
            Until("row 1");

            // Typing with no text clears the name field, so confirming shows the empty-name error.
            Assert.Contains("textInput_name EditText \"\" hint: Name error: Please enter a name.", Do("click deviceList 0", "type textInput_name", "dialog positive"));
            // Wallet is the other device's name, so it collides.
            Assert.Contains("error: This name is already used.", Do("type textInput_name Wallet", "dialog positive"));
            Do("type textInput_name Purse", "dialog positive");
            Until("deviceName TextView \"Purse\"");
            // A successful rename closes the name dialog.
            Assert.DoesNotContain("dialog \"Device name\"", phone.Screen());

            // "Purse" still sorts before "Wallet", so row 0 is the renamed device.
            Do("click deviceList 0", "click deviceDetail_deleteButton");
            // Deleting asks for confirmation first; nothing is removed yet.
            Assert.Contains("dialog \"Delete device\"", phone.Screen());
            Do("dialog positive");
            // Only Wallet remains.
            Until("deviceList ListView 1 rows");
            Assert.DoesNotContain("Purse", phone.Screen());
        }

        [Fact]
        public void SearchedAtOnceAndNotSearchedAfterConfirmation()
        {
            LogIn(Account("12345678", (NewId(), "Keys")), "12345678");
            Until("row 0");

            // Marking as searched takes effect at once, with no dialog. The status text turns to
            // "lost" and the button label flips.
            Do("click btnDeviceStatus 0");
            Until("deviceStatus TextView \"lost\"\n        btnDeviceStatus Button \"Mark not searched\"");
            // The change is also held in the app's local repository, and the account's only device
            // is the one checked.
            Assert.Equal(DeviceStatus.Searched, MainApplication.DIContainer.Resolve<IDeviceRepository>().GetModels().Single().DeviceStatus);

            // Going back to not searched asks for confirmation first.
            Assert.Contains("dialog \"Not searched any more?\"", Do("click btnDeviceStatus 0"));
            Do("dialog positive");
            Until("deviceStatus TextView \"found\"\n        btnDeviceStatus Button \"Mark searched\"");
        }

        [Fact]
        public void TabsSwapAndBackReturnsToThePreviousOne()
        {
            LogIn(Account("12345678"), "12345678");

            // The selected tab label is coloured #ff1e90ff and the others #ff888888. Each tab
            // brings its own menu: filterDevices on the map, addDevice on devices and logout on
            // settings.
            string screen = Do("click mapButton");
            Assert.Contains("menu filterDevices", screen);
            Assert.Contains("map centre", screen);
            Assert.Contains("mapTextView TextView \"Map\" colour #ff1e90ff", screen);
            Assert.Contains("devicesTextView TextView \"Devices\" colour #ff888888", screen);
            Assert.Contains("listView ListView", Do("click listButton"));
            Assert.Contains("menu logout", Do("click settingsButton"));

            // Back walks the tabs in reverse order: settings, then list, then map, then the
            // devices tab, which was the first tab.
            Assert.Contains("listTextView TextView \"List\" colour #ff1e90ff", Do("back"));
            Assert.Contains("map centre", Do("back"));
            Assert.Contains("menu addDevice", Do("back"));
            // One more back leaves the app for the home screen, and the app keeps running in the
            // background.
            Assert.Equal("home screen (the app runs in the background)\n", Do("back"));
        }

        [Fact]
        public void LogoutAfterConfirmationClearsAndStopsTheNotifications()
        {
            LogIn(Account("12345678", (NewId(), "Keys")), "12345678");
            // Turning the switch on starts NotificationsService at once.
            Do("click settingsButton", "click fragment_user_settings_switch_notifications");
            Assert.Contains("NotificationsService", phone.Services.RunningServices.Select(service => service.Name));

            // Logout happens only after confirming the dialog.
            Do("menu logout", "dialog positive");
            Until("== LoginActivity");
            // Logout stops the service and empties the local device and user repositories.
            Assert.DoesNotContain("NotificationsService", phone.Services.RunningServices.Select(service => service.Name));
            Assert.Empty(MainApplication.DIContainer.Resolve<IDeviceRepository>().GetModels());
            Assert.Null(MainApplication.DIContainer.Resolve<IUserRepository>().GetUser());
        }
    }
}
