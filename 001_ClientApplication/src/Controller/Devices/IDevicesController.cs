using System.Threading.Tasks;
using ClientApplication.Model.Common;
using ClientApplication.Model.Devcice;

namespace ClientApplication.Controller.Devices
{
    /// <summary>
    /// The device controller is used to control devices. It provides the functionality for 
    /// adding, removing and updating of devices
    /// </summary>
    public interface IDevicesController
    {
        /// <summary>
        /// Registers a device with the given parameters.
        /// </summary>
        /// <param name="name">The name of the device</param>
        /// <param name="id">The id of the device</param>
        /// <param name="range">The supposed range, by default, the max range</param>
        /// <returns>true if successful, false else</returns>
        Task<bool> RegisterDevice(string name, BluetoothIdentifier id, BluetoothRange range = BluetoothRange.TenToThirtyMeters);
        
        /// <summary>
        /// Deletes the device with the given parameters
        /// </summary>
        /// <param name="id">The id of the device</param>
        /// <returns>true if successful, false else</returns>
        Task<bool> DeleteDevice(BluetoothIdentifier id);
        
        /// <summary>
        /// Changes the name of a device
        /// </summary>
        /// <param name="id">The device to change the name of</param>
        /// <param name="newName">The new name</param>
        /// <returns>true if successful, false else</returns>
        Task<bool> ChangeDeviceName(BluetoothIdentifier id, string newName);

        /// <summary>
        /// Marks a device as searched
        /// </summary>
        /// <param name="id">The id of the device</param>
        /// <returns>true if successful, false else</returns>
        Task<bool> MarkDeviceAsSearched(BluetoothIdentifier id);
        
        /// <summary>
        /// Marks a device as not searched
        /// </summary>
        /// <param name="id">The id of the device</param>
        /// <returns>true if successful, false else</returns>
        Task<bool> MarkDeviceAsNotSearched(BluetoothIdentifier id);
    }
}
