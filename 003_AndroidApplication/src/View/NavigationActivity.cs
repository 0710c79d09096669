/*
 * Hosts the main screen. A bottom bar of four tabs swaps the map, location list, device settings
 * and user settings fragments into one frame, and the toolbar menu is rebuilt for whichever
 * fragment is shown. A shared filter from the DI container holds the selected devices and time
 * interval. On each switch its change listener moves to the map or list fragment, and its state is
 * loaded from and saved to shared preferences around the activity lifecycle. The toolbar menu also
 * opens the device, time and add-device dialogs and handles logout, and the notification service
 * starts at launch when its stored switch is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using AndroidApplication.Services.Notifications;
using AndroidApplication.View.Device.Detail;
using AndroidApplication.View.Device.Overview;
using AndroidApplication.View.Locations.Filter;
using AndroidApplication.View.Locations.List;
using AndroidApplication.View.Locations.Map;
using AndroidApplication.View.Login;
using AndroidApplication.View.UserSettings;
using ClientApplication.Controller.UserSettings;
using ClientApplication.Model.Common;
using ClientApplication.Model.Filter;
using Unity;
using Fragment = Android.Support.V4.App.Fragment;
using ImageButton = Android.Widget.ImageButton;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using SearchView = Android.Support.V7.Widget.SearchView;

namespace AndroidApplication.View
{
    /// <summary>
    /// Locked to portrait. AdjustPan pans the window instead of resizing it when the soft keyboard
    /// opens.
    /// </summary>
    [Android.App.Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class NavigationActivity : AppCompatActivity
    {
        private IUserSettingsController _userSettingsController;
        /// <summary>
        /// The fragment currently in the frame. PaintSelectedTab and OnCreateOptionsMenu both read
        /// it, so DisplayFirstFragment must set it before either runs.
        /// </summary>
        private Fragment selectedFragment;
        /// <summary>
        /// Shared filter instance. Every tab switch clears its listeners first, so at most one
        /// fragment listens for changes at a time.
        /// </summary>
        private IFilter filter;

        private Toolbar toolbar;

        private ImageView mapIcon;
        private ImageView listIcon;
        private ImageView devicesIcon;
        private ImageView settingsIcon;

        private TextView mapText;
        private TextView listText;
        private TextView devicesText;
        private TextView settingsText;

        /// <summary>
        /// One instance per tab, created once in CreateFragments and reused on every switch, so
        /// returning to a tab puts the same object back into the frame.
        /// </summary>
        private Fragment observationMapFragment;
        private Fragment locationListViewFragment;
        private Fragment deviceSettingsFragment;
        private Fragment userSettingsFragment;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_navigation);

            // Both must be resolved before the Get… calls below, which write into the filter.
            _userSettingsController = MainApplication.DIContainer.Resolve<IUserSettingsController>();
            filter = MainApplication.DIContainer.Resolve<IFilter>();

            // The fragments must exist before DisplayFirstFragment places one in the frame and
            // before any tab click can select one.
            CreateFragments();

            // Restores the saved time interval and device selection into the filter before any
            // fragment is shown.
            GetSelectedTimeInterval();
            GetSelectedDevices();

            // The toolbar and bottom bar views are looked up before the first fragment is
            // displayed, because DisplayFirstFragment calls DrawColors, which dereferences the
            // icon and text fields.
            SetToolbar();
            SetBottomNavigationView();



            DisplayFirstFragment();

            StartNotificationService();
        }

        /// <summary>
        /// Creates the navigationActivity fragments.
        /// </summary>
        private void CreateFragments()
        {
            observationMapFragment = new ObservationMapFragment();
            locationListViewFragment = new LocationListView();
            deviceSettingsFragment = new DeviceSettingsFragment();
            userSettingsFragment = new UserSettingsFragment();
        }
        /// <summary>
        /// Starts the notification service.
        /// </summary>
        private void StartNotificationService()
        {
            // Reads the same file and key that OnClickedLogout checks. A missing key counts as
            // false, and then the service is not started.
            var sharedPreferences = GetSharedPreferences(Resources.GetString(Resource.String.notificationSharedPreferences), FileCreationMode.Private);
            var isNotificationSwitchActive = sharedPreferences.GetBoolean(Resources.GetString(Resource.String.isNotificationSwitchActive), false);

            if (isNotificationSwitchActive)
            {
                StartService(new Intent(this, typeof(NotificationsService)));
            }
        }

        /// <summary>
        /// When the navigationActivity has no fragments on the backstack and user clicks on back button, the app is moved to the background.
        /// Otherwise, return to previous fragment.
        /// </summary>
        public override void OnBackPressed()
        {
            // The first fragment is committed without AddToBackStack, so a count of zero means
            // only that initial screen is left.
            var numberOfFragments = SupportFragmentManager.BackStackEntryCount;

            if (numberOfFragments == 0)
            {
                // move app to background
                MoveTaskToBack(true);
            }
            else
            {
                // return to last fragment
                base.OnBackPressed();

                // After the pop the frame holds the previous fragment. It is looked up by
                // container id because selectedFragment still points at the fragment just left.
                selectedFragment = SupportFragmentManager.FindFragmentById(Resource.Id.navigationActivityFrameLayout);
                // As on a tab click, only the fragment now shown listens for filter changes.
                filter.RemoveAllFilterChangedListener();
                if (selectedFragment is FilterChangedListener filterChangedListener)
                {
                    filter.SetFilterChangedListener(filterChangedListener);
                }
                InvalidateOptionsMenu(); // calls OnCreateOptionsMenu is called
                // Re-tints the bottom bar to match the fragment brought back by the pop.
                DrawColors();
            }
        }

        /// <summary>
        /// Sets the toolbar.
        /// </summary>
        private void SetToolbar()
        {
            // Must run before the first OnCreateOptionsMenu, which reads toolbar.Menu to find the
            // device search item.
            toolbar = FindViewById<Toolbar>(Resource.Id.toolBar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = string.Empty;
        }

        /// <summary>
        /// Sets the bottomNavigationView.
        /// </summary>
        private void SetBottomNavigationView()
        {
            // Each tab is a LinearLayout whose click runs the matching navigation method. Its icon
            // and text are kept in fields so DrawColors can recolor them.
            var mapButton = FindViewById<LinearLayout>(Resource.Id.mapButton);
            mapButton.Click += (o, e) => { OnClickedNavigateToMap(); };
            mapIcon = FindViewById<ImageView>(Resource.Id.mapImageView);
            mapText = FindViewById<TextView>(Resource.Id.mapTextView);

            var listButton = FindViewById<LinearLayout>(Resource.Id.listButton);
            listButton.Click += (o, e) => { OnClickedNavigateToList(); };
            listIcon = FindViewById<ImageView>(Resource.Id.listImageView);
            listText = FindViewById<TextView>(Resource.Id.listTextView);

            var devicesButton = FindViewById<LinearLayout>(Resource.Id.devicesButton);
            devicesButton.Click += (o, e) => { OnClickedNavigateToDeviceSettings(); };
            devicesIcon = FindViewById<ImageView>(Resource.Id.devicesImageView);
            devicesText = FindViewById<TextView>(Resource.Id.devicesTextView);

            var settingsButton = FindViewById<LinearLayout>(Resource.Id.settingsButton);
            settingsButton.Click += (o, e) => { OnClickedNavigateToSettings(); };
            settingsIcon = FindViewById<ImageView>(Resource.Id.settingsImageView);
            settingsText = FindViewById<TextView>(Resource.Id.settingsTextView);
        }

        /// <summary>
        /// Displays the first fragment.
        /// </summary>
        private void DisplayFirstFragment()
        {
            // Device settings is the start tab. It is not added to the back stack, and
            // OnBackPressed relies on that to detect the root screen. No filter listener is
            // registered here, just as on a later click of that tab.
            selectedFragment = deviceSettingsFragment;
            SupportFragmentManager.BeginTransaction()
                                  .Replace(Resource.Id.navigationActivityFrameLayout, selectedFragment)
                                  .Commit();

            DrawColors();
        }

        /// <summary>
        /// Draws the colors of the bottomNavigationView.
        /// </summary>
        private void DrawColors()
        {
            // Order matters: all eight views are reset to gray first, then only the selected tab
            // is painted. That leaves one tab highlighted, or none if the fragment's class name is
            // not matched.
            ClearColors();
            PaintSelectedTab();
        }

        /// <summary>
        /// Clears the colors of the bottomNavigationView.
        /// </summary>
        private void ClearColors()
        {
            mapIcon.SetColorFilter(Color.Gray);
            mapText.SetTextColor(Color.Gray);
            listIcon.SetColorFilter(Color.Gray);
            listText.SetTextColor(Color.Gray);
            devicesIcon.SetColorFilter(Color.Gray);
            devicesText.SetTextColor(Color.Gray);
            settingsIcon.SetColorFilter(Color.Gray);
            settingsText.SetTextColor(Color.Gray);
        }

        /// <summary>
        /// Paints the selected tab of the bottomNavigationView.
        /// </summary>
        private void PaintSelectedTab()
        {
            // Matches on the runtime class name as a string. Renaming one of the fragment classes
            // sends it to the default branch and leaves every tab gray.
            var selectedFragmentType = selectedFragment.GetType().Name;
            switch (selectedFragmentType)
            {
                case "ObservationMapFragment":
                    // The highlight color is a string resource parsed by Color.ParseColor, so the
                    // resource must hold a color string that ParseColor accepts.
                    mapIcon.SetColorFilter(Color.ParseColor(Resources.GetString(Resource.String.dodgerBlue)));
                    mapText.SetTextColor(Color.ParseColor(Resources.GetString(Resource.String.dodgerBlue)));
                    break;

                case "LocationListView":
                    listIcon.SetColorFilter(Color.ParseColor(Resources.GetString(Resource.String.dodgerBlue)));
                    listText.SetTextColor(Color.ParseColor(Resources.GetString(Resource.String.dodgerBlue)));
                    break;

                case "DeviceSettingsFragment":
                    devicesIcon.SetColorFilter(Color.ParseColor(Resources.GetString(Resource.String.dodgerBlue)));
                    devicesText.SetTextColor(Color.ParseColor(Resources.GetString(Resource.String.dodgerBlue)));
                    break;

                case "UserSettingsFragment":
                    settingsIcon.SetColorFilter(Color.ParseColor(Resources.GetString(Resource.String.dodgerBlue)));
                    settingsText.SetTextColor(Color.ParseColor(Resources.GetString(Resource.String.dodgerBlue)));
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Navigates to map and adds map to backstack.
        /// </summary>
        private void OnClickedNavigateToMap()
        {
            // Clearing first ensures the previous tab's fragment stops receiving filter changes
            // before the map registers.
            filter.RemoveAllFilterChangedListener();
            selectedFragment = observationMapFragment;
            // The cast succeeds because the field always holds an ObservationMapFragment. The call
            // also needs that type to be accepted as a filter listener.
            filter.SetFilterChangedListener((ObservationMapFragment)selectedFragment);

            // Every tab click pushes a back stack entry, even when the current tab is tapped
            // again. For example, tapping map, list, map gives three entries, and Back retraces
            // them one at a time.
            SupportFragmentManager.BeginTransaction()
                                  .Replace(Resource.Id.navigationActivityFrameLayout, selectedFragment)
                                  .AddToBackStack(null)
                                  .Commit();

            // enable overflow menu
            InvalidateOptionsMenu(); // causes OnCreateOptionsMenu to be called.
            DrawColors();
        }

        /// <summary>
        /// Navigates to list and adds list to backstack.
        /// </summary>
        private void OnClickedNavigateToList()
        {
            filter.RemoveAllFilterChangedListener();
            selectedFragment = locationListViewFragment;
            // Same pattern as the map tab. The list fragment becomes the only filter listener.
            filter.SetFilterChangedListener((LocationListView)selectedFragment);

            SupportFragmentManager.BeginTransaction()
                                  .Replace(Resource.Id.navigationActivityFrameLayout, selectedFragment)
                                  .AddToBackStack(null)
                                  .Commit();

            // enable overflow menu
            InvalidateOptionsMenu(); // causes OnCreateOptionsMenu to be called.
            DrawColors();
        }

        /// <summary>
        /// Navigates to deviceSettings and adds deviceSettings to backstack.
        /// </summary>
        private void OnClickedNavigateToDeviceSettings()
        {
            // No listener is registered for device settings, so filter changes made while it is
            // shown reach no fragment.
            filter.RemoveAllFilterChangedListener();
            selectedFragment = deviceSettingsFragment;

            SupportFragmentManager.BeginTransaction()
                                  .Replace(Resource.Id.navigationActivityFrameLayout, selectedFragment)
                                  .AddToBackStack(null)
                                  .Commit();

            // disable overflow menu
            InvalidateOptionsMenu(); // causes OnCreateOptionsMenu to be called.
            DrawColors();
        }

        /// <summary>
        /// Navigates to userSettings and adds userSettings to backstack.
        /// </summary>
        private void OnClickedNavigateToSettings()
        {
            // As with device settings, the user settings tab leaves the filter with no listener.
            filter.RemoveAllFilterChangedListener();
            selectedFragment = userSettingsFragment;

            SupportFragmentManager.BeginTransaction()
                                  .Replace(Resource.Id.navigationActivityFrameLayout, selectedFragment)
                                  .AddToBackStack(null)
                                  .Commit();

            // disable overflow menu
            InvalidateOptionsMenu(); // causes OnCreateOptionsMenu to be called.
            DrawColors();
        }

        /// <summary>
        /// Actions for the overflow action button.
        /// </summary>
        /// <param name="menu">Menu.</param>
        /// <returns>Inflated menu.</returns>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // display overflow button
            var selectedFragmentType = selectedFragment.GetType().Name;
            // Uses the same class-name matching as PaintSelectedTab. Map and list share one menu,
            // and an unmatched type inflates nothing.
            switch (selectedFragmentType)
            {
                case "ObservationMapFragment":
                    MenuInflater.Inflate(Resource.Menu.locationToolbarMenu, menu);
                    break;

                case "LocationListView":
                    MenuInflater.Inflate(Resource.Menu.locationToolbarMenu, menu);
                    break;

                case "DeviceSettingsFragment":
                    MenuInflater.Inflate(Resource.Menu.deviceSettingsToolbarMenu, menu);

                    // The search item is taken from the toolbar's menu just inflated, and the
                    // fragment itself becomes the query listener. The cast holds because this
                    // branch is chosen by that class name.
                    var searchItem = toolbar.Menu.FindItem(Resource.Id.search);
                    var searchView = searchItem.ActionView.JavaCast<SearchView>();
                    searchView.SetOnQueryTextListener((DeviceSettingsFragment)selectedFragment);

                    break;

                case "UserSettingsFragment":
                    MenuInflater.Inflate(Resource.Menu.userSettingsToolbarMenu, menu);
                    break;

                default:
                    break;
            }

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Actions for the overflow buttons.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>Bool onOptionItemSelected.</returns>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var id = item.ItemId;

            // Item ids come from whichever menu OnCreateOptionsMenu inflated. Unknown ids fall
            // through, and only the base handler runs.
            switch (id)
            {
                case Resource.Id.filterDevices:
                    OnClickedSelectDevices();
                    break;

                case Resource.Id.filterTimes:
                    OnClickedSelectTimeInterval();
                    break;

                case Resource.Id.addDevice:
                    OnClickedAddDevice();
                    break;

                case Resource.Id.logout:
                    OnClickedLogout();
                    break;

                default:
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Shows alert before executing logout.
        /// </summary>
        private void OnClickedLogout()
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this);

            alert.SetTitle(Resources.GetString(Resource.String.logout));
            alert.SetMessage(Resources.GetString(Resource.String.logoutMessage));

            alert.SetPositiveButton(Resources.GetString(Resource.String.logout), (senderAlert, args) =>
            {
                // Logout is requested first. The service is stopped only when the stored switch
                // says it was started, which mirrors the check in StartNotificationService.
                _userSettingsController.Logout();
                var sharedPreferences = GetSharedPreferences(Resources.GetString(Resource.String.notificationSharedPreferences), FileCreationMode.Private);
                var isNotificationSwitchActive = sharedPreferences.GetBoolean(Resources.GetString(Resource.String.isNotificationSwitchActive), false);

                // stop service if running
                if (isNotificationSwitchActive)
                {
                    StopService(new Intent(this, typeof(NotificationsService)));
                }

                // Navigate to login
                Intent intent = new Intent(this, typeof(LoginActivity));
                // Because this activity is finished after login is started, Back on the login
                // screen cannot return to it.
                StartActivity(intent);
                Finish();
            });
            alert.SetNegativeButton(Resources.GetString(Resource.String.cancel), (senderAlert, args) =>
            {
                // Cancel does nothing extra; the alert closes on its own.
                return;
            });

            Android.App.Dialog dialog = alert.Create();
            dialog.Show();
        }

        /// <summary>
        /// Opens add device dialog.
        /// </summary>
        private void OnClickedAddDevice()
        {
            var addDeviceDialog = new AddDeviceDialog();
            // The dialog is shown through FragmentManager, with a string resource as its fragment
            // tag. The two filter dialogs below are opened the same way.
            addDeviceDialog.Show(FragmentManager, Resources.GetString(Resource.String.addDevice));
        }

        /// <summary>
        /// Opens device filter dialog.
        /// </summary>
        private void OnClickedSelectDevices()
        {
            var selectDevicesDialog = new SelectDevicesDialog();
            selectDevicesDialog.Show(FragmentManager, Resources.GetString(Resource.String.selectDevices));
        }

        /// <summary>
        /// Opens time filter dialog.
        /// </summary>
        private void OnClickedSelectTimeInterval()
        {
            var selectTimeIntervalDialog = new SelectTimeIntervalDialog();
            selectTimeIntervalDialog.Show(FragmentManager, Resources.GetString(Resource.String.selectTimeInterval));
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Both selections are written on every pause, so they persist in preferences if the
            // activity is stopped or killed.
            StoreSelectedDevices();
            StoreSelectedTimeInterval();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The device selection is reloaded from preferences on each resume, replacing whatever
            // the filter held.
            GetSelectedDevices();
            StoreSelectedTimeInterval();
        }

        /// <summary>
        /// Get the last selected time interval of the user.
        /// </summary>
        private void GetSelectedTimeInterval()
        {
            // The file name and key come from string resources. StoreSelectedTimeInterval writes
            // the same pair, storing the interval as an int index.
            var sharedPreferences = GetSharedPreferences(Resources.GetString(Resource.String.timeShearedPreferences), FileCreationMode.Private);
            // If nothing has been stored yet, the time interval defaults to the last month.
            filter.IndexSelectedTimeInterval = sharedPreferences.GetInt(Resources.GetString(Resource.String.selectedTimeIntervalIndex), (int)TimeIntervals.LastMonth);
        }

        /// <summary>
        /// Store last selected time interval of the user.
        /// </summary>
        private void StoreSelectedTimeInterval()
        {
            var sharedPreferences = GetSharedPreferences(Resources.GetString(Resource.String.timeShearedPreferences), FileCreationMode.Private);
            var sharedPreferencesEditor = sharedPreferences.Edit();

            // Commit writes to storage synchronously on the calling thread before the method
            // returns.
            sharedPreferencesEditor.PutInt(Resources.GetString(Resource.String.selectedTimeIntervalIndex), filter.IndexSelectedTimeInterval);
            sharedPreferencesEditor.Commit();
        }

        /// <summary>
        /// Get the last selected devices of the user.
        /// </summary>
        private void GetSelectedDevices()
        {
            var sharedPreferences = GetSharedPreferences(Resources.GetString(Resource.String.deviceSharedPreferences), FileCreationMode.Private);
            // Returns null when nothing has been stored yet.
            ICollection<string> hexDeviceIdsOfDevices = sharedPreferences.GetStringSet(Resources.GetString(Resource.String.selectedDevicesById), null);

            // Create BluetoothIdentifiers from Hex-Strings
            ICollection<BluetoothIdentifier> bluetoothIdentifiers = new List<BluetoothIdentifier>();
            if (hexDeviceIdsOfDevices == null)
            {
                // When nothing was saved, the filter receives null rather than an empty list. An
                // empty stored set instead produces an empty list.
                bluetoothIdentifiers = null;
            }
            else
            {
                foreach (string hexDeviceId in hexDeviceIdsOfDevices)
                {
                    // Each stored string is parsed back with CreateFromHexString, the counterpart
                    // of the ToString used in StoreSelectedDevices.
                    bluetoothIdentifiers.Add(BluetoothIdentifier.CreateFromHexString(hexDeviceId));
                }
            }

            filter.RetrieveSelectedDevicesById(bluetoothIdentifiers);
        }

        /// <summary>
        /// Store last selected devices of the user.
        /// </summary>
        private void StoreSelectedDevices()
        {
            // Create Hex-Strings from selected devices
            var hexDeviceIdsOfDevices = new List<string>();

            // An empty selection stores an empty set, which GetSelectedDevices later reads back as
            // an empty list, not null.
            foreach (ClientApplication.Model.Devcice.Device device in filter.SelectedDevices)
            {
                hexDeviceIdsOfDevices.Add(device.BluetoothIdentifier.ToString());
            }

            var sharedPreferences = GetSharedPreferences(Resources.GetString(Resource.String.deviceSharedPreferences), FileCreationMode.Private);
            var sharedPreferencesEditor = sharedPreferences.Edit();

            // Saved as a string set, so any duplicate identifiers collapse into one entry.
            sharedPreferencesEditor.PutStringSet(Resources.GetString(Resource.String.selectedDevicesById), hexDeviceIdsOfDevices);
            sharedPreferencesEditor.Commit();
        }

    }
}
