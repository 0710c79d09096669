using Android.OS;

namespace AndroidApplication.Services.DeviceScanning
{
    /// <summary>
    /// This class is used in combination with the device scanning background
    /// service to allow the android view to access the service.
    /// </summary>
    public class DeviceScannerBinder : Binder
    {
        /// <summary>
        /// Gets the device scanner background service.
        /// </summary>
        /// <value>
        /// The service.
        /// </value>
        public DeviceScannerBackgroundService Service { get; private set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceScannerBinder"/> class.
        /// </summary>
        /// <param name="service">The device scanner background service.</param>
        public DeviceScannerBinder(DeviceScannerBackgroundService service)
        {
            // The binder only holds the service reference; the view reaches the running service
            // through it after binding.
            Service = service;
        }
    }
}
