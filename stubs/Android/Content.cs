// Stand-in of the Android host (Android.Content, Android.OS, Android.Net, Android.Util, Android.Graphics...)
// for running the app off-device: only the members the app calls, backed by the Device.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTask = 0x8000 }

    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string ConnectivityService = "connectivity";
        public const string LocationService = "location";
        public const string SensorService = "sensor";

        public virtual Java.Lang.Object GetSystemService(string name) => Device.Current.GetSystemService(name);

        public Stream OpenFileInput(string name)
        {
            var path = Path.Combine(Device.Current.DataDir, name);
            if (!File.Exists(path)) { throw new Java.IO.FileNotFoundException(path + " (No such file or directory)"); }
            return File.OpenRead(path);
        }

        public Stream OpenFileOutput(string name, FileCreationMode mode) => File.Create(Path.Combine(Device.Current.DataDir, name));

        public Res.Resources Resources => Device.Current.Resources;
        public string PackageName => Device.Current.Manifest.Package;
        public PM.PackageManager PackageManager => new PM.PackageManager();
        public PM.ApplicationInfo ApplicationInfo => new PM.ApplicationInfo();
        public Context ApplicationContext => Android.App.Application.Context;
        public Android.Views.LayoutInflater LayoutInflater => new Android.Views.LayoutInflater(this);

        public virtual void StartActivity(Intent intent) => Device.Current.StartActivity(intent, null, -1);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryHome = "android.intent.category.HOME";

        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; }
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }
        public List<string> Categories { get; } = new List<string>();

        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, KeyboardHidden = 0x20, ScreenSize = 0x400 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Ignores the package name and flags and always returns the app's own version name, while
        /// Android throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { VersionName = Device.Current.Manifest.VersionName };
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string LoadLabel(PackageManager pm) => Device.Current.Manifest.Label;
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; }
    }

    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }

        public Configuration Configuration { get; } = new Configuration();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, double> doubles = new Dictionary<string, double>();

        public void PutDouble(string key, double value) => doubles[key] = value;
        public double GetDouble(string key) => doubles.TryGetValue(key, out var value) ? value : 0;
    }

    public class PersistableBundle : Java.Lang.Object { }

    public interface IBinder { }

    public class Handler : Java.Lang.Object
    {
        public bool PostDelayed(Action action, long delayMillis)
        {
            Device.Current.Loop.Post(action, delayMillis);
            return true;
        }

        public void RemoveCallbacks(Action action) => Device.Current.Loop.Remove(action);
    }

    public static class Build
    {
        /// <summary>
        /// Fixed values on every run, where Android reports the device's own model and system
        /// version.
        /// </summary>
        public static string Model => "Device stand-in";

        public static class VERSION
        {
            public static string Sdk => "28";
            public static string Release => "9";
        }
    }
}

namespace Android.Net
{
    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected { get; set; }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => Device.Current.NetworkOn ? new NetworkInfo { IsConnected = true } : null;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android.Util
{
    public enum Base64Flags { Default = 0 }

    public static class Base64
    {
        public static byte[] Decode(string str, Base64Flags flags) => Convert.FromBase64String(str);
        /// <summary>
        /// Adds only a newline at the end, while Android's Default flag also breaks the output into
        /// lines of 76 characters, so longer inputs encode differently.
        /// </summary>
        public static string EncodeToString(byte[] input, Base64Flags flags) => Convert.ToBase64String(input) + "\n";
    }

    public static class Log
    {
        static int Write(string level, string tag, string message)
        {
            Console.Error.WriteLine(level + "/" + tag + ": " + message);
            return 0;
        }

        /// <summary>
        /// Returns 0, where Android returns the number of bytes written.
        /// </summary>
        public static int Info(string tag, string message) => Write("I", tag, message);
        public static int Debug(string tag, string message) => Write("D", tag, message);
        public static int Error(string tag, string message) => Write("E", tag, message);
        public static int Error(string tag, string format, params object[] args) => Write("E", tag, string.Format(format, args));
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Fixed at 2 on every run, where Android gives the screen's own density.
        /// </summary>
        public float Density { get; set; } = 2f;
    }

    public enum ComplexUnitType { Dip = 1 }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => value * metrics.Density;
    }
}

namespace Android.Graphics
{
    public enum TypefaceStyle { Normal = 0, Bold = 1 }

    public class Typeface : Java.Lang.Object
    {
        public TypefaceStyle Style { get; private set; }
        public bool IsBold => Style == TypefaceStyle.Bold;

        /// <summary>
        /// The family name is ignored and only the style is kept, where Android looks the family up
        /// among the system fonts.
        /// </summary>
        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface { Style = style };
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }
}

namespace Android.Text
{
    public class AfterTextChangedEventArgs : EventArgs { }
}

namespace Android.Text.Style
{
    public class CharacterStyle : Java.Lang.Object { }
}

namespace Android
{
    // The framework's own resources (android.R).
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }

        public static class Color
        {
            public const int Transparent = 17170445;
        }
    }
}
