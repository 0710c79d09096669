// Part of the replacement server (stubs/Server): each user's devices.
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Shared.Dto.Common;
using Shared.Dto.Device;
using Shared.ServerController;

namespace Server.Controllers
{
    [Route("api/device")]
    public class DeviceController : StoreController, IServerDeviceController<IActionResult, IActionResult>
    {
        public DeviceController(Store store) : base(store)
        {
        }

        [HttpPost("register")]
        public IActionResult AddDevice(DeviceDto device)
        {
            return Authorized(account =>
            {
                if (device?.BluetoothIdentifier?.Identifier?.Length != 6 || string.IsNullOrWhiteSpace(device.Name))
                {
                    return BadRequest();
                }
                if (store.FindDevice(device.BluetoothIdentifier.Identifier) != null)
                {
                    return AlreadyExists();
                }
                store.Devices.Add(new Store.Device
                {
                    Owner = account,
                    Name = device.Name,
                    Identifier = device.BluetoothIdentifier.Identifier,
                    Range = (int)device.BluetoothRange,
                    Status = (int)device.DeviceStatus
                });
                return Ok();
            });
        }

        [HttpPost("rename")]
        public IActionResult ChangeDeviceName(DeviceDto device)
        {
            return WithOwnDevice(device, own => own.Name = device.Name);
        }

        [HttpPost("toggle")]
        public IActionResult ToggleDeviceState(DeviceDto device)
        {
            return WithOwnDevice(device, own => own.Status = (int)device.DeviceStatus);
        }

        [HttpPost("delete")]
        public IActionResult RemoveDevice(DeviceDto device)
        {
            return WithOwnDevice(device, store.RemoveDevice);
        }

        [HttpGet("userbased")]
        public IActionResult RetrieveDevices()
        {
            return Authorized(account => Ok(store.Devices.Where(device => device.Owner == account).Select(device => new DeviceDto
            {
                Name = device.Name,
                BluetoothIdentifier = new BluetoothIdentifierDto { Identifier = device.Identifier },
                BluetoothRange = (BluetoothRangeDto)device.Range,
                DeviceStatus = (DeviceStatusDto)device.Status
            }).ToList()));
        }

        /// <summary>
        /// Runs the change on the caller's device with the DTO's identifier: 401 without a valid
        /// token, 400 when the caller has no such device.
        /// </summary>
        private IActionResult WithOwnDevice(DeviceDto device, System.Action<Store.Device> change)
        {
            return Authorized(account =>
            {
                var own = store.FindDevice(device?.BluetoothIdentifier?.Identifier);
                if (own == null || own.Owner != account)
                {
                    return BadRequest();
                }
                change(own);
                return Ok();
            });
        }
    }
}
