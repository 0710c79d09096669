// Stand-in for the Android platform (see Phone.cs): Android.Content with .PM and .Res.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content.PM;
using AndroidStandIn;

namespace Android.Content
{
    /// <summary>
    /// What application, activities and services share: resources, preferences, other screens,
    /// services, broadcasts and the phone's system services.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string LocationService = "location";
        public const string NotificationService = "notification";

        internal Phone Phone { get; } = Phone.Current;

        public Res.Resources Resources => Phone.Resources;

        public string GetString(int resId) => Resources.GetString(resId);

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Phone.Preferences(name);

        public virtual void StartActivity(Intent intent) => Phone.StartActivity(intent);

        public ComponentName StartService(Intent service) => Phone.Services.Start(service);

        public bool StopService(Intent service) => Phone.Services.Stop(service);

        public bool BindService(Intent service, IServiceConnection connection, Bind flags) => Phone.Services.Bind(service, connection, flags);

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Phone.Receivers)
            {
                Phone.Receivers.Add((receiver, filter, this));
            }
            // This always returns null here; Android returns the current sticky broadcast that
            // matches the filter, if there is one.
            return null;
        }

        public Java.Lang.Object GetSystemService(string name) => Phone.SystemService(name);

        public Permission CheckSelfPermission(string permission) =>
            Phone.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
    }

    public class Intent : Java.Lang.Object
    {
        private readonly Dictionary<string, Java.Lang.Object> extras = new Dictionary<string, Java.Lang.Object>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; set; }

        /// <summary>
        /// The class of the activity or service the intent names.
        /// </summary>
        internal Type Component { get; }

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            extras[name] = value;
            return this;
        }

        public Java.Lang.Object GetParcelableExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        internal string Action { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; }
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, OS.IBinder service);

        void OnServiceDisconnected(ComponentName name);
    }

    [Flags]
    public enum Bind
    {
        None = 0,
        AutoCreate = 1
    }

    public enum FileCreationMode
    {
        Private = 0
    }

    public interface ISharedPreferences
    {
        bool GetBoolean(string key, bool defValue);

        int GetInt(string key, int defValue);

        string GetString(string key, string defValue);

        ICollection<string> GetStringSet(string key, ICollection<string> defValues);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);

        bool Commit();
    }

    /// <summary>
    /// Preferences kept in one JSON file each under the phone's data folder; an editor's changes
    /// reach the file on Commit.
    /// </summary>
    internal class SharedPreferences : ISharedPreferences
    {
        private readonly string path;

        public SharedPreferences(string path)
        {
            this.path = path;
        }

        private Dictionary<string, JsonElement> Read()
        {
            lock (this)
            {
                return File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                    : new Dictionary<string, JsonElement>();
            }
        }

        public bool GetBoolean(string key, bool defValue) => Read().TryGetValue(key, out var value) ? value.GetBoolean() : defValue;

        public int GetInt(string key, int defValue) => Read().TryGetValue(key, out var value) ? value.GetInt32() : defValue;

        public string GetString(string key, string defValue) => Read().TryGetValue(key, out var value) ? value.GetString() : defValue;

        public ICollection<string> GetStringSet(string key, ICollection<string> defValues) =>
            Read().TryGetValue(key, out var value) ? value.EnumerateArray().Select(item => item.GetString()).ToList() : defValues;

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences preferences;
            private readonly Dictionary<string, object> changes = new Dictionary<string, object>();

            public Editor(SharedPreferences preferences)
            {
                this.preferences = preferences;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            public ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values) => Put(key, values.Distinct().ToList());

            private ISharedPreferencesEditor Put(string key, object value)
            {
                changes[key] = value;
                return this;
            }

            public bool Commit()
            {
                lock (preferences)
                {
                    var all = preferences.Read().ToDictionary(entry => entry.Key, entry => (object)entry.Value);
                    foreach (var change in changes)
                    {
                        all[change.Key] = change.Value;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(preferences.path));
                    File.WriteAllText(preferences.path, JsonSerializer.Serialize(all));
                }
                return true;
            }
        }
    }

    public interface IDialogInterface
    {
        void Dismiss();
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Granted = 0,
        Denied = -1
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's values: strings as written, colours as "#AARRGGBB".
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        private readonly ResourceTable table;

        internal Resources(ResourceTable table)
        {
            this.table = table;
        }

        public string GetString(int id) => table.Value(id);
    }
}
