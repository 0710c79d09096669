/*
 * Runs the client's controllers and repositories, resolved from the app's Unity container, against
 * the server that ServerFixture starts for the "server" collection. The first test walks a whole
 * account: register, log in, add a device, report sightings until the server pushes them back,
 * rename and mark the device, and log in again to restore. It then deletes the device, changes
 * email and password, and deletes the account. The second test checks the server's answers for
 * duplicates, a replaced token, devices of other users, the app secret and logout. Fresh emails
 * and identifiers keep tests apart on the shared server.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClientApplication;
using ClientApplication.Controller.Devices;
using ClientApplication.Controller.Login;
using ClientApplication.Controller.Persistence.ServerConnector;
using ClientApplication.Controller.UserSettings;
using ClientApplication.Model.Common;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.Location;
using ClientApplication.Model.User;
using Shared.Dto.Common;
using Shared.Dto.Locator;
using Unity;
using Xunit;

namespace Tests.Server
{
    /// <summary>
    /// Shares one ServerFixture, so the server is started once for the collection and its tests
    /// don't run in parallel with each other.
    /// </summary>
    [Collection("server")]
    public class ClientAgainstServerTests
    {
        private readonly IUnityContainer container;

        public ClientAgainstServerTests()
        {
            // A container is created and built for each test instance, and Get resolves from the
            // one built here.
            DependencyInjection.CreateContainer();
            DependencyInjection.BuildContainer();
            container = DependencyInjection.Container;
        }

        private T Get<T>() => container.Resolve<T>();

        private static Observation Seen(BluetoothIdentifier id) => new Observation
        {
            BluetoothIdentifier = id,
            Location = new GeoLocation { Latitude = 48.137, Longitude = 11.575 },
            Time = DateTime.Now
        };

        [Fact]
        public async Task AccountDevicesAndObservationsGoThroughTheServer()
        {
            string email = ServerFixture.NewEmail();
            var keys = new BluetoothIdentifier { Identifier = ServerFixture.NewIdentifier() };
            var login = Get<ILoginController>();
            var devices = Get<IDevicesController>();
            var observations = Get<IObservationRepository>();

            // The device is registered after login, so it belongs to this account.
            Assert.True(await login.RegisterUser(email, "12345678"));
            Assert.Equal(ServerResponseStatus.Successful, (await login.LoginUser(email, "12345678")).Status);
            Assert.True(await devices.RegisterDevice("Keys", keys, BluetoothRange.OverHundredMeters));

            // Reported without a token, as every phone reports; the server pushes what it kept.
            for (int i = 0; i < 20 && !observations.GetModels().Any(); i++)
            {
                // Reports up to 20 times, half a second apart (about ten seconds), until the
                // server's push adds an observation to the observation repository. Each report
                // must be accepted.
                Assert.Equal(ServerResponseStatus.Successful, await Get<IReportObservationRepository>().AddModel(Seen(keys)));
                await Task.Delay(500);
            }
            // The pushed observation names the registered device.
            Assert.Equal(keys, observations.GetModels().First().BluetoothIdentifier);

            Assert.True(await devices.ChangeDeviceName(keys, "Wallet"));
            Assert.True(await devices.MarkDeviceAsSearched(keys));
            // Cleared so the next login has to bring the observations back from the server.
            observations.ClearRepository();
            Assert.Equal(ServerResponseStatus.Successful, (await login.LoginUser(email, "12345678")).Status);
            // The login restores devices too: the name, status and range set earlier come back
            // from the server.
            var restored = Get<IDeviceRepository>().GetModelById(keys);
            Assert.Equal(("Wallet", DeviceStatus.Searched, BluetoothRange.OverHundredMeters), (restored.Name, restored.DeviceStatus, restored.BluetoothRange));
            Assert.Equal(keys, observations.GetModels().First().BluetoothIdentifier);
            Assert.Equal(48.137, observations.GetModels().First().Location.Latitude);

            Assert.True(await devices.DeleteDevice(keys));
            // Asked straight from the server rather than the cache, the device list is empty after
            // the delete.
            Assert.Empty((await Get<IDeviceRepository>().GetModelsFromServerAsync()).Result);

            var settings = Get<IUserSettingsController>();
            string newEmail = ServerFixture.NewEmail();
            Assert.True(await settings.ChangeEmail(newEmail, "12345678"));
            Assert.True(await settings.ChangePassword("12345678", "abcdefgh"));
            // After the changes the old email and password are refused, and the new pair logs in.
            Assert.Equal(ServerResponseStatus.Unauthorized, (await login.LoginUser(email, "12345678")).Status);
            Assert.Equal(ServerResponseStatus.Successful, (await login.LoginUser(newEmail, "abcdefgh")).Status);

            Assert.True(await settings.DeleteUserAccount());
            // Once the account is deleted, its own credentials fail.
            Assert.Equal(ServerResponseStatus.Unauthorized, (await login.LoginUser(newEmail, "abcdefgh")).Status);
        }

        [Fact]
        public async Task StatusesTokensAndTheAppSecretAreTheServersRules()
        {
            string email = ServerFixture.NewEmail();
            var keys = new BluetoothIdentifier { Identifier = ServerFixture.NewIdentifier() };
            var login = Get<ILoginController>();
            var users = Get<IUserRemoteProxy>();
            var devices = Get<IDevicesController>();

            Assert.True(await login.RegisterUser(email, "12345678"));
            // The email is already taken, so adding a user with it is refused with
            // UnprocessableEntity.
            Assert.Equal(ServerResponseStatus.UnprocessableEntity, await Get<IUserRepository>().AddModel(new User { Email = email, Password = "x" }));
            // Resetting the password of an email with no account gives Unauthorized.
            Assert.Equal(ServerResponseStatus.Unauthorized, (await login.ResetPassword(ServerFixture.NewEmail())).Status);

            await login.LoginUser(email, "12345678");
            Assert.True(await devices.RegisterDevice("Keys", keys));
            // A second registration of the same identifier fails.
            Assert.False(await devices.RegisterDevice("Keys again", keys));

            // A failed login replaces the token, so the session's calls are refused.
            Assert.Equal(ServerResponseStatus.Unauthorized, (await login.LoginUser(email, "wrong password")).Status);
            Assert.Equal(ServerResponseStatus.Unauthorized, (await Get<IDeviceRemoteProxy>().RetrieveDevices()).Status);

            await login.LoginUser(email, "12345678");
            var other = new BluetoothIdentifier { Identifier = ServerFixture.NewIdentifier() };
            // Renaming an identifier that this account never registered gives BadRequest.
            Assert.Equal(ServerResponseStatus.BadRequest, (await Get<IDeviceRemoteProxy>().ChangeDeviceName(new Shared.Dto.Device.DeviceDto
            {
                Name = "Not mine",
                BluetoothIdentifier = new BluetoothIdentifierDto { Identifier = other.Identifier }
            })).Status);

            var report = new ObservationCollectionDto
            {
                AppSecret = "another secret",
                Observations = new[] { new ObservationDto { BluetoothIdentifiers = new[] { new BluetoothIdentifierDto { Identifier = keys.Identifier } }, Location = new LocationDto(), Time = DateTime.UtcNow } }
            };
            var locator = Get<ILocatorRemoteProxy>();
            // A report with a different app secret is refused as Unauthorized.
            Assert.Equal(ServerResponseStatus.Unauthorized, (await locator.ReportLocations(report)).Status);
            report.AppSecret = "YOUR_APP_SECRET";
            // One sighting naming both this account's device and an unregistered one is accepted.
            // RetrieveLocations then returns a single entry for this account.
            report.Observations.Single().BluetoothIdentifiers = new[] { new BluetoothIdentifierDto { Identifier = keys.Identifier }, new BluetoothIdentifierDto { Identifier = other.Identifier } };
            Assert.Equal(ServerResponseStatus.Successful, (await locator.ReportLocations(report)).Status);
            Assert.Single((await locator.RetrieveLocations()).Result);

            // LogoutUser is reached through the concrete proxy type; after it, RetrieveLocations
            // is refused.
            Assert.Equal(ServerResponseStatus.Successful, (await ((UserServerControllerRemoteProxy)users).LogoutUser()).Status);
            Assert.Equal(ServerResponseStatus.Unauthorized, (await locator.RetrieveLocations()).Status);
        }
    }
}
