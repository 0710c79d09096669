/*
 * Gets one location fix on demand by blocking the calling thread until Android delivers a single
 * update or 20 seconds pass. RequestCurrentLocation picks the first enabled fine-accuracy
 * provider, asks the LocationManager for one update, then waits on a handle that OnLocationChanged
 * sets. The requesting flag keeps a second update request from being issued while one is pending.
 * SetLocationManager must be called first, or every request returns null. Provider callbacks
 * choose the provider again when the current one fails or another becomes enabled.
 */
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Java.Lang;
using System.Linq;
using System.Threading;

namespace AndroidApplication.Services.Bluetooth
{
    public class LocationListener : Object, ILocationProvider
    {
        private LocationManager locationManager;
        private string locationProvider;

        private Location latestLocation;
        private bool requesting;
        /// <summary>
        /// Auto-reset, so each Set releases one WaitOne; a Set with no waiter stays signaled until
        /// the next WaitOne consumes it.
        /// </summary>
        private readonly EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);


        public void SetLocationManager(LocationManager locationManager)
        {
            this.locationManager = locationManager;
        }

        public Location RequestCurrentLocation()
        {
            if (locationManager == null || !UpdateLocation())
            {
                return null;
            }

            // suspend thread for 20 seconds, continue as soon as a new location is provided and waitHandle is released
            // or after 20 seconds; a request that got no answer by then is given up, so the next call asks anew
            if (!waitHandle.WaitOne(20000))
            {
                requesting = false;
            }
          
            var locationToReturn = latestLocation;
            // reset latestLocation
            latestLocation = null;
            return locationToReturn;
        }

        public void OnLocationChanged(Location location)
        {
            latestLocation = location;
            requesting = false;
            waitHandle.Set();
        }

        public void OnProviderDisabled(string provider)
        {
            if (provider == locationProvider)
            {
                UpdateLocationProvider();
            }
        }

        public void OnProviderEnabled(string provider)
        {
            UpdateLocationProvider();
        }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
            if (provider == locationProvider)
            {
                // Only OutOfService and TemporarilyUnavailable lead to a new provider choice; any
                // other status returns here.
                if (status != Availability.OutOfService && status != Availability.TemporarilyUnavailable)
                {
                    return;
                }

                UpdateLocationProvider();
            }
        }

        private bool UpdateLocation()
        {
            UpdateLocationProvider();

            // An empty string means no enabled fine-accuracy provider was found, so no request is
            // made.
            if (locationProvider == string.Empty)
            {
                return false;
            }

            if (!requesting)
            {
                requesting = true;
                // Delivers one update to OnLocationChanged through the main looper.
                locationManager.RequestSingleUpdate(locationProvider, this, Looper.MainLooper);
            }

            return true;
        }


        private void UpdateLocationProvider()
        {
            if (locationManager == null)
            {
                return;
            }

            var criteria = new Criteria { Accuracy = Accuracy.Fine };
            // Only providers that are currently enabled are returned, and the first one is used.
            var providers = locationManager.GetProviders(criteria, enabledOnly: true);

            if (providers.Any())
            {
                locationProvider = providers.First();
                return;
            }

            locationProvider = string.Empty;
        }
    }
}
