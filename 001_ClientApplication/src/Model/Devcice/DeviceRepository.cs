/*
 * Links devices to the device server proxy. These overrides give the ModelRepository base its add,
 * delete and update commands, which turn a model into a DeviceDto, call the proxy and report the
 * server status. Each command starts a task that blocks on the proxy's task and returns its
 * status. Devices fetched from the server are mapped back from DTOs. Enums are converted by casts,
 * so the model and DTO enum types must keep matching underlying values.
 */
using ClientApplication.Controller.Persistence.ServerConnector;
using ClientApplication.Controller.Persistence.Storage;
using ClientApplication.Model.Common;
using Shared.Dto.Common;
using Shared.Dto.Device;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ClientApplication.Model.Devcice
{
    public class DeviceRepository : ModelRepository<BluetoothIdentifier, Device>, IDeviceRepository
    {
        private readonly IDeviceRemoteProxy deviceRemoteProxy;

        public DeviceRepository(ILocalStorageManager localStorageManager, IDeviceRemoteProxy deviceRemoteProxy) : base(localStorageManager)
        {
            this.deviceRemoteProxy = deviceRemoteProxy;
        }

        protected override Task<ServerResponseStatus> CreateAddModelCommand(Device modelToAdd)
        {
            // Only name, identifier and range are sent when a device is added, and the device
            // status is not included.
            return Task<ServerResponseStatus>.Factory.StartNew(() =>
            {
                DeviceDto data = new DeviceDto
                {
                    Name = modelToAdd.Name,
                    BluetoothIdentifier = new BluetoothIdentifierDto { Identifier = modelToAdd.BluetoothIdentifier.Identifier },
                    BluetoothRange = (BluetoothRangeDto)modelToAdd.BluetoothRange
                };
                Task<ResultOrError<VoidResponse>> task = deviceRemoteProxy.AddDevice(data);
                task.Wait();
                return task.Result.Status;
            });
        }

        protected override Task<ServerResponseStatus> CreateDeleteModelCommand(BluetoothIdentifier id)
        {
            return Task<ServerResponseStatus>.Factory.StartNew(() =>
            {
                DeviceDto data = new DeviceDto
                {
                    BluetoothIdentifier = new BluetoothIdentifierDto { Identifier = id.Identifier }
                };
                // Removal sends a DTO carrying only the identifier.
                Task<ResultOrError<VoidResponse>> task = deviceRemoteProxy.RemoveDevice(data);
                task.Wait();
                return task.Result.Status;
            });
        }

        protected override Task<ServerResponseStatus> CreateUpdateModelCommand(BluetoothIdentifier id, Device oldModel, Device updatedModel)
        {
            return Task<ServerResponseStatus>.Factory.StartNew(() =>
            {
                Task<ResultOrError<VoidResponse>> task = null;
                // Each update sends one request. A changed name sends only the new name. Otherwise
                // the status is sent through ToggleDeviceState. So when both name and status
                // change, only the name goes out, and a range-only change sends the unchanged
                // status.
                if (updatedModel.Name != oldModel.Name)
                {
                    DeviceDto data = new DeviceDto
                    {
                        Name = updatedModel.Name,
                        BluetoothIdentifier = new BluetoothIdentifierDto { Identifier = id.Identifier }
                    };

                    task = deviceRemoteProxy.ChangeDeviceName(data);
                }
                else
                {
                    DeviceDto data = new DeviceDto
                    {
                        DeviceStatus = (DeviceStatusDto)updatedModel.DeviceStatus,
                        BluetoothIdentifier = new BluetoothIdentifierDto { Identifier = id.Identifier }
                    };

                    task = deviceRemoteProxy.ToggleDeviceState(data);
                }

                // Blocks the worker task until the proxy replies, so the returned status is the
                // server's answer.
                task.Wait();

                return task.Result.Status;
            });
        }

        /// <summary>
        /// A null proxy result maps to an empty device list with status TimeOut. A result that has
        /// a status but no list keeps its status and gives an empty list.
        /// </summary>
        public override Task<ResultOrError<IEnumerable<Device>>> GetModelsFromServerAsync()
        {
            return deviceRemoteProxy.RetrieveDevices().
                ContinueWith(resultOrError => {
                    return new ResultOrError<IEnumerable<Device>>(
                                        resultOrError.Result?.Result?.Select(MapDto) ?? new List<Device>(),
                                        resultOrError.Result?.Status ?? ServerResponseStatus.TimeOut);
                });
        }

        /// <summary>
        /// The copy has a new identifier wrapper around the same byte array, so the bytes
        /// themselves are shared with the original.
        /// </summary>
        protected override Device CopyItem(Device obj)
        {
            return new Device
            {
                Name = obj.Name,
                BluetoothRange = obj.BluetoothRange,
                DeviceStatus = obj.DeviceStatus,
                BluetoothIdentifier = new BluetoothIdentifier { Identifier = obj.BluetoothIdentifier.Identifier }
            };
        }

        /// <summary>
        /// Range and status are cast directly from the DTO enums.
        /// </summary>
        private Device MapDto(DeviceDto dto)
        {
            return new Device
            {
                Name = dto.Name,
                BluetoothIdentifier = new BluetoothIdentifier { Identifier = dto.BluetoothIdentifier.Identifier },
                BluetoothRange = (BluetoothRange)dto.BluetoothRange,
                DeviceStatus = (DeviceStatus)dto.DeviceStatus

            };
        }
    }
}
