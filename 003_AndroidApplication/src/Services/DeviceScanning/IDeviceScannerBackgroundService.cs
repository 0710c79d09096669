using ClientApplication.Model.Location;
using System.Collections.Generic;

namespace AndroidApplication.Services.DeviceScanning
{
    /// <summary>
    /// This interface represents a device scanning background service.
    /// </summary>
    public interface IDeviceScannerBackgroundService
    {
        /// <summary>
        /// Collects all newly discovered devices. If the service is not
        /// connected it will return null.
        /// </summary>
        /// <returns>
        /// The observations if the service is connected, otherwise null.
        /// </returns>
        IEnumerable<Observation> CollectObservations();
    }
}
