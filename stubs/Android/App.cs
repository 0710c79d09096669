// Stand-in for the Android platform (see Phone.cs): Android.App and Android.App.Job.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public string Permission { get; set; }
    }

    public class Application : Context
    {
        public Application(IntPtr javaReference, Runtime.JniHandleOwnership transfer)
        {
        }

        /// <summary>
        /// The application object of the running app.
        /// </summary>
        public static Context Context => Phone.Current.Application;

        public virtual void OnCreate()
        {
        }
    }

    /// <summary>
    /// A screen: its content view, options menu, dialogs and fragments, driven through Android's
    /// lifecycle by the phone.
    /// </summary>
    public class Activity : Context
    {
        internal readonly FrameLayout Content;
        internal readonly List<Dialog> Dialogs = new List<Dialog>();
        internal readonly Support.V4.App.FragmentManager Fragments;
        internal bool Resumed;
        internal bool Stopped;
        internal bool Finished;
        private readonly IMenu options = new Menu();

        public Activity()
        {
            Content = new FrameLayout(this);
            Fragments = new Support.V4.App.FragmentManager(this);
        }

        /// <summary>
        /// The menu that the options go to: the action bar's toolbar once one is set.
        /// </summary>
        internal virtual IMenu OptionsMenu => options;

        public LayoutInflater LayoutInflater => new LayoutInflater(this);

        public MenuInflater MenuInflater => new MenuInflater(this);

        public FragmentManager FragmentManager => Fragments;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        internal void PerformCreate()
        {
            // The saved-state bundle passed to OnCreate is always null here, whereas Android
            // passes the saved bundle when it recreates an activity.
            OnCreate(null);
            OnStart();
        }

        internal void PerformResume(bool restart)
        {
            if (restart)
            {
                OnRestart();
                OnStart();
            }
            Stopped = false;
            OnResume();
            Resumed = true;
            Fragments.ResumeAll();
            // The options menu is rebuilt on every resume here; Android calls OnCreateOptionsMenu
            // once when the menu is first shown and again only after InvalidateOptionsMenu.
            Phone.MainLooper.Post(CreateOptionsMenu);
        }

        internal void PerformPause()
        {
            if (Resumed)
            {
                Fragments.PauseAll();
                OnPause();
                Resumed = false;
            }
        }

        internal void PerformStop()
        {
            if (!Stopped)
            {
                OnStop();
                Stopped = true;
            }
        }

        internal void PerformDestroy() => OnDestroy();

        public void SetContentView(int layoutResID)
        {
            Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Content, true);
        }

        public T FindViewById<T>(int id) where T : View => Content.FindViewById<T>(id);

        public void RunOnUiThread(Action action)
        {
            if (Phone.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                Phone.MainLooper.Post(action);
            }
        }

        public void Finish() => Phone.Finish(this);

        public bool MoveTaskToBack(bool nonRoot) => Phone.MoveTaskToBack();

        /// <summary>
        /// This closes the activity directly and ignores the fragment back stack, unlike Android's
        /// Activity, which pops a fragment back stack entry first when there is one.
        /// </summary>
        public virtual void OnBackPressed() => Finish();

        public void InvalidateOptionsMenu() => Phone.MainLooper.Post(CreateOptionsMenu);

        private void CreateOptionsMenu()
        {
            if (!Finished)
            {
                OptionsMenu.Clear();
                OnCreateOptionsMenu(OptionsMenu);
            }
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal readonly Context Context;
        internal Fragment Fragment;
        internal bool Cancelable = true;
        private Activity owner;

        public Dialog(Context context)
        {
            Context = context;
        }

        public void Show()
        {
            // A context that is not an activity attaches the dialog to the top activity here;
            // Android throws a BadTokenException when a dialog is shown from a non-activity
            // context.
            owner = Context as Activity ?? Context.Phone.Top;
            if (!owner.Dialogs.Contains(this))
            {
                owner.Dialogs.Add(this);
            }
        }

        public void Dismiss()
        {
            if (owner != null && owner.Dialogs.Remove(this))
            {
                Fragment?.Manager.Dismissed(Fragment);
            }
        }

        public void SetCancelable(bool flag) => Cancelable = flag;

        /// <summary>
        /// A dialog that is not cancelable stays open here, unlike Android, where Cancel always
        /// dismisses and SetCancelable only governs the back key and touches outside the dialog.
        /// </summary>
        internal void Cancel()
        {
            if (Cancelable)
            {
                Dismiss();
            }
        }

        internal virtual void Describe(Screen screen) => screen.Line("dialog");
    }

    public class AlertDialog : Dialog
    {
        internal string Title;
        internal string Message;
        internal View View;
        internal readonly Dictionary<int, Button> Buttons = new Dictionary<int, Button>();

        protected internal AlertDialog(Context context) : base(context)
        {
        }

        /// <summary>
        /// The buttons exist as soon as Create returns here, while Android's GetButton returns null
        /// until the dialog has been shown.
        /// </summary>
        public Button GetButton(int whichButton) => Buttons.TryGetValue(whichButton, out var button) ? button : null;

        internal override void Describe(Screen screen)
        {
            screen.Line($"dialog \"{Title}\"" + (Message == null ? "" : $": {Message}"));
            screen.Indented(() =>
            {
                View?.Describe(screen);
                foreach (var button in Buttons)
                {
                    screen.Line($"[{(button.Key == (int)DialogButtonType.Positive ? "positive" : "negative")}] \"{button.Value.Text}\"");
                }
            });
        }

        public class Builder : Java.Lang.Object
        {
            protected readonly Context context;
            private string title;
            private string message;
            private View view;
            private readonly Dictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

            public Builder(Context context)
            {
                this.context = context;
            }

            public Builder SetTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetTitle(int titleId) => SetTitle(context.GetString(titleId));

            public Builder SetMessage(string message)
            {
                this.message = message;
                return this;
            }

            public Builder SetView(View view)
            {
                this.view = view;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                buttons[(int)DialogButtonType.Positive] = (text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                buttons[(int)DialogButtonType.Negative] = (text, handler);
                return this;
            }

            internal virtual AlertDialog NewDialog() => new AlertDialog(context);

            /// <summary>
            /// Each button calls its handler and then dismisses the dialog, until a click listener
            /// of the app's replaces that.
            /// </summary>
            public AlertDialog Create()
            {
                var dialog = NewDialog();
                dialog.Title = title;
                dialog.Message = message;
                dialog.View = view;
                foreach (var entry in buttons)
                {
                    var button = new Button(context) { Text = entry.Value.Text };
                    var which = entry.Key;
                    var handler = entry.Value.Handler;
                    button.SetOnClickListener(new ClickAction(clicked =>
                    {
                        handler?.Invoke(dialog, new DialogClickEventArgs(which));
                        dialog.Dismiss();
                    }));
                    dialog.Buttons[which] = button;
                }
                return dialog;
            }
        }
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0,
        Horizontal = 1
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        /// <summary>
        /// Setting this has no effect on what is shown here.
        /// </summary>
        public bool Indeterminate { get; set; }

        /// <summary>
        /// The style is ignored here, whereas on Android the horizontal style shows a progress bar.
        /// </summary>
        public void SetProgressStyle(ProgressDialogStyle style)
        {
        }

        public void SetMessage(string message) => Message = message;

        internal override void Describe(Screen screen) => screen.Line($"progress dialog: {Message}");
    }

    /// <summary>
    /// A part of a screen with its own view and lifecycle; a dialog fragment shows a dialog
    /// instead.
    /// </summary>
    public class Fragment : Java.Lang.Object
    {
        internal FragmentManager Manager;
        internal int ContainerId;
        internal View CreatedView;
        internal bool Resumed;

        public Activity Activity => Manager?.Host;

        public Context Context => Activity;

        public Content.Res.Resources Resources => Activity.Resources;

        public FragmentManager FragmentManager => Manager;

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        /// <summary>
        /// The dialog of a dialog fragment; null for others.
        /// </summary>
        internal virtual Dialog CreateDialog() => null;

        internal void PerformResume()
        {
            if (!Resumed)
            {
                OnResume();
                Resumed = true;
            }
        }

        internal void PerformPause()
        {
            if (Resumed)
            {
                OnPause();
                Resumed = false;
            }
        }
    }

    public class DialogFragment : Fragment
    {
        public Dialog Dialog { get; internal set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        internal override Dialog CreateDialog() => Dialog = OnCreateDialog(null);

        /// <summary>
        /// The tag is ignored here, so it can't be found again by tag, unlike Android, which
        /// records it for FindFragmentByTag.
        /// </summary>
        public void Show(FragmentManager manager, string tag) => manager.ShowDialog(this);
    }

    /// <summary>
    /// The fragments of one activity: transactions as Android runs them, the back stack, and
    /// dialog fragments.
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        internal readonly Activity Host;
        private readonly List<Fragment> active = new List<Fragment>();
        private readonly Stack<(int Container, List<Fragment> Removed, Fragment Added)> backStack = new Stack<(int, List<Fragment>, Fragment)>();

        internal FragmentManager(Activity host)
        {
            Host = host;
        }

        public int BackStackEntryCount => backStack.Count;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentById(int id) => active.LastOrDefault(fragment => fragment.ContainerId == id && fragment.CreatedView != null);

        internal void Replace(int container, Fragment fragment, bool addToBackStack)
        {
            var removed = active.Where(old => old.ContainerId == container && old.CreatedView != null).ToList();
            removed.ForEach(Remove);
            Add(fragment, container);
            if (addToBackStack)
            {
                backStack.Push((container, removed, fragment));
            }
        }

        internal bool PopBackStack()
        {
            if (backStack.Count == 0)
            {
                return false;
            }
            var entry = backStack.Pop();
            Remove(entry.Added);
            entry.Removed.ForEach(fragment => Add(fragment, entry.Container));
            return true;
        }

        private void Add(Fragment fragment, int container)
        {
            fragment.Manager = this;
            fragment.ContainerId = container;
            active.Add(fragment);
            var group = Host.FindViewById<ViewGroup>(container);
            fragment.CreatedView = fragment.OnCreateView(Host.LayoutInflater, group, null);
            group.AddView(fragment.CreatedView);
            if (Host.Resumed)
            {
                fragment.PerformResume();
            }
        }

        private void Remove(Fragment fragment)
        {
            fragment.PerformPause();
            fragment.CreatedView?.Parent?.RemoveView(fragment.CreatedView);
            fragment.OnDestroyView();
            fragment.CreatedView = null;
            active.Remove(fragment);
        }

        internal void ShowDialog(Fragment fragment)
        {
            Host.Phone.MainLooper.Post(() =>
            {
                fragment.Manager = this;
                active.Add(fragment);
                var dialog = fragment.CreateDialog();
                dialog.Fragment = fragment;
                dialog.Show();
                if (Host.Resumed)
                {
                    fragment.PerformResume();
                }
            });
        }

        internal void Dismissed(Fragment fragment)
        {
            fragment.PerformPause();
            fragment.OnDestroyView();
            active.Remove(fragment);
        }

        internal void ResumeAll() => active.ToList().ForEach(fragment => fragment.PerformResume());

        internal void PauseAll() => active.ToList().ForEach(fragment => fragment.PerformPause());
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private readonly List<(int Container, Fragment Fragment)> replacements = new List<(int, Fragment)>();
        private bool addToBackStack;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            replacements.Add((containerViewId, fragment));
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            addToBackStack = true;
            return this;
        }

        /// <summary>
        /// Runs on the UI thread's next turn, as Android does.
        /// </summary>
        public int Commit()
        {
            manager.Host.Phone.MainLooper.Post(() => replacements.ForEach(entry => manager.Replace(entry.Container, entry.Fragment, addToBackStack)));
            // This always returns 0, unlike Android, which returns the identifier of the back
            // stack entry when AddToBackStack was called and a negative number otherwise.
            return 0;
        }
    }

    public enum StartCommandResult
    {
        Sticky = 1,
        NotSticky = 2
    }

    [Flags]
    public enum StartCommandFlags
    {
        None = 0
    }

    public abstract class Service : Context
    {
        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }
    }

    public enum NotificationImportance
    {
        Default = 3,
        High = 4
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The importance argument is not kept here, although Android uses it to decide how the
        /// channel's notifications interrupt the user.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }

        public string Description { get; set; }

        /// <summary>
        /// This has no effect here.
        /// </summary>
        public void EnableLights(bool lights)
        {
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal string ChannelId;
        internal string Title;
        internal string Text;
    }

    /// <summary>
    /// Posts notifications to the phone's screen, on a channel that exists, as Android 8 and later
    /// require.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        private readonly Phone phone;
        private readonly HashSet<string> channels = new HashSet<string>();

        internal NotificationManager(Phone phone)
        {
            this.phone = phone;
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels)
            {
                channels.Add(channel.Id);
            }
        }

        public void Notify(int id, Notification notification)
        {
            bool posted;
            lock (channels)
            {
                posted = channels.Contains(notification.ChannelId);
            }
            phone.Event(posted
                ? $"NOTIFICATION {id}: {notification.Title}: {notification.Text}"
                : $"notification {id} dropped: no channel {notification.ChannelId}");
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000
    }

    public class PendingIntent : Java.Lang.Object
    {
        /// <summary>
        /// The context, request code, intent and flags are all ignored here, so the pending intent
        /// opens nothing.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent();
    }
}

namespace Android.App.Job
{
    public class JobParameters : Java.Lang.Object
    {
    }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters @params);

        public abstract bool OnStopJob(JobParameters @params);

        /// <summary>
        /// This does nothing here, so a request to reschedule is ignored.
        /// </summary>
        public void JobFinished(JobParameters @params, bool wantsReschedule)
        {
        }

        /// <summary>
        /// This returns null here, while Android's JobService returns the binder the system uses to
        /// run its jobs.
        /// </summary>
        public override IBinder OnBind(Intent intent) => null;
    }
}
