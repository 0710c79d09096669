/*
 * Turns device requests into repository calls and reports success as a bool. Each public method
 * checks its arguments first and throws synchronously, so a bad argument fails at the call rather
 * than inside the returned task. Register and delete go straight to the repository. The rename and
 * the two status marks first read the stored device with GetModelById and throw when it is
 * missing. They then either return a completed true when nothing would change, or send an altered
 * copy through UpdateModel. Each repository task maps to true only when its status is Successful.
 */
using System;
using System.Threading.Tasks;
using ClientApplication.Controller.Persistence.ServerConnector;
using ClientApplication.Model.Common;
using ClientApplication.Model.Devcice;
using Shared.Dto.Device;

namespace ClientApplication.Controller.Devices
{
    /// <summary>
    /// The device controller is used to control devices. It provides the functionality for 
    /// adding, removing and updating of devices
    /// </summary>
    public class DevicesController : IDevicesController
    {
        /// <summary>
        /// A repository for the device data
        /// </summary>
        private readonly IDeviceRepository deviceRepository;

        /// <summary>
        /// Create new object of type <see cref="DevicesController"/>
        /// </summary>
        /// <param name="deviceRepository">A <see cref="IDeviceRepository"/> repository</param>
        public DevicesController(IDeviceRepository deviceRepository)
        {
            // All reads and writes go through this repository; the controller keeps no device
            // state of its own.
            this.deviceRepository = deviceRepository;
        }

        /// <inheritdoc />
        public Task<bool> RegisterDevice(string name, BluetoothIdentifier id, BluetoothRange range = BluetoothRange.TenToThirtyMeters)
        {
            // checks for input
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException(nameof(name));
            }
            
            // A null id and an id whose Identifier is null are both rejected with
            // ArgumentNullException.
            if (id?.Identifier == null)
            {
                throw new ArgumentNullException(nameof(id));
            }

            // The range is TenToThirtyMeters when the caller omits it.
            Device device = new Device
            {
                Name = name,
                BluetoothIdentifier = id,
                BluetoothRange = range
            };

            return deviceRepository.AddModel(device).ContinueWith(task =>
            {
                // Any other status, for example Unauthorized (401) or the client-side TimeOut (0),
                // becomes false; if the repository task faults, reading task.Result rethrows
                // inside the continuation and the returned task faults too.
                return task.Result == ServerResponseStatus.Successful;
            });
        }

        /// <inheritdoc />
        public Task<bool> DeleteDevice(BluetoothIdentifier id)
        {
            // checks for input
            if (id?.Identifier == null)
            {
                throw new ArgumentNullException(nameof(id));
            }
            
            return deviceRepository.DeleteModel(id).ContinueWith(task =>
            {
                return task.Result == ServerResponseStatus.Successful;
            });
        }

        /// <inheritdoc />
        public Task<bool> ChangeDeviceName(BluetoothIdentifier id, string newName)
        {
            // The name is checked before the id, so a call with both a blank name and a null id
            // throws ArgumentException.
            if (String.IsNullOrWhiteSpace(newName))
            {
                throw new ArgumentException(nameof(newName));
            }
            
            if (id?.Identifier == null)
            {
                throw new ArgumentNullException(nameof(id));
            }

            var device = deviceRepository.GetModelById(id);
            // A missing device throws rather than returning false, so false here comes only from a
            // non-Successful update status.
            if (device == null)
            {
                throw new InvalidOperationException("Device does not exist.");
            }

            // The comparison is ordinal and case-sensitive, so renaming "Keys" to "keys" still
            // goes to the repository.
            if (device.Name != newName) // otherwise do nothing
            {
                // The update is a new Device built from the stored one with only Name set here,
                // and it is sent under the same id.
                var newDevice = new Device(device) {Name = newName};
                return deviceRepository.UpdateModel(id, newDevice).ContinueWith(task =>
                {
                    return task.Result == ServerResponseStatus.Successful;
                });
            }
            else
            {
                return Task.FromResult(true); // do nothing, but indciate success
            }
        }
        
        /// <inheritdoc />
        public Task<bool> MarkDeviceAsSearched(BluetoothIdentifier id)
        {
            // checks for input
            if (id?.Identifier == null)
            {
                throw new ArgumentNullException(nameof(id));
            }
            
            var device = deviceRepository.GetModelById(id);
            if (device == null)
            {
                throw new InvalidOperationException("Device does not exist.");
            }

            // Example: a device that is already Searched returns a completed true without
            // contacting the repository; a NotSearched one is copied with Searched, and the result
            // follows the UpdateModel status.
            if (device.DeviceStatus != DeviceStatus.Searched) // otherwise do nothing
            {
                Device newDevice = new Device(device) {DeviceStatus = DeviceStatus.Searched };
                return deviceRepository.UpdateModel(id, newDevice).ContinueWith(task =>
                {
                    return task.Result == ServerResponseStatus.Successful;
                });
            }
            else
            {
                return Task.FromResult(true); // do nothing, but indicate success
            }
        }

        /// <inheritdoc />
        public Task<bool> MarkDeviceAsNotSearched(BluetoothIdentifier id)
        {
            // checks for input
            if (id?.Identifier == null)
            {
                throw new ArgumentNullException(nameof(id));
            }
            
            var device = deviceRepository.GetModelById(id);
            if (device == null)
            {
                throw new InvalidOperationException("Device does not exist.");
            }

            // This mirrors MarkDeviceAsSearched: only a device whose status is not already
            // NotSearched is updated.
            if (device.DeviceStatus != DeviceStatus.NotSearched) // otherwise do nothing
            {
                Device newDevice = new Device(device) {DeviceStatus = DeviceStatus.NotSearched };
                return deviceRepository.UpdateModel(id, newDevice).ContinueWith(task =>
                {
                    return task.Result == ServerResponseStatus.Successful;
                });
            }
            else
            {
                return Task.FromResult(true); // do nothing, but indciate success
            }
        }
    }
}
