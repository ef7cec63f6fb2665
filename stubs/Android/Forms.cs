// Stand-in for Xamarin.Forms.Platform.Android (Forms.Init, FormsAppCompatActivity), written from the
// Android head's calls only. There is no renderer: Forms.Init puts headless platform services in
// place (the main thread is Android.OS.Looper's), Application.Properties are kept in a file, and
// LoadApplication makes the app current and starts it; the device (stubs/Android.Host) shows its pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;
using Context = Android.Content.Context;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>The activity given to Init.</summary>
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;
            Device.PlatformServices = new Platform.Android.PlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new Platform.Android.ScreenInfo();
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.ResourcesProvider>();
            DependencyService.Register<IDeserializer, Platform.Android.Deserializer>();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int ToolbarResource { get; set; }
        public static int TabLayoutResource { get; set; }

        Application application;
        bool paused;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Application.SetCurrentApplication(application);
            application.SendStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (paused)
                application?.SendResume();
            paused = false;
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            application?.SendSleep();
        }

        /// <summary>The top modal page, else the main page, handles back; unhandled, the activity finishes.</summary>
        public override void OnBackPressed()
        {
            var modal = application?.MainPage?.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    application.MainPage.Navigation.PopModalAsync();
                return;
            }
            if (application?.MainPage?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }
    }

    sealed class PlatformServices : IPlatformServices
    {
        Assembly[] assemblies;

        /// <summary>
        /// Always false here, even when called away from the main thread, unlike Xamarin.Forms on
        /// Android, which reports true off the main looper's thread.
        /// </summary>
        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Fixed to Light in this stub, whereas Xamarin.Forms on Android reads the theme from the
        /// device's current UI mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

        public Ticker CreateTicker() => new LooperTicker();

        /// <summary>The app's assemblies: those loaded and all they reference, as packed in the app.</summary>
        public Assembly[] GetAssemblies()
        {
            if (assemblies != null)
                return assemblies;
            var found = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToList();
            for (var i = 0; i < found.Count; i++)
                if (!found[i].GetName().Name.StartsWith("System") && !found[i].GetName().Name.StartsWith("Microsoft"))
                    foreach (var name in found[i].GetReferencedAssemblies())
                        if (found.All(a => a.GetName().Name != name.Name))
                            try { found.Add(Assembly.Load(name)); } catch (Exception) { }
            return assemblies = found.ToArray();
        }

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await new HttpClient().GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();

        /// <summary>Like Android: a view intent for the address.</summary>
        public void OpenUriAction(Uri uri)
        {
            var intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.OriginalString));
            Forms.Context?.StartActivity(intent.SetFlags(global::Android.Content.ActivityFlags.NewTask));
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            // On the looper of this app's process: a timer ends with it.
            var looper = Looper.MainLooper;
            void Tick()
            {
                if (callback())
                    looper.PostDelayed(Tick, (long)interval.TotalMilliseconds);
            }
            looper.PostDelayed(Tick, (long)interval.TotalMilliseconds);
        }

        public void QuitApplication() => (Forms.Context as global::Android.App.Activity)?.Finish();

        /// <summary>Nothing is measured on this device.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
    }

    /// <summary>Animation frames on the main looper; each frame moves a second on, so animations end at once.</summary>
    sealed class LooperTicker : Ticker
    {
        bool enabled;

        protected override void EnableTimer()
        {
            enabled = true;
            Looper.MainLooper.PostDelayed(Frame, 16);
        }

        protected override void DisableTimer()
        {
            enabled = false;
        }

        void Frame()
        {
            if (!enabled)
                return;
            SendSignals(1000);
            if (enabled)
                Looper.MainLooper.PostDelayed(Frame, 16);
        }
    }

    /// <summary>The app's private files: a folder under the temp folder.</summary>
    sealed class AppStorage : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(Path.GetTempPath(), "talrovia-files", path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
    }

    sealed class ScreenInfo : DeviceInfo
    {
        /// <summary>
        /// The screen sizes and scaling factor are fixed values here, while Xamarin.Forms on
        /// Android takes them from the display metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    sealed class ResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary in this stub, unlike Xamarin.Forms, whose provider fills in the
        /// system styles (title, subtitle, body and the rest) that DynamicResource lookups can use.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Application.Properties in a file: env TALROVIA_PROPS (read at each load and save), else a
    /// temp file of this run, deleted when it ends.
    /// </summary>
    sealed class Deserializer : IDeserializer
    {
        static readonly Lazy<string> temp = new Lazy<string>(() =>
        {
            var path = Path.Combine(Path.GetTempPath(), "talrovia-props-" + System.Environment.ProcessId + ".xml");
            AppDomain.CurrentDomain.ProcessExit += (s, e) => File.Delete(path);
            return path;
        });

        static string FileName => System.Environment.GetEnvironmentVariable("TALROVIA_PROPS") ?? temp.Value;

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = null;
            try
            {
                if (File.Exists(FileName))
                    using (var stream = File.OpenRead(FileName))
                        properties = (IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Could not read the properties: " + e.Message);
            }
            return Task.FromResult(properties ?? new Dictionary<string, object>());
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
                    File.WriteAllBytes(FileName, stream.ToArray());
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Could not save the properties: " + e.Message);
            }
            return Task.CompletedTask;
        }
    }
}
