/*
 * A Bluetooth device model whose BluetoothIdentifier also serves as its model Id. Two devices are
 * equal when their identifiers are equal, whatever their name, range or status.
 */
using ClientApplication.Model.Common;
using System;

namespace ClientApplication.Model.Devcice
{
    public class Device : Model<BluetoothIdentifier>, IEquatable<Device>
    {
        /// <summary>
        /// New devices start with the ten-to-thirty-metre range unless it is set otherwise.
        /// </summary>
        public BluetoothRange BluetoothRange { get; set; } = BluetoothRange.TenToThirtyMeters;

        public Device() { }

        public Device(Device copy)
        {
            // The copy gets its own BluetoothIdentifier wrapper, but that wrapper holds the same
            // byte array as the source.
            BluetoothIdentifier = new BluetoothIdentifier { Identifier = copy?.BluetoothIdentifier?.Identifier };
            BluetoothRange = copy.BluetoothRange;
            DeviceStatus = copy.DeviceStatus;
            Name = copy.Name;
        }

        public string Name { get; set; }
        public DeviceStatus DeviceStatus { get; set; }
        public BluetoothIdentifier BluetoothIdentifier { get; set; }

        /// <summary>
        /// Id and BluetoothIdentifier are one value, so setting either one changes both.
        /// </summary>
        public override BluetoothIdentifier Id
        {
            get => BluetoothIdentifier;
            set => BluetoothIdentifier = value;
        }

        public bool Equals(Device other)
        {
            // Two devices without identifiers count as equal through the reference check.
            return other != null &&
                    (BluetoothIdentifier == other.BluetoothIdentifier ||
                        (BluetoothIdentifier != null && BluetoothIdentifier.Equals(other.BluetoothIdentifier)));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Device);
        }

        public override int GetHashCode()
        {
            // A device without an identifier hashes to -1, and one with an identifier uses the
            // identifier's content hash.
            return BluetoothIdentifier?.GetHashCode() ?? -1;
        }

        public override string ToString()
        {
            return BluetoothIdentifier?.ToString() ?? "Device without identifier.";
        }
    }
}
