// Stand-in for the Android platform (see Phone.cs): the support libraries' Android.Support.V4.App,
// .V4.Content, .V4.Widget, .V7.App and .V7.Widget.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace Android.Support.V4.App
{
    public class Fragment : Android.App.Fragment
    {
        public new FragmentManager FragmentManager => (FragmentManager)base.FragmentManager;
    }

    public class DialogFragment : Fragment
    {
        public Android.App.Dialog Dialog { get; internal set; }

        public virtual Android.App.Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState) => new Android.App.Dialog(Activity);

        internal override Android.App.Dialog CreateDialog() => Dialog = OnCreateDialog(null);

        /// <summary>
        /// The tag is ignored here, unlike the support library, whose Show adds the fragment to the
        /// manager under that tag.
        /// </summary>
        public void Show(FragmentManager manager, string tag) => manager.ShowDialog(this);
    }

    public class FragmentManager : Android.App.FragmentManager
    {
        internal FragmentManager(Android.App.Activity host) : base(host)
        {
        }

        public new Fragment FindFragmentById(int id) => (Fragment)base.FindFragmentById(id);
    }

    public class FragmentActivity : Android.App.Activity
    {
        public FragmentManager SupportFragmentManager => Fragments;

        /// <summary>
        /// Back first returns to the fragments of the back stack.
        /// </summary>
        public override void OnBackPressed()
        {
            if (!Fragments.PopBackStack())
            {
                base.OnBackPressed();
            }
        }
    }

    public static class ActivityCompat
    {
        /// <summary>
        /// The request code is dropped here, whereas Android hands it back with the results to the
        /// activity's OnRequestPermissionsResult.
        /// </summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) =>
            activity.Phone.RequestPermissions(permissions);
    }

    public static class NotificationCompat
    {
        public class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            internal string Title;
            internal string Text;

            public BigTextStyle SetBigContentTitle(string title)
            {
                Title = title;
                return this;
            }

            /// <summary>
            /// The summary text is thrown away here, while Android shows it in the expanded
            /// notification.
            /// </summary>
            public BigTextStyle SetSummaryText(string text) => this;

            public BigTextStyle BigText(string text)
            {
                Text = text;
                return this;
            }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Android.App.Notification notification = new Android.App.Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            /// <summary>
            /// These four setters ignore their argument here, whereas Android stores the content
            /// intent, auto-cancel flag, defaults and icon in the notification.
            /// </summary>
            public Builder SetContentIntent(Android.App.PendingIntent intent) => this;

            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetDefaults(int defaults) => this;

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            /// <summary>
            /// The expanded form shows the big text in place of the content text.
            /// </summary>
            public Builder SetStyle(Style style)
            {
                if (style is BigTextStyle big)
                {
                    notification.Title = big.Title ?? notification.Title;
                    notification.Text = big.Text ?? notification.Text;
                }
                return this;
            }

            public Android.App.Notification Build() => notification;
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static int CheckSelfPermission(Context context, string permission) => (int)context.CheckSelfPermission(permission);
    }
}

namespace Android.Support.V4.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context)
        {
        }

        public event EventHandler Refresh;

        public bool Refreshing { get; set; }

        /// <summary>
        /// The body is empty here, while the support library sets the colours of the refresh
        /// spinner.
        /// </summary>
        public void SetColorSchemeResources(params int[] colorResIds)
        {
        }

        /// <summary>
        /// What a swipe down does.
        /// </summary>
        internal void Swipe()
        {
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }

        internal override string Summary() => Refreshing ? "refreshing" : null;
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }
    }

    public class AppCompatActivity : V4.App.FragmentActivity
    {
        private V7.Widget.Toolbar toolbar;

        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(V7.Widget.Toolbar toolbar)
        {
            this.toolbar = toolbar;
            SupportActionBar = new ActionBar();
        }

        internal override IMenu OptionsMenu => toolbar?.Menu ?? base.OptionsMenu;
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        protected internal AlertDialog(Context context) : base(context)
        {
        }

        public new class Builder : Android.App.AlertDialog.Builder
        {
            public Builder(Context context) : base(context)
            {
            }

            internal override Android.App.AlertDialog NewDialog() => new AlertDialog(context);

            public new AlertDialog Create() => (AlertDialog)base.Create();
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public IMenu Menu { get; } = new Menu();

        internal override void Describe(Screen screen)
        {
            base.Describe(screen);
            screen.Indented(() => ((Menu)Menu).Describe(screen));
        }
    }

    public class SearchView : LinearLayout
    {
        public interface IOnQueryTextListener
        {
            bool OnQueryTextChange(string newText);

            bool OnQueryTextSubmit(string query);
        }

        private IOnQueryTextListener listener;

        public SearchView(Context context) : base(context)
        {
        }

        public string Query { get; private set; } = "";

        public void SetOnQueryTextListener(IOnQueryTextListener listener) => this.listener = listener;

        /// <summary>
        /// What typing into the search field does.
        /// </summary>
        internal void Type(string text)
        {
            Query = text;
            listener?.OnQueryTextChange(text);
        }

        internal override string Summary() => $"search \"{Query}\"";
    }

    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context) : base(context)
        {
        }
    }
}
