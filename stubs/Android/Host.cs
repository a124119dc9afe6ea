// Stand-in for the Android system that runs the app: the shared clock, the phones with their
// activity stacks, and the app package's resources. Written from the app's calls; see
// README.md ("Layout" and "Start"). The phone host (stubs/Phone) drives it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Nearby.Connection;

namespace Android.Runtime
{
    /// <summary>Virtual time shared by all phones: posted actions run only when time is let pass.</summary>
    internal static class Clock
    {
        static readonly List<(long Due, long Order, Action Action)> _queue = new List<(long, long, Action)>();
        static long _order;

        internal static long Now { get; private set; }

        internal static void Reset()
        {
            _queue.Clear();
            ConnectionsClient.All.Clear();
        }

        internal static void Post(long delay, Action action) => _queue.Add((Now + Math.Max(0, delay), _order++, action));

        /// <summary>Runs, in order, what falls due within the next milliseconds (0: what is due at once).</summary>
        internal static void Pass(long milliseconds)
        {
            long end = Now + milliseconds;
            while (true)
            {
                var due = _queue.Where(q => q.Due <= end).OrderBy(q => q.Due).ThenBy(q => q.Order).FirstOrDefault();
                if (due.Action == null)
                    break;
                _queue.Remove(due);
                Now = Math.Max(Now, due.Due);
                due.Action();
            }
            Now = end;
        }
    }

    /// <summary>The app package: its manifest, its values and layouts, and the names of its Resource ids.</summary>
    internal class Package
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        internal readonly Assembly Assembly;
        internal readonly string Name;
        internal readonly HashSet<string> Permissions;
        internal readonly Type Launcher;
        readonly Dictionary<string, string> _strings = new Dictionary<string, string>();
        readonly Dictionary<string, string[]> _arrays = new Dictionary<string, string[]>();

        internal Package(Assembly assembly)
        {
            Assembly = assembly;
            XElement manifest = Load("AndroidManifest.xml");
            Name = (string)manifest.Attribute("package");
            Permissions = manifest.Elements("uses-permission").Select(e => (string)e.Attribute(AndroidNs + "name")).ToHashSet();
            Launcher = assembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            foreach (string file in assembly.GetManifestResourceNames().Where(n => n.Contains(".values.")))
            {
                foreach (XElement e in Load(file).Elements())
                {
                    if (e.Name == "string")
                        _strings[(string)e.Attribute("name")] = e.Value;
                    else if (e.Name == "string-array")
                        _arrays[(string)e.Attribute("name")] = e.Elements("item").Select(i => i.Value).ToArray();
                }
            }
        }

        internal XElement Load(string fileName)
        {
            string name = Assembly.GetManifestResourceNames().Single(n => n.EndsWith(fileName));
            using (Stream stream = Assembly.GetManifestResourceStream(name))
                return XElement.Load(stream);
        }

        FieldInfo[] Fields(string kind) => Assembly.GetTypes().Single(t => t.Name == "Resource" && t.GetNestedType("Id") != null)
            .GetNestedType(kind).GetFields();

        internal string NameOf(string kind, int id) => Fields(kind).FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name;

        internal int IdOf(string kind, string name) => (int)Fields(kind).Single(f => f.Name == name).GetValue(null);

        internal string String(string name) => _strings[name];

        internal string[] Array(string name) => _arrays[name];
    }

    internal enum Life { Created, Resumed, Paused, Stopped, Destroyed }

    /// <summary>A phone: its activity stack, dialogs, preferences file, permissions, what it showed and its Nearby client.</summary>
    internal class Phone
    {
        internal readonly int Number;
        internal readonly Package Package;
        internal readonly string PreferencesFile;
        internal readonly List<Activity> Stack = new List<Activity>();
        internal readonly List<Dialog> Dialogs = new List<Dialog>();
        internal readonly List<string> Shown = new List<string>();
        internal readonly HashSet<string> Granted = new HashSet<string>();
        internal readonly ConnectionsClient Nearby;
        internal (Activity Activity, string[] Permissions, int RequestCode)? PermissionRequest;

        internal Phone(int number, Package package, string folder)
        {
            Number = number;
            Package = package;
            Directory.CreateDirectory(Path.Combine(folder, "phone" + number));
            PreferencesFile = Path.Combine(folder, "phone" + number, package.Name + "_preferences.xml");
            Nearby = new ConnectionsClient(this);
        }

        internal Activity Top => Stack.LastOrDefault();

        internal Dialog TopDialog => Dialogs.LastOrDefault(d => d.Owner == Top);

        internal void Launch() => Start(null, new Intent(null, Package.Launcher), -1);

        internal void Start(Activity caller, Intent intent, int requestCode)
        {
            // Implicit intents are not matched against intent filters as they are on Android. Only
            // ActionView of an http or https address is accepted, and it is recorded as a browser
            // line; any other implicit intent throws.
            if (intent.Component == null)
            {
                string address = intent.Data?.ToString() ?? "";
                if (intent.Action == Intent.ActionView && (address.StartsWith("http://") || address.StartsWith("https://")))
                {
                    Shown.Add("browser: " + address);
                    return;
                }
                throw new ActivityNotFoundException("No Activity found to handle " + address);
            }
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Phone = this;
            activity.Intent = intent;
            activity.Caller = caller;
            activity.RequestCode = requestCode;
            Activity below = Top;
            if (below != null)
                Pause(below);
            Stack.Add(activity);
            activity.OnCreate(null);
            if (Top == activity)
                Resume(activity);
            if (below != null && Top != below)
                Stop(below);
        }

        internal void Finish(Activity activity)
        {
            if (!Stack.Contains(activity))
                return;
            bool wasTop = activity == Top;
            Stop(activity);
            activity.Life = Life.Destroyed;
            Stack.Remove(activity);
            Dialogs.RemoveAll(d => d.Owner == activity);
            if (activity.RequestCode >= 0 && activity.Caller != null)
                activity.Caller.OnActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            if (wasTop && Top != null)
                Resume(Top);
        }

        internal void Recreate(Activity activity)
        {
            int index = Stack.IndexOf(activity);
            if (index < 0)
                return;
            Stop(activity);
            Dialogs.RemoveAll(d => d.Owner == activity);
            activity.Life = Life.Destroyed;
            var fresh = (Activity)Activator.CreateInstance(activity.GetType());
            fresh.Phone = this;
            fresh.Intent = activity.Intent;
            fresh.Caller = activity.Caller;
            fresh.RequestCode = activity.RequestCode;
            Stack[index] = fresh;
            // The fresh instance gets a null bundle, unlike Android, which saves the old
            // activity's instance state and hands it to the new OnCreate.
            fresh.OnCreate(null);
            if (Top == fresh)
                Resume(fresh);
        }

        /// <summary>Leaves the app and comes back.</summary>
        internal void Home()
        {
            Activity top = Top;
            Stop(top);
            Resume(top);
        }

        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            // As on Android, a request that names a permission the manifest does not declare is
            // denied without asking; here the denial arrives on the next clock pass. Unlike
            // Android, permissions already granted still wait for an answer.
            if (permissions.All(Package.Permissions.Contains))
                PermissionRequest = (activity, permissions, requestCode);
            else
                Clock.Post(0, () => activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Denied).ToArray()));
        }

        internal void AnswerPermissions(bool allow)
        {
            var (activity, permissions, requestCode) = PermissionRequest.Value;
            PermissionRequest = null;
            // One answer covers the whole request, whereas Android asks about each permission and
            // can grant some while denying others.
            if (allow)
                Granted.UnionWith(permissions);
            activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => allow ? Permission.Granted : Permission.Denied).ToArray());
        }

        static void Pause(Activity activity)
        {
            if (activity.Life == Life.Resumed)
            {
                activity.Life = Life.Paused;
                activity.OnPause();
            }
        }

        static void Stop(Activity activity)
        {
            Pause(activity);
            if (activity.Life == Life.Paused || activity.Life == Life.Created)
            {
                activity.Life = Life.Stopped;
                activity.OnStop();
            }
        }

        static void Resume(Activity activity)
        {
            if (activity.Life == Life.Stopped)
            {
                activity.Life = Life.Paused;
                activity.OnRestart();
            }
            if (activity.Life != Life.Resumed && activity.Life != Life.Destroyed)
            {
                activity.Life = Life.Resumed;
                activity.OnResume();
            }
        }
    }
}
