// Starts the backend stand-in and the app through the device host, as the README's start command
// does, and lets a test use the screen the way a user does: by the text it shows.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Host;
using TalroVia.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalroVia.Tests
{
    public sealed class AppRun : IDisposable
    {
        public readonly RunningServer Server;
        public readonly Phone Phone = new Phone();
        public string Screen;

        public Store Store => Server.Store;

        /// <summary>A fresh install against a fresh server, started from the launcher.</summary>
        public AppRun()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Server = ServerHost.Start();
            Environment.SetEnvironmentVariable("TALROVIA_BASEURL", Server.BaseUrl);
            Environment.SetEnvironmentVariable("TALROVIA_KDAPIURL", Server.BaseUrl);
            Environment.SetEnvironmentVariable("TALROVIA_WXPAYURL", Server.BaseUrl);
            Environment.SetEnvironmentVariable("TALROVIA_APKURL", Server.BaseUrl + "/download/app.apk");
            // A new process would make a new cart: the one of an app run before hears no messages any more.
            ShoppingCart.Instance = new Lazy<ShoppingCart>(() => new ShoppingCart());
            Environment.SetEnvironmentVariable("TALROVIA_PROPS", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".props"));
            Screen = Phone.Start();
        }

        public string Do(string command) => Screen = Phone.Do(command);

        /// <summary>What the server logs from now on: a line per request, with its query.</summary>
        public Func<string> ServerLog()
        {
            var log = new StringWriter();
            Console.SetOut(log);
            var synced = Console.Out;   // writes lock it; so does reading
            return () => { lock (synced) return log.ToString(); };
        }

        /// <summary>The number of the first tappable line of the screen that holds text.</summary>
        public int N(string text)
        {
            foreach (var line in Screen.Split('\n'))
            {
                var m = Regex.Match(line, @"^\s*\[(\d+)\]");
                if (m.Success && line.Contains(text))
                    return int.Parse(m.Groups[1].Value);
            }
            throw new Xunit.Sdk.XunitException("'" + text + "' is not on the screen:\n" + Screen);
        }

        public string Tap(string text) => Do("tap " + N(text));

        public string Type(string placeholder, string value) => Do("type " + N(placeholder) + " " + value);

        /// <summary>Logs in with a seeded account from the 我的 tab's 登录 item.</summary>
        public string Login(string phone = "13800000000", string password = "123456")
        {
            Tap("我的");
            Tap("登录");
            return LoginHere(phone, password);
        }

        /// <summary>Fills in the login page on screen and taps its button.</summary>
        public string LoginHere(string phone = "13800000000", string password = "123456")
        {
            Type("手机", phone);
            Type("密码", password);
            return Tap("登录");
        }

        public void Dispose() => Server.Dispose();
    }
}
