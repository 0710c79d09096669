using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Application = Android.App.Application;

namespace AndroidApplication.Services.Bluetooth
{
    /// <summary>
    /// This class provides bluetooth device discovery functionality.
    /// </summary>
    public class BluetoothService : IBluetoothService
    {
        private readonly BluetoothDeviceReceiver bluetoothReceiver;

        private readonly BluetoothAdapter bluetoothAdapter;
        private readonly Context context;

        private readonly IntentFilter intentFilterFound;
        private readonly IntentFilter intentFilterFinished;


        /// <summary>
        /// Cleared before each scan but never filled; the found devices come from the receiver
        /// instead.
        /// </summary>
        private ICollection<BluetoothDevice> currentScanningDevices;


        /// <summary>
        /// Initializes a new instance of the <see cref="BluetoothService"/> class.
        /// </summary>
        /// <param name="bluetoothReceiver">The bluetooth receiver.</param>
        public BluetoothService(BluetoothDeviceReceiver bluetoothReceiver)
        {
            this.bluetoothReceiver = bluetoothReceiver;

            currentScanningDevices = new List<BluetoothDevice>();

            // DefaultAdapter is null on hardware without Bluetooth, which StartSingleScanning
            // treats as disabled.
            bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            context = Application.Context;

            intentFilterFound = new IntentFilter(BluetoothDevice.ActionFound);
            intentFilterFinished = new IntentFilter(BluetoothAdapter.ActionDiscoveryFinished);

            // Both actions go to the same receiver, which tells them apart by the intent action.
            context.RegisterReceiver(this.bluetoothReceiver, intentFilterFinished);
            context.RegisterReceiver(this.bluetoothReceiver, intentFilterFound);
        }

        /// <summary>
        /// Starts the bluetooth device discovery procedure if the device's bluetooth adapter is enabled
        /// and returns the discovered devices if the procedure completed.
        /// Otherwise if the adapter is not enabled this method will return null.
        /// </summary>
        /// <returns>
        /// The devices if the device's bluetooth adapter is enabled, else null.
        /// </returns>
        public async Task<IEnumerable<BluetoothDevice>> StartSingleScanning()
        {
            var scanningEnabled = false;

            if (bluetoothAdapter != null)
            {
                scanningEnabled = bluetoothAdapter.IsEnabled;
                currentScanningDevices.Clear();
            }

            // A missing or switched off adapter returns null rather than an empty list, matching
            // the interface contract.
            if (!scanningEnabled)
            {
                return await Task.FromResult((IEnumerable<BluetoothDevice>)null);
            }

            // Discovery must be started before waiting, since only the finished broadcast releases
            // the receiver's wait.
            bluetoothAdapter.StartDiscovery();
            return await bluetoothReceiver.GetFoundDevices();
        }
    }
}
