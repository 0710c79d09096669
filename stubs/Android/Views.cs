// Stand-in for the Android platform (see Phone.cs): Android.Views.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidStandIn;

namespace Android.Views
{
    /// <summary>
    /// Imitates Android.Views. Views form a tree through ViewGroup, whose Describe writes each
    /// visible view line by line to the screen. The two inflaters build views and menu items from
    /// the app's layout and menu XML through the phone's resource table.
    /// </summary>
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum SoftInput
    {
        AdjustPan = 0x20
    }

    public class View : Java.Lang.Object
    {
        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        private IOnClickListener clickListener;
        private EventHandler click;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; }

        public Java.Lang.Object Tag { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Focusable { get; set; }

        public ViewStates Visibility { get; set; }

        public ViewGroup Parent { get; internal set; }

        public Drawable Background { get; set; }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public void SetBackgroundResource(int resid) => Background = new Drawable(Context.Phone.Table.Name(resid));

        /// <summary>
        /// Subscribing sets the view's click listener, replacing any listener set before.
        /// </summary>
        public event EventHandler Click
        {
            add
            {
                click += value;
                clickListener = new ClickAction(view => click?.Invoke(view, EventArgs.Empty));
            }
            remove
            {
                click -= value;
            }
        }

        public void SetOnClickListener(IOnClickListener listener) => clickListener = listener;

        public virtual bool PerformClick()
        {
            // A disabled view refuses the click here, whereas Android's PerformClick calls the
            // listener whatever the enabled state.
            if (!Enabled)
            {
                return false;
            }
            clickListener?.OnClick(this);
            return clickListener != null;
        }

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal virtual View Find(int id) => Id == id && id != 0 ? this : null;

        /// <summary>
        /// What the screen shows of this view besides its id and type; null for nothing.
        /// </summary>
        internal virtual string Summary() => null;

        internal virtual void Describe(Screen screen)
        {
            if (Visibility == ViewStates.Visible)
            {
                screen.Line(this, Summary());
            }
        }
    }

    /// <summary>
    /// A click listener made of a delegate.
    /// </summary>
    internal class ClickAction : Java.Lang.Object, View.IOnClickListener
    {
        private readonly Action<View> action;

        public ClickAction(Action<View> action)
        {
            this.action = action;
        }

        public void OnClick(View v) => action(v);
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children[index];

        public void AddView(View child)
        {
            // A null child is skipped here, where Android throws. A child that already has a
            // parent is also taken here without the error Android raises, and it stays in the old
            // parent's list.
            if (child != null)
            {
                children.Add(child);
                child.Parent = this;
            }
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child))
            {
                child.Parent = null;
            }
        }

        public void RemoveAllViews() => children.ToList().ForEach(RemoveView);

        internal override View Find(int id) => base.Find(id) ?? children.Select(child => child.Find(id)).FirstOrDefault(found => found != null);

        internal override void Describe(Screen screen)
        {
            if (Visibility != ViewStates.Visible)
            {
                return;
            }
            bool shown = screen.Line(this, Summary());
            if (shown)
            {
                screen.Indented(() => children.ForEach(child => child.Describe(screen)));
            }
            else
            {
                children.ForEach(child => child.Describe(screen));
            }
        }
    }

    /// <summary>
    /// Builds views from the app's layout XML: element names are the view classes, android:id
    /// gives the id, android:text and android:hint the texts, android:background a colour or
    /// drawable.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private readonly Context context;

        internal LayoutInflater(Context context)
        {
            this.context = context;
        }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Build(XDocument.Load(context.Phone.Table.File(resource)).Root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private View Build(XElement element)
        {
            var table = context.Phone.Table;
            var view = (View)Activator.CreateInstance(ViewType(element.Name.LocalName), context);
            string id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
            {
                view.Id = table.Id(id).Value;
            }
            if (view is Widget.TextView text)
            {
                text.Text = table.Text((string)element.Attribute(AndroidNs + "text"));
                text.Hint = table.Text((string)element.Attribute(AndroidNs + "hint"));
            }
            string background = (string)element.Attribute(AndroidNs + "background");
            if (background != null)
            {
                view.Background = background.StartsWith("@color/")
                    ? new ColorDrawable(Color.ParseColor(table.Value(table.Id(background).Value)))
                    : new Drawable(background.Substring(background.IndexOf('/') + 1));
            }
            // Only "gone" is read here; Android also sets Invisible for "invisible".
            if ((string)element.Attribute(AndroidNs + "visibility") == "gone")
            {
                view.Visibility = ViewStates.Gone;
            }
            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(Build(child));
            }
            return view;
        }

        /// <summary>
        /// "TextView" is Android.Widget.TextView, "android.support.v7.widget.Toolbar" is
        /// Android.Support.V7.Widget.Toolbar.
        /// </summary>
        internal static Type ViewType(string name)
        {
            string typeName = name.Contains('.')
                ? string.Join(".", name.Split('.').Select(part => char.ToUpperInvariant(part[0]) + part.Substring(1)))
                : "Android.Widget." + name;
            return typeof(View).Assembly.GetType(typeName) ?? typeof(View).Assembly.GetType("Android.Views." + name)
                ?? throw new InvalidOperationException("Error inflating class " + name);
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }

        View ActionView { get; }
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);

        void Clear();
    }

    internal class MenuItem : Java.Lang.Object, IMenuItem
    {
        public int ItemId { get; set; }

        public string Title { get; set; }

        public View ActionView { get; set; }
    }

    internal class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(item => item.ItemId == id);

        public void Clear() => Items.Clear();

        internal void Describe(Screen screen)
        {
            foreach (var item in Items)
            {
                screen.Line($"menu {screen.Name(item.ItemId)} \"{item.Title}\"");
                if (item.ActionView != null)
                {
                    screen.Indented(() => item.ActionView.Describe(screen));
                }
            }
        }
    }

    /// <summary>
    /// Adds the items of the app's menu XML: android:id, android:title and android:actionViewClass.
    /// </summary>
    public class MenuInflater : Java.Lang.Object
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private readonly Context context;

        internal MenuInflater(Context context)
        {
            this.context = context;
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            var table = context.Phone.Table;
            // Only item elements directly under the root are read, whereas Android also inflates
            // the items inside group elements and submenus.
            foreach (var element in XDocument.Load(table.File(menuRes)).Root.Elements("item"))
            {
                string actionView = (string)element.Attribute(AndroidNs + "actionViewClass");
                ((Menu)menu).Items.Add(new MenuItem
                {
                    ItemId = table.Id((string)element.Attribute(AndroidNs + "id")).Value,
                    Title = table.Text((string)element.Attribute(AndroidNs + "title")),
                    ActionView = actionView == null ? null : (View)Activator.CreateInstance(LayoutInflater.ViewType(actionView), context)
                });
            }
        }
    }
}
