/*
 * Backs a popup that shares one link through the IShare dependency service to three targets: WX,
 * QQ and Weibo. Each of the five constructors fixes a title, description, icon and URL from its
 * arguments: an EcDto item with an icon, an EcDto alone with app-level buy texts, title/desc/icon
 * with a fixed regist URL, a fully caller-supplied link, or a pair of FarmLand values. Each
 * constructor binds three commands that run the same sequence. They turn the command parameter
 * into an integer, record an analytics event through IDataCollect, call the matching share method,
 * show a toast when it returns 0, and finally run the inherited GoCancelCmd. Three of the
 * constructors also write 1, 2 or 3 into the app-wide App.CurApp.CurShareFlag before sharing.
 */
using Caliburn.Micro.Xamarin.Forms;
using TalroVia.Service.Entity;
using System;
using System.Linq;
using System.Net.Http;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using TalroVia.Services;
using AsNum.XFControls;
using AsNum.XFControls.Services;
using AppClient;
using Caliburn.Micro;
using AsNum.XFControls.RefreshListView;
using Plugin.Toasts;


namespace TalroVia.ViewModels
{
    /// <summary>
    /// 商品分享
    /// </summary>
    [Regist(InstanceMode.PerRequest)]
    public class GoodsShareViewModel : PopupPageBaseVM
    {

        /// <summary>
        /// These keys are public static and not readonly. There is one shared copy for the whole
        /// app, and any code may reassign it.
        /// </summary>
        public static string WX_APP_ID = "YOUR_WX_APP_ID";
        public static string WX_MCH_ID = "YOUR_WX_MCH_ID";
        public static string WX_API_KEY = "YOUR_WX_API_KEY";

        public static string QQ_APP_ID = "YOUR_QQ_APP_ID";

        public static string Weibo_APP_Key = "YOUR_WEIBO_APP_KEY";

        /// <summary>
        /// 微信分享
        /// </summary>
        public ICommand WeChatShareCmd { get; }
        /// <summary>
        /// 微博分享
        /// </summary>
        public ICommand WeiBoShareCmd { get; }
        /// <summary>
        /// QQ分享
        /// </summary>
        public ICommand QQShareCmd { get; }

        /// <summary>
        /// 构造
        /// </summary>
        public GoodsShareViewModel(EcDto modelX,string icon) : base()
        {
            // The URL is built once, at construction, so it carries the UserId current at that
            // moment. A later change to UserId does not reach a popup that already exists. For
            // example, Id 42 and UserId 7 give .../detail/?id=42&ReferralCode=7.
            var url = $"http://h5.shop.example/detail/?id={modelX.Id}&ReferralCode={App.CurApp.UserId}";
            //微信
            WeChatShareCmd = new Command(
                (a) => {
                    // Only this goods constructor adds a goodsname field to its analytics events.
                    // The item name is also the shared title.
                    var goodsname = modelX.Name;

                    // The command parameter is the share mode handed on to IShare. Convert.ToInt32
                    // turns a null parameter into 0 and the string "1" into 1. A non-numeric
                    // string throws before anything is recorded or shared.
                    int t = Convert.ToInt32(a);
                    //埋点
                    IDictionary<string, string> paramX = new Dictionary<string, string>();
                    // The event type joins target and mode, so parameter 1 on this command is
                    // recorded as WeChatShare1.
                    paramX.Add("type", "WeChatShare" + t);
                    paramX.Add("goodsname", goodsname);
                    // The event is recorded before the share call, so it is logged even when the
                    // share then returns 0.
                    DependencyService.Get<IDataCollect>().OnEvent("share_goods", paramX);

                    // The result is cast to int, and only 0 counts as failure, which brings up a
                    // toast saying the app was not detected. Any other value passes without a
                    // message.
                    if ((int)DependencyService.Get<IShare>().WXShareMedia(goodsname, modelX.Desc, icon, t, url) == 0)
                    {
                        DependencyService.Get<IToast>().Show("未检测到已安装微信应用程序");
                    }

                    // This runs whether or not the share returned 0, so every tap ends with the
                    // inherited cancel command.
                    this.GoCancelCmd.Execute(null);
                });
            //QQ
            QQShareCmd = new Command(
                (a) => {
                    int t = Convert.ToInt32(a);
                    //埋点
                    IDictionary<string, string> paramX = new Dictionary<string, string>();
                    paramX.Add("type", "QQShare" + t);
                    paramX.Add("goodsname", modelX.Name);
                    DependencyService.Get<IDataCollect>().OnEvent("share_goods", paramX);

                    if ((int)DependencyService.Get<IShare>().QQShareMedia(modelX.Name, modelX.Desc, icon, t, url) == 0)
                    {
                        DependencyService.Get<IToast>().Show("未检测到已安装QQ应用程序");
                    }

                    this.GoCancelCmd.Execute(null);
                });
            //微博
            WeiBoShareCmd = new Command(
                (a) => {
                    int t = Convert.ToInt32(a);
                    //埋点
                    IDictionary<string, string> paramX = new Dictionary<string, string>();
                    paramX.Add("type", "WeiBoShare" + t);
                    paramX.Add("goodsname", modelX.Name);
                    DependencyService.Get<IDataCollect>().OnEvent("share_goods", paramX);

                    // This is the same flow as the WX command, but it calls WeiBoShareMedia and
                    // uses the Weibo-specific toast text.
                    if ((int)DependencyService.Get<IShare>().WeiBoShareMedia(modelX.Name, modelX.Desc, icon, t, url) == 0)
                    {
                        DependencyService.Get<IToast>().Show("未检测到已安装新浪微博应用程序");
                    }

                    this.GoCancelCmd.Execute(null);
                });
        }

        /// <summary>
        /// 构造
        /// </summary>
        public GoodsShareViewModel(EcDto modelX) : base()
        {
            // Unlike the goods constructor, the title and description come from the app-level
            // BuyShareTitle and BuyShareDesc texts rather than from the item.
            var title = App.CurApp.BuyShareTitle;
            // The item name goes on its own line before the description. For example, name "Tea"
            // and BuyShareDesc "Buy now" give "Tea\r\nBuy now".
            var desc = modelX.Name + "\r\n" + App.CurApp.BuyShareDesc;
            // The icon is the Value of the first entry in modelX.Items, so which picture is used
            // depends on the order in which Items enumerates.
            var icon = modelX.Items.FirstOrDefault().Value;
            var url = $"http://h5.shop.example/detail/?id={modelX.Id}&ReferralCode={App.CurApp.UserId}";

            //微信
            WeChatShareCmd = new Command(
                (a) => {
                    int t = Convert.ToInt32(a);

                    // CurShareFlag records the chosen target: 1 here, 2 for QQ, 3 for Weibo. It is
                    // set before the share call, so it stays set even if the share returns 0.
                    App.CurApp.CurShareFlag = 1;

                    //埋点
                    IDictionary<string, string> paramX = new Dictionary<string, string>();
                    paramX.Add("type", "WeChatShare" + t);
                    // Events from this constructor go under share_order and carry only the type
                    // field, with no goodsname.
                    DependencyService.Get<IDataCollect>().OnEvent("share_order", paramX);

                    if ((int)DependencyService.Get<IShare>().WXShareMedia(title, desc, icon, t, url) == 0)
                    {
                        DependencyService.Get<IToast>().Show("未检测到已安装微信应用程序");
                    }


                    this.GoCancelCmd.Execute(null);
                });
            //QQ
            QQShareCmd = new Command(
                (a) => {
                    int t = Convert.ToInt32(a);

                    App.CurApp.CurShareFlag = 2;

                    //埋点
                    IDictionary<string, string> paramX = new Dictionary<string, string>();
                    paramX.Add("type", "QQShare" + t);
                    DependencyService.Get<IDataCollect>().OnEvent("share_order", paramX);

                    if ((int)DependencyService.Get<IShare>().QQShareMedia(title, desc, icon, t, url) == 0)
                    {
                        DependencyService.Get<IToast>().Show("未检测到已安装QQ应用程序");
                    }

                    this.GoCancelCmd.Execute(null);
                });
            //微博
            WeiBoShareCmd = new Command(
                (a) => {
                    int t = Convert.ToInt32(a);

                    App.CurApp.CurShareFlag = 3;

                    //埋点
                    IDictionary<string, string> paramX = new Dictionary<string, string>();
                    paramX.Add("type", "WeiBoShare" + t);
                    DependencyService.Get<IDataCollect>().OnEvent("share_order", paramX);

                    if ((int)DependencyService.Get<IShare>().WeiBoShareMedia(title, desc, icon, t, url) == 0)
                    {
                        DependencyService.Get<IToast>().Show("未检测到已安装新浪微博应用程序");
                    }

                    this.GoCancelCmd.Execute(null);
                });
        }

        /// <summary>
        /// 构造
        /// </summary>
        public GoodsShareViewModel(string title, string desc, string icon) : base()
        {
            // This link holds only the referral code, with no item id. The commands in this
            // constructor leave CurShareFlag untouched, just as the goods constructor's commands
            // do.
            var url = $"http://h5.shop.example/my/regist/?ReferralCode={App.CurApp.UserId}";
            //微信
            WeChatShareCmd = new Command(
                (a) => {
                    int t = Convert.ToInt32(a);

                    //埋点
                    IDictionary<string, string> paramX = new Dictionary<string, string>();
                    paramX.Add("type", "WeChatShare" + t);
                    // These events are logged as share_shop.
                    DependencyService.Get<IDataCollect>().OnEvent("share_shop", paramX);

                    if ((int)DependencyService.Get<IShare>().WXShareMedia(title, desc, icon, t, url) == 0)
                    {
                        DependencyService.Get<IToast>().Show("未检测到已安装微信应用程序");
                    }

                    this.GoCancelCmd.Execute(null);
                });
            //QQ
            QQShareCmd = new Command(
                (a) => {
                    int t = Convert.ToInt32(a);

                    //埋点
                    IDictionary<string, string> paramX = new Dictionary<string, string>();
                    paramX.Add("type", "QQShare" + t);
                    DependencyService.Get<IDataCollect>().OnEvent("share_shop", paramX);

                    if ((int)DependencyService.Get<IShare>().QQShareMedia(title, desc, icon, t, url) == 0)
                    {
                        DependencyService.Get<IToast>().Show("未检测到已安装QQ应用程序");
                    }

                    this.GoCancelCmd.Execute(null);
                });
            //微博
            WeiBoShareCmd = new Command(
                (a) => {
                    int t = Convert.ToInt32(a);

                    //埋点
                    IDictionary<string, string> paramX = new Dictionary<string, string>();
                    paramX.Add("type", "WeiBoShare" + t);
                    DependencyService.Get<IDataCollect>().OnEvent("share_shop", paramX);

                    if ((int)DependencyService.Get<IShare>().WeiBoShareMedia(title, desc, icon, t, url) == 0)
                    {
                        DependencyService.Get<IToast>().Show("未检测到已安装新浪微博应用程序");
                    }

                    this.GoCancelCmd.Execute(null);
                });
        }


        /// <summary>
        /// The caller's url is used exactly as given, with no referral code appended.
        /// </summary>
        public GoodsShareViewModel(string title, string desc, string icon,string url) : base()
        {
            //微信
            WeChatShareCmd = new Command(
                (a) => {
                    int t = Convert.ToInt32(a);

                    // As in the EcDto-only constructor, the flag is 1, 2 or 3 by target. The
                    // events, however, are logged under share_express.
                    App.CurApp.CurShareFlag = 1;

                    //埋点
                    IDictionary<string, string> paramX = new Dictionary<string, string>();
                    paramX.Add("type", "WeChatShare" + t);
                    DependencyService.Get<IDataCollect>().OnEvent("share_express", paramX);

                    if ((int)DependencyService.Get<IShare>().WXShareMedia(title, desc, icon, t, url) == 0)
                    {
                        DependencyService.Get<IToast>().Show("未检测到已安装微信应用程序");
                    }


                    this.GoCancelCmd.Execute(null);
                });
            //QQ
            QQShareCmd = new Command(
                (a) => {
                    int t = Convert.ToInt32(a);

                    App.CurApp.CurShareFlag = 2;

                    //埋点
                    IDictionary<string, string> paramX = new Dictionary<string, string>();
                    paramX.Add("type", "QQShare" + t);
                    DependencyService.Get<IDataCollect>().OnEvent("share_express", paramX);

                    if ((int)DependencyService.Get<IShare>().QQShareMedia(title, desc, icon, t, url) == 0)
                    {
                        DependencyService.Get<IToast>().Show("未检测到已安装QQ应用程序");
                    }

                    this.GoCancelCmd.Execute(null);
                });
            //微博
            WeiBoShareCmd = new Command(
                (a) => {
                    int t = Convert.ToInt32(a);

                    App.CurApp.CurShareFlag = 3;

                    //埋点
                    IDictionary<string, string> paramX = new Dictionary<string, string>();
                    paramX.Add("type", "WeiBoShare" + t);
                    DependencyService.Get<IDataCollect>().OnEvent("share_express", paramX);

                    if ((int)DependencyService.Get<IShare>().WeiBoShareMedia(title, desc, icon, t, url) == 0)
                    {
                        DependencyService.Get<IToast>().Show("未检测到已安装新浪微博应用程序");
                    }

                    this.GoCancelCmd.Execute(null);
                });
        }


        /// <summary>
        /// 构造
        /// </summary>
        public GoodsShareViewModel(FarmLand farm,FarmLand land) : base()
        {
            // The title and description come from FarmShareTitle and FarmShareDesc. The icon is
            // read from farm, while the link id is read from land, so the two arguments can be
            // different objects.
            var title = App.CurApp.FarmShareTitle;
            var desc = App.CurApp.FarmShareDesc;
            var icon = farm.Thumbnail;
            var url = $"http://h5.shop.example/detail/?id={land.Id}&ReferralCode={App.CurApp.UserId}";

            //微信
            WeChatShareCmd = new Command(
                (a) => {
                    var t = Convert.ToInt32(a);
                    App.CurApp.CurShareFlag = 1;
                    //埋点
                    IDictionary<string, string> paramX = new Dictionary<string, string>();
                    paramX.Add("type", "WeChatShare" + t);
                    // This uses share_order, the same event name as the EcDto-only constructor;
                    // only the type field accompanies it.
                    DependencyService.Get<IDataCollect>().OnEvent("share_order", paramX);

                    if ((int)DependencyService.Get<IShare>().WXShareMedia(title, desc, icon, t, url) == 0)
                    {
                        DependencyService.Get<IToast>().Show("未检测到已安装微信应用程序");
                    }


                    this.GoCancelCmd.Execute(null);
                });
            //QQ
            QQShareCmd = new Command(
                (a) => {
                    int t = Convert.ToInt32(a);
                    App.CurApp.CurShareFlag = 2;
                    //埋点
                    IDictionary<string, string> paramX = new Dictionary<string, string>();
                    paramX.Add("type", "QQShare" + t);
                    DependencyService.Get<IDataCollect>().OnEvent("share_order", paramX);

                    // The QQ result gets the same zero check, with the QQ-specific toast text.
                    if ((int)DependencyService.Get<IShare>().QQShareMedia(title, desc, icon, t, url) == 0)
                    {
                        DependencyService.Get<IToast>().Show("未检测到已安装QQ应用程序");
                    }

                    this.GoCancelCmd.Execute(null);
                });
            //微博
            WeiBoShareCmd = new Command(
                (a) => {
                    int t = Convert.ToInt32(a);
                    App.CurApp.CurShareFlag = 3;
                    //埋点
                    IDictionary<string, string> paramX = new Dictionary<string, string>();
                    paramX.Add("type", "WeiBoShare" + t);
                    DependencyService.Get<IDataCollect>().OnEvent("share_order", paramX);

                    if ((int)DependencyService.Get<IShare>().WeiBoShareMedia(title, desc, icon, t, url) == 0)
                    {
                        DependencyService.Get<IToast>().Show("未检测到已安装新浪微博应用程序");
                    }

                    this.GoCancelCmd.Execute(null);
                });
        }


        protected override void OnActivate()
        {
            // OnPageStart and OnPageEnd use the same page name, which pairs the two calls for each
            // activation and deactivation.
            DependencyService.Get<IDataCollect>().OnPageStart("GoodsShareView");
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("GoodsShareView");
            base.OnDeactivate(close);
        }

    }
}
