using System;
using System.IO;
using System.Linq;
using System.Threading;
using AndroidApplication;
using AndroidStandIn;
using Shared.Dto.Common;
using Shared.Dto.Device;
using Shared.Dto.Locator;
using Shared.Dto.User;
using Tests.Server;
using Xunit;

namespace Tests.Android
{
    /// <summary>
    /// A test of the app on the phone of the Android stand-in, against the replacement server.
    /// </summary>
    [Collection("server")]
    public abstract class PhoneTest
    {
        protected readonly ServerFixture server;
        protected readonly Phone phone;

        protected PhoneTest(ServerFixture server, bool start = true)
        {
            this.server = server;
            phone = new Phone(typeof(MainApplication).Assembly, Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N")), _ => { });
            if (start)
            {
                phone.Start();
            }
        }

        /// <summary>
        /// Runs the commands as typed into the phone; each must be possible. Answers with the
        /// last screen.
        /// </summary>
        protected string Do(params string[] commands)
        {
            string screen = null;
            foreach (var command in commands)
            {
                screen = phone.Execute(command);
                Assert.False(screen.StartsWith("cannot "), screen);
            }
            return screen;
        }

        /// <summary>
        /// Waits up to ten seconds, or as long as given, for the text on the screen or among the
        /// toasts and notifications, and answers with the screen.
        /// </summary>
        protected string Until(string text, int seconds = 10)
        {
            for (int i = 0; i < seconds * 10; i++)
            {
                string screen = phone.Screen();
                if (screen.Contains(text) || Saw(text))
                {
                    return screen;
                }
                Thread.Sleep(100);
            }
            throw new Xunit.Sdk.XunitException($"never shown: {text}\n{phone.Screen()}\n{string.Join("\n", phone.Events)}");
        }

        protected bool Saw(string text)
        {
            lock (phone.Events)
            {
                return phone.Events.Any(line => line.Contains(text));
            }
        }

        /// <summary>
        /// An account made on the server directly, with its devices (identifier, name); its token
        /// is kept for AddDevice.
        /// </summary>
        protected string Account(string password, params (string Id, string Name)[] devices)
        {
            string email = ServerFixture.NewEmail();
            ServerFixture.Post("api/user/register", new UserDto { Email = email, Password = password });
            token = ServerFixture.Post("api/user/login", new UserDto { Email = email, Password = password });
            foreach (var device in devices)
            {
                AddDevice(device.Id, device.Name);
            }
            return email;
        }

        private string token;

        /// <summary>
        /// Reports observations (identifier, latitude, longitude, time) as a phone does.
        /// </summary>
        protected static void Report(params (string Id, double Latitude, double Longitude, DateTime Time)[] observations) =>
            ServerFixture.Post("api/locator/report", new ObservationCollectionDto
            {
                AppSecret = "YOUR_APP_SECRET",
                Observations = observations.Select(seen => new ObservationDto
                {
                    BluetoothIdentifiers = new[] { new BluetoothIdentifierDto { Identifier = Bytes(seen.Id) } },
                    Location = new LocationDto { Latitude = seen.Latitude, Longitude = seen.Longitude },
                    Time = seen.Time.ToUniversalTime()
                }).ToList()
            });

        protected void DeleteDevice(string id) =>
            ServerFixture.Post("api/device/delete", new DeviceDto { BluetoothIdentifier = new BluetoothIdentifierDto { Identifier = Bytes(id) } }, token);

        private static byte[] Bytes(string id) => id.Split(':').Select(part => Convert.ToByte(part, 16)).ToArray();

        protected static string NewId() => string.Join(":", ServerFixture.NewIdentifier().Select(part => part.ToString("x2")));

        protected void AddDevice(string id, string name) => ServerFixture.Post("api/device/register", new DeviceDto
        {
            Name = name,
            BluetoothIdentifier = new BluetoothIdentifierDto { Identifier = Bytes(id) },
            BluetoothRange = BluetoothRangeDto.TenToThirtyMeters
        }, token);

        protected string LogIn(string email, string password)
        {
            Do($"type activity_login_email_text {email}", $"type activity_login_password_text {password}", "click activity_login_login_button");
            return Until("== NavigationActivity");
        }
    }
}
