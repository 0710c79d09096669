/*
 * Shows the registered devices as a list sorted by name, with pull-to-refresh, search filtering
 * and a detail dialog when a row is tapped. OnCreateView subscribes to the repository's
 * ModelChanged event and OnDestroyView unsubscribes, so model changes reach the adapter only while
 * the view exists. Refresh reloads the devices for the current user and then pushes them to the
 * adapter the same way as any other model change.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;
using AndroidApplication.View.Device.Detail;
using System.Linq;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.User;
using ClientApplication.Model.Common;
using Unity;

namespace AndroidApplication.View.Device.Overview
{
    public class DeviceSettingsFragment : Fragment, Android.Support.V7.Widget.SearchView.IOnQueryTextListener
    {
        private IUserRepository userRepository;
        private IDeviceRepository deviceRepository;
        private ListView listView;
        private SwipeRefreshLayout refreshLayout;
        private DeviceListAdapter adapter;


        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            userRepository = MainApplication.DIContainer.Resolve<IUserRepository>();
            deviceRepository = MainApplication.DIContainer.Resolve<IDeviceRepository>();
            // OnModelChanged reads adapter, so it depends on PopulateListView, which runs below,
            // having created it.
            deviceRepository.ModelChanged += OnModelChanged;
            Android.Views.View view = inflater.Inflate(Resource.Layout.fragment_device_settings, container, false);
            SetListView(view);
            SetSwipeRefreshLayout(view);
            PopulateListView(view);
            return view;
        }

        private void SetListView(Android.Views.View view)
        {
            listView = view.FindViewById<ListView>(Resource.Id.deviceList);
        }

        private void SetSwipeRefreshLayout(Android.Views.View view)
        {
            refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.device_refreshLayout);
            refreshLayout.SetColorSchemeResources(Resource.Color.ligthBlueButton);
            refreshLayout.Refresh += Refresh;
        }

        private async void Refresh(object sender, EventArgs e)
        {
            await deviceRepository.RestoreModel(userRepository.GetUser());
            OnModelChanged();
            // The refresh indicator is hidden only after the reload has finished and the list has
            // been updated.
            refreshLayout.Refreshing = false;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            deviceRepository.ModelChanged -= OnModelChanged;
            GC.Collect();
        }

        private void PopulateListView(Android.Views.View view)
        {
            // The sort here matches the one in DeviceListAdapter.Update, so the first display and
            // later updates share one order.
            var devices = deviceRepository.GetModels().ToList();
            devices.Sort(delegate (ClientApplication.Model.Devcice.Device x, ClientApplication.Model.Devcice.Device y)
            { return x.Name.CompareTo(y.Name); });

            adapter = new DeviceListAdapter(Activity, devices);
            listView.Adapter = adapter;

            listView.ItemClick += (sender, e) => OnListItemClick(sender, e);
            listView.EmptyView = view.FindViewById<TextView>(Resource.Id.empty_deviceList);
        }

        private void OnListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // e.Position indexes the adapter's current, possibly filtered, list, so the device of
            // the tapped row is the one opened.
            ClientApplication.Model.Devcice.Device selectedDevice = this.adapter[e.Position];
            DeviceDetailFragment deviceDetailFragment = new DeviceDetailFragment(selectedDevice);
            deviceDetailFragment.Show(FragmentManager, Resources.GetString(Resource.String.tag_deviceDetailFragment));
        }

        private void OnModelChanged()
        {
            adapter.Update(deviceRepository.GetModels());
        }

        public bool OnQueryTextChange(string newText)
        {
            adapter.FilterDevices(newText);
            // Returning true marks the query as handled; the list is filtered again on every
            // change to the text.
            return true;
        }

        public bool OnQueryTextSubmit(string query)
        {
            // Returning false leaves submission to the SearchView's default handling.
            return false;
        }
    }
}
