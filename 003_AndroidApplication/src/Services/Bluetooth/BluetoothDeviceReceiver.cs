using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using System.Collections.Generic;
using System.Linq;

namespace AndroidApplication.Services.Bluetooth
{
    /// <summary>
    /// This class represents the android bluetooth device discovery process.
    /// </summary>
    [BroadcastReceiver]
    public class BluetoothDeviceReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Contains all found bluetooth devices.
        /// </summary>
        private readonly ICollection<BluetoothDevice> devices;

        /// <summary>
        /// Used for blocking operations while awaiting certain results.
        /// In this case the result refers to the amount of devices found inside a scanning procedure.
        /// </summary>
        private readonly EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);


        /// <summary>
        /// One receiver instance gathers devices for every scan, so the list is shared between
        /// OnReceive and GetFoundDevices.
        /// </summary>
        public BluetoothDeviceReceiver()
        {
            this.devices = new List<BluetoothDevice>();
        }

        /// <summary>
        /// If the Action in the intent refers to <see cref="BluetoothDevice.ActionFound"/> it adds the
        /// discovered device to the internal list of devices.
        /// Otherwise (in this case if the action is <see cref="BluetoothAdapter.ActionDiscoveryFinished"/>)
        /// it releases the wait handle, meaning: All nearby devices were scanned and are inside the local list.
        /// This released wait handle informs the method <see cref="GetFoundDevices"/> that it can copy the
        /// devices into its locally used collection and return it.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            switch (intent.Action)
            {
                case BluetoothDevice.ActionFound:
                    // Devices are appended in arrival order and duplicates are not filtered, so a
                    // device reported twice appears twice.
                    devices.Add((BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice));
                    break;

                case BluetoothAdapter.ActionDiscoveryFinished:
                    // The handle is auto reset, so each finished discovery releases exactly one
                    // waiting GetFoundDevices call.
                    waitHandle.Set();
                    break;
            }
        }

        /// <summary>
        /// Waits for the <see cref="waitHandle"/> to get released, meaning that the scanning procedure finished,
        /// copies all performed scans to the local collection and returns them.
        /// Finally clears all scans from the local list.
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<BluetoothDevice>> GetFoundDevices()
        {
            var foundDevices = new List<BluetoothDevice>();

            // The blocking wait runs on a worker task so the awaiting caller is not blocked; it
            // has no timeout and waits until discovery finishes.
            await Task.Factory.StartNew(() => waitHandle.WaitOne());

            // Copying before clearing hands the caller a list that later broadcasts cannot change.
            foreach (var device in devices)
            {
                foundDevices.Add(device);
            }

            devices.Clear();
            return foundDevices;
        }
    }
}
