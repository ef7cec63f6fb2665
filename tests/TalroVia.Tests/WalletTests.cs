/*
 * Drives the 我的 tab against the session's server: account values, the account centre's tabs,
 * paging and refresh, withdrawals, the update check and the web pages. Until and Login are shared
 * with other test classes. Store rows are changed under a lock on run.Store, which the server's
 * side of the session also uses.
 */
using System.IO;
using System.Linq;
using Caliburn.Micro;
using Com.Umeng.Analytics;
using Rg.Plugins.Popup.Services;
using TalroVia.Service.Entity;
using TalroVia.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TalroVia.Tests
{
    /// <summary>Issue 11: the 我的 tab, the account centre, withdrawal, update check, web pages.</summary>
    public class WalletTests
    {
        /// <summary>
        /// Single throws unless exactly one user has this phone.
        /// </summary>
        static TalroVia.Server.User User(AppRun run, string phone) => run.Store.Users.Single(u => u.Phone == phone);

        /// <summary>
        /// Throws unless the top page is a ContentPage holding a WebView with a URL source.
        /// </summary>
        static string Url(AppRun run) => ((UrlWebViewSource)((WebView)((ContentPage)run.Phone.TopPage).Content).Source).Url;

        /// <summary>Lets the app run until the screen shows text (server answers land in the background).</summary>
        internal static string Until(AppRun run, string text)
        {
            // Up to 100 settles of 100 ms, reading the screen after each one; if the text never
            // appears, the assert fails with the whole screen in its message.
            for (int i = 0; i < 100 && !run.Screen.Contains(text); i++)
            {
                run.Phone.Settle(100);
                run.Screen = run.Phone.Screen();
            }
            Assert.True(run.Screen.Contains(text), "'" + text + "' is not on the screen:\n" + run.Screen);
            return run.Screen;
        }

        /// <summary>Logs in from the 我的 tab and waits for the account values.</summary>
        internal static string Login(AppRun run, string phone = "13800000000")
        {
            run.Login(phone);
            // "ID:1000" matches any account id that starts with it, such as 10001 or 10002.
            return Until(run, "ID:1000");
        }

        [Fact]
        public void My_page_shows_the_account_values_and_the_shop()
        {
            using var run = new AppRun();
            // 13900000000 is the store's shop owner, unlike the default buyer.
            var s = Login(run, "13900000000");
            Assert.Contains("农场主", s);
            Assert.Contains("ID:10002", s);
            Assert.Contains("[1] 100 余额", s);
            Assert.Contains("[2] 0 积分", s);
            Assert.Contains("[3] 0 提成", s);
            // The server offers a newer version than the installed one, so the update line says
            // so.
            Assert.Contains("检查更新 有新版本", s);
            Assert.Equal("汉寿生态农场", TalroVia.App.CurApp.MyShop.Name);
            // NoShop is read from the MyViewModel among the root's tab view models.
            Assert.False(IoC.Get<RootViewModel>().Datas.OfType<MyViewModel>().Single().NoShop);
        }

        [Fact]
        public void The_account_centre_opens_at_the_tapped_tab_and_pages_and_refreshes()
        {
            using var run = new AppRun();
            var me = User(run, "13800000000");
            // Eleven order rows, worth -1 to -11, are added before login.
            lock (run.Store)
                for (int i = 1; i <= 11; i++)
                    TalroVia.Server.Store.AddRow(me.Moneys, PointTypes.EcOrder, -i, "订单" + i);
            Login(run);
            run.Tap("积分");
            Assert.Contains("[MoneyCenterView]", Until(run, "注册送积分 +1000"));
            run.Tap("分销提成");
            Until(run, "推荐提成 +12.5");
            run.Tap("我的收益");
            // With the eleven new rows in front, the older recharge row is not on the first page;
            // it appears only after scrolling.
            Assert.DoesNotContain("账户充值", Until(run, "订单11 -11"));
            run.Do("scroll 1");
            Until(run, "账户充值 +500");
            lock (run.Store)
                me.Balance = 434;
            run.Do("pull 1");
            Until(run, "434");
        }

        [Fact]
        public void A_withdrawal_is_checked_and_recorded_and_prefills_the_next_one()
        {
            using var run = new AppRun();
            Login(run);
            run.Tap("余额");
            run.Tap("button 提现");
            Assert.Contains("toast: 缺少输入数据: 请输入开户名、开户行全称、银行卡号", run.Tap("提交提现申请"));
            run.Type("接收银行", "中国银行汉寿支行");
            run.Type("开户名", "张三");
            run.Type("银行卡号", "6222000011112222");
            run.Type("提现金额", "600");
            run.Tap("提交提现申请");
            // 600 is more than the balance of 500, so the server refuses it.
            Until(run, "toast: 提交失败: 提现金额超过余额500元");
            run.Type("提现金额", "120");
            run.Tap("提交提现申请");
            Until(run, "toast: 操作成功: 您的申请已提交,请等候审核");
            Until(run, "[MoneyCenterView]");
            run.Do("pull 1");
            Until(run, "提现到中国银行汉寿支行(6222000011112222) -120");
            // 500 - 120 leaves 380 on the refreshed page.
            Assert.Contains("380", run.Screen);
            // The new record comes first in the user's list.
            Assert.Equal(PointTypes.TiXian, User(run, "13800000000").Moneys[0].PointType);
            run.Tap("button 提现");
            // The next withdrawal form is prefilled with the name and card number from this one.
            Assert.Contains("\"请输入银行的开户名\": 张三", Until(run, "\"请输入银行卡号\": 6222000011112222"));
        }

        [Fact]
        public void Check_for_update_downloads_and_opens_the_installer_only_for_a_newer_version()
        {
            using var run = new AppRun();
            Login(run);
            // The shared events are cleared so the page-end check below sees only this update.
            lock (MobclickAgent.Events)
                MobclickAgent.Events.Clear();
            // The popup downloads the server's package, closes, and the installer opens on the file.
            var apk = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/app.apk";
            run.Tap("检查更新");
            Assert.Contains("opened: android.intent.action.VIEW file://" + apk + " application/vnd.android.package-archive", Until(run, "opened:"));
            // The downloaded package stays on the device for the installer.
            Assert.True(File.Exists(apk));
            lock (MobclickAgent.Events)
                Assert.Contains("page-end UpgradeView", MobclickAgent.Events);
            // The upgrade popup has closed.
            Assert.Empty(PopupNavigation.PopupStack);
            // A server version equal to the installed 1 means no update; the tabs are switched so
            // the My page loads it again.
            run.Store.VersionCode = 1;
            run.Tap("首页");
            run.Tap("我的");
            run.Phone.Settle(500);
            Assert.DoesNotContain("有新版本", run.Screen = run.Phone.Screen());
            // MyViewModel passes the words in (message, title) order the other way round.
            Assert.Contains("toast: 当前已是最新版: 提示", run.Tap("检查更新"));
        }

        [Fact]
        public void A_failed_update_download_opens_no_installer_and_leaves_the_popup_open()
        {
            using var run = new AppRun();
            // Points the package URL at a missing file; the variable is process-wide and stays set
            // for later tests in the process.
            System.Environment.SetEnvironmentVariable("TALROVIA_APKURL", run.Server.BaseUrl + "/download/none.apk");
            Login(run);
            Assert.DoesNotContain("opened:", run.Tap("检查更新"));
            run.Phone.Settle(500);
            // The download fails, so the popup stays open.
            Assert.Single(PopupNavigation.PopupStack);
        }

        [Fact]
        public void The_faq_and_agreement_pages_open_on_their_addresses()
        {
            using var run = new AppRun();
            // There is no login here: a guest's 我的 tab already shows the FAQ link.
            run.Tap("我的");
            Assert.Contains("== 常见问题 [H5_CmsView] ==", run.Tap("常见问题"));
            Assert.Equal("http://www.shop.example/App/Faq", Url(run));
            run.Do("back");
            // The terms page is opened from the registration page, which is reached through login.
            run.Tap("登录");
            run.Tap("用户注册");
            Assert.Contains("== 注册条款 [H5_CmsView] ==", run.Tap("注册条款"));
            Assert.Equal("http://www.shop.example/App/Agreement", Url(run));
        }
    }
}
