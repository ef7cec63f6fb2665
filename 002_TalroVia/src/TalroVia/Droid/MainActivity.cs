/*
 * Hosts the Xamarin.Forms app on Android and sets up the platform SDKs it calls into. OnCreate
 * publishes the instance through activityInstance, initialises Forms and its plugins, resolves App
 * from the Caliburn container, hooks the app's GoGps event to the Baidu location client, blocks
 * until a temporary token arrives, and then registers WeChat, Alipay, ZXing, Umeng and JPush.
 * While App.CurApp.OrderId is set, OnResume queries that WeChat Pay order in the background,
 * signing the request with CreateSign and reading the reply with GetInfoFromXml. Location fixes
 * flow from the shared LocBaseListener into OnReceiveLocation, which stores, saves and uploads
 * them. The two listener classes turn Umeng share and login callbacks into calls on App.CurApp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalroVia.Models;
using TalroVia.Utils;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Com.Alipay.Sdk.App;
using Android.OS;
using TalroVia.ViewModels;
using TalroVia.Droid.Util;
using Com.Tencent.MM.Sdk.Openapi;
using Com.Tencent.MM.Sdk.Modelmsg;
using TalroVia.Droid.WXPay;
using System.Xml;
using FFImageLoading.Forms.Droid;
using Plugin.Toasts;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TalroVia.Models.Logistics;
using TalroVia.Models.Wallet;
using Com.Baidu.Location;
using Android.Text;
using Newtonsoft.Json;
using System.Threading.Tasks;
using ZXing.Net.Mobile.Android;
using TalroVia.Models.Shop;
using Com.Umeng.Socialize;
using Com.Umeng.Socialize.Bean;
using Com.Umeng.Socialize.Media;
using Com.Umeng.Analytics;
using CN.Jpush.Android.Api;

namespace TalroVia.Droid
{
    /// <summary>
    /// Listing ScreenSize and Orientation as handled changes means rotating the device does not
    /// recreate the activity, so OnCreate and its SDK registrations do not run again on rotation.
    /// </summary>
    [Activity(Label = "拜托啦师傅", Icon = "@drawable/icon", Theme = "@style/MyTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        #region 属性
        /// <summary>
        /// Set in OnCreate to the most recently created instance; WXEntryActivity reaches
        /// umShareListener through it, so it is null until OnCreate has run.
        /// </summary>
        public static MainActivity activityInstance;
        public IWXAPI wxApi;
        public PayTask aliPay;
        public MyShareListener umShareListener;
        public MyAuthListener umAuthListener;
        /// <summary>
        /// Static, so a single listener and a single LocationClient are shared by every instance of
        /// this activity; OpenLocation creates the client once and binds it to this listener.
        /// </summary>
        internal static LocBaseListener curLis = new LocBaseListener();
        internal static LocationClient locationClient;
        #endregion

        #region 初始化
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Assigned first, so any callback that looks up the activity during the rest of setup
            // already finds this instance.
            activityInstance = this;
            CachedImageRenderer.Init();
            Forms.Init(this, bundle);
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;

            //注册弹出组件
            Xamarin.Forms.DependencyService.Register<ToastNotificatorImplementation>();
            Plugin.Toasts.ToastNotificatorImplementation.Init(this);

            // The App comes from the Caliburn IoC container, and the same object is handed to
            // LoadApplication below.
            var app = Caliburn.Micro.IoC.Get<App>();
            // Subscribing before app.OpenLocation and LoadApplication means any GoGps raised from
            // then on reaches this activity's OpenLocation.
            app.GoGps += () =>
            {
                OpenLocation();
            };
            app.OpenLocation();
            LoadApplication(app);

            //获取token
            AsyncHelper.RunSync(() =>
            {
                // RunSync blocks the UI thread until the token task finishes, so InitMyData on the
                // next line runs only after GetTempToken has completed; an exception from the task
                // surfaces here and stops the rest of OnCreate.
                return App.CurApp.GetTempToken();
            });
            App.CurApp.InitMyData();

            //微信支付
            wxApi = WXAPIFactory.CreateWXAPI(this, GoodsShareViewModel.WX_APP_ID, true);
            // The app id must be registered with WeChat before wxApi is used for payment or
            // sharing requests.
            wxApi.RegisterApp(GoodsShareViewModel.WX_APP_ID);
            //支付宝
            aliPay = new PayTask(this);
            #region 条形码插件
            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            #endregion
            #region 友盟
            // Both listeners take this activity as context and are kept in public fields, so the
            // Umeng share and login calls, and WXEntryActivity, use these same objects.
            umShareListener = new MyShareListener(this);
            umAuthListener = new MyAuthListener(this);
            //友盟三方平台
            // 设置AppID，AppSecret
            PlatformConfig.SetWeixin("YOUR_WEIXIN_APP_ID", "YOUR_WEIXIN_APP_SECRET");
            PlatformConfig.SetQQZone("YOUR_QQ_APP_ID", "YOUR_QQ_APP_KEY");
            PlatformConfig.SetSinaWeibo("YOUR_WEIBO_APP_KEY", "YOUR_WEIBO_APP_SECRET", "https://api.weibo.com/oauth2/default.html");
            // The Umeng analytics setup is done once per OnCreate; with automatic activity
            // duration tracking turned off, the OnResume and OnPause calls below report this
            // activity's sessions.
            MobclickAgent.SetScenarioType(this, MobclickAgent.EScenarioType.EUmNormal);
            //禁止默认的页面统计方式
            MobclickAgent.OpenActivityDurationTrack(false);
            // 设置是否调用debug模式
            MobclickAgent.SetDebugMode(false);
            #endregion
            //极光推送
            JPushInterface.SetDebugMode(false);
            // JPush debug mode is set before Init, so it is already in effect while the push SDK
            // starts.
            JPushInterface.Init(this);
        }
        #endregion

        #region 其他
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Every permission result, whatever its request code, goes to the ZXing handler only,
            // so the scanner's camera permission request can complete.
            global::ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }


        protected override void OnResume()
        {
            // The query runs on every resume while an order id is pending, not just once, and it
            // is skipped when App.CurApp is null or OrderId is empty.
            if (App.CurApp != null && !String.IsNullOrEmpty(App.CurApp.OrderId))
            {
                // Running on the thread pool keeps the HTTP post off the UI thread; base.OnResume
                // does not wait for it, so the status update lands later.
                Task.Run(async () =>
                {
                    var rxml = HttpClientHelper.PostXmlResponse(MyWXPay.ApiUrl + "/pay/orderquery", CreateOrderQueryXml());
                    var backdic = GetInfoFromXml(rxml);
                    // wxpayCode becomes -1 only when WeChat accepted the query but the trade has
                    // not succeeded; if the reply lacks either key, the dictionary indexer throws
                    // inside this task and nothing here observes the exception.
                    if (backdic["return_code"] == "SUCCESS" && backdic["trade_state"] != "SUCCESS")
                    {
                        App.CurApp.wxpayCode = -1;
                    }
                });
            }
            base.OnResume();
            MobclickAgent.OnResume(this);
        }
        protected override void OnPause()
        {
            base.OnPause();
            MobclickAgent.OnPause(this);
        }

        /// <summary>
        /// Builds the same signed order query as CreateOrderQueryXml, but as a flat JSON object
        /// with each value placed between quotes as it stands.
        /// </summary>
        public string CreateOrderQueryJson()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("appid", GoodsShareViewModel.WX_APP_ID);
            dict.Add("mch_id", GoodsShareViewModel.WX_MCH_ID);
            // Format "N" gives 32 hex digits with no hyphens, a fresh nonce for each query.
            dict.Add("nonce_str", Guid.NewGuid().ToString("N"));
            dict.Add("out_trade_no", App.CurApp.OrderId);
            // The sign must be added last, because CreateSign reads the four fields already in the
            // dictionary and the signature covers only those.
            dict.Add("sign", CreateSign(dict));
            IEnumerable<string> strarr = dict.Select(d => string.Format("\"{0}\": \"{1}\"", d.Key, d.Value));
            var action_info = "{" + string.Join(",", strarr.ToArray()) + "}";
            return action_info;
        }

        public string CreateOrderQueryXml()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("appid", GoodsShareViewModel.WX_APP_ID);
            dict.Add("mch_id", GoodsShareViewModel.WX_MCH_ID);
            dict.Add("nonce_str", Guid.NewGuid().ToString("N"));
            dict.Add("out_trade_no", App.CurApp.OrderId);
            dict.Add("sign", CreateSign(dict));
            // Each pair becomes an element named after its key, for example key out_trade_no with
            // value 123 gives <out_trade_no>123</out_trade_no>.
            IEnumerable<string> strarr = dict.Select(d => string.Format("<{0}>{1}</{0}>", d.Key, d.Value));
            return "<xml>" + string.Join("", strarr.ToArray()) + "</xml>";
        }

        /// <summary>
        /// Joins the four fields as key=value pairs with &amp; in fixed ascending key order,
        /// appends &amp;key= and the API key, then upper-cases the MD5 from MyWXPay. For example
        /// appid=A&amp;mch_id=M&amp;nonce_str=N&amp;out_trade_no=O&amp;key=K is hashed. A missing
        /// key throws KeyNotFoundException.
        /// </summary>
        public string CreateSign(Dictionary<string, string> nativeObj)
        {
            string str = "";
            str += "appid=" + nativeObj["appid"];
            str += "&mch_id=" + nativeObj["mch_id"];
            str += "&nonce_str=" + nativeObj["nonce_str"];
            str += "&out_trade_no=" + nativeObj["out_trade_no"];
            str += "&key=" + GoodsShareViewModel.WX_API_KEY;
            // A MyWXPay is built on each call only to reach its PublicMD5 helper.
            MyWXPay wxPay = new MyWXPay(Xamarin.Forms.Forms.Context);
            return wxPay.PublicMD5(str).ToUpper();
        }

        /// <summary>
        /// 将xml转换为字典
        /// </summary>
        /// <param name="xmlstring"></param>
        /// <returns></returns>
        public SortedDictionary<string, string> GetInfoFromXml(string xmlstring)
        {
            // A SortedDictionary returns its keys in ordinal order whatever order the elements
            // appear in the reply.
            SortedDictionary<string, string> sParams = new SortedDictionary<string, string>();
            try
            {
                XmlDocument xDoc = new XmlDocument();
                // With no resolver, DTD and external entity references in the reply are not
                // fetched while loading.
                xDoc.XmlResolver = null;
                xDoc.LoadXml(xmlstring);//加载Xml  
                XmlElement rootElem = xDoc.DocumentElement;//获取根节点  
                // Only direct children of the root become entries; a child with nested elements
                // contributes its concatenated InnerText.
                int xmlcout = rootElem.ChildNodes.Count;
                for (int i = 0; i < xmlcout; i++)
                {
                    string k = rootElem.ChildNodes[i].Name;
                    // With duplicate element names the first occurrence wins and later ones are
                    // ignored.
                    if (!sParams.ContainsKey(k))
                    {
                        sParams.Add(k.Trim(), rootElem.ChildNodes[i].InnerText.Trim());
                    }
                }
            }
            catch (Exception xe) { }
            // On malformed or null input the exception is swallowed and whatever was collected so
            // far is returned, so the result may be empty.
            return sParams;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Forwarding the result lets Umeng complete the share and login flows started from
            // this activity, which then call MyShareListener and MyAuthListener.
            UMShareAPI.Get(this).OnActivityResult(requestCode, (int)resultCode, data);
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Releases Umeng's resources tied to this activity after the base teardown.
            UMShareAPI.Get(this).Release();
        }
        #endregion

        #region GPS

        /// <summary>
        /// On the first call it creates the client, binds the shared listener and sets options. If
        /// the client is not started, it starts it and calls itself again 3 seconds later; once the
        /// client is started, each call asks for a fresh fix. Exceptions are swallowed, so a
        /// failure only means no location update.
        /// </summary>
        void OpenLocation()
        {
            try
            {
                if (locationClient == null)
                {
                    locationClient = new LocationClient(ApplicationContext);
                    locationClient.RegisterLocationListener(curLis);
                    // Subscribing inside the null check means OnReceiveLocation is attached once,
                    // however many times OpenLocation runs.
                    curLis.GetLocEvent += OnReceiveLocation;
                    SetOp();
                }
                if (!locationClient.IsStarted)
                {
                    locationClient.Start();
                    // The delayed re-entry normally finds the client started and takes the
                    // RequestLocation branch; if it still is not started, it starts again and
                    // reschedules, repeating every 3 seconds.
                    new Handler().PostDelayed(OpenLocation, 3000);
                }
                else
                {
                    locationClient.RequestLocation();
                }
            }
            catch (Exception ex)
            {
                var strcc = ex.Message;
            }
        }
        /// <summary>
        /// 配置百度LocationClient.LocOption
        /// </summary>
        private void SetOp()
        {
            // GetOption receives 600000 milliseconds; what the option does with it is decided
            // inside LocBaseListener.
            locationClient.LocOption = curLis.GetOption(600000);//10分钟
        }
        public void OnReceiveLocation(BDLocation location)
        {
            if (location == null)
                return;
            // Only these three LocType values update the stored location; a fix with any other
            // type is dropped without notice.
            if (location.LocType == 161 || location.LocType == 61 || location.LocType == 66)
            {
                try
                {
                    var app = Caliburn.Micro.IoC.Get<App>();
                    // Packs the fix into the address result type the app stores: the full address
                    // string, longitude and latitude, and province, city, district and street.
                    app.CurLoc = new BaiduJsonGetAddressFromPositionResult()
                    {
                        Formatted_Address = location.AddrStr,
                        Location = new LocationModel
                        {
                            Lng = location.Longitude,
                            Lat = location.Latitude
                        },
                        AddressComponent = new AddressComponent
                        {
                            Province = location.Province,
                            City = location.City,
                            District = location.District,
                            Street = location.Street
                        }
                    };
                    // The app properties are saved before the upload is triggered; an exception
                    // from either step is swallowed, leaving CurLoc set.
                    PropertiesHelper.Save(App.CurApp);
                    app.UploadLastLoc();
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Asks for one fix after 3 seconds; locationClient must already have been created by
        /// OpenLocation when the delay expires.
        /// </summary>
        void StartLoc()
        {
            new Handler().PostDelayed(() =>
            {
                locationClient.RequestLocation();
            }, 3000);
        }
        #endregion
    }

    /// <summary>
    /// Umeng share callback; only a successful share does anything, the start, error and cancel
    /// callbacks are empty.
    /// </summary>
    public class MyShareListener : Java.Lang.Object, IUMShareListener
    {
        private Context mContext;
        public MyShareListener(Context context)
        {
            mContext = context;
        }
        /**
         * 分享开始的回调
         *
         * @param platform 平台类型
         */
        public void OnStart(SHARE_MEDIA platform)
        {
        }

        /**
         * 分享成功的回调
         *
         * @param platform 平台类型
         */
        public void OnResult(SHARE_MEDIA platform)
        {
            // Shares count only while App.CurApp.CurShareFlag is positive; results for platforms
            // other than the three checked below are ignored.
            if (App.CurApp.CurShareFlag > 0)
            {
                // Per platform, the first success sets that platform's flag and calls
                // GetShareRate(true), and later ones call GetShareRate(false). For example, with
                // WXShareFlag false, the first Moments share sets it and passes true, and the next
                // share passes false.
                if (platform.Equals(SHARE_MEDIA.WeixinCircle))
                {
                    if (!App.CurApp.WXShareFlag)
                    {
                        App.CurApp.WXShareFlag = true;
                        App.CurApp.GetShareRate(true);
                    }
                    else
                    {
                        App.CurApp.GetShareRate(false);
                    }
                }

                if (platform.Equals(SHARE_MEDIA.Qzone))
                {
                    if (!App.CurApp.QQShareFlag)
                    {
                        App.CurApp.QQShareFlag = true;
                        App.CurApp.GetShareRate(true);
                    }
                    else
                    {
                        App.CurApp.GetShareRate(false);
                    }
                }

                if (platform.Equals(SHARE_MEDIA.Sina))
                {
                    if (!App.CurApp.WeiBoShareFlag)
                    {
                        App.CurApp.WeiBoShareFlag = true;
                        App.CurApp.GetShareRate(true);
                    }
                    else
                    {
                        App.CurApp.GetShareRate(false);
                    }
                }
            }
        }

        /**
         * 分享失败的回调
         *
         * @param platform 平台类型
         * @param t        错误原因
         */
        public void OnError(SHARE_MEDIA platform, Java.Lang.Throwable t)
        {
        }

        /**
         * 分享取消的回调
         *
         * @param platform 平台类型
         */
        public void OnCancel(SHARE_MEDIA platform)
        {
        }
    }

    /// <summary>
    /// Umeng login callback that passes the third-party user id to App.CurApp.ThirdPlatformLogin.
    /// </summary>
    public class MyAuthListener : Java.Lang.Object, IUMAuthListener
    {
        private Context mContext;
        public MyAuthListener(Context context)
        {
            mContext = context;
        }

        /**
         * @desc 授权开始的回调
         * @param platform 平台名称
         */
        public void OnAuthStart(SHARE_MEDIA platform)
        {
        }

        /**
         * @desc 授权成功的回调
         * @param platform 平台名称
         * @param action 行为序号，开发者用不上
         * @param data 用户资料返回
         */
        public void OnAuthComplete(SHARE_MEDIA platform, int action, IDictionary<string, string> datas)
        {
            // QQ and Sina read the id from "uid" and Weixin from "openid", sent with the labels
            // "QQ", "WeiXin" and "WeiBo".
            if (platform.Equals(SHARE_MEDIA.Qq))
            {
                var openid = datas["uid"];
                App.CurApp.ThirdPlatformLogin("QQ", openid);
            }
            if (platform.Equals(SHARE_MEDIA.Weixin))
            {
                var openid = datas["openid"];
                App.CurApp.ThirdPlatformLogin("WeiXin", openid);
            }
            if (platform.Equals(SHARE_MEDIA.Sina))
            {
                var openid = datas["uid"];
                App.CurApp.ThirdPlatformLogin("WeiBo", openid);
            }
        }

        /**
         * @desc 授权失败的回调
         * @param platform 平台名称
         * @param action 行为序号，开发者用不上
         * @param t 错误原因
         */
        public void OnAuthError(SHARE_MEDIA platform, int action, Java.Lang.Throwable t)
        {
            // Shows the SDK's error message in a toast over the current Forms MainPage.
            UIHelper.ShowToast(Xamarin.Forms.Application.Current.MainPage, t.Message, "三方登录失败提示");
        }

        /**
         * @desc 授权取消的回调
         * @param platform 平台名称
         * @param action 行为序号，开发者用不上
         */
        public void OnAuthCancel(SHARE_MEDIA platform, int action)
        {
        }
    }
}
