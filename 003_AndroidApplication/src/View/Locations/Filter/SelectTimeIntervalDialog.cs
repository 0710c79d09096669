/*
 * Shows a single-choice dialog of fixed time ranges, each label extended with the observation
 * count that the filter computes for that range. The array index of a range is the value exchanged
 * with the filter, both for counting and for the current selection. The filter's selected index is
 * pre-checked, and on OK the checked position is reported back to the filter.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using ClientApplication.Model.Filter;
using Unity;

namespace AndroidApplication.View.Locations.Filter
{
    public class SelectTimeIntervalDialog : DialogFragment
    {
        // names of the order of time intervals as it appears on listview
        readonly string[] timeIntervals = { "Last Hour", "Last Day", "Last Week", "Last Month", "Last Three Months", "Last Six Months", "All Time" };
        private ListView listView;
        private IFilter filter;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this.Activity);

            //Using LayoutInflater
            LayoutInflater inflater = this.Activity.LayoutInflater;
            Android.Views.View view = inflater.Inflate(Resource.Layout.fragment_dialog_filter_time, null);
            
            //Instantiate IFilter
            filter = MainApplication.DIContainer.Resolve<IFilter>();

            //Set ListView, update and fill it
            SetListView(view);
            // The labels are built before the adapter is made, and the adapter uses the array as
            // it is at that point.
            AcquireTimeIntervalNames();
            PopulateListView();
            // Must run after PopulateListView, because SetItemChecked has no effect while the
            // list's choice mode is none.
            CheckSelectedTimeInterval();
            
            builder.SetView(view)
                .SetTitle(Resources.GetString(Resource.String.select_time_interval))
                .SetNegativeButton(Resources.GetString(Resource.String.cancel), (o, e) => { })
                .SetPositiveButton(Resources.GetString(Resource.String.ok), (o, e) => { OnClickedSelectTimeInterval(); });

            return builder.Create();
        }

        private void SetListView(Android.Views.View view)
        {
            listView = view.FindViewById<ListView>(Resource.Id.selectTimeIntervalList);
        }

        private void AcquireTimeIntervalNames()
        {
            // The labels are extended in place on this instance's array, so each call appends
            // another count. For example, "Last Day" becomes "Last Day" followed by the
            // time_interval_count text formatted with the filter's count for index 1.
            for (int i = 0; i < timeIntervals.Length; i++)
                timeIntervals[i] += string.Format(Resources.GetString(Resource.String.time_interval_count), filter.CalculateNumberOfObservationsForTimeInterval(i));
        }
        
        private void CheckSelectedTimeInterval()
        {           
            // The filter's index is used directly as a row position, so it must follow the order
            // of timeIntervals.
            listView.SetItemChecked(filter.IndexSelectedTimeInterval, true);
        }

        private void PopulateListView()
        {           
            ArrayAdapter adapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleListItemSingleChoice, timeIntervals);
            listView.Adapter = adapter;
            //Enable Single Choice
            listView.ChoiceMode = ChoiceMode.Single;
        }

        private void OnClickedSelectTimeInterval()
        {
            // CheckedItemPosition is ListView.InvalidPosition (-1) when no row is checked, and it
            // is passed to the filter unchanged.
            filter.OnFinishSelectTimeIntervalDialog(listView.CheckedItemPosition);          
        }
    }
}
