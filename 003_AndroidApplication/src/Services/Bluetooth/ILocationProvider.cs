/*
 * Interface for a location listener that is given a LocationManager and then returns one current
 * location per request.
 */
using Android.Locations;

namespace AndroidApplication.Services.Bluetooth
{
    /// <summary>
    /// Provides location updates.
    /// </summary>
    public interface ILocationProvider : ILocationListener
    {

        void SetLocationManager(LocationManager locationManager);

        Location RequestCurrentLocation();
    }
}
