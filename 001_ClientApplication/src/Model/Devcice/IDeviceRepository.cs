using ClientApplication.Model.Common;

namespace ClientApplication.Model.Devcice
{
    /// <summary>
    /// The user's registered devices, keyed by their Bluetooth identifier.
    /// </summary>
    public interface IDeviceRepository : IModelRepository<BluetoothIdentifier, Device>
    {
    }
}
