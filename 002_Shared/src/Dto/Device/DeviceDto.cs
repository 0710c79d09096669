/*
 * Describes a device by name, search status, range and Bluetooth identifier, as passed to the
 * device controller methods.
 */
using System;
using Shared.Dto.Common;

namespace Shared.Dto.Device
{
    [Serializable]
    public class DeviceDto : ModelDto
    {
        public string Name { get; set; }
        public DeviceStatusDto DeviceStatus { set; get; }
        public BluetoothRangeDto BluetoothRange { set; get; }
        public BluetoothIdentifierDto BluetoothIdentifier { set; get; }
    }
}
