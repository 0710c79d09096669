/*
 * Adapts a list of observations to rows showing the coordinates (or a notice when both are zero),
 * the timestamp, and the device name looked up in the repository. Each row also carries a strip of
 * up to three vertical "lanes" drawn from line_view layouts. SetLineLists scans all items and
 * gives a lane to each of the first three distinct Bluetooth identifiers, recording the first and
 * last position where each occurs. FillLinearLayout uses those ranges to draw or blank line halves
 * and to place a circle in the row's own lane. The lane data is rebuilt on every GetView call, and
 * Update swaps in a new list and notifies the list view.
 */
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ClientApplication.Model.Common;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.Location;
using Java.Lang;
using System.Collections.Generic;
using Unity;

namespace AndroidApplication.View.Locations.List
{
    using Device = ClientApplication.Model.Devcice.Device;

    public class ListViewAdapter : BaseAdapter<Observation>
    {
        private IDeviceRepository deviceRepository;
        private List<Observation> items;
        private Activity context;

        /// <summary>
        /// Count of lanes, from 0 to 3; it is set only when SetLineLists sees at least one item.
        /// IdWithLine, LineStart and LineFinish are parallel lists indexed by lane.
        /// </summary>
        int NumberOfLines;
        List<BluetoothIdentifier> IdWithLine;           // which identifiers are used for the lines and which number the line has
        List<int> LineStart;                          // which position is the first one with the line
        List<int> LineFinish;                         // which position is the last one with the line

        public ListViewAdapter(Activity context, List<Observation> items) : base()
        {
            deviceRepository = MainApplication.DIContainer.Resolve<IDeviceRepository>();
            this.context = context;
            this.items = items;
        }

        /// <summary>
        /// Worked example: identifiers A,A,B,C,D,A give lanes [A,B,C], starts [0,2,3] and finishes
        /// [5,2,3]. D gets no lane because only three lanes are ever created.
        /// </summary>
        private void SetLineLists()
        {
            IdWithLine = new List<BluetoothIdentifier>();           // which identifiers are used for the lines and which number the line has
            LineStart = new List<int>();                          // which position is the first one with the line
            LineFinish = new List<int>();

            // With no items, all three lists stay empty.
            if (items.Count == 0)
                return;

            IdWithLine.Add(items[0].BluetoothIdentifier);
            LineStart.Add(0);
            LineFinish.Add(0);

            for (int i = 0; i < items.Count; i++)
            {
                BluetoothIdentifier id = items[i].BluetoothIdentifier;
                // The second lane is added only while exactly one lane exists. On that same pass,
                // the check below sees the id equal to lane 1 and does not add it again.
                if (IdWithLine.Count == 1 && !IdWithLine[0].Equals(id))         // If a second different id is found, a new line is added
                {
                    IdWithLine.Add(id);
                    LineStart.Add(i);
                    LineFinish.Add(i);
                }
                if (IdWithLine.Count == 2 && !IdWithLine[0].Equals(id) && !IdWithLine[1].Equals(id))
                {
                    IdWithLine.Add(id);
                    LineStart.Add(i);
                    LineFinish.Add(i);
                }
                // A lane's finish moves forward on every later occurrence, so it ends at the last
                // position of that identifier, even when other identifiers lie in between.
                if (IdWithLine[0].Equals(id))
                {
                    LineFinish[0] = i;
                }
                if (IdWithLine.Count >= 2 && IdWithLine[1].Equals(id))
                {
                    LineFinish[1] = i;
                }
                if (IdWithLine.Count >= 3 && IdWithLine[2].Equals(id))
                {
                    LineFinish[2] = i;
                }
            }
            NumberOfLines = IdWithLine.Count;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override Observation this[int position]
        {
            get
            {
                return items[position];
            }
        }

        public override int Count
        {
            get
            {
                if (items != null)
                    return items.Count;
                return 0;
            }
        }

        /// <summary>
        /// Returns the lane index whose identifier matches the row. For an identifier beyond the
        /// third it returns NumberOfLines, an index FillLinearLayout's loop never reaches, so no
        /// circle is drawn.
        /// </summary>
        private int GetLineOfCircle(int position)
        {
            for (int i = 0; i < IdWithLine.Count; i++)
            {
                if (IdWithLine[i].Equals(items[position].BluetoothIdentifier))
                    return i;
            }
            return NumberOfLines;        // NumberOfLines as return value means, that none of the lines is on the given position
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
        {
            // Recomputes the lanes over the whole item list for each row requested, so every row
            // sees lanes consistent with the current items.
            SetLineLists();
            ObservationViewHolder holder = null;
            var row = items[position];
            
            Android.Views.View view = convertView;
            if (view != null)
                holder = view.Tag as ObservationViewHolder;
                        
            int lineOfCircle = GetLineOfCircle(position);
            // A recycled row keeps the lane views from its previous position, so they are removed
            // and rebuilt for this position.
            if (view != null)
            {
                LinearLayout lLayout = view.FindViewById<LinearLayout>(Resource.Id.LinearLayout);
                lLayout.RemoveAllViews();
                FillLinearLayout(lLayout, lineOfCircle, position);

            }
            // A fresh row is inflated, and its text views are cached in a holder stored in the
            // view's Tag for reuse.
            if (holder == null)
            {
                holder = new ObservationViewHolder();
                view = context.LayoutInflater.Inflate(Resource.Layout.row_location_entry, null);
                holder.Address = view.FindViewById<TextView>(Resource.Id.address);
                holder.Date = view.FindViewById<TextView>(Resource.Id.date);
                holder.Name = view.FindViewById<TextView>(Resource.Id.deviceName);

                LinearLayout lLayout = view.FindViewById<LinearLayout>(Resource.Id.LinearLayout);
                FillLinearLayout(lLayout, lineOfCircle, position);
                view.Tag = holder;
            }

            string address = $"Latitude: {row.Location.Latitude}\nLongitude: {row.Location.Longitude}";

            // A position of exactly 0,0 is treated as a location recorded without GPS.
            if (row.Location.Latitude == 0 && row.Location.Longitude == 0)
            {
                address = "Position near your phone, but GPS was unavailable.";
            }
            holder.Address.Text = address;
            holder.Date.Text = row.Time.ToLongDateString() + " " + row.Time.ToLongTimeString();

            Device device = deviceRepository.GetModelById(row.BluetoothIdentifier);
            // An identifier with no device in the repository shows "<not found>".
            holder.Name.Text = device?.Name ?? "<not found>";

            return view;
        }

        /// <summary>
        /// Adds one line_view per lane, in lane order. Lane 0 keeps the layout's default colours,
        /// while lanes 1 and 2 get circle1 and circle2. The circle shows only in the row's own
        /// lane, and lane 0's circle keeps its layout background.
        /// </summary>
        private void FillLinearLayout(LinearLayout linearLayout, int lineOfCircle, int position)
        {

            for (int i = 0; i < NumberOfLines; i++)
            {

                Android.Views.View lineView = context.LayoutInflater.Inflate(Resource.Layout.line_view, null);

                FrameLayout upLine = lineView.FindViewById<FrameLayout>(Resource.Id.upLine);
                FrameLayout downLine = lineView.FindViewById<FrameLayout>(Resource.Id.downLine);

                if (i == 1)
                {
                    upLine.SetBackgroundColor(Color.ParseColor(context.Resources.GetString(Resource.Color.circle1)));
                    downLine.SetBackgroundColor(Color.ParseColor(context.Resources.GetString(Resource.Color.circle1)));
                }
                if (i == 2)
                {
                    upLine.SetBackgroundColor(Color.ParseColor(context.Resources.GetString(Resource.Color.circle2)));
                    downLine.SetBackgroundColor(Color.ParseColor(context.Resources.GetString(Resource.Color.circle2)));
                }

                ImageView circle = lineView.FindViewById<ImageView>(Resource.Id.circle);
                if (i != lineOfCircle)
                {
                    circle.Background = null;
                }
                else
                {
                    if (i == 1)
                        circle.SetBackgroundResource(Resource.Drawable.positionCircle1);
                    if (i == 2)
                        circle.SetBackgroundResource(Resource.Drawable.positionCircle2);
                }
                
                // Outside a lane's range, both halves are blanked. At its start the upper half is
                // blanked, and at its finish the lower half is, so a lane used by a single row
                // (start equals finish) shows only the circle.
                if (position < LineStart[i] || position > LineFinish[i])
                {
                    upLine.Background = null;
                    downLine.Background = null;
                }
                
                if (position == LineStart[i])
                {
                    upLine.Background = null;
                }
                if (position == LineFinish[i])
                {
                    downLine.Background = null;
                }

                linearLayout.AddView(lineView);
            }

        }

        /// <summary>
        /// Only the reference is swapped; lanes are recomputed on the next GetView calls.
        /// </summary>
        public void Update(List<Observation> updatedItems)
        {
            this.items = updatedItems;
            NotifyDataSetChanged();
        }
    }

    /// <summary>
    /// Derives from Java.Lang.Object so that it can be stored in a view's Tag.
    /// </summary>
    class ObservationViewHolder : Java.Lang.Object
    {
        public TextView Address { get; set; }
        public TextView Date { get; set; }
        public TextView Name { get; set; }
    }
}
