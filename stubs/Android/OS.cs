// Stand-in for Android.OS (Mono.Android): handlers post on the phones' shared virtual clock.
// Written from the app's calls.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void PutInt(string key, int value) => _values[key] = value;

        public void PutString(string key, string value) => _values[key] = value;

        /// <summary>
        /// A key holding a non-int throws InvalidCastException here, whereas Android's Bundle logs
        /// and returns 0.
        /// </summary>
        public int GetInt(string key) => _values.TryGetValue(key, out object value) ? (int)value : 0;

        public string GetString(string key) => _values.GetValueOrDefault(key) as string;
    }

    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    /// <summary>Posts on the clock; Dispose, as in Xamarin, releases the peer and cancels nothing.</summary>
    public class Handler : Java.Lang.Object
    {
        public Handler()
        {
        }

        public Handler(Looper looper)
        {
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Clock.Post(delayMillis, action);
            return true;
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports Q (29) in this stub, whatever level a real device would report.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public class Vibrator : Java.Lang.Object
    {
        public const string VibratorService = "vibrator";
        readonly Phone _phone;

        internal Vibrator(Phone phone) => _phone = phone;

        public void Vibrate(long milliseconds) => _phone.Shown.Add($"vibration: {milliseconds} ms");

        public void Vibrate(VibrationEffect vibe) => Vibrate(vibe.Milliseconds);
    }

    public class VibrationEffect : Java.Lang.Object
    {
        public const int DefaultAmplitude = -1;
        internal long Milliseconds;

        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect { Milliseconds = milliseconds };
    }
}
