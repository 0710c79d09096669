/*
 * Tests client controllers directly on FakeProxies, with no phone or server: DevicesController
 * over a DeviceRepository, and LoginController over user, device and observation repositories.
 * Invalid arguments and states throw synchronously when the method is called, so they are checked
 * with Assert.Throws on a discarded call instead of an await. The number of entries in
 * proxies.Sent shows whether a call reached the remote side, and proxies.Status sets the answer to
 * the next call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ClientApplication.Controller.Devices;
using ClientApplication.Controller.Login;
using ClientApplication.Controller.Persistence.ServerConnector;
using ClientApplication.Controller.Persistence.Storage;
using ClientApplication.Model.Common;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.Location;
using ClientApplication.Model.User;
using Xunit;

namespace Tests.ClientApplication
{
    public class ControllerTests
    {
        private static readonly BluetoothIdentifier Keys = BluetoothIdentifier.CreateFromHexString("01:02:03:04:05:06");
        /// <summary>
        /// A new instance per test gives each test its own fake, with Sent empty and Status at
        /// Successful.
        /// </summary>
        private readonly FakeProxies proxies = new FakeProxies();

        [Fact]
        public async Task DeviceChangesNeedAHeldDeviceAndSkipWhatIsAlreadySo()
        {
            var controller = new DevicesController(new DeviceRepository(new LocalStorageManager(), proxies));

            // A blank name is rejected, and renaming or searching a device that was never
            // registered throws.
            Assert.Throws<ArgumentException>(() => { _ = controller.RegisterDevice(" ", Keys); });
            Assert.Throws<InvalidOperationException>(() => { _ = controller.ChangeDeviceName(Keys, "Wallet"); });
            Assert.Throws<InvalidOperationException>(() => { _ = controller.MarkDeviceAsSearched(Keys); });

            Assert.True(await controller.RegisterDevice("Keys", Keys));
            // Renaming to the current name and marking a device that is not searched as not
            // searched are both expected to succeed without sending anything.
            int sent = proxies.Sent.Count;
            Assert.True(await controller.ChangeDeviceName(Keys, "Keys"));
            Assert.True(await controller.MarkDeviceAsNotSearched(Keys));
            Assert.Equal(sent, proxies.Sent.Count);

            // Once the fake answers BadRequest, the controller reports failure as false instead of
            // throwing.
            proxies.Status = ServerResponseStatus.BadRequest;
            Assert.False(await controller.MarkDeviceAsSearched(Keys));
        }

        [Fact]
        public async Task FailedLoginLeavesNoUserAndNothingHeld()
        {
            var users = new UserRepository(new LocalStorageManager(), proxies);
            var devices = new DeviceRepository(new LocalStorageManager(), proxies);
            // Fills the device repository and sets a logged-in user, so the test can show that a
            // failed login clears both.
            await devices.AddModel(new Device { Name = "Keys", BluetoothIdentifier = Keys });
            users.SetLoggedInUser(new User { Email = "old@example.org" });
            var controller = new LoginController(proxies, users, devices, new ObservationRepository(new LocalStorageManager(), proxies, proxies));

            proxies.Status = ServerResponseStatus.Unauthorized;
            // The server's Unauthorized status is passed through in the result.
            Assert.Equal(ServerResponseStatus.Unauthorized, (await controller.LoginUser("anna@example.org", "12345678")).Status);

            Assert.Null(users.GetUser());
            Assert.Empty(devices.GetModels());
            // An empty password throws before any request is made.
            Assert.Throws<ArgumentException>(() => { _ = controller.LoginUser("anna@example.org", ""); });
        }
    }
}
