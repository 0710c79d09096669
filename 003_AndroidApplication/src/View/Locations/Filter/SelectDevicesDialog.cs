/*
 * Shows a multiple-choice dialog listing every device from the device repository, sorted by name.
 * Each row shows the device name and the observation count that the filter computes for that
 * device. OnCreateDialog resolves the repository and filter from the DI container, then runs the
 * fill steps in a fixed order. Row i always stands for deviceList[i], which is how rows are
 * pre-ticked from the filter's current selection and mapped back to devices on OK. OK hands the
 * ticked devices to the filter; Cancel does nothing.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.Filter;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace AndroidApplication.View.Locations.Filter
{
    using Device = ClientApplication.Model.Devcice.Device;

    public class SelectDevicesDialog : DialogFragment
    {
        /// <summary>
        /// Row texts in the same order as deviceList; the adapter is built directly on this list.
        /// </summary>
        private List<string> deviceNames = new List<string>();
        private IDeviceRepository deviceRepository;
        /// <summary>
        /// Name-sorted devices; the position of each device here is its row position in the list
        /// view.
        /// </summary>
        private List<Device> deviceList;
        private ListView listView;
        private IFilter filter;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this.Activity);

            //Using LayoutInflater
            LayoutInflater inflater = this.Activity.LayoutInflater;
            Android.Views.View view = inflater.Inflate(Resource.Layout.fragment_dialog_filter_devices, null);

            //Instantiate IDeviceRepository, IFilter
            deviceRepository = MainApplication.DIContainer.Resolve<IDeviceRepository>();
            filter = MainApplication.DIContainer.Resolve<IFilter>();

            //Set ListView, update and fill it
            SetListView(view);
            // The order matters: the names are built from the sorted deviceList, and ticking rows
            // needs the adapter and multiple-choice mode already set.
            UpdateDeviceList();
            AcquireDeviceNames();
            PopulateListView(view);
            CheckSelectedDevices();

            builder.SetView(view)
                .SetTitle(Resources.GetString(Resource.String.select_device))
                .SetNegativeButton(Resources.GetString(Resource.String.cancel), (o, e) => { })
                .SetPositiveButton(Resources.GetString(Resource.String.ok), (o, e) => { OnClickedSelectDevices(); });

            return builder.Create();
        }

        private void SetListView(Android.Views.View view)
        {
            listView = view.FindViewById<ListView>(Resource.Id.selectDevicesList);
        }

        private void UpdateDeviceList()
        {
            deviceList = deviceRepository.GetModels().ToList();
            // Sorting in place keeps row index and device index equal, e.g. devices "Keys" and
            // "Bike" become rows 0 ("Bike") and 1 ("Keys").
            deviceList.Sort((x, y) => x.Name.CompareTo(y.Name));
        }

        private void AcquireDeviceNames()
        {
            // Clearing first keeps a repeated call from appending a second copy of every row.
            deviceNames.Clear();
            foreach (Device device in deviceList)
            {
                // The device_row resource is formatted with the name as argument 0 and the
                // filter's observation count as argument 1.
                deviceNames.Add(string.Format(Resources.GetString(Resource.String.device_row), device.Name, filter.CalculateNumberOfObservationsForDevice(device)));
            }
        }

        private void PopulateListView(Android.Views.View view)
        {
            ArrayAdapter adapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleListItemMultipleChoice, deviceNames);
            listView.Adapter = adapter;
            //Enable Multiple Choice
            listView.ChoiceMode = ChoiceMode.Multiple;
            listView.EmptyView = view.FindViewById<TextView>(Resource.Id.emptyList);
        }

        private void CheckSelectedDevices()
        {
            // Hands this dialog's own sorted list object to the filter as its selection, so every
            // row is ticked below.
            if(filter.SelectedDevices == null)
            {
                //first startup - all devices checked
                filter.SelectedDevices = deviceList;
            }
            for (int i = 0; i < deviceList.Count; i++)
            {
                if (IsChecked(deviceList[i]))
                {
                    listView.SetItemChecked(i, true);
                }
            }
        }

        /// <summary>
        /// Matches by BluetoothIdentifier equality rather than object identity, so selected devices
        /// still match freshly loaded device objects; each call scans the whole selection.
        /// </summary>
        private bool IsChecked(Device device)
        {
            foreach (Device d in filter.SelectedDevices)
            {
                if (d.BluetoothIdentifier.Equals(device.BluetoothIdentifier))
                {
                    return true;
                }
            }
            return false;
        }

        private void OnClickedSelectDevices()
        {
            List<Device> selectedDevices = new List<Device>();
            //initiate new Array with checkedItemPositions
            Android.Util.SparseBooleanArray sp = listView.CheckedItemPositions;            

            // The keys of CheckedItemPositions are row positions, and a row that was ticked and
            // then unticked can remain with a false value, so only true entries are mapped back
            // through deviceList.
            for (int i = 0; i < sp.Size(); i++)
            {
                if (sp.ValueAt(i))
                {
                    selectedDevices.Add(deviceList.ElementAt(sp.KeyAt(i)));
                }
            }
            // An empty list is passed on as is when nothing is ticked.
            filter.OnFinishSelectDevicesDialog(selectedDevices);
        }
    }
}
