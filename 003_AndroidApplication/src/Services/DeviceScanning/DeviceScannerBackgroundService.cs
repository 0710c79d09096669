/*
 * Runs a bound Android service that scans for Bluetooth devices once a minute on a timer thread.
 * It stamps each found device with the scan's UTC time and current location and hands the batch to
 * the observation repository. Each found identifier is also looked up in the device repository. A
 * device whose status is Searched raises a push notification, if the user has turned notifications
 * on in shared preferences. OnCreate must run before OnBind, because it sets up the location
 * listener, repositories, observation buffer and notification channel that every tick relies on.
 */
using Android.Bluetooth;
using System;
using System.Collections.Generic;
using System.Threading;
using Android.OS;
using Android.Content;
using Android.App;
using Unity;
using AndroidApplication.Services.Bluetooth;
using ClientApplication.Model.Location;
using ClientApplication.Model.Devcice;
using AndroidApplication.View.Login;
using System.Threading.Tasks;
using System.Linq;
using ClientApplication.Model.Common;
using static Android.App.PendingIntent;
using Android.Support.V4.App;

namespace AndroidApplication.Services.DeviceScanning {

    [Service]
    public class DeviceScannerBackgroundService : Service , IDeviceScannerBackgroundService {

        /// <summary>
        /// Interval between scans: hours 0, minutes 1, seconds 0, so one scan per minute.
        /// </summary>
        private readonly TimeSpan _timerTickTime = new TimeSpan(0, 1, 0);
        /// <summary>
        /// Running id shared by pending-intent request codes and notification ids. Each
        /// notification takes two consecutive values, so ids don't repeat while this instance
        /// lives.
        /// </summary>
        private int _nextId;

        private ILocationProvider _locationListener;
        private IBluetoothService _bluetoothService;
        private IBinder _binder;
        private Timer _timer;

        private IDeviceRepository _deviceRepository;
        private IReportObservationRepository _observationRepository;

        /// <summary>
        /// Time and place of the current scan. They are set at the start of each tick and copied
        /// into every observation built from that scan.
        /// </summary>
        private GeoLocation _locationOfScanning;
        private DateTime _timeOfScanning;

        /// <summary>
        /// Buffer for observations from the latest scan; CollectObservations empties it.
        /// </summary>
        private ICollection<Observation> _currentObservations;

        /// <summary>
        /// Copies the buffer before clearing it, so the returned sequence stays filled after the
        /// clear and each observation is handed out once.
        /// </summary>
        public IEnumerable<Observation> CollectObservations() {
            IEnumerable<Observation> result = new List<Observation>(_currentObservations);
            _currentObservations.Clear();
            return result;
        }

        public override void OnCreate() {
            base.OnCreate();
            _locationListener = new LocationListener();
            _locationListener.SetLocationManager(GetSystemService(Context.LocationService) as Android.Locations.LocationManager);
            _currentObservations = new List<Observation>();
            _deviceRepository = MainApplication.DIContainer.Resolve<IDeviceRepository>();
            _observationRepository = MainApplication.DIContainer.Resolve<IReportObservationRepository>();

            // On Android 8 and later the channel must exist before ShowPushNotification posts on
            // it.
            CreateNotificationChannel();
        }

        public override IBinder OnBind(Intent intent) {
            // Resolved on bind, before the timer below is created, so the first tick already has a
            // Bluetooth service to call.
            _bluetoothService = MainApplication.DIContainer.Resolve<IBluetoothService>();

            // The timer starts on bind with no delay and repeats every minute; a new timer is
            // created on each bind. The field keeps it from being collected, which would stop it.
            _timer = new Timer((e) => { OnTimerTick(); }, null, TimeSpan.Zero, _timerTickTime);

            // The binder is built around this instance and returned to the binding client.
            _binder = new DeviceScannerBinder(this);
            return _binder;
        }

        private GeoLocation GetLocation() 
        {
            Android.Locations.Location location = null;
            // A location is only requested when fine location permission is granted. Without it,
            // or when no fix comes back, the method returns null.
            if (CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted) {
                location = _locationListener.RequestCurrentLocation();
            }

            if (location == null) {
                return null;
            }

            return new GeoLocation() {
                Latitude = location.Latitude,
                Longitude = location.Longitude
            };
        }

        private DateTime GetTime() {
            return DateTime.UtcNow;
        }

        /// <summary>
        /// Runs on a thread-pool thread once per timer period. It records time and place, blocks
        /// until one scan completes, turns the results into observations and saves them.
        /// </summary>
        private void OnTimerTick() {
            _timeOfScanning = GetTime();
            // Without a position, the coordinates (0, 0) are used, so the scan is still recorded.
            _locationOfScanning = GetLocation() ?? new GeoLocation { Latitude = 0.0, Longitude = 0.0 };
            Task<IEnumerable<BluetoothDevice>> scanTask;

            scanTask = _bluetoothService.StartSingleScanning();

            try {
                // Wait blocks the timer thread. A faulted scan throws here and ends the tick
                // without saving anything.
                scanTask.Wait();
            }
            catch (Exception e) {
                Console.WriteLine($"Error on bluetooth scan. {e.Message}");
                return;
            }

            // With a null result, the ?. operator leaves the count empty in the log line.
            Console.WriteLine($"Timer Tick: Observed {scanTask.Result?.Count()} devices.");

            if (_locationOfScanning != null && scanTask.Result != null) {
                AddToObservations(scanTask.Result);
            }

            // Saves only when the buffer has entries. CollectObservations empties it, so the next
            // tick starts with an empty buffer.
            if (_currentObservations.Count > 0) {
                _observationRepository.AddListOfModels(CollectObservations());
            }
        }

        /// <summary>
        /// Notifies only for known devices marked as Searched; a null lookup is ignored.
        /// </summary>
        private void ShowPushNotificationWhenOwnedDeviceSeen(BluetoothIdentifier bluetoothId)
        {
            Device device = _deviceRepository.GetModelById(bluetoothId);
            if (device != null && device.DeviceStatus == DeviceStatus.Searched)
            {
                ShowPushNotification(device);
            }
        }

        /// <summary>
        /// Builds one observation per found device, all sharing the tick's time and location. Each
        /// identifier is checked for a notification before it is buffered.
        /// </summary>
        private void AddToObservations(IEnumerable<BluetoothDevice> foundDevices)
        {
            foreach (BluetoothDevice foundDevice in foundDevices) {
                // The device's address string is parsed as hex into the identifier that keys the
                // device repository.
                BluetoothIdentifier identifier = BluetoothIdentifier.CreateFromHexString(foundDevice.Address);

                Observation observation = new Observation() {
                    Location = _locationOfScanning,
                    Time = _timeOfScanning,
                    BluetoothIdentifier = identifier
                };

                ShowPushNotificationWhenOwnedDeviceSeen(identifier);

                _currentObservations.Add(observation);
            }

        }

        private void ShowPushNotification(Device foundDevice)
        {
            ISharedPreferences pref = GetSharedPreferences(Resources.GetString(Resource.String.settings_shared_prefs_file_path),
                                                              FileCreationMode.Private);

            // Notifications stay off unless the stored setting is true; a missing key counts as
            // false.
            if (pref.GetBoolean(Resources.GetString(Resource.String.settings_notification_key), false) == false) {
                return;
            }

            var intent = new Intent(this, typeof(LoginActivity));
            // OneShot lets the intent fire once. A fresh request code per notification keeps
            // Android from merging it with earlier pending intents for the same activity.
            var pendingIntent = GetActivity(this, _nextId++, intent, PendingIntentFlags.OneShot);

            var notificationContent = GetString(Resource.String.notification_device_found);
            notificationContent += "Name: " + foundDevice.Name + "\n";
            notificationContent += "Identifier: " + foundDevice.BluetoothIdentifier.ToString();

            var notificationChannelId = Resources.GetString(Resource.String.notification_channel_id);

            var notificationBuilder = new NotificationCompat.Builder(this, notificationChannelId)
                    .SetContentIntent(pendingIntent)
                    .SetAutoCancel(true)
                    .SetContentTitle(GetString(Resource.String.app_name))
                    .SetContentText(notificationContent)
                    .SetDefaults((int)(NotificationDefaults.Sound | NotificationDefaults.Vibrate))
                    .SetStyle(new NotificationCompat.BigTextStyle()
                    .SetBigContentTitle(Resources.GetString(Resource.String.app_name))
                    .BigText(notificationContent))
                    .SetSmallIcon(Resource.Drawable.notificationIcon);

            Notification notification = notificationBuilder.Build();
            NotificationManager notificationManager = this.GetSystemService(NotificationService) as NotificationManager;
            // A second id is taken here. Starting with _nextId at 0, the intent gets request code
            // 0, the notification gets id 1, and _nextId ends at 2.
            notificationManager.Notify(_nextId++, notification);
        }

        /// <summary>
        /// Called from OnCreate to register the channel whose id ShowPushNotification uses.
        /// </summary>
        private void CreateNotificationChannel() {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O) {
                //No notification channels before sdk version 26.
                return;
            }

            var name = Resources.GetString(Resource.String.notification_channel_name);
            var notificationChannelId = Resources.GetString(Resource.String.notification_channel_id);
            var channel = new NotificationChannel(notificationChannelId, name, NotificationImportance.Default);
            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

    }
}
