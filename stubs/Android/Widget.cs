// Stand-in for the Android platform (see Phone.cs): Android.Widget.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using AndroidStandIn;

namespace Android.Widget
{
    /// <summary>
    /// Imitates Android.Widget: text views, buttons, images, layouts, toasts, adapters, and list
    /// and spinner views, each giving the screen a summary of its state. Adapter views rebuild
    /// their rows only when the rows are next read after the adapter is set or reports a change.
    /// Clicks on rows reach the item listeners through PerformItemClick.
    /// </summary>
    public class TextView : View
    {
        private string text = "";

        public TextView(Context context) : base(context)
        {
        }

        public string Text
        {
            get => text;
            set
            {
                text = value ?? "";
                Spans = null;
            }
        }

        /// <summary>
        /// Sets the text with its spans.
        /// </summary>
        public Java.Lang.ICharSequence TextFormatted
        {
            // Here the getter gives null unless a SpannableString was set, while Android returns
            // the current text.
            get => Spans;
            set
            {
                Text = value?.ToString();
                Spans = value as SpannableString;
            }
        }

        internal SpannableString Spans { get; private set; }

        public string Hint { get; set; }

        public string Error { get; set; }

        public IMovementMethod MovementMethod { get; set; }

        internal Color? TextColor { get; private set; }

        public void SetTextColor(Color color) => TextColor = color;

        internal override string Summary()
        {
            string shown = Spans?.Marked() ?? Text;
            return $"\"{shown}\""
                + (shown.Length == 0 && Hint != null ? $" hint: {Hint}" : "")
                + (string.IsNullOrEmpty(Error) ? "" : $" error: {Error}")
                + (TextColor == null ? "" : $" colour {TextColor}");
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        public interface IOnCheckedChangeListener
        {
            void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
        }

        private bool isChecked;
        private IOnCheckedChangeListener listener;

        public CompoundButton(Context context) : base(context)
        {
        }

        /// <summary>
        /// Tells the listener only when the value changes.
        /// </summary>
        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    listener?.OnCheckedChanged(this, value);
                }
            }
        }

        public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener) => this.listener = listener;

        /// <summary>
        /// Once enabled, this returns true here, whereas Android returns whether a click listener
        /// handled the click.
        /// </summary>
        public override bool PerformClick()
        {
            if (!Enabled)
            {
                return false;
            }
            Toggle();
            base.PerformClick();
            return true;
        }

        internal virtual void Toggle() => Checked = !Checked;

        internal override string Summary() => base.Summary() + (Checked ? " [on]" : " [off]");
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }

        /// <summary>
        /// A click checks this button and unchecks the others of its group.
        /// </summary>
        internal override void Toggle()
        {
            // Siblings are unchecked here only on a click, whereas Android's RadioGroup also
            // unchecks them when Checked is set to true in code.
            if (Parent is RadioGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    if (group.GetChildAt(i) is RadioButton other && other != this)
                    {
                        other.Checked = false;
                    }
                }
            }
            Checked = true;
        }
    }

    public class ImageView : View
    {
        private Color? filter;

        public ImageView(Context context) : base(context)
        {
        }

        public void SetColorFilter(Color color) => filter = color;

        internal override string Summary() => filter == null ? null : $"colour {filter}";
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly Context context;
        private readonly string text;

        private Toast(Context context, string text)
        {
            this.context = context;
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text);

        public void Show() => context.Phone.Event("TOAST: " + text);
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal event Action Changed;

        public abstract int Count { get; }

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    /// <summary>
    /// Shows each item's text in a row of its own.
    /// </summary>
    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        private readonly Context context;
        private readonly IList<T> items;

        public ArrayAdapter(Context context, int textViewResourceId) : this(context, textViewResourceId, new List<T>())
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : this(context, textViewResourceId, (IList<T>)objects)
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            this.context = context;
            items = objects;
        }

        public override int Count => items.Count;

        public override T this[int position] => items[position];

        public override long GetItemId(int position) => position;

        public void Add(T item)
        {
            items.Add(item);
            NotifyDataSetChanged();
        }

        public void Clear()
        {
            items.Clear();
            NotifyDataSetChanged();
        }

        /// <summary>
        /// The body is empty here, while Android uses this layout for the drop-down rows.
        /// </summary>
        public void SetDropDownViewResource(int resource)
        {
        }

        /// <summary>
        /// The layout resource and convertView are ignored here: each call makes a new plain
        /// TextView, while Android inflates the given layout and can reuse convertView.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent) =>
            new TextView(context) { Text = items[position]?.ToString() };
    }

    public class ArrayAdapter : ArrayAdapter<object>
    {
        public ArrayAdapter(Context context, int textViewResourceId, System.Collections.IList objects)
            : base(context, textViewResourceId, objects.Cast<object>().ToArray())
        {
        }
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2
    }

    /// <summary>
    /// A view whose rows come from an adapter; the rows are built again, from the views they had,
    /// when the adapter reports a change.
    /// </summary>
    public abstract class AdapterView : ViewGroup
    {
        public interface IOnItemSelectedListener
        {
            void OnItemSelected(AdapterView parent, View view, int position, long id);

            void OnNothingSelected(AdapterView parent);
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        private BaseAdapter adapter;
        private List<View> rows = new List<View>();
        private bool stale;

        protected AdapterView(Context context) : base(context)
        {
        }

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                {
                    adapter.Changed -= MarkStale;
                }
                adapter = value;
                // A null adapter throws here, whereas Android's AdapterView accepts null.
                adapter.Changed += MarkStale;
                rows.Clear();
                stale = true;
            }
        }

        public View EmptyView { get; set; }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public IOnItemSelectedListener OnItemSelectedListener { get; set; }

        private void MarkStale() => stale = true;

        /// <summary>
        /// The rows as shown now; the empty view shows while there are none.
        /// </summary>
        internal IReadOnlyList<View> Rows()
        {
            if (stale && adapter != null)
            {
                stale = false;
                rows = Enumerable.Range(0, adapter.Count).Select(i => adapter.GetView(i, i < rows.Count ? rows[i] : null, this)).ToList();
            }
            if (EmptyView != null)
            {
                EmptyView.Visibility = rows.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
            }
            return rows;
        }

        internal virtual void PerformItemClick(int position)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, Rows()[position], position, adapter.GetItemId(position)));
        }

        internal virtual string RowMark(int position) => "";

        internal override void Describe(Screen screen)
        {
            var shown = Rows();
            if (Visibility != ViewStates.Visible)
            {
                return;
            }
            screen.Line(this, Summary() ?? $"{shown.Count} rows");
            screen.Indented(() =>
            {
                for (int i = 0; i < shown.Count; i++)
                {
                    screen.Line($"row {i}{RowMark(i)}");
                    int row = i;
                    screen.Indented(() => shown[row].Describe(screen));
                }
            });
        }
    }

    public class ListView : AdapterView
    {
        private readonly HashSet<int> checkedRows = new HashSet<int>();

        public ListView(Context context) : base(context)
        {
        }

        public ChoiceMode ChoiceMode { get; set; }

        public bool FastScrollEnabled { get; set; }

        public void SetItemChecked(int position, bool value)
        {
            // Android ignores this call when ChoiceMode is None, but here the check is recorded
            // anyway.
            if (ChoiceMode == ChoiceMode.Single)
            {
                checkedRows.Clear();
            }
            if (value)
            {
                checkedRows.Add(position);
            }
            else
            {
                checkedRows.Remove(position);
            }
        }

        public Util.SparseBooleanArray CheckedItemPositions
        {
            get
            {
                // An empty array comes back here when ChoiceMode is None, while Android gives null
                // in that mode.
                var array = new Util.SparseBooleanArray();
                foreach (int position in checkedRows.OrderBy(position => position))
                {
                    array.Put(position, true);
                }
                return array;
            }
        }

        public int CheckedItemPosition => ChoiceMode == ChoiceMode.Single && checkedRows.Count == 1 ? checkedRows.First() : -1;

        /// <summary>
        /// A click on a row checks it in the single choice mode and toggles it in the multiple one.
        /// </summary>
        internal override void PerformItemClick(int position)
        {
            if (ChoiceMode != ChoiceMode.None)
            {
                SetItemChecked(position, ChoiceMode == ChoiceMode.Single || !checkedRows.Contains(position));
            }
            base.PerformItemClick(position);
        }

        internal override string RowMark(int position) =>
            ChoiceMode == ChoiceMode.None ? "" : checkedRows.Contains(position) ? " [x]" : " [ ]";
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context)
        {
        }

        public int SelectedItemPosition { get; private set; }

        /// <summary>
        /// Selects the row and tells the OnItemSelectedListener.
        /// </summary>
        public void SetSelection(int position)
        {
            SelectedItemPosition = position;
            // The position is passed as the row id here, and the listener hears every call.
            // Android passes the adapter's item id and tells the listener only when the selection
            // changes.
            OnItemSelectedListener?.OnItemSelected(this, Rows().ElementAtOrDefault(position), position, position);
        }

        internal override void PerformItemClick(int position) => SetSelection(position);

        internal override string RowMark(int position) => position == SelectedItemPosition ? " [selected]" : "";

    }
}
