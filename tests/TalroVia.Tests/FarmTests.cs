/*
 * Checks the farm flows: the farm list by region, the farm detail with its room kinds, booking a
 * room as a guest through login, renting with points and balance, WeChat and Alipay leaving a
 * rental unpaid, the list of rented rooms and the rental amount rules. Its Until returns the last
 * screen even on timeout, so callers assert on what comes back. OpenFarm and OpenRoom take the app
 * from the root page to a room's booking page; the other files' tests can reach them too, as they
 * are internal. The last test sets App.CurApp rates and works the RentLandViewModel arithmetic
 * directly.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using Plugin.Toasts;
using TalroVia.Service.Entity;
using TalroVia.ViewModels;
using Xunit;

namespace TalroVia.Tests
{
    public class FarmTests
    {
        /// <summary>Lets the app run until the screen satisfies ok (work in the background lands late).</summary>
        internal static string Until(AppRun run, Func<string, bool> ok, int ms = 20000)
        {
            // Checks the current run.Screen before the first poll, then settles 200 ms and reads
            // again, for up to ms (20 s unless given); it does not assert.
            var clock = Stopwatch.StartNew();
            while (!ok(run.Screen) && clock.ElapsedMilliseconds < ms)
            {
                run.Phone.Settle(200);
                run.Screen = run.Phone.Screen();
            }
            return run.Screen;
        }

        internal static string Until(AppRun run, string text) => Until(run, s => s.Contains(text));

        /// <summary>From the root page: the farm tile, then the farm 太子庙农庄.</summary>
        internal static string OpenFarm(AppRun run)
        {
            run.Tap("(image farm)");
            Until(run, "太子庙农庄");
            run.Tap("太子庙农庄");
            // Waits for a daily price, which shows that the rooms have loaded.
            return Until(run, "/天");
        }

        /// <summary>Logged in, the room 山景房 (￥188/天) of 太子庙农庄 opened for booking.</summary>
        internal static string OpenRoom(AppRun run)
        {
            run.Login();
            // Waits until the logged-in user's ID is shown before leaving the 我的 tab.
            Until(run, "ID:10001");
            run.Tap("首页");
            OpenFarm(run);
            // The line numbered one past the first daily price is that room's booking control.
            run.Do("tap " + (run.N("/天") + 1));
            // The booking page is ready once it shows the balance of 500 and the 1000 points.
            return Until(run, s => s.Contains("[RentLandView]") && s.Contains("尚有余额500") && s.Contains("积分 共1000"));
        }

        /// <summary>
        /// Today plus days, in the form the date entry takes and the end dates show.
        /// </summary>
        static string Day(int days) => DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");

        [Fact]
        public void The_farm_list_opens_on_the_default_region_and_a_farm_opens_its_detail()
        {
            using var run = new AppRun();
            run.Tap("(image farm)");
            var screen = Until(run, "南湖渔村");
            Assert.Contains("● 湖南", screen);
            Assert.Contains("● 常德", screen);
            Assert.Contains("太子庙农庄", screen);

            run.Tap("○ 湖北");
            // Switching the province to 湖北 removes the 湖南 farms.
            screen = Until(run, s => !s.Contains("南湖渔村"));
            Assert.DoesNotContain("太子庙农庄", screen);

            run.Tap("○ 湖南");
            run.Tap("○ 常德");
            Until(run, "南湖渔村");
            // The line numbered one past a farm's name is its call control, which opens a tel:
            // VIEW intent.
            run.Do("tap " + (run.N("太子庙农庄") + 1));
            Assert.Contains("opened: android.intent.action.VIEW tel:0736-2900001", run.Screen);
            run.Tap("太子庙农庄");
            screen = Until(run, "/天");
            Assert.Contains("[FarmDetailView]", screen);
        }

        /// <summary>Rooms of the farm, filtered by kind (one kind stays on); 预订 sends a guest to login and
        /// resumes there. A farm page closed after such a start (here 太子庙农庄) takes no part in it.</summary>
        [Fact]
        public void The_farm_detail_filters_its_rooms_and_a_guest_books_after_logging_in()
        {
            using var run = new AppRun();
            var screen = OpenFarm(run);
            Assert.Contains("￥188/天 40m² 1室1厅 宜住2人", screen);
            Assert.Contains("￥2800/月 120m² 3室1厅 宜住6人", screen);
            Assert.DoesNotContain("￥228/天", screen);
            // A guest's booking goes to LoginView; leaving it returns to the farm detail.
            run.Do("tap " + (run.N("/天") + 1));
            Until(run, "[LoginView]");
            run.Do("back");
            Until(run, "[FarmDetailView]");
            run.Tap("返回");
            Until(run, "[FarmListView]");

            run.Tap("南湖渔村");
            Until(run, "￥228/天");
            run.Tap("民宿(日租)");
            // Turning daily rooms off leaves only monthly ones; turning monthly on again shows its
            // tick box checked.
            screen = Until(run, s => !s.Contains("/天"));
            Assert.Contains("￥1800/月", screen);
            run.Tap("农家(月租)");
            screen = Until(run, "/月");
            Assert.Contains("[x]  ☑ 农家(月租)", screen);

            run.Do("tap " + (run.N("/月") + 1));
            Assert.Contains("[LoginView]", Until(run, "[LoginView]"));
            run.LoginHere();
            screen = Until(run, s => s.Contains("[RentLandView]") && s.Contains("尚有余额500"));
            Assert.Contains("租金：￥1800", screen);
            Assert.Contains("入住月数", screen);
            // Only the room booked after login is on the navigation stack; the closed 太子庙农庄 page
            // opened no second booking page.
            Assert.Single(TalroVia.App.CurApp.MainPage.Navigation.NavigationStack, p => p is TalroVia.Views.RentLandView);
        }

        [Fact]
        public void A_room_is_rented_with_points_and_paid_from_the_balance()
        {
            using var run = new AppRun();
            OpenRoom(run);
            // Yesterday is refused with an error toast, and no order is stored.
            run.Type("date:", Day(-1));
            run.Tap("提交");
            // The check ignores the screen and reads the toast list, for up to 5 s.
            Until(run, s => ToastNotificatorImplementation.Shown.Contains("错误提示: 开始时间不能小于当前时间"), 5000);
            Assert.Contains("错误提示: 开始时间不能小于当前时间", ToastNotificatorImplementation.Shown);
            Assert.Empty(run.Store.LandOrders);

            run.Type("date:", Day(1));
            // Two days at 188 make 376; the switch spends 1000 points for ￥10, leaving 366.
            run.Tap("button +");
            run.Tap("switch:");
            run.Tap("余额支付");
            Assert.Contains("订单金额：￥366", run.Screen);
            run.Tap("提交");
            var screen = Until(run, "截至时间");
            Assert.Contains("[MyLandsView]", screen);
            // Starting tomorrow for two days, the rental ends on Day(3).
            Assert.Contains("山景房 截至时间:" + Day(3), screen);

            var order = Assert.Single(run.Store.LandOrders);
            Assert.Equal((6, 2, 366.0, 1000), (order.Tag, order.Qty, order.Price, order.Score));
            var user = run.Store.Users[0];
            // 500 − 366 leaves 134, and all points are spent.
            Assert.Equal((134.0, 0), (user.Balance, user.Points));
        }

        /// <summary>The billing stand-ins answer unpaid: Alipay's cancel leaves the new rental unpaid; WeChat
        /// (its merchant API served by the server stand-in) then re-pays that order (ReGoWeiXinPay) and the
        /// check on resume finds it unpaid. Nothing is taken and the booking page stays (no toast for a cancel).</summary>
        [Fact]
        public void Alipay_and_WeChat_leave_the_rental_unpaid()
        {
            using var run = new AppRun();
            OpenRoom(run);
            run.Type("date:", Day(1));
            run.Tap("支付宝支付");
            run.Tap("提交");
            // Waits for the Alipay order to reach the server, then checks it is unpaid with
            // PayType 2.
            Until(run, s => run.Store.LandOrders.Count > 0, 10000);
            var order = run.Store.LandOrders[0];
            Assert.Equal((0, 2), (order.Tag, order.PayType));
            run.Tap("微信支付");
            run.Tap("提交");
            // The WeChat payment of the same order sets an OId starting with "wx".
            Until(run, s => order.OId?.StartsWith("wx") == true, 10000);
            run.Phone.Settle(5000);
            // Five seconds later there is still one order, and it is still unpaid.
            Assert.Equal((1, 0), (run.Store.LandOrders.Count, order.Tag));
            Assert.Contains("[RentLandView]", run.Do("wait"));
            Assert.Equal((500.0, 1000), (run.Store.Users[0].Balance, run.Store.Users[0].Points));
        }

        [Fact]
        public void My_rented_rooms_lists_the_paid_rentals_with_their_end_date()
        {
            using var run = new AppRun();
            var s = run.Store;
            // Builds a rental from a room at Routes.Clone, ending at noon on Day(6), and stores it
            // under the Store lock.
            FarmLand Rent(string room, int tag, int renter)
            {
                var o = TalroVia.Server.Routes.Clone(s.Rooms.First(r => r.Id == room));
                o.Id = s.NextId("R"); o.Desc = room; o.Tag = tag; o.RenterId = renter.ToString(); o.Qty = 1;
                o.StartT = DateTime.Today.AddDays(5).AddHours(14); o.EndT = DateTime.Today.AddDays(6).AddHours(12);
                lock (s) s.LandOrders.Add(o);
                return o;
            }
            // Only L03 is paid and rented by user 10001, who logs in; L01 is unpaid and L04
            // belongs to 10002.
            Rent("L03", 6, 10001);
            Rent("L01", 0, 10001);
            Rent("L04", 6, 10002);

            run.Login();
            run.Tap("我的民宿");
            var screen = Until(run, "截至时间");
            Assert.Contains("[MyLandsView]", screen);
            Assert.Contains("湖景房 截至时间:" + Day(6), screen);
            Assert.DoesNotContain("山景房", screen);
            Assert.DoesNotContain("鱼塘小屋", screen);
        }

        /// <summary>Amount = Rental × Count, less the share rate's part of it, less the points used (whole
        /// hundreds, at most half the rent) at ScoreRate each; Count stays within 1..999.</summary>
        [Fact]
        public void The_rental_amount_follows_count_points_and_share_discount()
        {
            using var run = new AppRun();
            // At ScoreRate 0.01, 100 points are worth ￥1; ShareRate 0 switches the share discount
            // off.
            TalroVia.App.CurApp.ScoreRate = 0.01;
            TalroVia.App.CurApp.ShareRate = 0;
            var vm = new RentLandViewModel(IoC.Get<INavigationService>()) { Model = new FarmLand { Rental = 188 } };
            vm.Count = 3;
            // 188 × 3 = 564.
            Assert.Equal(564, vm.Amount);
            vm.PlatScore = 1000;
            vm.UseScore = true;
            // 1000 points are whole hundreds below half the rent, so all are used: 564 − 10 = 554.
            Assert.Equal((1000, 554.0), (vm.UseCount, vm.Amount));
            TalroVia.App.CurApp.ShareRate = 10;
            // Share rate 10 takes 10% of 564, 56.4: 564 − 56.4 − 10 = 497.6.
            Assert.Equal((-56.4, 497.6), (vm.ShareMoney, Math.Round(vm.Amount, 2)));

            vm.PlatScore = 250;
            vm.UseScore = true;
            // 250 points round down to whole hundreds: 200.
            Assert.Equal(200, vm.UseCount);
            TalroVia.App.CurApp.ShareRate = 0;
            vm.Model = new FarmLand { Rental = 3 };
            // A count of 0 is raised to 1.
            vm.Count = 0;
            Assert.Equal(1, vm.Count);
            vm.UseScore = true;
            // Half of a rent of 3 is ￥1.5, or 150 points, cut to 100: 3 − 1 = 2.
            Assert.Equal((100, 2.0), (vm.UseCount, vm.Amount));
            vm.PlatScore = 99;
            // Fewer than 100 points turn points off and restore the full amount of 3.
            Assert.Equal((false, 3.0), (vm.UseScore, vm.Amount));
            vm.Count = 1000;
            // A count above 999 is lowered to 999.
            Assert.Equal(999, vm.Count);
        }
    }
}
