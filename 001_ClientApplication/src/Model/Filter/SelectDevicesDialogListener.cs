/*
 * Device-selection result callback; IFilter declares a matching OnFinishSelectDevicesDialog
 * signature.
 */
using System.Collections.Generic;
using ClientApplication.Model.Devcice;

namespace ClientApplication.Model.Filter
{
    public interface SelectDevicesDialogListener
    {
        void OnFinishSelectDevicesDialog(List<Device> selectedDevices);
    }
}
