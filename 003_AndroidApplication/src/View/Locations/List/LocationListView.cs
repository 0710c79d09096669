/*
 * Fragment that lists the filter's current observations through ListViewAdapter, with
 * pull-to-refresh. OnCreateView resolves the repositories and filter, binds the views, loads the
 * filtered list and only then builds the adapter over it. A refresh reloads the observation model
 * for the current user and tells the filter the model changed. FilterChanged re-reads the filtered
 * list and hands it to the existing adapter.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using ClientApplication.Model.Filter;
using ClientApplication.Model.Location;
using ClientApplication.Model.Common;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.User;
using System;
using System.Collections.Generic;
using Unity;

namespace AndroidApplication.View.Locations.List
{
    public class LocationListView : Fragment, FilterChangedListener
    {
        private IUserRepository userRepository;
        private IObservationRepository observationRepository;

        private List<Observation> locationList;

        private ListView listView;
        private SwipeRefreshLayout refreshLayout;
        private ListViewAdapter adapter;

        private IFilter filter;

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Android.Views.View view = inflater.Inflate(Resource.Layout.fragment_location_list_view, container, false);

            userRepository = MainApplication.DIContainer.Resolve<IUserRepository>();
            observationRepository = MainApplication.DIContainer.Resolve<IObservationRepository>();
            filter = MainApplication.DIContainer.Resolve<IFilter>();

            SetListView(view);
            SetSwipeRefreshLayout(view);
            // The list must be loaded before populateListView, because the adapter is created over
            // it.
            UpdateLocationList();
            populateListView(view);

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Forces a garbage collection each time the view is torn down.
            GC.Collect();
        }

        private void SetListView(Android.Views.View view)
        {
            listView = view.FindViewById<ListView>(Resource.Id.listView);
        }

        private void SetSwipeRefreshLayout(Android.Views.View view)
        {
            refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.refreshLayout);
            refreshLayout.SetColorSchemeResources(Resource.Color.myPrimaryColor);
            refreshLayout.Refresh += Refresh;
        }

        /// <summary>
        /// The spinner is stopped only after the restore has been awaited and the filter has been
        /// told that the model changed.
        /// </summary>
        private async void Refresh(object sender, EventArgs e)
        {
            await this.observationRepository.RestoreModel(this.userRepository.GetUser());
            this.filter.OnObservationModelChanged();
            refreshLayout.Refreshing = false;
        }

        private void UpdateLocationList()
        {
            locationList = filter.GetFilteredModel();
        }

        private void populateListView(Android.Views.View view)
        {
            adapter = new ListViewAdapter(Activity, locationList);
            listView.Adapter = adapter;
            // The emptyList text view is shown in place of the list whenever the adapter has no
            // rows.
            listView.EmptyView = view.FindViewById<TextView>(Resource.Id.emptyList);
            listView.FastScrollEnabled = true;
        }

		/// <summary>
		/// Relies on the adapter created in OnCreateView; the new list replaces the adapter's
		/// previous one.
		/// </summary>
		public void FilterChanged()
		{
            UpdateLocationList();
            adapter.Update(locationList);
        }
    }

}
