/*
 * Shows a dialog that lets the user rename one device or delete it. The name is validated locally
 * and then sent through the devices controller. The dialog closes when the controller reports
 * success and shows a toast otherwise. Delete asks for confirmation in a second dialog before
 * calling the controller. Results of the async calls are marshalled back to the UI thread through
 * the hosting activity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using Android.Support.V4.App;
using ClientApplication.Controller.Devices;
using ClientApplication.Controller.Input;
using Unity;
using ClientApplication.Model.Devcice;

namespace AndroidApplication.View.Device.Detail
{
    public class DeviceDetailFragment : Android.Support.V4.App.DialogFragment {

        private IDevicesController _devicesController;
        private IDeviceRepository deviceRepository;
        private IInputValidater _inputValidater;

        private EditText nameText;
        private ClientApplication.Model.Devcice.Device device;
        /// <summary>
        /// Guards against sending a second rename while one is running.
        /// </summary>
        private bool IsAlreadyChanged;

        /// <summary>
        /// Dependencies come from the application container. The device supplies the initial name
        /// and the identifier used for rename and delete.
        /// </summary>
        public DeviceDetailFragment(ClientApplication.Model.Devcice.Device device) : base() {
            deviceRepository = MainApplication.DIContainer.Resolve<IDeviceRepository>();
            _devicesController = MainApplication.DIContainer.Resolve<IDevicesController>();
            _inputValidater = MainApplication.DIContainer.Resolve<IInputValidater>();
            this.device = device;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState) {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            LayoutInflater inflater = Activity.LayoutInflater;

            // Inflated without a parent because the AlertDialog hosts the view.
            Android.Views.View view = inflater.Inflate(Resource.Layout.device_detail, null);

            SetEditText(view);
            SetButton(view);

            builder.SetView(view)
                .SetTitle(Resources.GetString(Resource.String.device_detail_change_name_description))
                .SetNegativeButton(Resources.GetString(Resource.String.sa_cancel), (o, e) => {
                })
                .SetPositiveButton(Resources.GetString(Resource.String.apply), (o, e) => {
                    // The builder's handler is used until OnResume attaches its own click handler
                    // to the button.
                    OnClickedChangeName();
                    });

            return builder.Create();
        }

        public override void OnResume() 
        {
            base.OnResume();
            // Attaching Click replaces the dialog's own listener on the positive button, so the
            // dialog no longer closes itself. It stays open on invalid input and closes only
            // through the Dismiss in OnClickedChangeName. Each resume adds another handler, and
            // IsAlreadyChanged keeps repeated calls from sending twice.
            if (Dialog is AlertDialog alertDialog) {
                var dialogPositiveButton = alertDialog.GetButton((int)DialogButtonType.Positive);

                dialogPositiveButton.Click += (o, e) => 
                {
                    OnClickedChangeName();
                };
            }
        }

        private void SetEditText(Android.Views.View view) {
            nameText = view.FindViewById<EditText>(Resource.Id.textInput_name);
            nameText.Text = device.Name;
        }

        private void SetButton(Android.Views.View view) {
            var deleteButton = view.FindViewById<Button>(Resource.Id.deviceDetail_deleteButton);
            deleteButton.Click += (o, e) => OnClickedDeleteDevice();
        }

        private void OnClickedChangeName()
        {

            if (!Validate()) {
                return;
            }

            // Blocks a repeat request while one is in flight; it is cleared again when the
            // request fails.
            if (IsAlreadyChanged) {
                return;
            }
            // Set before the request is sent. Every failure path below resets it so the user can
            // try again.
            IsAlreadyChanged = true;

            string newName = nameText.Text;

            try {
                // Exceptions thrown synchronously by the controller are caught below and shown as
                // toasts; a failed result arrives through the task instead.
                _devicesController.ChangeDeviceName(device.BluetoothIdentifier, newName).ContinueWith(task =>
                {
                    // The continuation runs off the UI thread, so dismissing the dialog and
                    // showing a toast must be marshalled back to it, unless it was closed meanwhile.
                    Activity?.RunOnUiThread(() =>
                    {
                        // task.Result is the controller's success flag. On failure the guard is
                        // reset so a retry is possible.
                        if (task.Result == true) {
                            Dialog.Dismiss();
                        }
                        else {
                            Toast.MakeText(Activity, "Change device name failed. Are you connected to the Internet?", ToastLength.Long).Show();
                            IsAlreadyChanged = false;
                        }
                    });
                });
            } catch (ArgumentNullException e) {
                Toast.MakeText(Activity, e.Message + " is null.", ToastLength.Short).Show();
                IsAlreadyChanged = false;
            } catch (ArgumentException e) {
                Toast.MakeText(Activity, e.Message + " is null or white space.", ToastLength.Short).Show();
                IsAlreadyChanged = false;
            } catch (InvalidOperationException e) {
                Toast.MakeText(Activity, e.Message, ToastLength.Short).Show();
                IsAlreadyChanged = false;
            }
        }

        /// <summary>
        /// Both checks run, so the field shows the error of the last failing check.
        /// </summary>
        private bool Validate() {
            bool valid = true;

            string name = nameText.Text;

            if (string.IsNullOrEmpty(name)) {
                nameText.Error = Resources.GetString(Resource.String.empty_name);
                valid = false;
            }

            // Example: keeping the current name passes even when IsUsedName reports it, because
            // only a name that differs from this device's own is refused.
            if (_inputValidater.IsUsedName(name)) {
                if (device.Name != name) {
                    nameText.Error = Resources.GetString(Resource.String.device_detail_name_aready_used);
                    valid = false;
                }
            }



            return valid;
        }

        /// <summary>
        /// Builds a confirmation dialog; only its positive button starts the delete.
        /// </summary>
        private void OnClickedDeleteDevice() {
            AlertDialog.Builder alert = new AlertDialog.Builder(Activity);
            alert.SetTitle(Resources.GetString(Resource.String.device_detail_delete_device_dialog_title));
            alert.SetMessage(Resources.GetString(Resource.String.device_detail_delete_device_dialog_description));
            alert.SetPositiveButton(Resources.GetString(Resource.String.device_detail_delete_device_dialog_title), (senderAlert, args) =>
            {
                try {
                    // Only ArgumentNullException is caught around the delete call.
                    _devicesController.DeleteDevice(device.BluetoothIdentifier).ContinueWith(task =>
                    {
                        Activity?.RunOnUiThread(() =>
                        {
                            if (task.Result == true) {
                                // Dialog is this fragment's detail dialog. It closes after a
                                // successful delete, while the confirmation dialog closes by
                                // itself.
                                Dialog.Dismiss();
                            }
                            else {
                                Toast.MakeText(Activity, "Deleting the device failed. Are you connected to the Internet?", ToastLength.Long).Show();
                            }
                        });
                    });
                } catch (ArgumentNullException e) {
                    Toast.MakeText(Activity, e.Message + " is null.", ToastLength.Short).Show();
                }
            });
            alert.SetNegativeButton(Resources.GetString(Resource.String.sa_cancel), (senderAlert, args) =>
            {
                // Cancel needs no action beyond the dialog closing itself.
                return;
            });


            Dialog dialog = alert.Create();
            dialog.Show();
        }
    }
}
