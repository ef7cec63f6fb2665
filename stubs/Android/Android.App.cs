// Stand-in for Mono.Android's Android.App, Android.Content and Android.Content.PM, written from the
// Android head's calls only. The device (stubs/Android.Host) runs the activities: it handles what
// ActivityThread reports on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        /// <summary>The Java class name; without it the activity is known by its type's full name.</summary>
        public string Name { get; set; }
        public bool Exported { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    /// <summary>
    /// The system side of activities: starts asked for by Context.StartActivity, finishes, and switches
    /// to another app and back. The events are raised on the main thread; the device handles them.
    /// </summary>
    public static class ActivityThread
    {
        public static event Action<Intent> Starting;
        public static event Action<Activity> Finished;
        /// <summary>Another app comes to the front, does its part (the action) and hands back.</summary>
        public static event Action<Action> Switching;

        internal static void Start(Intent intent) => Looper.MainLooper.Post(() => Starting?.Invoke(intent));

        internal static void Finish(Activity activity) => Looper.MainLooper.Post(() => Finished?.Invoke(activity));

        internal static void SwitchApp(Action otherApp) => Looper.MainLooper.Post(() =>
        {
            if (Switching != null)
                Switching(otherApp);
            else
                otherApp();
        });
    }

    public class Activity : Context
    {
        public Activity()
        {
            AppAssembly = AppAssembly ?? GetType().Assembly;
        }

        /// <summary>The intent that started this activity.</summary>
        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            ActivityThread.Finish(this);
        }

        // The lifecycle calls the system makes.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformDestroy() => OnDestroy();
    }

    public class ProgressDialog : Java.Lang.Object
    {
        /// <summary>The dialogs on screen.</summary>
        public static readonly List<ProgressDialog> Showing = new List<ProgressDialog>();

        public string Title { get; private set; }
        public string Message { get; private set; }

        public static ProgressDialog Show(Context context, string title, string message)
        {
            var dialog = new ProgressDialog { Title = title, Message = message };
            lock (Showing)
                Showing.Add(dialog);
            return dialog;
        }

        public void Dismiss()
        {
            lock (Showing)
                Showing.Remove(this);
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string TelephonyService = "phone";
        public const string NotificationService = "notification";

        static readonly Context application = new Context();
        static readonly PackageManager packageManager = new PackageManager();

        /// <summary>The installed app's assembly (that of the first activity created).</summary>
        internal static Assembly AppAssembly;

        public Context ApplicationContext => application;

        public PackageManager PackageManager => packageManager;

        public string PackageName => PackageManager.Own?.PackageName;

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case TelephonyService: return new Android.Telephony.TelephonyManager();
                case NotificationService: return new Android.App.NotificationManager();
                default: return null;
            }
        }

        /// <summary>The value of the app's string resource: its name from Resource.String, its text from values/strings.xml.</summary>
        public string GetString(int resId)
        {
            var name = AppAssembly?.GetTypes().FirstOrDefault(t => t.FullName.EndsWith(".Resource+String"))?
                .GetFields().FirstOrDefault(f => f.IsLiteral && Equals(f.GetRawConstantValue(), resId))?.Name;
            var xml = name == null ? null : AppResource("values.strings.xml");
            var value = xml?.Descendants("string").FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value;
            return value ?? throw new Java.Lang.Throwable("Resources$NotFoundException: String resource ID #0x" + resId.ToString("x"));
        }

        public void StartActivity(Intent intent)
        {
            Android.App.ActivityThread.Start(intent);
        }

        /// <summary>An XML file packed in the app (an embedded resource whose name ends so), or null.</summary>
        internal static XDocument AppResource(string suffix)
        {
            var name = AppAssembly?.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
            if (name == null)
                return null;
            using (var stream = AppAssembly.GetManifestResourceStream(name))
                return XDocument.Load(stream);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        Bundle extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, System.Type type)
        {
            Component = type;
        }

        public string Action { get; set; }

        /// <summary>The activity type to start, when given as a type.</summary>
        public System.Type Component { get; private set; }

        /// <summary>The activity's Java class name, when given by name.</summary>
        public string ClassName { get; private set; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>Null until an extra is put.</summary>
        public Bundle Extras => extras;

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetClassName(string packageName, string className)
        {
            ClassName = className;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            (extras = extras ?? new Bundle()).PutString(name, value);
            return this;
        }

        public override string ToString()
        {
            return string.Join(" ", new[] { Action, Component?.FullName ?? ClassName, Data?.ToString(), Type }.Where(s => s != null));
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Signatures = 0x40
    }

    public class Signature : Java.Lang.Object
    {
        readonly byte[] bytes;

        public Signature(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public string ToCharsString() => string.Concat(bytes.Select(b => b.ToString("x2")));
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public int VersionCode { get; set; }
        public IList<Signature> Signatures { get; set; } = new List<Signature>();
    }

    /// <summary>
    /// The installed app is described by its AndroidManifest.xml (packed as an embedded resource) and
    /// signed with OwnCert. Every other app counts as installed unless it is in Missing.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Java.Lang.Throwable
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }

        /// <summary>Packages that are not installed (a test marks an app missing here).</summary>
        public static readonly HashSet<string> Missing = new HashSet<string>();

        /// <summary>The certificate the installed app is signed with.</summary>
        internal const string OwnCert = "CN=TalroVia release";

        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        static PackageInfo own;

        internal static PackageInfo Own
        {
            get
            {
                if (own != null)
                    return own;
                var manifest = Context.AppResource("AndroidManifest.xml")?.Root;
                if (manifest != null)
                {
                    own = Read(manifest);
                    own.Signatures.Add(new Signature(System.Text.Encoding.UTF8.GetBytes(OwnCert)));
                }
                return own;
            }
        }

        static PackageInfo Read(XElement manifest) => new PackageInfo
        {
            PackageName = (string)manifest.Attribute("package"),
            VersionCode = (int?)manifest.Attribute(android + "versionCode") ?? 0
        };

        internal static bool IsInstalled(string packageName) => !Missing.Contains(packageName);

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName == null || !IsInstalled(packageName))
                throw new NameNotFoundException(packageName);
            return packageName == Own?.PackageName ? Own : new PackageInfo { PackageName = packageName, VersionCode = 1 };
        }

        /// <summary>
        /// The package in an APK file (a zip): name and version from its AndroidManifest.xml, a signature
        /// from each META-INF/*.RSA certificate; null when the file is missing or no such package.
        /// </summary>
        public PackageInfo GetPackageArchiveInfo(string archiveFilePath, PackageInfoFlags flags)
        {
            try
            {
                using (var zip = ZipFile.OpenRead(archiveFilePath))
                {
                    var info = Read(XDocument.Load(zip.GetEntry("AndroidManifest.xml").Open()).Root);
                    foreach (var cert in zip.Entries.Where(e => e.FullName.StartsWith("META-INF/") && e.FullName.EndsWith(".RSA")))
                        using (var bytes = new MemoryStream())
                        {
                            cert.Open().CopyTo(bytes);
                            info.Signatures.Add(new Signature(bytes.ToArray()));
                        }
                    return info;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
