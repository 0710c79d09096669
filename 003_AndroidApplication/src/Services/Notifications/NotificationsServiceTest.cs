/*
 * Defines an Android JobService that does one observation check per scheduled job, using the same
 * logic and shared-preference state as NotificationsService. Each job reloads state, fetches
 * observations, notifies for those newer than the stored marker and stores the state again.
 * OnStartJob starts the request and reports the job as still running. JobFinished ends the job
 * from the continuation, after a successful reply is handled or when the request fails. Because
 * both classes read and write the same keys, a run of either moves the marker and counter for the
 * other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using AndroidApplication.View.Login;
using ClientApplication.Model;
using ClientApplication.Model.Location;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.Common;
using Unity;
using ClientApplication.Model.User;
using ClientApplication.Controller.Persistence.ServerConnector;

namespace AndroidApplication.Services.Notifications
{
    /// <summary>
    /// The bind-job-service permission restricts binding to the system's job scheduler.
    /// </summary>
    [Service(Permission = "android.permission.BIND_JOB_SERVICE")]
    class NotificationsServiceTest : JobService
    {
        /// <summary>
        /// Same channel id as NotificationsService, so both post to one channel.
        /// </summary>
        readonly string CHANNEL_ID = "observationsChannel";
        private IUserRepository userRepository;
        private IObservationRepository observationRepository;

        /// <summary>
        /// Loaded from shared preferences and written back on each job; not kept between jobs
        /// otherwise.
        /// </summary>
        private int counter;
        private bool IsObservationsInitialized;
        private string lastSeenObservationString;
        private string notificationEmail;

        public override void OnCreate() {
            base.OnCreate();
            userRepository = MainApplication.DIContainer.Resolve<IUserRepository>();
            observationRepository = MainApplication.DIContainer.Resolve<IObservationRepository>();
        }

        /// <summary>
        /// Sorts newest first in place and keeps the first entry's UniqueString, or an empty string
        /// for an empty list.
        /// </summary>
        private void UpdateLastSeenObservationString(List<Observation> observations)
        {
            observations.Sort((x, y) => { return y.Time.CompareTo(x.Time); });
            lastSeenObservationString = observations.Count > 0 ? observations[0].UniqueString : string.Empty;
        }

        public override bool OnStartJob(JobParameters @params) {

            // Loaded before the request and again when the reply arrives.
            RecoverState();

            // Returning true tells the system the job keeps running; JobFinished is called from
            // the server callback, or here when the request failed with an error.
            observationRepository.GetModelsFromServerAsync().ContinueWith(task => {
                // IsCompletedSuccessfully is false for faulted or cancelled tasks, so task.Result
                // is only read when it holds a value.
                if (task.IsCompletedSuccessfully) {
                    OnServerResponded(task.Result, @params);
                }
                else {
                    JobFinished(@params, false);
                }
            });
            return true;
        }

        private void OnServerResponded(ResultOrError<IEnumerable<Observation>> resultOrError, JobParameters jobParameters)
        {
            // Any status other than Successful ends the job without rescheduling and keeps the
            // stored state unchanged.
            if (resultOrError.Status != ServerResponseStatus.Successful) {
                JobFinished(jobParameters, false);
                return;
            }

            // Reloaded because the reply comes later and NotificationsService writes the same keys
            // in the meantime.
            RecoverState();

            // An account switch clears the initialized flag and sends this run down the
            // initializing branch.
            CheckNewAccount();

            // First run for this account: the newest observation becomes the marker and no
            // notifications are posted.
            if (!IsObservationsInitialized) {
                UpdateLastSeenObservationString(resultOrError.Result.ToList());
                IsObservationsInitialized = true;

                counter += 1;
            }
            else {
                List<Observation> observations = resultOrError.Result.ToList();
                observations.Sort((x, y) => { return y.Time.CompareTo(x.Time); });

                // Example: with the sorted list [C, B, A] and marker B, only C is new. An empty or
                // unknown marker makes all three new.
                List<Observation> newObservations = NewObservations(observations);

                CreateNotificationChannel();
                // Oldest first, so the newest notification is posted last.
                for (int i = newObservations.Count - 1; i >= 0; --i) {
                    DisplayNotification(newObservations[i]);
                }
                
                lastSeenObservationString = observations.Count > 0 ? observations[0].UniqueString : string.Empty;
            }

            StoreState();

            // The false argument requests no reschedule; this job's work is complete.
            JobFinished(jobParameters, false);
        }

        /// <summary>
        /// Expects descending time order and stops at the stored marker. Everything before the
        /// marker is returned as new.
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
            // The counter is the request code here and the notification id below, and it advances
            // once per notification.
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, counter, intent, PendingIntentFlags.OneShot);

            // Uses the same resource strings as NotificationsService, filled with identifier,
            // longitude, latitude and time.
            string notificationText = string.Format(Resources.GetString(Resource.String.observation_notification_line) +
                Resources.GetString(Resource.String.observation_notification_description),
                observation.BluetoothIdentifier.ToString(), observation.Location.Longitude, observation.Location.Latitude, observation.Time.ToString());

            // No content title is set. The big-text style supplies the expanded title and a
            // summary line.
            Notification notification = new NotificationCompat.Builder(this, CHANNEL_ID)
                .SetContentIntent(pendingIntent)
                .SetContentText(notificationText)
                .SetDefaults((int)(NotificationDefaults.Sound | NotificationDefaults.Vibrate))
                .SetStyle(new NotificationCompat.BigTextStyle().SetBigContentTitle(Resources.GetString(Resource.String.app_name))
                .SetSummaryText(Resources.GetString(Resource.String.observation_notification_line))
                .BigText(notificationText))
                .SetSmallIcon(Resource.Drawable.iconIndiv)
                .SetAutoCancel(true)
                .Build();

            NotificationManager notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
            notificationManager.Notify(counter++, notification);
        }

        public override bool OnStopJob(JobParameters @params) {
            // Returning false means a job stopped by the system is not rescheduled.
            return false;
        }

        /// <summary>
        /// Same channel settings as NotificationsService, recreated before each batch.
        /// </summary>
        private void CreateNotificationChannel()
        {

            if (Build.VERSION.SdkInt < BuildVersionCodes.O) {
                return;
            }

            var name = Resources.GetString(Resource.String.channel_name);
            var description = GetString(Resource.String.channel_description);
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
        /// A missing user or email changes nothing. A new email differs from the stored one, so the
        /// flag is cleared and the email stored; an empty stored email makes the first logged-in
        /// user start initialization.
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
        /// Commit writes synchronously, so the state is stored before JobFinished is called.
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
