/*
 * Runs the Android head's own services in an AppRun session and checks what reaches the screen,
 * the server store, the device log and the network. Location fixes enter through
 * MainActivity.OnReceiveLocation and are read back from App.CurApp, the pickup popup and the
 * buyer's LastLoc. Push broadcasts go straight to the JPush receiver, with standard error captured
 * by Log. Analytics are read from the shared MobclickAgent.Events list under its lock. HttpWatch
 * listens to HttpClient's diagnostics so the WeChat order query can be checked field by field,
 * including a recomputed MD5 sign, and two tests set the process-wide TALROVIA_WXPAYURL variable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Android.Content;
using Caliburn.Micro;
using CN.Jpush.Android.Api;
using Com.Baidu.Location;
using Com.Umeng.Analytics;
using TalroVia.Droid;
using TalroVia.Service.Entity;
using TalroVia.Services;
using TalroVia.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TalroVia.Tests
{
    /// <summary>The Android head's own jobs on the device stand-in: location, push, analytics, device, WeChat check.</summary>
    public class PlatformTests
    {
        /// <summary>
        /// The cast assumes the activity on top of the phone is the app's MainActivity, which is
        /// where fixes and lifecycle calls are fed in.
        /// </summary>
        static MainActivity Main(AppRun run) => (MainActivity)run.Phone.TopActivity;

        /// <summary>
        /// The user is looked up again on every call, so polling Buyer sees uploads that land
        /// later; First throws when no user in the store has this phone.
        /// </summary>
        static Server.User Buyer(AppRun run) => run.Store.Users.First(u => u.Phone == "13800000000");

        /// <summary>Settles the phone until the condition holds, for at most 5 s.</summary>
        static bool SettleUntil(AppRun run, Func<bool> done)
        {
            // Each pass settles the phone in short steps. done() is checked once more after the
            // loop, so a condition that turned true during the last Settle still counts, and false
            // means the clock bound ran out.
            var clock = Stopwatch.StartNew();
            while (!done() && clock.ElapsedMilliseconds < 20000)
                run.Phone.Settle(20, 100);
            return done();
        }

        /// <summary>Opens the pickup-code popup, a screen that waits on GoGpsOk for its 定位 line.</summary>
        static string OpenPickupPopup(AppRun run)
        {
            // The view model comes from the container; it gets an empty Order and its ConfirmType
            // before PopupAsync, so the view is built with both already set.
            var vm = IoC.Get<ConfirmByPswViewModel>();
            vm.SendOrder = new Order();
            vm.ConfirmType = 1;
            // PopupAsync is not awaited; the 300 ms settle gives the popup time to appear and its
            // location line to fill in before the screen is read.
            System.PopupHelper.PopupAsync(vm);
            run.Phone.Settle(300);
            // The capture is also stored in run.Screen, so later Tap or Until calls start from
            // this screen.
            return run.Screen = run.Phone.Screen();
        }

        [Fact]
        public void A_location_fix_becomes_the_current_place_is_uploaded_and_shows_on_the_waiting_screen()
        {
            using var run = new AppRun();
            run.Login();
            // No fix is fed in this test: the one shown is the location the phone supplies after
            // login.
            var screen = OpenPickupPopup(run);

            Assert.Contains("定位:中国浙江省杭州市西湖区文三路", screen);
            // CurLoc on the app object is filled from the same fix that the popup shows.
            Assert.Equal("杭州市", App.CurApp.CurLoc.AddressComponent.City);
            // TALROVIA_PROPS names the file the app's saved properties are written to; the address
            // must be in it once the fix is stored.
            Assert.Contains("杭州市西湖区文三路", File.ReadAllText(Environment.GetEnvironmentVariable("TALROVIA_PROPS")));
            // The upload to the server runs in the background, so the store is polled instead of
            // read once.
            Assert.True(SettleUntil(run, () => Buyer(run).LastLoc != null));
            var loc = Buyer(run).LastLoc;
            Assert.Equal(("中国浙江省杭州市西湖区文三路", "西湖区"), (loc.Addr, loc.District));
            // The coordinates are compared as exact doubles, so they must reach the server
            // unchanged.
            Assert.Equal((120.155070, 30.274085), (loc.Longitude, loc.Latitude));
        }

        [Fact]
        public void Only_GPS_network_and_offline_fixes_are_taken_and_others_leave_the_last_place()
        {
            using var run = new AppRun();
            run.Login();
            OpenPickupPopup(run);
            var main = Main(run);

            // A type 61 fix with a full address: the popup's 定位 line switches to this AddrStr and
            // the server's copy follows.
            main.OnReceiveLocation(new BDLocation { LocType = 61, AddrStr = "湖南省长沙市岳麓区麓山南路", Province = "湖南省", City = "长沙市", District = "岳麓区", Longitude = 112.94, Latitude = 28.17 });
            run.Phone.Settle(300);
            Assert.Contains("定位:湖南省长沙市岳麓区麓山南路", run.Phone.Screen());
            Assert.True(SettleUntil(run, () => Buyer(run).LastLoc?.City == "长沙市"));

            // A type 66 fix with no Province or District is still taken, and the upload replaces
            // the city with 常德市.
            main.OnReceiveLocation(new BDLocation { LocType = 66, AddrStr = "湖南省常德市汉寿县", City = "常德市", Longitude = 111.97, Latitude = 28.9 });
            Assert.True(SettleUntil(run, () => Buyer(run).LastLoc?.City == "常德市"));

            // 62 and 167 are Baidu's failure codes: dropped, nothing saved or sent.
            main.OnReceiveLocation(new BDLocation { LocType = 62, AddrStr = "无效定位", City = "无效" });
            // A 167 fix with no fields at all and a null location must also be ignored without
            // throwing.
            main.OnReceiveLocation(new BDLocation { LocType = 167 });
            main.OnReceiveLocation(null);
            run.Phone.Settle(300);
            // None of the three rejected calls moved the last accepted fix, the type 66 one, on
            // the device, on the server or on the screen.
            Assert.Equal("湖南省常德市汉寿县", App.CurApp.CurLoc.Formatted_Address);
            Assert.Equal("常德市", Buyer(run).LastLoc.City);
            Assert.Contains("定位:湖南省常德市汉寿县", run.Phone.Screen());
        }

        /// <summary>What the device log (standard error) holds while the action runs.</summary>
        static string Log(System.Action action)
        {
            // Console.Error is process-wide, so writes to it from any thread while the action runs
            // land in the capture. The finally puts the previous writer back even when the action
            // throws.
            var was = Console.Error;
            var log = new StringWriter();
            Console.SetError(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(was);
            }
            return log.ToString();
        }

        static Intent Push(string action, params (string key, string value)[] extras)
        {
            // Each (key, value) pair becomes a string extra; with no pairs the intent carries only
            // its action.
            var intent = new Intent(action);
            foreach (var (key, value) in extras)
                intent.PutExtra(key, value);
            return intent;
        }

        [Fact]
        public void The_push_receiver_takes_each_JPush_broadcast_down_its_branch()
        {
            using var run = new AppRun();
            // The receiver is created directly and given intents, with no broadcast registration;
            // the context is the main activity's application context.
            var receiver = new com.galvador.bt.JPushMessageReceiver();
            var context = Main(run).ApplicationContext;

            var log = Log(() =>
            {
                // The broadcasts run in this order, so the expected log lines below follow them
                // one to one.
                receiver.OnReceive(context, Push(JPushInterface.ActionRegistrationId, (JPushInterface.ExtraExtra, "{}")));
                receiver.OnReceive(context, Push(JPushInterface.ActionMessageReceived, (JPushInterface.ExtraTitle, "订单"), (JPushInterface.ExtraMessage, "已发货"), (JPushInterface.ExtraExtra, "{\"channel\":\"order\"}")));
                receiver.OnReceive(context, Push(JPushInterface.ActionNotificationReceived, (JPushInterface.ExtraNotificationTitle, "拜托啦"), (JPushInterface.ExtraAlert, "您的快递已送达"), (JPushInterface.ExtraExtra, "{\"myKey\":\"S01\"}")));
                receiver.OnReceive(context, Push(JPushInterface.ActionNotificationOpened, (JPushInterface.ExtraExtra, "{\"myKey\":\"S01\"}")));
                // The receiver has no branch for this action, so it only logs it as unhandled.
                receiver.OnReceive(context, Push("cn.jpush.android.intent.CONNECTION"));
            });

            // Splitting with RemoveEmptyEntries drops blank lines, so the array matches line by
            // line. There is one line each for registration, the custom message and the opened
            // notification, four for a received notification (header, title, message, extras) and
            // one for the unhandled action.
            Assert.Equal(new[]
            {
                "INFO: JPush用户注册成功",
                "INFO: JPush接受到推送下来的自定义消息",
                "INFO: JPush接受到推送下来的通知", "INFO:  title : 拜托啦", "INFO: message : 您的快递已送达", "INFO: extras : {\"myKey\":\"S01\"}",
                "INFO: JPush用户点击打开了通知",
                "INFO: Unhandled intent - cn.jpush.android.intent.CONNECTION",
            }, log.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void A_custom_message_without_a_title_or_extras_that_are_not_json_are_given_up()
        {
            using var run = new AppRun();
            var receiver = new com.galvador.bt.JPushMessageReceiver();
            var context = Main(run).ApplicationContext;

            var log = Log(() =>
            {
                // With no ExtraTitle the message is given up with the empty-title warning, even
                // though its extras are valid JSON.
                receiver.OnReceive(context, Push(JPushInterface.ActionMessageReceived, (JPushInterface.ExtraMessage, "无标题"), (JPushInterface.ExtraExtra, "{\"channel\":\"order\"}")));
                // Extras in key=value form fail JSON parsing, and the raw text is echoed after the
                // colon.
                receiver.OnReceive(context, Push(JPushInterface.ActionMessageReceived, (JPushInterface.ExtraTitle, "订单"), (JPushInterface.ExtraExtra, "channel=order")));
                // With no ExtraExtra at all the same warning has nothing after the colon.
                receiver.OnReceive(context, Push(JPushInterface.ActionMessageReceived, (JPushInterface.ExtraTitle, "订单")));
                // A JSON array is valid JSON but is still rejected, so the extras must be a JSON
                // object.
                receiver.OnReceive(context, Push(JPushInterface.ActionNotificationOpened, (JPushInterface.ExtraExtra, "[1,2]")));
            });

            // Only WARNING lines are compared; any INFO lines these calls log are left out.
            var warnings = log.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Where(l => l.StartsWith("WARNING")).ToArray();
            Assert.Equal(new[]
            {
                "WARNING: Unexpected: empty title (friend). Give up",
                "WARNING: Unexpected: extras is not a valid json:channel=order",
                "WARNING: Unexpected: extras is not a valid json:",
                "WARNING: Unexpected: extras is not a valid json:[1,2]",
            }, warnings);
        }

        [Fact]
        public void Analytics_get_page_starts_and_ends_in_pairs_events_and_the_sign_in_and_off()
        {
            using var run = new AppRun();
            int before;
            // MobclickAgent.Events is a static list shared with every session in the process, so
            // its length is read under its lock and only later entries are examined.
            lock (MobclickAgent.Events)
                before = MobclickAgent.Events.Count;

            run.Login();
            run.Tap("订单");
            run.Tap("我的");
            run.Tap("退出登录");
            run.Tap("确定");

            List<string> events;
            // The copy is taken under the same lock, so the checks below run on a fixed snapshot.
            lock (MobclickAgent.Events)
                events = MobclickAgent.Events.Skip(before).ToList();
            // The non-page events must be exactly these three, in this order: the sign-in carries
            // the phone number, the logout tap logs Exit, and confirming it signs off.
            Assert.Equal(new[] { "sign-in 13800000000", "event Exit", "sign-off" }, events.Where(e => !e.StartsWith("page-")));
            // A page may be shown more than once, so only the number of starts and ends per page
            // is compared.
            foreach (var page in new[] { "LoginView", "OrderListView", "MyView" })
                Assert.Equal(events.Count(e => e == "page-start " + page), events.Count(e => e == "page-end " + page));
            var login = events.Where(e => e.EndsWith(" LoginView")).ToList();
            // The login page is shown once here, and its end must come after its start.
            Assert.Equal(new[] { "page-start LoginView", "page-end LoginView" }, login);
            Assert.Equal(new[] { "page-start OrderListView", "page-end OrderListView" }, events.Where(e => e.EndsWith(" OrderListView")));
        }

        [Fact]
        public void Device_services_read_picture_sizes_the_phone_and_the_installed_version()
        {
            using var run = new AppRun();
            var device = DependencyService.Get<IDevice>();

            var png = new MemoryStream();
            // 3 × 2 pixels × 4 RGBA bytes gives 24 zero bytes, encoded as a PNG whose header the
            // size reader must read as 3 by 2.
            new StbImageWriteSharp.ImageWriter().WritePng(new byte[3 * 2 * 4], 3, 2, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
            Assert.Equal(new Size(3, 2), device.GetImageSize(png.ToArray()));
            // The URL overload fetches the file from the session's server; goods0.png there is 1
            // by 1.
            Assert.Equal(new Size(1, 1), device.GetImageSize(run.Server.BaseUrl + "/upload/Img/goods0.png"));
            // A page that is not a picture gives 0x0.
            Assert.Equal(new Size(0, 0), device.GetImageSize(run.Server.BaseUrl + "/api/Account/GetAdsInfo"));
            // These are fixed answers from the device these tests run on. GetVersionCode's 1 is
            // the installed version the update check compares with.
            Assert.Equal("000000000000000", device.GetDeviceID());
            Assert.Equal("15555215554", device.GetPhoneNumber());
            Assert.Equal(1, device.GetVersionCode());
            // On Android the app scans with the ZXing scanner page; this service always answers null.
            Assert.Null(device.ScanBarcodeWithAVCapture().Result);
        }

        /// <summary>The requests the app sends and how each ended, seen through HttpClient's diagnostics.</summary>
        sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>, IDisposable
        {
            public readonly List<(Uri uri, string body)> Sent = new List<(Uri, string)>();
            public readonly List<(Uri uri, Exception error)> Failed = new List<(Uri, Exception)>();
            readonly List<IDisposable> subscriptions = new List<IDisposable>();

            /// <summary>
            /// Subscribing to AllListeners yields every DiagnosticListener, both the existing ones
            /// and later ones. Each subscription is kept so that Dispose can end them all.
            /// </summary>
            public HttpWatch()
            {
                subscriptions.Add(DiagnosticListener.AllListeners.Subscribe(this));
            }

            public void OnNext(DiagnosticListener listener)
            {
                // Only HttpClient's handler listener gets this object as its event observer.
                // Listeners can turn up on other threads, so the list that Dispose walks is
                // locked.
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    lock (subscriptions)
                        subscriptions.Add(listener.Subscribe(this));
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                // The event payloads are anonymous objects, so their Request and Exception
                // properties are read by reflection; a missing property gives null.
                object Get(string name) => e.Value?.GetType().GetProperty(name)?.GetValue(e.Value);
                var request = Get("Request") as HttpRequestMessage;
                // Sent's lock also guards Failed, which is why callers lock watch.Sent even when
                // they read Failed.
                lock (Sent)
                {
                    // The body is read synchronously when the request starts; a request with no
                    // content is recorded with null.
                    if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                        Sent.Add((request.RequestUri, request.Content?.ReadAsStringAsync().Result));
                    else if (e.Key == "System.Net.Http.Exception")
                        Failed.Add((request.RequestUri, (Exception)Get("Exception")));
                }
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }

            public void Dispose()
            {
                // This ends both the listener subscriptions and the AllListeners one, so a later
                // watch does not get this one's events.
                lock (subscriptions)
                    subscriptions.ForEach(s => s.Dispose());
            }
        }

        /// <summary>
        /// This matches only WeChat's payment host, whatever the path.
        /// </summary>
        static bool ToWeChat(Uri uri) => uri.Host == "api.mch.weixin.qq.com";

        [Fact]
        public void An_update_signed_with_another_key_is_deleted_and_not_installed()
        {
            using var run = new AppRun();
            // The store's package certificate differs from the app's, so the signature check on
            // the downloaded package fails.
            run.Store.ApkCert = "CN=Someone else";
            WalletTests.Login(run);
            // The watch starts before the tap, so the package request is recorded.
            using var watch = new HttpWatch();
            Assert.DoesNotContain("opened:", run.Tap("检查更新"));
            bool Downloaded() { lock (watch.Sent) return watch.Sent.Any(s => s.uri.AbsolutePath == "/download/app.apk"); }
            var apk = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/app.apk";
            // Waits up to 50 × 100 ms until the download has been seen and the file is gone again.
            // Stopping as soon as the download was seen could catch the file before it is deleted.
            for (int i = 0; i < 50 && (!Downloaded() || File.Exists(apk)); i++)
                run.Phone.Settle(100);   // the download, its check and the delete run on after the tap
            Assert.True(Downloaded());
            Assert.False(File.Exists(apk));
            Assert.DoesNotContain("opened:", run.Phone.Screen());
        }

        [Fact]
        public void A_download_without_a_length_is_read_whole_and_a_failed_one_throws()
        {
            using var run = new AppRun();
            var url = run.Server.BaseUrl + "/api/Account/GetAdsInfo";   // a reply sent in chunks, with no Content-Length
            // A plain HttpClient read gives the real length of the reply to compare with.
            var length = new HttpClient().GetByteArrayAsync(url).Result.Length;
            // CreateDownloadTask returns the number of bytes it read, which must equal the whole
            // reply even with no Content-Length.
            Assert.Equal(length, System.Threading.Tasks.Task.Run(() => DownloadHelper.CreateDownloadTask(url)).Result);
            // GetAwaiter().GetResult() rethrows the WebException itself, where Result would wrap
            // it in an AggregateException that Assert.Throws would not match.
            Assert.Throws<System.Net.WebException>(() => System.Threading.Tasks.Task.Run(
                () => DownloadHelper.CreateDownloadTask(run.Server.BaseUrl + "/download/none.apk")).GetAwaiter().GetResult());
        }

        [Fact]
        public void A_failed_WeChat_prepay_gives_no_id_rather_than_the_last_order_s()
        {
            using var run = new AppRun();
            var wx = DependencyService.Get<IWXPay>();
            // With the default address the prepay succeeds and returns an id that starts with wx.
            Assert.StartsWith("wx", System.Threading.Tasks.Task.Run(() => wx.Pay(null, "订单1", "100")).Result);
            // The variable is process-wide and read on the next call; it points the prepay at an
            // address whose request fails.
            Environment.SetEnvironmentVariable("TALROVIA_WXPAYURL", run.Server.BaseUrl + "/offline");
            // The failed call returns an empty string instead of the id from the first order.
            Assert.Equal("", System.Threading.Tasks.Task.Run(() => wx.Pay(null, "订单2", "100")).Result);
        }

        [Fact]
        public void Resuming_with_a_WeChat_order_posts_the_signed_order_query_which_fails_fast_offline()
        {
            using var run = new AppRun();
            // WeChat's own address, as the code has it (no stand-in).
            Environment.SetEnvironmentVariable("TALROVIA_WXPAYURL", null);
            using var watch = new HttpWatch();
            var main = Main(run);

            // No pending WeChat order: resuming sends nothing.
            main.PerformPause();
            main.PerformResume();
            run.Phone.Settle(300);
            lock (watch.Sent)
                Assert.DoesNotContain(watch.Sent, s => ToWeChat(s.uri));

            // Setting an OrderId marks a pending WeChat payment, so the next resume queries its
            // state.
            App.CurApp.OrderId = "WX20240501";
            main.PerformPause();
            main.PerformResume();
            Assert.True(SettleUntil(run, () => { lock (watch.Sent) return watch.Failed.Any(f => ToWeChat(f.uri)); }),
                "the order query to WeChat did not fail within 20 s: offline it would hang the background task");

            (Uri uri, string body) sent;
            // Single also requires that exactly one query went to WeChat for this resume.
            lock (watch.Sent)
                sent = watch.Sent.Single(s => ToWeChat(s.uri));
            Assert.Equal("https://api.mch.weixin.qq.com/pay/orderquery", sent.uri.ToString());
            // The body is an XML document whose child elements become name-to-text pairs.
            var fields = XElement.Parse(sent.body).Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
            // The keys appear in document order, which here is also their ordinal order.
            Assert.Equal(new[] { "appid", "mch_id", "nonce_str", "out_trade_no", "sign" }, fields.Keys);
            Assert.Equal("WX20240501", fields["out_trade_no"]);
            Assert.Equal(GoodsShareViewModel.WX_APP_ID, fields["appid"]);
            Assert.Matches("^[0-9a-f]{32}$", fields["nonce_str"]);
            // WeChat's rule: key=value in key order, &key=API key, MD5, upper case.
            var signed = string.Join("&", fields.Where(f => f.Key != "sign").OrderBy(f => f.Key, StringComparer.Ordinal).Select(f => f.Key + "=" + f.Value))
                + "&key=" + GoodsShareViewModel.WX_API_KEY;
            // Convert.ToHexString yields upper-case hex, so the app's sign must match it character
            // for character.
            Assert.Equal(Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(signed))), fields["sign"]);
            // The failed query changes nothing.
            Assert.Equal(0, App.CurApp.wxpayCode);
            Assert.Equal("WX20240501", App.CurApp.OrderId);
        }

        [Fact]
        public void The_order_query_reply_is_read_into_its_trimmed_fields_and_a_bad_reply_into_none()
        {
            using var run = new AppRun();
            var main = Main(run);

            // CDATA content reads as plain text, " NOTPAY " is trimmed, and the second trade_state
            // is dropped, so the first one wins.
            var unpaid = main.GetInfoFromXml("<xml><return_code><![CDATA[SUCCESS]]></return_code><result_code>SUCCESS</result_code>"
                + "<trade_state> NOTPAY </trade_state><trade_state>SUCCESS</trade_state></xml>");
            Assert.Equal(("SUCCESS", "NOTPAY"), (unpaid["return_code"], unpaid["trade_state"]));
            // Three keys remain: return_code, result_code and trade_state.
            Assert.Equal(3, unpaid.Count);

            // Unclosed XML, an empty string and null each give an empty dictionary rather than an
            // exception.
            Assert.Empty(main.GetInfoFromXml("<xml><return_code>SUCCESS</return_code>"));
            Assert.Empty(main.GetInfoFromXml(""));
            Assert.Empty(main.GetInfoFromXml(null));
        }
    }
}
