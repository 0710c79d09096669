/*
 * Tests the client repositories and the settings controller against FakeProxies. FakeProxies
 * records each DTO sent in Sent, answers with the Status set on it, and serves ServerDevices and
 * ServerObservations on restore. xUnit builds a new instance for each test, so each test gets its
 * own proxies and a user with a random email. The tests cover when the device cache changes and
 * notifies, how models map to DTOs, which observations a report sends, the settings password
 * rules, and restoring observations when the server can't be reached.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ClientApplication.Controller.Persistence.ServerConnector;
using ClientApplication.Controller.Persistence.Storage;
using ClientApplication.Controller.UserSettings;
using ClientApplication.Model.Common;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.Location;
using ClientApplication.Model.User;
using Shared.Dto.Common;
using Shared.Dto.Device;
using Shared.Dto.Locator;
using Shared.Dto.User;
using Xunit;

namespace Tests.ClientApplication
{
    public class RepositoryTests
    {
        private static readonly BluetoothIdentifier Keys = BluetoothIdentifier.CreateFromHexString("01:02:03:04:05:06");
        /// <summary>
        /// Shared by all repositories of one test, so indexes into Sent count from this test's
        /// first send.
        /// </summary>
        private readonly FakeProxies proxies = new FakeProxies();
        private readonly User user = new User { Email = Guid.NewGuid().ToString("N") + "@example.org", Password = "12345678" };

        [Fact]
        public async Task DeviceCommandsChangeTheCacheOnlyOnSuccessAndSendOneChange()
        {
            var repository = new DeviceRepository(new LocalStorageManager(), proxies);
            int changes = 0;
            repository.ModelChanged += () => changes++;

            // With a failing status the add returns that status and the cache stays empty.
            proxies.Status = ServerResponseStatus.UnprocessableEntity;
            Assert.Equal(ServerResponseStatus.UnprocessableEntity,
                await repository.AddModel(new Device { Name = "Keys", BluetoothIdentifier = Keys, BluetoothRange = BluetoothRange.OverHundredMeters }));
            Assert.Empty(repository.GetModels());

            proxies.Status = ServerResponseStatus.Successful;
            await repository.AddModel(new Device { Name = "Keys", BluetoothIdentifier = Keys, BluetoothRange = BluetoothRange.OverHundredMeters });
            // The model's BluetoothRange reaches the DTO as the matching BluetoothRangeDto.
            Assert.Equal(BluetoothRangeDto.OverHundredMeters, ((DeviceDto)proxies.Sent.Last()).BluetoothRange);

            // Updates a copy of the held device with only the status changed. The DTO sent carries
            // the status and a null Name, so a status-only change sends no name.
            await repository.UpdateModel(Keys, new Device(repository.GetModelById(Keys)) { DeviceStatus = DeviceStatus.Searched });
            var toggle = (DeviceDto)proxies.Sent.Last();
            Assert.Equal(DeviceStatusDto.Searched, toggle.DeviceStatus);
            Assert.Null(toggle.Name);

            // When the name and status both change, the name is sent and the held device takes the
            // new status.
            await repository.UpdateModel(Keys, new Device(repository.GetModelById(Keys)) { Name = "Wallet", DeviceStatus = DeviceStatus.NotSearched });
            Assert.Equal("Wallet", ((DeviceDto)proxies.Sent.Last()).Name);
            Assert.Equal(DeviceStatus.NotSearched, repository.GetModelById(Keys).DeviceStatus);

            proxies.Status = ServerResponseStatus.BadRequest;
            // The delete fails with BadRequest, so the device stays.
            await repository.DeleteModel(Keys);
            Assert.Single(repository.GetModels());
            // Three notifications come from the successful add and the two updates; the failed add
            // and the failed delete raise none.
            Assert.Equal(3, changes);

            // Here proxies fills both proxy roles. Deleting an observation by id throws
            // InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => new ObservationRepository(new LocalStorageManager(), proxies, proxies).DeleteModel("x"));
        }

        [Fact]
        public async Task RestoredDevicesMapTheServerValues()
        {
            // Added before the repository is built, so RestoreModel finds it on the server side.
            proxies.ServerDevices.Add(new DeviceDto
            {
                Name = "Keys",
                BluetoothIdentifier = new BluetoothIdentifierDto { Identifier = Keys.Identifier },
                BluetoothRange = BluetoothRangeDto.FiftyToHundredMeters,
                DeviceStatus = DeviceStatusDto.Searched
            });
            var repository = new DeviceRepository(new LocalStorageManager(), proxies);

            await repository.RestoreModel(user);

            var device = repository.GetModelById(Keys);
            // The DTO enums map back to the model enums of the same name.
            Assert.Equal(BluetoothRange.FiftyToHundredMeters, device.BluetoothRange);
            Assert.Equal(DeviceStatus.Searched, device.DeviceStatus);
        }

        [Fact]
        public async Task ReportsSendOnlyTheNewObservationsGroupedByPlaceAndTime()
        {
            var repository = new ReportObservationRepository(new LocalStorageManager(), proxies);
            var time = new DateTime(2026, 5, 1, 12, 0, 0);
            var place = new GeoLocation { Latitude = 48.1, Longitude = 11.5 };
            // Every observation here shares one place; only the identifier and the time vary.
            Observation Seen(string id, DateTime at) =>
                new Observation { BluetoothIdentifier = BluetoothIdentifier.CreateFromHexString(id), Location = place, Time = at };

            // Two identifiers at the same place and time travel as one ObservationDto holding both
            // identifiers.
            await repository.AddListOfModels(new[] { Seen("01:02:03:04:05:06", time), Seen("0a:0b:0c:0d:0e:0f", time) });
            // Keys again but a minute later counts as new and is sent on its own.
            await repository.AddListOfModels(new[] { Seen("01:02:03:04:05:06", time.AddMinutes(1)) });

            var first = (ObservationCollectionDto)proxies.Sent[0];
            var second = (ObservationCollectionDto)proxies.Sent[1];
            // Each report carries the app secret, the same value the server test accepts.
            Assert.Equal("YOUR_APP_SECRET", first.AppSecret);
            Assert.Equal(2, first.Observations.Single().BluetoothIdentifiers.Count());
            Assert.Equal(time.AddMinutes(1), second.Observations.Single().Time);
            Assert.Single(second.Observations.Single().BluetoothIdentifiers);

            // A list whose first observation is held already still keeps the ones after it.
            await repository.AddListOfModels(new[] { Seen("01:02:03:04:05:06", time), Seen("0a:0b:0c:0d:0e:0f", time.AddMinutes(2)) });
            // The total is 2 + 1 + 1 = 4, because only the second entry of the last list was
            // added.
            Assert.Equal(4, repository.GetModels().Count());
        }

        [Fact]
        public async Task SettingsTakePasswordsOfEightCharacters()
        {
            var users = new UserRepository(new LocalStorageManager(), proxies);
            users.SetLoggedInUser(user);
            var controller = new UserSettingsController(users,
                new DeviceRepository(new LocalStorageManager(), proxies),
                new ObservationRepository(new LocalStorageManager(), proxies, proxies));

            // The old password comes first, then the new one; the UserDto sent carries the new
            // password.
            Assert.True(await controller.ChangePassword("12345678", "abcdefgh"));
            Assert.Equal("abcdefgh", ((UserDto)proxies.Sent.Last()).Password);
            // Assert.Throws, not ThrowsAsync, is used because the too-short new password throws
            // from the call itself. The discard only drops the returned task.
            Assert.Throws<ArgumentException>(() => { _ = controller.ChangePassword("abcdefgh", "1234567"); });
            // The controller now checks against abcdefgh, so the old password is refused with
            // UnauthorizedAccessException.
            Assert.Throws<UnauthorizedAccessException>(() => { _ = controller.ChangeEmail("new@example.org", "12345678"); });

            Assert.True(await controller.ChangeEmail("new@example.org", "abcdefgh"));
            // The new email ends up on the logged-in user held by the repository.
            Assert.Equal("new@example.org", users.GetUser().Email);
        }

        [Fact]
        public async Task RestoreFallsBackToWhatTheLastSuccessfulRestoreStored()
        {
            proxies.ServerObservations.Add(new ObservationDto
            {
                BluetoothIdentifiers = new[] { new BluetoothIdentifierDto { Identifier = Keys.Identifier } },
                Location = new LocationDto { Latitude = 48.1, Longitude = 11.5 },
                Time = new DateTime(2026, 5, 1, 10, 0, 0, DateTimeKind.Utc)
            });
            var online = new ObservationRepository(new LocalStorageManager(), proxies, proxies);
            // Both repositories use proxies as push handler; only their server proxy differs, and
            // the offline one answers with TimeOut.
            var offline = new ObservationRepository(new LocalStorageManager(), proxies, new FakeProxies { Status = ServerResponseStatus.TimeOut });

            await offline.RestoreModel(user);
            // Nothing has been stored by an earlier restore, so the failing restore yields
            // nothing.
            Assert.Empty(offline.GetModels());

            await online.RestoreModel(user);
            await offline.RestoreModel(user);

            // The offline restore now returns what the online one stored, even though each
            // repository has its own LocalStorageManager.
            Assert.Equal(online.GetModels().Single(), offline.GetModels().Single());
        }
    }
}
