// Stand-in for the Android platform (see Phone.cs): the phone's Bluetooth and location,
// Android.Bluetooth and Android.Locations. What they find is what the person running the phone
// sets with its commands "bluetooth" and "gps".
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using AndroidStandIn;

namespace Android.Bluetooth
{
    public class BluetoothDevice : Java.Lang.Object
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";

        internal BluetoothDevice(string address, string name)
        {
            Address = address;
            Name = name;
        }

        public string Address { get; }

        public string Name { get; }
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";

        private readonly Phone phone;
        internal readonly List<BluetoothDevice> Paired = new List<BluetoothDevice>();
        internal readonly List<BluetoothDevice> Nearby = new List<BluetoothDevice>();

        internal BluetoothAdapter(Phone phone)
        {
            this.phone = phone;
        }

        public static BluetoothAdapter DefaultAdapter => Phone.Current.Bluetooth;

        /// <summary>
        /// This is always true here, unlike Android, where it reflects whether Bluetooth is
        /// switched on.
        /// </summary>
        public bool IsEnabled => true;

        /// <summary>
        /// Since Android 6 apps get this constant instead of the adapter's address.
        /// </summary>
        public string Address => "02:00:00:00:00:00";

        public ICollection<BluetoothDevice> BondedDevices
        {
            get
            {
                lock (Paired)
                {
                    return Paired.ToList();
                }
            }
        }

        /// <summary>
        /// Broadcasts ActionFound for each nearby device, then ActionDiscoveryFinished.
        /// </summary>
        public bool StartDiscovery()
        {
            // Every broadcast is sent before this call returns here, whereas Android discovers
            // asynchronously and sends them later.
            List<BluetoothDevice> found;
            lock (Nearby)
            {
                found = Nearby.ToList();
            }
            foreach (var device in found)
            {
                phone.Broadcast(new Intent(BluetoothDevice.ActionFound).PutExtra(BluetoothDevice.ExtraDevice, device));
            }
            phone.Broadcast(new Intent(ActionDiscoveryFinished));
            return true;
        }
    }
}

namespace Android.Locations
{
    public enum Accuracy
    {
        Fine = 1,
        Coarse = 2
    }

    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);

        void OnProviderDisabled(string provider);

        void OnProviderEnabled(string provider);

        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    /// <summary>
    /// Its one provider, "gps", is enabled while the phone has a fix.
    /// </summary>
    public class LocationManager : Java.Lang.Object
    {
        private readonly Phone phone;

        internal LocationManager(Phone phone)
        {
            this.phone = phone;
        }

        public IList<string> GetProviders(Criteria criteria, bool enabledOnly) =>
            phone.Fix == null && enabledOnly ? new List<string>() : new List<string> { "gps" };

        public void RequestSingleUpdate(string provider, ILocationListener listener, Looper looper)
        {
            var fix = phone.Fix;
            if (fix != null)
            {
                looper.Post(() => listener.OnLocationChanged(new Location(provider) { Latitude = fix.Value.Latitude, Longitude = fix.Value.Longitude }));
            }
        }
    }
}
