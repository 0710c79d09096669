/*
 * Builds the add-device dialog. In it the user names a device, picks a Bluetooth range, and
 * chooses either this phone or a paired Bluetooth device that is not yet registered; the device is
 * then registered through the devices controller. OnCreateDialog wires the views in a set order,
 * and later steps read fields that earlier steps fill. The spinner callbacks and the radio buttons
 * write the choices into indexBluetoothRange and indexPairedDevice, and Validate and
 * OnClickedAddDevice read them. On resume the paired list is rebuilt and the typed name written
 * back, so a trip to the Bluetooth settings screen keeps the user's input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using ClientApplication.Controller.Devices;
using ClientApplication.Controller.Input;
using ClientApplication.Model;
using ClientApplication.Model.Common;
using ClientApplication.Model.Devcice;
using Java.Lang;
using Unity;

namespace AndroidApplication.View.Device.Detail
{
    public class AddDeviceDialog : DialogFragment, Android.Widget.AdapterView.IOnItemSelectedListener
    {
        private IDeviceRepository deviceRepository;
        private IDevicesController _devicesController;
        private IInputValidater _inputValidater;
        private EditText nameText;
        private TextView linkBluetoothSettings;
        private SpannableString spannableString;
        private string savedName = string.Empty;
        /// <summary>
        /// The order of these labels matches the cases in GetBluetoothRangeOfDevice, so a spinner
        /// position maps straight to a BluetoothRange; reordering one requires reordering the
        /// other.
        /// </summary>
        private static readonly string[] BluetoothRanges = {"< 10m", "10 - 30m", "30 - 50m", "50 - 100m", "> 100m" };
        private static readonly int DefaultBluetoothRange = 1;
        /// <summary>
        /// indexPairedDevice holds either a position in pairedDevices (0 and up) or one of these
        /// two markers, which is why both are negative and cannot clash with a list position.
        /// </summary>
        private static readonly int NoDeviceSelected = -2;
        private static readonly int ThisSmartphoneSelected = -1;
        private static readonly int DefaultSelectedDevice = 0;
        private int indexBluetoothRange = DefaultBluetoothRange;
        private int indexPairedDevice = NoDeviceSelected;
        private List<BluetoothDevice> pairedDevices;
        private ArrayAdapter<string> adapterDevice;
        private Spinner spinnerPairedDevice;
        private string separatorOld = "-";
        private string separatorNew = ":";
        private string networkInterfaceName = "wlan0";
        private string smartphoneAddress;
        private BluetoothAdapter bluetoothAdapter;
        /// <summary>
        /// Set while a registration is pending and cleared only when it fails, so further taps on
        /// the add button cannot start a second registration meanwhile.
        /// </summary>
        private bool IsAlreadyAdded;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            LayoutInflater inflater = Activity.LayoutInflater;

            Android.Views.View view = inflater.Inflate(Resource.Layout.deviceLayout, null);

            _devicesController = MainApplication.DIContainer.Resolve<IDevicesController>();
            deviceRepository = MainApplication.DIContainer.Resolve<IDeviceRepository>();
            _inputValidater = MainApplication.DIContainer.Resolve<IInputValidater>();

            // Order matters here: SetBluetoothAdapter must come before AcquireSmartphoneAddress,
            // whose fallback reads bluetoothAdapter; SetSpinnerDevices and AcquirePairedDevices
            // must both come before FillAdapterDevices; SetRadioButtons looks up
            // smartphoneAddress, so it must follow AcquireSmartphoneAddress.
            SetEditText(view);
            SetSpinnerBluetoothRange(view);
            SetBluetoothAdapter();
            AcquireSmartphoneAddress(view);
            AcquirePairedDevices();
            SetSpinnerDevices(view);
            FillAdapterDevices();
            SetRadioButtons(view);
            SetTextView(view);


            builder.SetView(view).SetTitle(Resource.String.device_dialog_title_add)
                .SetNegativeButton(Resources.GetString(Resource.String.device_dialog_buttonNegative), 
                    (o, e) => { /* Do nothing. */  })
                .SetPositiveButton(Resources.GetString(Resource.String.device_dialog_add), 
                    (o, e) => { OnClickedAddDevice();});

            
            return builder.Create();
        }

        private void SetEditText(Android.Views.View view)
        {
            nameText = view.FindViewById<EditText>(Resource.Id.deviceNameInput);
        }

        private void SetSpinnerBluetoothRange(Android.Views.View view)
        {
            Spinner bluetoothRangeSpinner = view.FindViewById<Spinner>(Resource.Id.deviceRangeSpinner);
            ArrayAdapter<string> bluetoothRangeAdapter = new ArrayAdapter<string>(Activity, 
                Android.Resource.Layout.SimpleSpinnerItem, BluetoothRanges);

            bluetoothRangeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            bluetoothRangeSpinner.Adapter = bluetoothRangeAdapter;
            // Both spinners share this fragment as their listener, and OnItemSelected tells them
            // apart by parent.Id.
            bluetoothRangeSpinner.OnItemSelectedListener = this;

            // Also fixes the starting choice, so TenToThirtyMeters is registered when the user does
            // not touch the range spinner.
            bluetoothRangeSpinner.SetSelection(DefaultBluetoothRange);
        }

        private void SetBluetoothAdapter()
        {
            bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
        }

        private void AcquireSmartphoneAddress(Android.Views.View view)
        {
            try
            {
                //Retrieves WLAN interface
                foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // The interface name is lower-cased before the comparison, so the match
                    // ignores case; if no interface has this name, smartphoneAddress stays null.
                    if (!netInterface.Name.ToLower().Equals(networkInterfaceName))
                        continue;

                    //Retrieves the physical address, which is equal to the bluetooth address. Note: Bluetooth ans Wi-Fi use the same antenna.
                    byte[] addressBytes = netInterface.GetPhysicalAddress().GetAddressBytes();

                    //If address is not retrieved correctly, the bluetooth address will be used (deprecated since Android API version 23).
                    if (addressBytes == null)
                    {
                        smartphoneAddress = bluetoothAdapter.Address;

                        //Radio button "This smartphone" will be set to not clickable.
                        view.FindViewById<RadioButton>(Resource.Id.deviceOwnSmartphone).Enabled = false;
                        break;
                    }

                    // BitConverter.ToString writes the bytes as hex pairs joined by '-', so {0x0A,
                    // 0x1B} becomes "0A-1B", and the replace turns that into "0A:1B", the colon
                    // form later passed to BluetoothIdentifier.CreateFromHexString.
                    smartphoneAddress = BitConverter.ToString(addressBytes).Replace(separatorOld, separatorNew);

                    if (smartphoneAddress == "02:00:00:00:00:01")
                    {
                        smartphoneAddress = "02:00:00:00:00:02";
                    }
                    break;
                }
            }
            // If there is an error while retrieving the MAC address, the bluetooth address will be used (deprecated since Android API version 23).
            catch (System.Exception e)
            {
                // This is the same fallback as the null-bytes branch: the adapter's own address is
                // stored and the own-smartphone radio button is disabled.
                smartphoneAddress = bluetoothAdapter.Address;

                view.FindViewById<RadioButton>(Resource.Id.deviceOwnSmartphone).Enabled = false;
            }
        }

        private void SetSpinnerDevices(Android.Views.View view)
        {
            spinnerPairedDevice = view.FindViewById<Spinner>(Resource.Id.deviceChoosePairedDevice);
            adapterDevice = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem);
            adapterDevice.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);

            spinnerPairedDevice.Adapter = adapterDevice;
            spinnerPairedDevice.OnItemSelectedListener = this;
        }

        // Retrieves all paired devices of the smartphone that are not already registered as device in the app.
        // First,
        // all paired devices of the smartphone are retrieved.
        // Then, for each of these devices it is checked if it is already registered as a device in the app;
        // if not, it is added to the list of paired devices.
        private void AcquirePairedDevices()
        {
            ICollection<BluetoothDevice> pairedDevices = bluetoothAdapter.BondedDevices;

            this.pairedDevices = new List<BluetoothDevice>();

            IEnumerable<ClientApplication.Model.Devcice.Device> devices = deviceRepository.GetModels();

            foreach (BluetoothDevice device in pairedDevices)
            {
                // Note that bluetoothID is a reference type.
                BluetoothIdentifier bluetoothID = BluetoothIdentifier.CreateFromHexString(device.Address);
                bool exists = false;

                foreach (ClientApplication.Model.Devcice.Device registeredDevices in devices)
                {
                    if (registeredDevices.BluetoothIdentifier.Equals(bluetoothID))
                    {
                        exists = true;
                        break;
                    }
                }

                if (!exists) 
                {
                    this.pairedDevices.Add(device);
                }
            }

            // The selection index is reset on every call, so UpdateAdapterDevices saves it
            // beforehand in order to restore it.
            if (this.pairedDevices.Count == 0)
            {
                indexPairedDevice = NoDeviceSelected;
            }
            else
            {
                indexPairedDevice = DefaultSelectedDevice;
            }
            
        }

        private void FillAdapterDevices()
        {
            foreach (BluetoothDevice device in pairedDevices)
            {
                // Entries go into the spinner in the same order as pairedDevices, so a spinner
                // position is also an index into pairedDevices.
                adapterDevice.Add(device.Name);
            }

            if (pairedDevices.Count == 0)
            {
                // With no candidates the spinner still shows this one placeholder at position 0;
                // Validate rejects that position because pairedDevices is empty.
                adapterDevice.Add(Resources.GetString(Resource.String.device_dialog_noPairedDevice));
            }
        }

        /// <summary>
        /// Rebuilds the spinner on resume, so devices paired in the Bluetooth settings screen
        /// appear and already registered ones stay out. The choice made before keeps its place
        /// while the rebuilt list still has it, as the spinner and the radio buttons keep showing it.
        /// </summary>
        private void UpdateAdapterDevices()
        {
            // Example: a saved index of 2 with a rebuilt list of two devices fails the "below
            // Count" test, so the index keeps the 0 set by AcquirePairedDevices. A saved -1 (this
            // phone) always passes and is kept, even when the list is empty.
            int selectedDevice = indexPairedDevice;
            adapterDevice.Clear();
            AcquirePairedDevices();
            FillAdapterDevices();

            if (selectedDevice != NoDeviceSelected && selectedDevice < pairedDevices.Count)
            {
                indexPairedDevice = selectedDevice;
            }
        }

        // Set onCheckedRadioButtonListeners for the both radio buttons.
        private void SetRadioButtons(Android.Views.View view)
        {
            RadioButton ownSmartphone = view.FindViewById<RadioButton>(Resource.Id.deviceOwnSmartphone);
            RadioButton pairedDevice = view.FindViewById<RadioButton>(Resource.Id.deviceFromPairedList);
            ownSmartphone.Click += RadioButtonClickThisSmartphone;
            pairedDevice.Click += RadioButtonClickPairedDevice;
            // The paired-device option starts checked, which matches AcquirePairedDevices treating
            // the first paired device as the starting choice.
            pairedDevice.Checked = true;

            IEnumerable<ClientApplication.Model.Devcice.Device> devices = deviceRepository.GetModels();

            BluetoothIdentifier id = BluetoothIdentifier.CreateFromHexString(smartphoneAddress);

            bool alreadyExists = false;

            foreach (ClientApplication.Model.Devcice.Device existingDevice in devices)
            {
                if (existingDevice.BluetoothIdentifier.Equals(id))
                {
                    alreadyExists = true;
                    break;
                }
            }

            // This step can only disable the button; a button already disabled by
            // AcquireSmartphoneAddress stays disabled.
            if (alreadyExists)
            {
                ownSmartphone.Enabled = false;
            }
        }

        private void RadioButtonClickThisSmartphone(object sender, System.EventArgs e)
        {
            spinnerPairedDevice.Enabled = false;
            // Clearing the text hides the link to the Bluetooth settings while this phone is
            // chosen; RadioButtonClickPairedDevice shows it again through FillTextLink.
            linkBluetoothSettings.Text = string.Empty;
            indexPairedDevice = ThisSmartphoneSelected;
        }

        

        private void RadioButtonClickPairedDevice(object sender, System.EventArgs e)
        {
            spinnerPairedDevice.Enabled = true;
            FillTextLink();

            // Choosing this option moves the selection to the first paired device, or to
            // NoDeviceSelected when the list is empty, whatever position the spinner showed
            // before.
            if (pairedDevices.Count > 0)
            {
                indexPairedDevice = DefaultSelectedDevice;
            }
            else
            {
                indexPairedDevice = NoDeviceSelected; 
            }
            
        }

        private void SetTextView(Android.Views.View view)
        {
            spannableString = new SpannableString(Resources.GetString(Resource.String.device_dialog_LinkText));
            MyClickableSpan myClickableSpan = new MyClickableSpan();

            myClickableSpan.Click += v => OnClickedPairingScreen();
            // Only characters 29 to 32 of the string resource are clickable, because the end
            // offset is exclusive; these offsets must change together with that string's text.
            spannableString.SetSpan(myClickableSpan, 29, 33, SpanTypes.ExclusiveExclusive);

            linkBluetoothSettings = view.FindViewById<TextView>(Resource.Id.deviceLinkBluetoothSettings);

            FillTextLink();
        }

        private void OnClickedPairingScreen()
        {
            // The typed name is saved before leaving, because OnResume writes savedName back into
            // the field when the user returns.
            savedName = nameText.Text;

            Intent intent = new Intent(Android.Provider.Settings.ActionBluetoothSettings);
            Activity.StartActivity(intent);
        }
       
        private void FillTextLink()
        {
            linkBluetoothSettings.TextFormatted = spannableString;
            // LinkMovementMethod is what makes the ClickableSpan react to taps; without it the
            // text is shown but clicks on the span do nothing.
            linkBluetoothSettings.MovementMethod = new LinkMovementMethod();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Get the dialog positive button and change the onClickListener
            AlertDialog d = (AlertDialog)Dialog;
            if (d != null)
            {
                Button positive = d.GetButton((int)DialogButtonType.Positive);
                // Subscribing to Click replaces the dialog's own listener on this button, so
                // pressing it no longer closes the dialog by itself. The dialog stays open after a
                // failed validation and closes through Dialog.Dismiss after a successful
                // registration.
                positive.Click += (o, e) => { OnClickedAddDevice(); };
            }
            // Brings back the name saved when the dialog last paused.
            nameText.Text = savedName;
            UpdateAdapterDevices();
        }

        public override void OnPause()
        {
            base.OnPause();
            savedName = nameText.Text;
        }

        public void OnItemSelected(AdapterView parent, Android.Views.View view, int position, long id)
        {
            // The two checks are independent, and a parent with any other id changes nothing.
            if (parent.Id == Resource.Id.deviceRangeSpinner)
            {
                indexBluetoothRange = position;
            }

            if (parent.Id == Resource.Id.deviceChoosePairedDevice)
            {
                indexPairedDevice = position;
            }
        }

        public void OnNothingSelected(AdapterView parent)
        {
            if (parent.Id == Resource.Id.deviceRangeSpinner)
            {
                indexBluetoothRange = DefaultBluetoothRange;
            }

            if (parent.Id == Resource.Id.deviceChoosePairedDevice)
            {
                // This falls back to position 0 even when pairedDevices is empty, and Validate
                // then rejects the choice.
                indexPairedDevice = DefaultSelectedDevice;
            }
        }

        private void OnClickedAddDevice()
        {
            // Validate always runs first and shows its errors; the flag then blocks a second call
            // while a registration is still pending.
            if (!Validate() || IsAlreadyAdded)
            {
                return;
            }

            this.IsAlreadyAdded = true;
            string name = nameText.Text;

            try
            {
                // RegisterDevice yields a Task<bool>. ContinueWith without a scheduler runs the
                // continuation on the thread pool, so the result is handled inside RunOnUiThread.
                // The null-conditional on Activity skips that step when the fragment is no longer
                // attached.
                _devicesController.RegisterDevice(name, BluetoothIdentifier.CreateFromHexString(GetSelectedDeviceAddress()), GetBluetoothRangeOfDevice()).ContinueWith(task =>
                {
                    Activity?.RunOnUiThread(() =>
                    {
                        if (task.Result)
                        {
                            Dialog.Dismiss();
                        }
                        else
                        {
                            Toast.MakeText(Activity, "Adding the device failed. Maybe, it is already registered or you are not connected to the Internet.", ToastLength.Long).Show();
                            this.IsAlreadyAdded = false;
                        }
                    });
                });
            }
            catch (System.ArgumentNullException ex)
            {
                // These blocks see only exceptions thrown synchronously while the arguments are
                // built or RegisterDevice is started; each one re-enables the add button.
                Toast.MakeText(Activity, ex.Message + " is null.", ToastLength.Short).Show();
                this.IsAlreadyAdded = false;
            }
            catch (System.ArgumentException ex)
            {
                // ArgumentNullException derives from ArgumentException, so it is caught by the
                // block above, and only other argument errors arrive here.
                Toast.MakeText(Activity, ex.Message + " is null or white space.", ToastLength.Short).Show();
                this.IsAlreadyAdded = false;
            }
        }

        /// <summary>
        /// Cases 0 to 4 follow the order of BluetoothRanges; for example, "30 - 50m" sits at
        /// position 2 and yields ThirtyToFiftyMeters.
        /// </summary>
        private BluetoothRange GetBluetoothRangeOfDevice()
        {
            // Any index past 3 is treated as OverHundredMeters.
            switch (indexBluetoothRange)
            {
                case 0:
                    return BluetoothRange.LessThanTenMeters;
                case 1:
                    return BluetoothRange.TenToThirtyMeters;
                case 2:
                    return BluetoothRange.ThirtyToFiftyMeters;
                case 3:
                    return BluetoothRange.FiftyToHundredMeters;
                default:
                    return BluetoothRange.OverHundredMeters;
            }
        }

        private string GetSelectedDeviceAddress()
        {
            // A valid paired-list position takes precedence, and -1 gives this phone's address.
            // Any other value, including NoDeviceSelected or a position past the end of the list,
            // gives null.
            if (pairedDevices.Count > 0 && indexPairedDevice >= 0 && indexPairedDevice < pairedDevices.Count)
            {
                return pairedDevices[indexPairedDevice].Address;
            }
            if (indexPairedDevice == ThisSmartphoneSelected)
            {
                return smartphoneAddress;
            }

            return null;
        }

        private bool Validate()
        {
            // Every check runs even after one fails, so all errors show at once; when both name
            // checks fail, the second message replaces the first on the field.
            bool isValidated = true;
            string name = nameText.Text;
            string address = GetSelectedDeviceAddress();

            if (string.IsNullOrEmpty(name))
            {
                nameText.Error = Resources.GetString(Resource.String.deviceIsInvalid_error);
                isValidated = false;
            }

            if (_inputValidater.IsUsedName(name))
            {
                nameText.Error = Resources.GetString(Resource.String.nameAlreadyExists_error);
                isValidated = false;
            }

            // The second condition catches the placeholder entry: with an empty paired list the
            // spinner can still report position 0.
            if (this.indexPairedDevice == NoDeviceSelected || (this.indexPairedDevice >= 0 && this.pairedDevices.Count == 0))
            {
                Toast.MakeText(this.Activity, Resources.GetString(Resource.String.device_dialog_choosePairedDeviceError), ToastLength.Short).Show();
                isValidated = false;
            }

            return isValidated;
        }


    }
}
