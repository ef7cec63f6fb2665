/*
 * Exercises the share popup from the My page, a goods page and the booking page. It checks the
 * analytics event each platform logs, the toast shown when an app is missing, and the discount a
 * share adds. Until and OpenRoom come from FarmTests.
 */
using System.Linq;
using Android.Content.PM;
using Com.Umeng.Analytics;
using Plugin.Toasts;
using Xunit;
using static TalroVia.Tests.FarmTests;

namespace TalroVia.Tests
{
    public class ShareTests
    {
        static bool Logged(string e)
        {
            // The events list is shared and static, so it is read under its lock; Contains needs
            // the exact text, braces included.
            lock (MobclickAgent.Events) return MobclickAgent.Events.Contains(e);
        }

        /// <summary>Goods page and shop invitation: the platform's share runs, the event is logged and the
        /// popup closes; 取消 only closes it.</summary>
        [Fact]
        public void Sharing_goods_or_the_shop_invitation_logs_it_and_closes_the_popup()
        {
            using var run = new AppRun();
            run.Login();
            Until(run, "ID:10001");
            run.Tap("分享");
            Until(run, "[GoodsShareView]");
            run.Tap("QQ空间");
            Assert.Contains("我的信息", Until(run, s => !s.Contains("[GoodsShareView]")));
            Assert.True(Logged("event share_shop {type=QQShare1}"));
            // A shop share leaves the user's ShareRate on the server at 0.
            Assert.Equal(0, run.Store.Users[0].ShareRate);

            run.Tap("首页");
            // The goods page is reached through the home screen's image tile.
            run.Tap("(image mai)");
            Until(run, "有机大米5kg");
            run.Tap("有机大米5kg");
            Until(run, "[GoodsView]");
            run.Tap("分享");
            Assert.Contains("[GoodsShareView]", Until(run, "[GoodsShareView]"));
            run.Tap("微信好友");
            Assert.Contains("[GoodsView]", Until(run, "[GoodsView]"));
            // The goods event carries the goods name as well as the platform.
            Assert.True(Logged("event share_goods {type=WeChatShare0, goodsname=有机大米5kg}"));

            run.Tap("分享");
            Until(run, "[GoodsShareView]");
            run.Tap("取消");
            Assert.Contains("[GoodsView]", Until(run, "[GoodsView]"));
        }

        [Fact]
        public void A_platform_whose_app_is_missing_shows_the_not_installed_toast()
        {
            using var run = new AppRun();
            OpenRoom(run);
            // Missing is static and shared, so the WeChat package is put back in finally even when
            // an assertion fails.
            PackageManager.Missing.Add("com.tencent.mm");
            try
            {
                run.Tap("分享");
                Until(run, "[GoodsShareView]");
                run.Tap("朋友圈");
                Until(run, s => !s.Contains("[GoodsShareView]"));
                Assert.Contains(": 未检测到已安装微信应用程序", ToastNotificatorImplementation.Shown);
                // No share happened, so the server's rate is unchanged.
                Assert.Equal(0, run.Store.Users[0].ShareRate);
            }
            finally
            {
                PackageManager.Missing.Remove("com.tencent.mm");
            }
        }

        /// <summary>On the booking page a Moments share raises the rate (first share), a second one takes the
        /// "not first" path, a Weibo share is another first; the next checkout clears it.</summary>
        [Fact]
        public void Shares_while_booking_raise_the_discount_until_the_next_checkout()
        {
            using var run = new AppRun();
            OpenRoom(run);
            Assert.Contains("分享(3)", run.Screen);
            run.Tap("分享");
            Until(run, "[GoodsShareView]");
            run.Tap("朋友圈");
            // Worked: 188 less 10% is 169.2, and the counter drops from 3 to 2.
            var screen = Until(run, "10%");
            Assert.Contains("分享(2)", screen);
            Assert.Contains("订单金额：￥169.2", screen);
            Assert.True(Logged("event share_order {type=WeChatShare1}"));

            run.Tap("分享");
            Until(run, "[GoodsShareView]");
            run.Tap("朋友圈");
            screen = Until(run, "15%");
            // The second Moments share raises the rate by 5 to 15% but leaves the counter at 2.
            Assert.Contains("分享(2)", screen);
            Assert.Equal(15, run.Store.Users[0].ShareRate);

            run.Tap("分享");
            Until(run, "[GoodsShareView]");
            run.Tap("新浪微博");
            screen = Until(run, "25%");
            Assert.Contains("分享(1)", screen);
            // The Weibo share adds 10 more: 188 × 0.75 = 141, and the counter drops to 1.
            Assert.Contains("订单金额：￥141", screen);

            run.Do("back");
            // Taps the element one past the one N finds for "/天", which reopens the booking page.
            run.Do("tap " + (run.N("/天") + 1));
            screen = Until(run, s => s.Contains("[RentLandView]") && s.Contains("尚有余额500"));
            Assert.Contains("分享(3)", screen);
            Assert.Contains("订单金额：￥188", screen);
            // The server clears the rate in the background, so it is waited for with a longer
            // limit before the check.
            Until(run, s => run.Store.Users[0].ShareRate == 0, 5000);
            Assert.Equal(0, run.Store.Users[0].ShareRate);
        }
    }
}
