/*
 * Shows the registered devices in a ListView. Each row has the name, the Bluetooth identifier, a
 * status text and a button that switches the device between searched and not searched through the
 * devices controller. The adapter keeps two sequences: originalItems, the full list set by the
 * constructor or Update, and items, the list on screen, which FilterDevices narrows by name.
 * GetView reuses rows through DeviceViewHolder and binds a fresh click listener every time, so
 * each button acts on the item its row currently shows. A successful controller call changes only
 * the button's text and color; the status text is rewritten the next time the row is bound.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Java.Lang;
using static Android.Views.View;
using System.Collections.Generic;
using System.Linq;
using ClientApplication.Model.Devcice;
using ClientApplication.Controller.Devices;
using Unity;

namespace AndroidApplication.View.Device.Overview
{
    public class DeviceListAdapter : BaseAdapter<ClientApplication.Model.Devcice.Device>
    {
        private readonly IDevicesController _devicesController;

        private IEnumerable<ClientApplication.Model.Devcice.Device> items;

        // a copy of the original list of items
        // that will remain unchanged.
        private IEnumerable<ClientApplication.Model.Devcice.Device> originalItems;
        private Activity context;
        /// <summary>
        /// The fraction of the distance to white that ChangeColorBrightness adds to each channel;
        /// 0.2 lightens a color by a fifth of that distance.
        /// </summary>
        private const float correctionFactor = 0.2f;

        public DeviceListAdapter(Activity context, IEnumerable<ClientApplication.Model.Devcice.Device> items) :
            base()
        {
            _devicesController = MainApplication.DIContainer.Resolve<IDevicesController>();
            originalItems = items;
            this.items = items;
            this.context = context;
        }

        /// <summary>
        /// Ids are positions in the current, possibly filtered, list, so they shift whenever the
        /// filter or the data changes.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// The indexer and Count both read items, so positions refer to the filtered list;
        /// DeviceSettingsFragment relies on this when it resolves a tapped row.
        /// </summary>
        public override ClientApplication.Model.Devcice.Device this[int position] => items.ElementAt(position);

        public override int Count => items.Count();

        public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
        {
            DeviceViewHolder holder = null;
            var item = this[position];
            var view = convertView;

            // A recycled row carries its holder in Tag; when there is no view, or its Tag is not a
            // DeviceViewHolder, a new row is inflated.
            if (view != null)
            {
                holder = view.Tag as DeviceViewHolder;
            }

            if (holder == null)
            {
                holder = new DeviceViewHolder();
                view = context.LayoutInflater.Inflate(Resource.Layout.deviceListLayout, null);
                holder.Name = view.FindViewById<TextView>(Resource.Id.deviceName);
                holder.Id = view.FindViewById<TextView>(Resource.Id.deviceId);
                holder.Status = view.FindViewById<TextView>(Resource.Id.deviceStatus);
                holder.Button = view.FindViewById<Button>(Resource.Id.btnDeviceStatus);
                holder.alert = new AlertDialog.Builder(context);
                view.Tag = holder;
            }

            holder.Name.Text = item.Name;
            holder.Id.Text = item.BluetoothIdentifier.ToString();
            // Any status other than NotSearched is shown as lost.
            string status = item.DeviceStatus != DeviceStatus.NotSearched ? context.Resources.GetString(Resource.String.device_lost) : context.Resources.GetString(Resource.String.device_found);
            holder.Status.Text = status;

            Button button = holder.Button;

            // A focusable button inside a list row would take focus away from the row and stop the
            // ListView's item clicks, so it is made non-focusable.
            button.Focusable = false;

            // Based on the status of the device, the text and button color will be changed.
            if (item.DeviceStatus != DeviceStatus.NotSearched)
            {
                // The button shows the action to take next. A searched device offers "not
                // searched" in light red, and a not searched device offers "searched" in green.
                button.Text = context.Resources.GetString(Resource.String.device_button_notSearched);
                button.SetBackgroundColor(ChangeColorBrightness(Color.ParseColor(context.Resources.GetString(Resource.String.ligthRedButton))));
            }
            else
            {
                button.Text = context.Resources.GetString(Resource.String.device_button_searched);
                button.SetBackgroundColor(ChangeColorBrightness(Color.ParseColor(context.Resources.GetString(Resource.String.greenButton))));
            }

            // The new listener replaces the one set by the row's previous binding, so a recycled
            // row's button acts on the device shown now, not on the one it showed before.
            button.SetOnClickListener(new ButtonClickListener(context, item, _devicesController));

            return view;
        }

        /// <summary>
        /// Moves each color channel a fifth of the way toward 255 and keeps alpha. For example, a
        /// channel of 100 becomes (255 − 100) × 0.2 + 100 = 131, and 200 becomes 211; the cast to
        /// int drops any fraction, so 101 gives 131.8 and then 131.
        /// </summary>
        public static Color ChangeColorBrightness(Color color)
        {
            float R = color.R;
            float G = color.G;
            float B = color.B;

            R = ((255 - R) * correctionFactor) + R;
            G = ((255 - G) * correctionFactor) + G;
            B = ((255 - B) * correctionFactor) + B;

            return Color.Argb((int)color.A, (int)R, (int)G, (int)B);
        }

        public void FilterDevices(string constraint)
        {
            List<ClientApplication.Model.Devcice.Device> filteredList = new List<ClientApplication.Model.Devcice.Device>();

            // Filtering always starts from originalItems, so filters never stack. The match is a
            // case-insensitive substring test on Name; an empty constraint keeps every device, and
            // the existing order is preserved.
            foreach (var device in originalItems)
            {
                if (device.Name.ToLower().Contains(constraint.ToLower()))
                {
                    filteredList.Add(device);
                }
            }

            items = filteredList;
            NotifyDataSetChanged();
        }

        public void Update(IEnumerable<ClientApplication.Model.Devcice.Device> updatedItems)
        {
            // To improve stability and performance,
            // the list needs to be sorted manually when changed.
            List<ClientApplication.Model.Devcice.Device> items = new List<ClientApplication.Model.Devcice.Device>(updatedItems);
            // The list is sorted by Name with string.CompareTo, which compares
            // culture-sensitively. Update replaces both lists, so any active filter is dropped
            // until FilterDevices runs again.
            items.Sort(delegate (ClientApplication.Model.Devcice.Device x, ClientApplication.Model.Devcice.Device y)
            { return x.Name.CompareTo(y.Name); });

            originalItems = items;
            this.items = items;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Holds the device of a single row binding; GetView creates a new instance on every
        /// binding.
        /// </summary>
        private class ButtonClickListener : Java.Lang.Object, Android.Views.View.IOnClickListener
        {
            private readonly IDevicesController _devicesController;
            private Activity context;
            private ClientApplication.Model.Devcice.Device device;

            public ButtonClickListener(Activity context, ClientApplication.Model.Devcice.Device device, IDevicesController _devicesController)
            {
                this._devicesController = _devicesController;
                this.context = context;
                this.device = device;
            }

            public void OnClick(Android.Views.View v)
            {
                btnOneClick((Button)v);
            }

            // changes the states of the Buttons within the list
            private void btnOneClick(Button Button)
            {
                // The button's text serves as its state. The searched label means the device is
                // not yet searched, and it is marked searched at once; any other text asks for
                // confirmation before marking the device not searched.
                if (Button.Text == context.Resources.GetString(Resource.String.device_button_searched))
                {
                    try
                    {
                        // The continuation runs on the thread pool, so the button is updated
                        // inside RunOnUiThread. On success the button shows the opposite action,
                        // matching what GetView draws for the new status.
                        _devicesController.MarkDeviceAsSearched(device.BluetoothIdentifier).ContinueWith(task =>
                        {
                            context.RunOnUiThread(() =>
                            {
                                if (task.Result)
                                {
                                    Button.Text = context.Resources.GetString(Resource.String.device_button_notSearched);
                                    Button.SetBackgroundColor(ChangeColorBrightness(Color.ParseColor(context.Resources.GetString(Resource.String.ligthRedButton))));
                                }
                                else
                                {
                                    Toast.MakeText(context, "Setting the status to Searched failed. Are you connected to the Internet?", ToastLength.Long).Show();
                                }
                            });
                        });
                    }
                    catch (System.ArgumentNullException ex)
                    {
                        // Only exceptions thrown before the task starts reach these blocks; the
                        // button is left unchanged.
                        Toast.MakeText(context, ex.Message + " is null.", ToastLength.Short).Show();
                    }
                    catch (System.InvalidOperationException ex)
                    {
                        Toast.MakeText(context, ex.Message, ToastLength.Short).Show();
                    }
                }
                else
                {
                    ShowAlertDialog(Button);
                }
            }

            private void ShowAlertDialog(Button Button)
            {
                // Confirmation is asked only in this direction. The positive button calls
                // MarkDeviceAsNotSearched, and on success the button returns to the green searched
                // label.
                AlertDialog.Builder alert = new AlertDialog.Builder(context);
                alert.SetTitle(context.Resources.GetString(Resource.String.device_dialog_title));
                alert.SetMessage(context.Resources.GetString(Resource.String.device_dialog_message));

                alert.SetPositiveButton(context.Resources.GetString(Resource.String.device_button_notSearched), (senderAlert, args) =>
                {
                    try
                    {
                        _devicesController.MarkDeviceAsNotSearched(device.BluetoothIdentifier).ContinueWith(task =>
                        {
                            context.RunOnUiThread(() =>
                            {
                                if (task.Result)
                                {
                                    Button.Text = context.Resources.GetString(Resource.String.device_button_searched);
                                    Button.SetBackgroundColor(ChangeColorBrightness(Color.ParseColor(context.Resources.GetString(Resource.String.greenButton))));
                                }
                                else
                                {
                                    Toast.MakeText(context, "Setting the status to Found failed. Are you connected to the Internet?", ToastLength.Long).Show();
                                }
                            });
                        });
                    }
                    catch (System.ArgumentNullException ex)
                    {
                        Toast.MakeText(context, ex.Message + " is null.", ToastLength.Short).Show();
                    }
                    catch (System.InvalidOperationException ex)
                    {
                        Toast.MakeText(context, ex.Message, ToastLength.Short).Show();
                    }
                });
                alert.SetNegativeButton(context.Resources.GetString(Resource.String.device_dialog_buttonNegative), (senderAlert, args) =>
                {
                    // Do nothing.
                });

                Dialog dialog = alert.Create();
                dialog.Show();
            }
        }
    }
}
