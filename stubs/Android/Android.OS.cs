// Stand-in for Mono.Android's Android.OS (Bundle, Handler, the main Looper, Environment), Android.Net,
// Android.Runtime, Android.Telephony, Android.Widget and Android.Graphics, written from the Android
// head's calls only; plus placeholders for the namespaces the head only imports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using StbImageSharp;
using StbImageWriteSharp;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>Null when the key is missing.</summary>
        public string GetString(string key) => values.TryGetValue(key, out var value) ? value : null;

        public void PutString(string key, string value) => values[key] = value;
    }

    /// <summary>Posts to the main thread's looper.</summary>
    public class Handler : Java.Lang.Object
    {
        readonly Looper looper = Looper.MainLooper;

        public bool PostDelayed(Action action, long delayMillis)
        {
            looper.PostDelayed(action, delayMillis);
            return true;
        }
    }

    /// <summary>
    /// The main thread's message queue. The device prepares it on its main thread and runs the due
    /// messages there (RunPending). Before that a message runs at once (a delayed one after its delay).
    /// </summary>
    public sealed class Looper
    {
        static Looper main = new Looper(null);

        readonly Thread thread;
        readonly List<(long due, long seq, Action action)> queue = new List<(long, long, Action)>();
        long seq;

        Looper(Thread thread)
        {
            this.thread = thread;
        }

        public static Looper MainLooper => main;

        public bool IsCurrentThread => thread == Thread.CurrentThread;

        /// <summary>Makes the calling thread the main thread; its awaits come back to it through the queue.</summary>
        public static void PrepareMainLooper()
        {
            main = new Looper(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(new MainContext(main));
        }

        public void Post(Action action) => PostDelayed(action, 0);

        public void PostDelayed(Action action, long delayMillis)
        {
            if (thread == null)
            {
                if (delayMillis <= 0)
                    action();
                else
                    Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(t => action());
                return;
            }
            lock (queue)
                queue.Add((System.Environment.TickCount64 + delayMillis, seq++, action));
        }

        /// <summary>
        /// Runs, on the main thread, the messages due that were posted before this call, earliest first,
        /// and returns how many ran. An exception of a message goes to the caller; the rest stay queued.
        /// </summary>
        public int RunPending()
        {
            long limit;
            lock (queue)
                limit = seq;
            var ran = 0;
            while (true)
            {
                Action next;
                lock (queue)
                {
                    var now = System.Environment.TickCount64;
                    var best = -1;
                    for (var i = 0; i < queue.Count; i++)
                        if (queue[i].due <= now && queue[i].seq < limit && (best < 0 || queue[i].due < queue[best].due))
                            best = i;
                    if (best < 0)
                        return ran;
                    next = queue[best].action;
                    queue.RemoveAt(best);
                }
                ran++;
                next();
            }
        }

        sealed class MainContext : SynchronizationContext
        {
            readonly Looper looper;

            public MainContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    looper.Post(() =>
                    {
                        try { d(state); }
                        finally { done.Set(); }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>The shared storage is a folder under the temp folder.</summary>
    public static class Environment
    {
        public const string MediaMounted = "mounted";
        public const string DirectoryDownloads = "Download";

        static string Root => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "talrovia-sdcard")).FullName;

        public static string ExternalStorageState => MediaMounted;

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Root);

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Path.Combine(Root, type));
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>The ids in Resource.Designer.cs are final here; nothing to update.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Telephony
{
    /// <summary>The stand-in phone reads like an emulator's.</summary>
    public class TelephonyManager : Java.Lang.Object
    {
        public string DeviceId => "000000000000000";

        public string Line1Number => "15555215554";
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short,
        Long
    }

    public class Toast : Java.Lang.Object
    {
        /// <summary>Every toast shown, in order (the device prints them).</summary>
        public static readonly List<string> Shown = new List<string>();

        string text;

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast { text = text };

        public void Show()
        {
            lock (Shown)
                Shown.Add(text);
        }
    }
}

namespace Android.Graphics
{
    /// <summary>An RGBA picture in memory.</summary>
    public class Bitmap : Java.Lang.Object
    {
        public enum CompressFormat
        {
            Jpeg
        }

        readonly byte[] rgba;

        Bitmap(byte[] rgba, int width, int height)
        {
            this.rgba = rgba;
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        internal static Bitmap Decode(byte[] data)
        {
            try
            {
                var image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                return new Bitmap(image.Data, image.Width, image.Height);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Nearest-pixel scaling (filter is not applied).</summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var pixels = new byte[dstWidth * dstHeight * 4];
            for (var y = 0; y < dstHeight; y++)
                for (var x = 0; x < dstWidth; x++)
                    Array.Copy(src.rgba, ((y * src.Height / dstHeight) * src.Width + x * src.Width / dstWidth) * 4, pixels, (y * dstWidth + x) * 4, 4);
            return new Bitmap(pixels, dstWidth, dstHeight);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            new ImageWriter().WriteJpg(rgba, Width, Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
            return true;
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Null when the bytes are not a picture.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            return Bitmap.Decode(bytes);
        }

        /// <summary>Null when the stream is not a picture.</summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            if (stream == null)
                return null;
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            return Bitmap.Decode(memory.ToArray());
        }
    }
}

// Namespaces the head only imports.
namespace Android.Media
{
    /// <summary>Placeholder: the head only imports this namespace.</summary>
    public static class MediaPlaceholder { }
}

namespace Android.Provider
{
    /// <summary>Placeholder: the head only imports this namespace.</summary>
    public static class ProviderPlaceholder { }
}

namespace Android.Text
{
    /// <summary>Placeholder: the head only imports this namespace.</summary>
    public static class TextPlaceholder { }
}

namespace Android.Util
{
    /// <summary>Placeholder: the head only imports this namespace.</summary>
    public static class UtilPlaceholder { }
}

namespace Android.Views
{
    /// <summary>Placeholder: the head only imports this namespace.</summary>
    public static class ViewsPlaceholder { }
}
