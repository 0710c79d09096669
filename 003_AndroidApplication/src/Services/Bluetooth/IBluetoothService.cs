using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Bluetooth;

namespace AndroidApplication.Services.Bluetooth
{
    /// <summary>
    /// This class provides bluetooth device discovery functionality.
    /// </summary>
    public interface IBluetoothService
    {
        /// <summary>
        /// Starts the bluetooth device discovery procedure if the device's bluetooth adapter is enabled
        /// and returns the discovered devices if the procedure completed.
        /// Otherwise if the adapter is not enabled this method will return null.
        /// </summary>
        /// <returns>The devices if the device's bluetooth adapter is enabled, else null.</returns>
        Task<IEnumerable<BluetoothDevice>> StartSingleScanning();
    }
}
