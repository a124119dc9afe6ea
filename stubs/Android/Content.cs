// Stand-in for Android.Content, Android.Content.PM, Android.Content.Res, Android.Preferences,
// Android.Net, Android.Util, Android.Text and the platform's Manifest and Resource ids
// (Mono.Android). Written from the app's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Runtime;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        internal Phone Phone;

        public Res.Resources Resources => new Res.Resources(Phone.Package);

        public string PackageName => Phone.Package.Name;

        public void StartActivity(Intent intent) => Phone.Start(this as App.Activity, intent, -1);

        /// <summary>
        /// Any name other than the vibrator service gives null in this stub, unlike Android, which
        /// returns its other system services as well.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == OS.Vibrator.VibratorService ? new OS.Vibrator(Phone) : null;
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        internal readonly Type Component;
        internal readonly string Action;
        internal readonly Net.Uri Data;
        internal ActivityFlags Flags;
        readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(Context packageContext, Type type) => Component = type;

        public Intent(string action, Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        T Get<T>(string name, T defaultValue) => _extras.TryGetValue(name, out object value) && value is T t ? t : defaultValue;

        Intent Put(string name, object value)
        {
            _extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => Get<string>(name, null);

        public int GetIntExtra(string name, int defaultValue) => Get(name, defaultValue);

        public bool GetBooleanExtra(string name, bool defaultValue) => Get(name, defaultValue);

        public float GetFloatExtra(string name, float defaultValue) => Get(name, defaultValue);

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, float value) => Put(name, value);

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000,
        MultipleTask = 0x8000000,
        NewDocument = 0x80000,
        ClearWhenTaskReset = 0x80000
    }

    public class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public interface ISharedPreferences : IDisposable
    {
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        bool Commit();
    }

    /// <summary>The phone's preferences file, in Android's own XML layout, read anew each time it is opened.</summary>
    internal class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string _file;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        readonly Dictionary<string, object> _edits = new Dictionary<string, object>();

        internal SharedPreferences(string file)
        {
            _file = file;
            if (!File.Exists(file))
                return;
            foreach (XElement e in XElement.Load(file).Elements())
            {
                string value = (string)e.Attribute("value");
                _values[(string)e.Attribute("name")] = e.Name.LocalName switch
                {
                    "int" => int.Parse(value),
                    "long" => long.Parse(value),
                    "boolean" => bool.Parse(value),
                    _ => e.Value
                };
            }
        }

        T Get<T>(string key, T defValue) => _values.TryGetValue(key, out object value) ? (T)value : defValue;

        ISharedPreferencesEditor Put(string key, object value)
        {
            _edits[key] = value;
            return this;
        }

        public string GetString(string key, string defValue) => Get(key, defValue);

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

        public int GetInt(string key, int defValue) => Get(key, defValue);

        public long GetLong(string key, long defValue) => Get(key, defValue);

        /// <summary>
        /// Edit returns this same object, so pending puts are shared by every editor taken from it,
        /// unlike Android, which hands out a new editor on each call.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;

        public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

        public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

        public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

        public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);

        /// <summary>
        /// Commit here always returns true or lets a file error throw, unlike Android, which
        /// returns false when the write fails.
        /// </summary>
        public bool Commit()
        {
            foreach (var edit in _edits)
                _values[edit.Key] = edit.Value;
            _edits.Clear();
            var map = new XElement("map", _values.Select(v => v.Value switch
            {
                string s => new XElement("string", new XAttribute("name", v.Key), s),
                bool b => new XElement("boolean", new XAttribute("name", v.Key), new XAttribute("value", b ? "true" : "false")),
                int i => new XElement("int", new XAttribute("name", v.Key), new XAttribute("value", i)),
                _ => new XElement("long", new XAttribute("name", v.Key), new XAttribute("value", v.Value))
            }));
            File.WriteAllText(_file, "<?xml version='1.0' encoding='utf-8' standalone='yes' ?>\n" + map);
            return true;
        }
    }

    public interface IDialogInterface
    {
    }

    public interface IDialogInterfaceOnClickListener
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
        internal const int Positive = -1;
        internal const int Negative = -2;

        internal DialogClickEventArgs()
        {
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum Permission
    {
        Granted = 0,
        Denied = -1
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        readonly Package _package;

        internal Resources(Package package) => _package = package;

        public static Resources System { get; } = new Resources(null);

        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();

        /// <summary>
        /// Ok and Cancel give fixed English text here, unlike Android, which gives them in the
        /// device's language; through Resources.System any other id has no package to look in.
        /// </summary>
        public string GetString(int id) => id switch
        {
            Android.Resource.String.Ok => "OK",
            Android.Resource.String.Cancel => "Cancel",
            _ => _package.String(_package.NameOf("String", id))
        };

        public string[] GetStringArray(int id) => _package.Array(_package.NameOf("Array", id));
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static Content.ISharedPreferences GetDefaultSharedPreferences(Content.Context context) =>
            new Content.SharedPreferences(context.Phone.PreferencesFile);
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _text;

        Uri(string text) => _text = text;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>The stand-in's screen: 1080 × 1920 pixels at 420 dpi.</summary>
        public float Xdpi => 420;
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        internal TextChangedEventArgs(string text) => Text = text;

        public string Text { get; }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
        }
    }

    /// <summary>The platform's own resource ids, with their values on Android.</summary>
    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleExpandableListItem1 = 17367046;
        }

        public static class String
        {
            public const int Cancel = 17039360;
            public const int Ok = 17039370;
        }
    }
}
