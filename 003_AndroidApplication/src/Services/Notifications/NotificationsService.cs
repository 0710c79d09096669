/*
 * Runs a started Android service that polls the server every 30 seconds for observations and posts
 * a notification for each one newer than the last one seen. A Handler re-posts the same action
 * while isStarted is true. Each run reloads state from shared preferences and requests the
 * observations, and OnServerResponded handles the reply on a task continuation. The newest
 * observation's unique string, an initialized flag, the notification counter and the account email
 * live in shared preferences, so they survive the service being recreated. The first reply after a
 * fresh start or an account change only records the newest observation and posts nothing.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidApplication.View.Login;
using ClientApplication.Model;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using Android.Support.V4.App;
using ClientApplication.Model.Location;
using ClientApplication.Model.User;
using ClientApplication.Controller.Persistence.ServerConnector;

namespace AndroidApplication.Services.Notifications
{
    [Service]
    class NotificationsService : Service
    {
        /// <summary>
        /// One channel id is used both when creating the channel and when building every
        /// notification.
        /// </summary>
        readonly string CHANNEL_ID = "observationsChannel";

        private static readonly int DELAY_BETWEEN_CHECKS = 30000; // 30 Seconds
        /// <summary>
        /// True from the first start command until OnDestroy. The runnable re-posts itself only
        /// while this is true.
        /// </summary>
        private bool isStarted;
        private Handler handler;
        private Action runnable;
        private IUserRepository userRepository;
        private IObservationRepository observationRepository;
        private IDeviceRepository deviceRepository;

        /// <summary>
        /// Used as both pending-intent request code and notification id. It is persisted, so the
        /// count continues across restarts.
        /// </summary>
        private int counter;
        private bool IsObservationsInitialized;
        /// <summary>
        /// UniqueString of the newest observation seen; an empty string means none yet.
        /// </summary>
        private string lastSeenObservationString;
        /// <summary>
        /// Email of the account the stored state belongs to. A different logged-in email restarts
        /// initialization.
        /// </summary>
        private string notificationEmail;

        public override void OnCreate() {
            base.OnCreate();
            userRepository = MainApplication.DIContainer.Resolve<IUserRepository>();
            observationRepository = MainApplication.DIContainer.Resolve<IObservationRepository>();
            deviceRepository = MainApplication.DIContainer.Resolve<IDeviceRepository>();
            // A Handler built without a looper uses the current thread's looper, here the main
            // thread that runs OnCreate.
            handler = new Handler();
            // The action schedules its next run 30 seconds after it starts the request, whether or
            // not that request has answered yet.
            runnable = new Action(() =>  {
                if (isStarted) {

                    RecoverState();

                    // The reply is handled on a task continuation, not on the handler's thread.
                    observationRepository.GetModelsFromServerAsync().ContinueWith(task => OnServerResponded(task.Result));
                    handler.PostDelayed(runnable, DELAY_BETWEEN_CHECKS);
                }
            });
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) {
            if (!isStarted) {
                // Only the first start command schedules the chain, so exactly one chain of
                // delayed runs exists. The first check comes 30 seconds after the start, not
                // immediately.
                handler.PostDelayed(runnable, DELAY_BETWEEN_CHECKS);
                isStarted = true;
            }

            // NotSticky: if the system kills the process, the service is not recreated until
            // something starts it again.
            return StartCommandResult.NotSticky;
        }

        /// <summary>
        /// Used only as a started service; returning null refuses binding.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnDestroy() {
            // Removing the pending callback and clearing the flag stops the chain. A run already
            // in progress sees the flag false and doesn't re-post.
            handler.RemoveCallbacks(runnable);
            isStarted = false;
            base.OnDestroy();
        }

        private void UpdateLastSeenObservationString(List<Observation> observations) {
            // Sorts newest first in place and keeps the first entry's UniqueString, or an empty
            // string for an empty list.
            observations.Sort((x, y) => { return y.Time.CompareTo(x.Time); });
            lastSeenObservationString = observations.Count > 0 ? observations[0].UniqueString : string.Empty;
        }

        private void OnServerResponded(ResultOrError<IEnumerable<Observation>> resultOrError)
        {
            // A failed reply is dropped and the stored state stays as it was.
            if (resultOrError.Status != ServerResponseStatus.Successful) {
                return;
            }
            
            // Reloaded because the reply arrives after the read in the runnable, and
            // NotificationsServiceTest writes the same preference keys.
            RecoverState();
            
            // Must follow RecoverState so the stored email is compared. It must precede the branch
            // so an account switch takes the initializing path.
            CheckNewAccount();
            
            // On the first reply for an account, only the newest observation is remembered, so
            // older ones don't produce a flood of notifications.
            if (!IsObservationsInitialized) {
                UpdateLastSeenObservationString(resultOrError.Result.ToList());
                IsObservationsInitialized = true;

                counter += 1;
            }
            else {
                List<Observation> observations = resultOrError.Result.ToList();
                observations.Sort((x, y) => { return y.Time.CompareTo(x.Time); });
                
                // Example: with the sorted list [C, B, A] and marker B, the new list is [C]. If
                // the marker is missing or empty, every observation counts as new.
                List<Observation> newObservations = NewObservations(observations);
                
                CreateNotificationChannel();
                // Posted oldest first, so the newest observation ends up as the latest
                // notification.
                for (int i = newObservations.Count - 1; i >= 0; --i) {
                    DisplayNotification(newObservations[i]);
                }
                
                // The newest observation becomes the marker whether or not anything new was found.
                lastSeenObservationString = observations.Count > 0 ? observations[0].UniqueString : string.Empty;
            }
            
            StoreState();
        }

        /// <summary>
        /// Walks a list sorted by descending time and stops at the stored marker. Everything newer
        /// than the marker is returned, newest first.
        /// </summary>
        private List<Observation> NewObservations(List<Observation> observations)
        {
            List<Observation> newObservations = new List<Observation>();

            foreach (Observation o in observations) {
                if (o.UniqueString == lastSeenObservationString) {
                    break;
                }
                newObservations.Add(o);
            }

            return newObservations;
        }

        private void DisplayNotification(Observation observation)
        {
            Intent intent = new Intent(this, typeof(LoginActivity));
            // The counter serves as request code here and as notification id below, then Notify's
            // post-increment advances it once per notification.
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, counter, intent, PendingIntentFlags.OneShot);



            string locationString;
            // Exactly (0, 0) is read as no known position and replaced by fixed text.
            if (observation.Location.Latitude != 0.0 || observation.Location.Longitude != 0.0) {
                locationString = $"Long: {observation.Location.Longitude}, Lat: {observation.Location.Latitude}";
            }
            else {
                locationString = "Position near your phone";
            }

            // The two resource strings are joined into one format string filled with name,
            // identifier, location text and time. Name is read without a null check, so the
            // observed device must be in the device repository.
            string notificationText = string.Format(Resources.GetString(Resource.String.observation_notification_line) +
                            Resources.GetString(Resource.String.observation_notification_description),
                                deviceRepository.GetModelById(observation.BluetoothIdentifier).Name, observation.BluetoothIdentifier.ToString(), locationString, observation.Time.ToString());


            Notification notification = new NotificationCompat.Builder(this, CHANNEL_ID)
                .SetContentIntent(pendingIntent)
                .SetContentTitle(Resources.GetString(Resource.String.app_name))
                .SetContentText(notificationText)
                .SetDefaults((int)(NotificationDefaults.Sound | NotificationDefaults.Vibrate))
                .SetStyle(new NotificationCompat.BigTextStyle()
                .SetBigContentTitle(Resources.GetString(Resource.String.app_name))
                .BigText(notificationText))
                .SetSmallIcon(Resource.Drawable.notificationIcon)
                .SetAutoCancel(true)
                .Build();

            NotificationManager notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
            notificationManager.Notify(counter++, notification);
        }

        private void CreateNotificationChannel()
        {
            
            // Channels exist only from Android 8; earlier versions skip this step.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O) {
                return;
            }

            var name = Resources.GetString(Resource.String.channel_name);
            var description = GetString(Resource.String.channel_description);
            // Recreated before each batch. High importance lets these notifications pop up on
            // screen.
            NotificationChannel channel = new NotificationChannel(CHANNEL_ID, name, NotificationImportance.High) {
                Description = description
            };
            channel.EnableLights(true);
            
            NotificationManager notificationManager = (NotificationManager) GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        /// <summary>
        /// On a first run the defaults apply: not initialized, empty marker, counter 0 and empty
        /// email.
        /// </summary>
        private void RecoverState()
        {
            ISharedPreferences pref = GetSharedPreferences(Resources.GetString(Resource.String.observation_notification_file_path),
                                                                FileCreationMode.Private);

            IsObservationsInitialized = pref.GetBoolean(Resources.GetString(Resource.String.observation_notification_initialized_key), false);
            lastSeenObservationString = pref.GetString(Resources.GetString(Resource.String.observation_notification_lastSeen_key), string.Empty);
            counter = pref.GetInt(Resources.GetString(Resource.String.observation_notification_counter_key), 0);
            notificationEmail = pref.GetString(Resources.GetString(Resource.String.observation_notification_startListening_key),
                                                    string.Empty);
        }

        /// <summary>
        /// A missing user or email leaves the state untouched. Any other email that differs from
        /// the stored one clears the initialized flag and becomes the stored email. On a first run
        /// the stored email is empty, so the first logged-in user triggers initialization.
        /// </summary>
        private void CheckNewAccount()
        {
            User currentUser = userRepository.GetUser();

            string currentEmail = "<not set>";
            if (currentUser != null) {
                currentEmail = currentUser.Email ?? "<not set>";
            }

            if (currentEmail != "<not set>" && notificationEmail != currentEmail)
            {
                IsObservationsInitialized = false;
                notificationEmail = currentEmail;
            }
        }

        /// <summary>
        /// Writes the same four keys RecoverState reads; Commit writes synchronously.
        /// </summary>
        private void StoreState()
        {
            ISharedPreferences pref = GetSharedPreferences(Resources.GetString(Resource.String.observation_notification_file_path),
                                                            FileCreationMode.Private);

            ISharedPreferencesEditor editor = pref.Edit();

            editor.PutBoolean(Resources.GetString(Resource.String.observation_notification_initialized_key), IsObservationsInitialized);
            editor.PutString(Resources.GetString(Resource.String.observation_notification_lastSeen_key), lastSeenObservationString);
            editor.PutInt(Resources.GetString(Resource.String.observation_notification_counter_key), counter);
            editor.PutString(Resources.GetString(Resource.String.observation_notification_startListening_key), notificationEmail);
            editor.Commit();
        }
    }
}
