// Stand-in for the Android platform that 003_AndroidApplication calls (Mono.Android, the support
// libraries, the OsmSharp map view); no Android device, emulator or workload exists here. This file
// is the phone that runs the app: it does the host's part (the application object, the launcher
// activity, the permissions, the activity stack, services and broadcasts), reads typed commands
// and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;

namespace AndroidStandIn
{
    /// <summary>
    /// The phone: one app, its UI thread, its screens and its devices. Commands, one a line:
    /// type ID TEXT, click ID [ROW], span ID, item ID POSITION, menu ID, dialog positive|negative,
    /// refresh ID, search TEXT, back, wait SECONDS, screen, bluetooth paired|nearby ADDRESS NAME,
    /// gps LAT LON.
    /// </summary>
    public sealed class Phone
    {
        private readonly Assembly app;
        private readonly Action<string> print;
        private readonly List<Activity> activities = new List<Activity>();
        private readonly HashSet<string> declared;
        private readonly Dictionary<string, ISharedPreferences> preferences = new Dictionary<string, ISharedPreferences>();
        private readonly NotificationManager notifications;
        private readonly LocationManager locations;
        private bool background;

        public static Phone Current { get; private set; }

        /// <summary>
        /// The phone for the app in the given assembly; its data (preferences, files) goes to dataFolder,
        /// and what it shows by itself (toasts, notifications) to print.
        /// </summary>
        public Phone(Assembly app, string dataFolder, Action<string> print = null)
        {
            Current = this;
            this.app = app;
            this.print = print ?? Console.WriteLine;
            DataFolder = dataFolder;
            // The app's own files (what it keeps under the documents folder) stay in the phone's
            // data folder, as in an app's private storage.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Directory.CreateDirectory(Path.Combine(dataFolder, "files")).FullName);
            string folder = Path.GetDirectoryName(app.Location);
            Table = new ResourceTable(app, Path.Combine(folder, "Resources"));
            Resources = new Android.Content.Res.Resources(Table);
            XNamespace android = "http://schemas.android.com/apk/res/android";
            declared = XDocument.Load(Path.Combine(folder, "AndroidManifest.xml")).Root.Elements("uses-permission")
                .Select(element => (string)element.Attribute(android + "name")).ToHashSet();
            MainLooper = new Looper("main", e => Event("FATAL EXCEPTION in main: " + e));
            Services = new ServiceManager(this);
            Bluetooth = new BluetoothAdapter(this);
            notifications = new NotificationManager(this);
            locations = new LocationManager(this);
        }

        public Looper MainLooper { get; }

        /// <summary>
        /// Toasts, notifications and crashes, in the order they came.
        /// </summary>
        public List<string> Events { get; } = new List<string>();

        internal string DataFolder { get; }
        internal ResourceTable Table { get; }
        internal Android.Content.Res.Resources Resources { get; }
        internal ServiceManager Services { get; }
        internal BluetoothAdapter Bluetooth { get; }
        internal HashSet<string> Granted { get; } = new HashSet<string>();
        internal List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> Receivers { get; } = new List<(BroadcastReceiver, IntentFilter, Context)>();
        internal (double Latitude, double Longitude)? Fix { get; private set; }
        internal Application Application { get; private set; }
        internal Activity Top => activities.LastOrDefault();

        /// <summary>
        /// Builds the application object through its (IntPtr, JniHandleOwnership) constructor,
        /// calls OnCreate and starts the launcher activity.
        /// </summary>
        public void Start()
        {
            MainLooper.Run(() =>
            {
                var application = app.GetTypes().Single(type => type.GetCustomAttribute<ApplicationAttribute>() != null);
                Application = (Application)Activator.CreateInstance(application, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                Application.OnCreate();
                var launcher = app.GetTypes().Single(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                StartActivity(new Intent(Application, launcher));
            });
            Settle();
        }

        /// <summary>
        /// Runs one command and answers with the screen, or with what went wrong.
        /// </summary>
        public string Execute(string line)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return Screen();
            }
            string Rest(int index) => index < words.Length ? string.Join(" ", words.Skip(index)) : words[0] == "search" ? "" : throw new CommandException("missing argument");
            try
            {
                switch (words[0])
                {
                    case "wait":
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(Rest(1), CultureInfo.InvariantCulture)));
                        break;
                    case "screen":
                        break;
                    case "gps":
                        var position = Rest(1).Split(' ');
                        Fix = (double.Parse(position[0], CultureInfo.InvariantCulture), double.Parse(position[1], CultureInfo.InvariantCulture));
                        break;
                    case "bluetooth":
                        var device = Rest(2).Split(' ', 2);
                        var list = words[1] == "paired" ? Bluetooth.Paired : words[1] == "nearby" ? Bluetooth.Nearby : throw new CommandException("paired or nearby");
                        lock (list)
                        {
                            list.Add(new BluetoothDevice(device[0], device.Length > 1 ? device[1] : device[0]));
                        }
                        break;
                    default:
                        MainLooper.Run(() => OnScreen(words[0], Rest));
                        break;
                }
            }
            catch (CommandException e)
            {
                return $"cannot {line}: {e.Message}\n";
            }
            catch (Exception e) when (!(e is TimeoutException))
            {
                return FatalException(e);
            }
            Settle();
            return Screen();
        }

        private string FatalException(Exception e)
        {
            Event("FATAL EXCEPTION in main: " + e);
            return Screen();
        }

        /// <summary>
        /// What the person does to the screen, on the UI thread.
        /// </summary>
        private void OnScreen(string command, Func<int, string> rest)
        {
            var top = Top ?? throw new CommandException("the app is not running");
            switch (command)
            {
                case "type":
                    var field = Find<EditText>(rest(1).Split(' ')[0]);
                    field.Error = null;
                    field.Text = rest(1).Contains(' ') ? rest(1).Substring(rest(1).IndexOf(' ') + 1) : "";
                    break;
                case "click":
                    var parts = rest(1).Split(' ');
                    if (parts.Length > 1)
                    {
                        int row = int.Parse(parts[1]);
                        if (Find<View>(parts[0], false) is AdapterView list)
                        {
                            list.PerformItemClick(row);
                        }
                        else
                        {
                            FindInRow(parts[0], row).PerformClick();
                        }
                    }
                    else if (!Find<View>(parts[0]).PerformClick())
                    {
                        throw new CommandException(parts[0] + " does not react");
                    }
                    break;
                case "span":
                    var text = Find<TextView>(rest(1));
                    if (!(text.MovementMethod is LinkMovementMethod) || text.Spans == null)
                    {
                        throw new CommandException("no clickable span");
                    }
                    text.Spans.Spans.Select(span => span.What).OfType<ClickableSpan>().First().OnClick(text);
                    break;
                case "item":
                    var item = rest(1).Split(' ');
                    var adapterView = Find<AdapterView>(item[0]);
                    if (!adapterView.Enabled)
                    {
                        throw new CommandException(item[0] + " is disabled");
                    }
                    adapterView.PerformItemClick(int.Parse(item[1]));
                    break;
                case "menu":
                    var menuItem = top.OptionsMenu.FindItem(Table.Id("@id/" + rest(1)) ?? 0) ?? throw new CommandException("no menu item " + rest(1));
                    top.OnOptionsItemSelected(menuItem);
                    break;
                case "dialog":
                    var dialog = top.Dialogs.LastOrDefault() as AlertDialog ?? throw new CommandException("no dialog");
                    var button = dialog.GetButton((int)(rest(1) == "positive" ? DialogButtonType.Positive : DialogButtonType.Negative))
                        ?? throw new CommandException("no such button");
                    button.PerformClick();
                    break;
                case "refresh":
                    Find<SwipeRefreshLayout>(rest(1)).Swipe();
                    break;
                case "search":
                    var search = ((Menu)top.OptionsMenu).Items.Select(entry => entry.ActionView).OfType<SearchView>().FirstOrDefault()
                        ?? throw new CommandException("no search field");
                    search.Type(rest(1));
                    break;
                case "back":
                    if (top.Dialogs.Count > 0)
                    {
                        top.Dialogs.Last().Cancel();
                    }
                    else
                    {
                        top.OnBackPressed();
                    }
                    break;
                default:
                    throw new CommandException("unknown command");
            }
        }

        /// <summary>
        /// The view with the id name, in the top dialog first and then on the screen.
        /// </summary>
        private T Find<T>(string name, bool required = true) where T : View
        {
            int id = Table.Id("@id/" + name) ?? throw new CommandException("no id " + name);
            var found = Roots().Select(root => root.Find(id)).FirstOrDefault(view => view != null);
            return found as T ?? (required ? throw new CommandException($"no {typeof(T).Name} {name} on the screen") : null);
        }

        private View FindInRow(string name, int row)
        {
            int id = Table.Id("@id/" + name) ?? throw new CommandException("no id " + name);
            var lists = new List<AdapterView>();
            void Collect(View view)
            {
                if (view is AdapterView list)
                {
                    lists.Add(list);
                }
                else if (view is ViewGroup group)
                {
                    Enumerable.Range(0, group.ChildCount).ToList().ForEach(i => Collect(group.GetChildAt(i)));
                }
            }
            Roots().ForEach(Collect);
            return lists.Select(list => list.Rows().ElementAtOrDefault(row)?.Find(id)).FirstOrDefault(view => view != null)
                ?? throw new CommandException($"no {name} in row {row}");
        }

        private List<View> Roots()
        {
            var roots = Top.Dialogs.AsEnumerable().Reverse().OfType<AlertDialog>()
                .SelectMany(dialog => new[] { dialog.View }.Concat(dialog.Buttons.Values)).Where(view => view != null).ToList();
            roots.Add(Top.Content);
            return roots;
        }

        /// <summary>
        /// What the screen shows: the top activity's views with their id names, its menu and its
        /// dialogs.
        /// </summary>
        public string Screen()
        {
            string shown = null;
            MainLooper.Run(() =>
            {
                var top = Top;
                if (top == null || background)
                {
                    shown = top == null ? "home screen\n" : "home screen (the app runs in the background)\n";
                    return;
                }
                var screen = new Screen(Table);
                screen.Line("== " + top.GetType().Name);
                top.Content.Describe(screen);
                if (!(top is Android.Support.V7.App.AppCompatActivity))
                {
                    ((Menu)top.OptionsMenu).Describe(screen);
                }
                top.Dialogs.ForEach(dialog => dialog.Describe(screen));
                shown = screen.ToString();
            });
            return shown;
        }

        /// <summary>
        /// Lets the UI thread finish what is due now.
        /// </summary>
        private void Settle()
        {
            for (int i = 0; i < 5; i++)
            {
                MainLooper.Run(() => { });
            }
        }

        internal void Event(string line)
        {
            lock (Events)
            {
                Events.Add(line);
                print(line);
            }
        }

        internal void StartActivity(Intent intent) => MainLooper.Post(() =>
        {
            var top = Top;
            top?.PerformPause();
            // An intent without a component opens a SystemScreen for its action, whatever that
            // action is. Android throws ActivityNotFoundException when no activity handles an
            // implicit intent.
            var next = intent.Component != null ? (Activity)Activator.CreateInstance(intent.Component) : new SystemScreen(intent.Action);
            activities.Add(next);
            background = false;
            next.PerformCreate();
            next.PerformResume(false);
            top?.PerformStop();
        });

        internal void Finish(Activity activity) => MainLooper.Post(() =>
        {
            if (activity.Finished)
            {
                return;
            }
            activity.Finished = true;
            bool wasTop = activity == Top;
            // The finished activity is stopped and destroyed before the one beneath it resumes. On
            // Android, the one beneath resumes first, and the finished one's onStop and onDestroy
            // follow.
            activity.PerformPause();
            activity.PerformStop();
            activity.PerformDestroy();
            activities.Remove(activity);
            if (wasTop && Top != null && !background)
            {
                Top.PerformResume(true);
            }
        });

        internal bool MoveTaskToBack()
        {
            // Pause and stop run at once on the calling thread, while StartActivity and Finish
            // post theirs. On Android, these callbacks arrive later on the main thread. The
            // background flag stays set until the next StartActivity.
            Top?.PerformPause();
            Top?.PerformStop();
            background = true;
            return true;
        }

        /// <summary>
        /// Grants each requested permission that the app's manifest declares.
        /// </summary>
        internal void RequestPermissions(string[] permissions)
        {
            // Each declared permission is granted with no dialog and no chance to refuse, and it
            // stays granted for the phone's life. On Android, the person is asked for dangerous
            // permissions and may deny them. An undeclared permission is left out and named in the
            // event: requesting location and Bluetooth with only Bluetooth declared grants
            // Bluetooth alone.
            var granted = permissions.Where(declared.Contains).ToList();
            Granted.UnionWith(granted);
            Event($"permissions granted: {string.Join(", ", granted)}"
                + (granted.Count < permissions.Length ? $"; not declared: {string.Join(", ", permissions.Except(granted))}" : ""));
        }

        internal void Broadcast(Intent intent)
        {
            lock (Receivers)
            {
                // A receiver matches only when its filter's single action equals the intent's
                // action. Categories and data are not compared, as Android's intent filters would
                // compare them. Each match is posted to the UI thread.
                foreach (var entry in Receivers.Where(entry => entry.Filter.Action == intent.Action))
                {
                    MainLooper.Post(() => entry.Receiver.OnReceive(entry.Context, intent));
                }
            }
        }

        internal Java.Lang.Object SystemService(string name) =>
            name == Context.LocationService ? locations : name == Context.NotificationService ? notifications : (Java.Lang.Object)null;

        internal ISharedPreferences Preferences(string name)
        {
            lock (preferences)
            {
                if (!preferences.TryGetValue(name, out var found))
                {
                    // Preferences live in a JSON file under shared_prefs in the data folder, and
                    // one object per name is reused for later calls. Android keeps them as XML.
                    preferences[name] = found = new SharedPreferences(Path.Combine(DataFolder, "shared_prefs", name + ".json"));
                }
                return found;
            }
        }

        /// <summary>
        /// A screen of the system's own, such as the Bluetooth settings; back leaves it.
        /// </summary>
        private class SystemScreen : Activity
        {
            private readonly string action;

            public SystemScreen(string action)
            {
                this.action = action;
            }

            protected override void OnCreate(Bundle savedInstanceState)
            {
                Content.AddView(new TextView(this) { Text = "system screen " + action });
                Content.AddView(new PairedDevices(this));
            }

            private class PairedDevices : View
            {
                public PairedDevices(Context context) : base(context)
                {
                }

                internal override string Summary() =>
                    "paired: " + string.Join(", ", Context.Phone.Bluetooth.BondedDevices.Select(device => $"{device.Address} {device.Name}"));
            }
        }
    }

    /// <summary>
    /// A command that cannot be done on the screen as it is.
    /// </summary>
    internal class CommandException : Exception
    {
        public CommandException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The printed screen: a line a view, indented under its parent.
    /// </summary>
    internal class Screen
    {
        private readonly StringBuilder text = new StringBuilder();
        private readonly ResourceTable table;
        private int depth;

        public Screen(ResourceTable table)
        {
            this.table = table;
        }

        public void Line(string line) => text.Append(' ', depth * 2).AppendLine(line);

        /// <summary>
        /// A view's line, when it has an id or something to show.
        /// </summary>
        public bool Line(View view, string summary)
        {
            string name = Name(view.Id);
            if (name == null && summary == null)
            {
                return false;
            }
            string background = view.Background == null ? null : "background " + view.Background;
            Line(string.Join(" ", new[] { name, view.GetType().Name, summary, background, view.Enabled ? null : "disabled" }
                .Where(part => !string.IsNullOrEmpty(part))).Replace("\n", "\\n"));
            return true;
        }

        public string Name(int id) => id == 0 ? null : table.Name(id);

        public void Indented(Action action)
        {
            depth++;
            action();
            depth--;
        }

        public override string ToString() => text.ToString();
    }

    /// <summary>
    /// Services created, started, bound and stopped in Android's order, on the UI thread.
    /// </summary>
    internal class ServiceManager
    {
        private class Running
        {
            public Service Service;
            public IBinder Binder;
            public bool Started;
            public int Bindings;
        }

        private readonly Phone phone;
        private readonly Dictionary<Type, Running> running = new Dictionary<Type, Running>();
        private int startId;

        public ServiceManager(Phone phone)
        {
            this.phone = phone;
        }

        /// <summary>
        /// The classes of the services that run now.
        /// </summary>
        public IEnumerable<Type> RunningServices => running.Keys.ToList();

        private Running Ensure(Type type)
        {
            if (!running.TryGetValue(type, out var entry))
            {
                running[type] = entry = new Running { Service = (Service)Activator.CreateInstance(type, true) };
                entry.Service.OnCreate();
            }
            return entry;
        }

        public ComponentName Start(Intent intent)
        {
            phone.MainLooper.Post(() =>
            {
                var entry = Ensure(intent.Component);
                entry.Started = true;
                // startId counts across every service the phone starts, so a service's first start
                // may not get 1. Android numbers start requests per service.
                entry.Service.OnStartCommand(intent, StartCommandFlags.None, ++startId);
            });
            return new ComponentName(intent.Component.FullName);
        }

        public bool Stop(Intent intent)
        {
            bool wasRunning = running.ContainsKey(intent.Component);
            phone.MainLooper.Post(() =>
            {
                if (running.TryGetValue(intent.Component, out var entry))
                {
                    entry.Started = false;
                    if (entry.Bindings == 0)
                    {
                        running.Remove(intent.Component);
                        entry.Service.OnDestroy();
                    }
                }
            });
            return wasRunning;
        }

        public bool Bind(Intent intent, IServiceConnection connection, Bind flags)
        {
            phone.MainLooper.Post(() =>
            {
                // Without AutoCreate, a service that is not running drops the binding, yet Bind
                // still returns true. Android keeps such a binding and connects it once the
                // service is started.
                if (!running.ContainsKey(intent.Component) && !flags.HasFlag(Android.Content.Bind.AutoCreate))
                {
                    return;
                }
                var entry = Ensure(intent.Component);
                entry.Binder = entry.Binder ?? entry.Service.OnBind(intent);
                entry.Bindings++;
                connection.OnServiceConnected(new ComponentName(intent.Component.FullName), entry.Binder);
            });
            return true;
        }
    }
}
