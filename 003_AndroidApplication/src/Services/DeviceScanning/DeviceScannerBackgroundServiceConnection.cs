using ClientApplication.Model.Location;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace AndroidApplication.Services.DeviceScanning
{
    /// <summary>
    /// Binds the view to the device scanning background service and exposes the collected
    /// observations through the same interface the service offers.
    /// </summary>
    public class DeviceScannerBackgroundServiceConnection 
        : Java.Lang.Object
        , IServiceConnection
        , IDeviceScannerBackgroundService
    {

        /// <summary>
        /// Determines whether the device scanning background service is connected.
        /// By default this value is set to false and if <see cref="OnServiceConnected"/>
        /// is called this value is set to true.
        /// </summary>
        /// <value>
        /// <c>true</c> if the device scanning background service is connected; otherwise, <c>false</c>.
        /// </value>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// Gets the device scanning background service binder.
        /// If the service is not connected then the value is null.
        /// This value is set to null if the service gets disconnected.
        /// </summary>
        /// <value>
        /// The binder.
        /// </value>
        public DeviceScannerBinder Binder { get; private set; }


        public DeviceScannerBackgroundServiceConnection()
        {
            IsConnected = false;
            Binder = null;
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            // The cast yields null when the binder is not a DeviceScannerBinder, which leaves the
            // connection marked as disconnected rather than throwing.
            Binder = service as DeviceScannerBinder;
            IsConnected = this.Binder != null;
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            // Clearing the binder keeps CollectObservations from reaching a service that is no
            // longer bound.
            IsConnected = false;
            Binder = null;
        }

        /// <summary>
        /// If the device scanning background service is connected this method will return its
        /// colected observations, otherwise this value is null.
        /// </summary>
        /// <returns>
        /// The observations.
        /// </returns>
        public IEnumerable<Observation> CollectObservations()
        {
            if (!IsConnected)
            {
                return null;
            }

           // Null is returned both when disconnected and when the binder carries no service, so
           // callers must handle null in either case.
           return Binder.Service?.CollectObservations();
        }
    }
}
