/*
 * Server device operations: per-device calls return T and the device listing returns S, both
 * chosen by implementers.
 */
using Shared.Dto.Device;

namespace Shared.ServerController {
    public interface IServerDeviceController<S, T> {
        T AddDevice (DeviceDto device);

        T RemoveDevice (DeviceDto device);

        T ToggleDeviceState (DeviceDto device);

        S RetrieveDevices ();

        T ChangeDeviceName (DeviceDto device);
    }
}
