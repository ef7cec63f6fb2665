/*
 * End-to-end tests of the buyer's and the shop owner's order screens, driven through an AppRun
 * that runs the app against an in-process server Store. PlaceOrder seeds orders straight into the
 * store, and each test then logs in and taps controls by their visible text. Server replies land
 * in the background, so each test polls with Until before it checks the screen text, the toast log
 * or the seeded order objects. The server changes those objects in place, so the tests can read a
 * new Tag or Sub from the very instance they seeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using Plugin.Toasts;
using StbImageWriteSharp;
using TalroVia.Server;
using TalroVia.Service.Entity;
using TalroVia.ViewModels;
using Xunit;

namespace TalroVia.Tests
{
    /// <summary>
    /// Rows are counted by the 订单号 label, and statuses follow the Tag ranges of the tabs: 0 is
    /// unpaid, 1 to 4 is in progress and 5 to 6 is finished.
    /// </summary>
    public class OrderTests
    {
        /// <summary>Arrange: an order of the seeded buyer, put straight into the server's store (checkout is another job).</summary>
        static EcDto PlaceOrder(Store s, int tag, string goods = "G01")
        {
            // First throws if the goods id is not in the seeded goods, so a test with a wrong id
            // fails here and not on the screen.
            var g = s.Goods.First(x => x.Id == goods);
            var buyer = s.Users.First(u => u.Phone == "13800000000");
            // One line with quantity 2, whose unit is the first value of the goods' Items
            // dictionary.
            var lines = new List<EcDto> { new EcDto { Id = g.Id, Name = g.Name, Code = g.Code, Price = g.Price, Qty = 2, Unit = g.Items.Values.First() } };
            // N and Price repeat the line's quantity: for example, a price of 59.9 gives a Price
            // of 119.8. Data keys the serialized lines by goods code, and the detail screen lists
            // them from there. PId is the order number that the list and detail screens show.
            var o = new EcDto
            {
                Id = s.NextId("E"), PId = "T" + s.Digits(8), Title = g.Code, Code = g.Code, Name = "张三", Tel = buyer.Phone, Loc = buyer.Addresses[0].Loc,
                Tag = tag, Upt = DateTime.Now, N = 2, Price = g.Price * 2, Expresses = new List<Ec_Express>(),
                Data = new Dictionary<string, byte[]> { [g.Code] = PbfHelper.Serialize(lines) }
            };
            // The store is also used by server threads, so the order and its buyer mapping are
            // added under its lock. EcBuyer is what ties the order to the buyer's lists.
            lock (s) { s.EcOrders.Add(o); s.EcBuyer[o.Id] = buyer; }
            return o;
        }

        /// <summary>
        /// Each list row shows the 订单号 label once, so the count of matches is the count of rows.
        /// </summary>
        static int Rows(string screen) => Regex.Matches(screen, "订单号").Count;

        /// <summary>
        /// Null when no toast has been shown yet.
        /// </summary>
        static string LastToast => ToastNotificatorImplementation.Shown.LastOrDefault();

        /// <summary>Lets the app run on until done holds: server replies land in the background.</summary>
        static void Until(AppRun run, Func<bool> done)
        {
            // At most 40 rounds of 250 ms, about 10 seconds. It returns quietly on timeout, and
            // the assertions that follow report the failure.
            for (int i = 0; i < 40 && !done(); i++)
            {
                run.Phone.Settle(250);
                // Settle does not refresh run.Screen, so the screen text is read again after each
                // wait.
                run.Screen = run.Phone.Screen();
            }
        }

        static string Until(AppRun run, string text)
        {
            // Returns the screen even if the text never appears, so callers still assert on it.
            Until(run, () => run.Screen.Contains(text));
            return run.Screen;
        }

        /// <summary>The shop owner logs in from 我的, whose 我的交易 row shows once the shop is known, and opens it.</summary>
        static void OpenSellerOrders(AppRun run)
        {
            run.Login("13900000000");
            // The 我的交易 row shows only after the shop is loaded in the background, so the tap waits
            // for it.
            Until(run, "我的交易");
            run.Tap("我的交易");
            Until(run, "订单号");
        }

        [Fact]
        public void My_orders_list_paid_orders_by_tab_a_page_at_a_time()
        {
            using var run = new AppRun();
            // Eleven in-progress orders whose tags cycle through 1, 2, 3, 4, 1 and so on, which
            // covers the whole 1 to 4 range of the 进行中 tab.
            var open = Enumerable.Range(0, 11).Select(i => PlaceOrder(run.Store, 1 + i % 4)).ToList();
            var done = PlaceOrder(run.Store, 6);
            var unpaid = PlaceOrder(run.Store, 0);
            run.Login();
            run.Tap("订单");
            Until(run, () => Rows(run.Screen) > 0);
            // A page holds 10 rows, so the eleventh order appears only after scrolling.
            Assert.Equal(10, Rows(run.Screen));
            Assert.Contains("确认收货", run.Screen);
            run.Do("scroll 1");
            Until(run, () => Rows(run.Screen) > 10);
            Assert.Equal(11, Rows(run.Screen));
            Assert.All(open, o => Assert.Contains(o.PId, run.Screen));
            // The finished tab lists the tag 6 order only. The tag 0 order is in neither tab.
            run.Tap("已完成");
            Until(run, done.PId);
            Assert.Equal(1, Rows(run.Screen));
            Assert.Contains(done.PId, run.Screen);
            Assert.Contains("button 评价", run.Screen);
            Assert.DoesNotContain(unpaid.PId, run.Screen);
        }

        [Fact]
        public void Confirming_receipt_moves_the_order_to_the_finished_tab()
        {
            using var run = new AppRun();
            var o = PlaceOrder(run.Store, 3);
            run.Login();
            run.Tap("订单");
            Until(run, "确认收货");
            run.Tap("确认收货");
            // The toast comes before the list reload, so the test waits for both the toast and the
            // row's removal.
            Until(run, () => LastToast == "操作成功: 本订单已确认完成" && !run.Screen.Contains(o.PId));
            Assert.Equal("操作成功: 本订单已确认完成", LastToast);
            // The server marks the order finished in place, which moves it to the 5 to 6 range.
            Assert.Equal(6, o.Tag);
            Assert.DoesNotContain(o.PId, run.Screen);
            run.Tap("已完成");
            Assert.Contains(o.PId, Until(run, o.PId));
            Assert.Contains("button 评价", run.Screen);
        }

        [Fact]
        public void A_comment_is_posted_and_shows_in_the_goods_comments_under_its_level()
        {
            using var run = new AppRun();
            var o = PlaceOrder(run.Store, 6);
            run.Login();
            run.Tap("订单");
            run.Tap("已完成");
            Until(run, "button 评价");
            run.Tap("button 评价");
            var before = run.Store.Comments.Count;
            // Submitting with no star chosen is refused, and no comment is stored.
            run.Tap("提交");
            Until(run, () => LastToast == "操作失败: 请选择1到5星,请联网后重试");
            Assert.Equal("操作失败: 请选择1到5星,请联网后重试", LastToast);
            Assert.Equal(before, run.Store.Comments.Count);
            // The tap sets the rating, which the CmtN check below shows to be 4 stars, and the
            // text is typed into the comment box.
            run.Do("tap 4");
            run.Type("购买体会", "米很香");
            run.Tap("提交");
            Until(run, () => LastToast == "已评价: 操作成功");
            Assert.Equal("已评价: 操作成功", LastToast);
            Assert.Equal(4, o.CmtN);
            run.Do("back");
            // From the order list the test goes through the order detail and the goods page to the
            // goods' comments.
            run.Tap("订单号");
            run.Tap("有机大米");
            run.Tap("评论");
            // A 4-star comment is counted under 好评, and the 差评 tab does not show it.
            Until(run, "好评(1)");
            run.Tap("差评(0)");
            Until(run, () => !run.Screen.Contains("米很香"));
            Assert.DoesNotContain("米很香", run.Screen);
            run.Tap("好评(1)");
            Assert.Contains("米很香", Until(run, "米很香"));
        }

        [Fact]
        public void Order_detail_shows_lines_receiver_parcels_and_opens_tracking_and_goods()
        {
            using var run = new AppRun();
            var o = PlaceOrder(run.Store, 3);
            o.Sub = "SF1234567890";
            // The traces come from the store's seed for that tracking number, so the trace page
            // shows those rows.
            o.Expresses = new List<Ec_Express> { new Ec_Express { OrderCode = o.Id, ShipperCode = "SF", ShipperName = "顺丰速运", LogisticCode = o.Sub, Traces = run.Store.Traces[o.Sub] } };
            run.Login();
            run.Tap("订单");
            Until(run, "订单号");
            // Tap returns the screen after the tap, which here is the detail page.
            var detail = run.Tap("订单号");
            Assert.Contains("订单详情", detail);
            Assert.Contains("买家:张三", detail);
            Assert.Contains("湖南省常德市汉寿县龙阳镇1号", detail);
            Assert.Contains("有机大米5kg ￥59.9 数量：2", detail);
            Assert.Contains("row: SF1234567890 顺丰速运", detail);
            // Tapping the latest trace status opens the trace page, with one row per seeded trace.
            run.Tap("已签收");
            Assert.Contains("[TraceView]", run.Screen);
            Assert.Contains("承运人：顺丰速运", run.Screen);
            Assert.Equal(3, Regex.Matches(run.Screen, "row:").Count);
            run.Do("back");
            // Tapping the parcel row opens the logistics web page for that number.
            Assert.Contains("SF1234567890 物流信息 [H5_CmsView]", run.Tap("row: SF1234567890"));
            run.Do("back");
            Assert.Contains("[GoodsView]", run.Tap("有机大米5kg"));
        }

        [Fact]
        public void The_shop_owner_sees_the_orders_of_the_shop()
        {
            using var run = new AppRun();
            var mine = PlaceOrder(run.Store, 1);
            var done = PlaceOrder(run.Store, 6);
            // G05 belongs to another shop, so its order must not appear in the owner's list.
            var other = PlaceOrder(run.Store, 1, "G05");
            OpenSellerOrders(run);
            Assert.Contains("我的交易", run.Screen);
            Assert.Contains(mine.PId, run.Screen);
            Assert.Contains("去发货", run.Screen);
            Assert.DoesNotContain(other.PId, run.Screen);
            // The finished order shows only under the 已完成 tab, not in the default tab.
            Assert.DoesNotContain(done.PId, run.Screen);
            run.Tap("已完成");
            Assert.Contains(done.PId, Until(run, done.PId));
        }

        [Fact]
        public void Shipping_identifies_the_carrier_from_a_typed_or_scanned_number()
        {
            using var run = new AppRun();
            var o = PlaceOrder(run.Store, 1);
            // A barcode image is written to a temp file so that the scan command can decode it.
            // The finally block deletes the file.
            var png = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            // The RGBA pixels of the CODE_128 barcode are passed to WritePng with the matching
            // RedGreenBlueAlpha layout.
            var bar = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.CODE_128, Options = { Width = 400, Height = 120, Margin = 10 } }.Write("SF2000000001");
            using (var f = File.Create(png))
                new ImageWriter().WritePng(bar.Pixels, bar.Width, bar.Height, ColorComponents.RedGreenBlueAlpha, f);
            try
            {
                OpenSellerOrders(run);
                run.Tap("去发货");
                // The carrier is picked from the typed number, and the chosen carrier is marked
                // with ●.
                run.Type("快递单号", "YT1234567890");
                Assert.Contains("● 圆通速递", Until(run, "圆通速递"));
                Assert.Contains("确认发货", run.Screen);
                // Clearing the number shows the hint and hides the confirm button.
                run.Type("快递单号", "");
                Assert.Contains("请输入快递单号并选择快递公司！", run.Screen);
                Assert.DoesNotContain("确认发货", run.Screen);
                Assert.Contains("[ZXingScannerPage]", run.Tap("button 扫一扫"));
                Assert.Contains("[ExpressView]", run.Do("back"));   // backing out of the camera shows the popup again
                Assert.Contains("[ZXingScannerPage]", run.Tap("button 扫一扫"));
                // The scanned image puts its number in the field, and the carrier is picked from
                // it just as from typed input.
                run.Do("scan " + png);
                Assert.Contains("SF2000000001", Until(run, "● 顺丰速运"));
                run.Tap("确认发货");
                Until(run, () => LastToast == "已发货: 顺丰速运 SF2000000001" && run.Screen.Contains("快递单号:SF2000000001"));
            }
            finally { File.Delete(png); }
            Assert.Equal("已发货: 顺丰速运 SF2000000001", LastToast);
            // Shipping sets the order's Tag to 3 and Sub to the number. It records one parcel with
            // the carrier code and subscribes the server to code:number.
            Assert.Equal((3, "SF2000000001"), (o.Tag, o.Sub));
            Assert.Equal("SF", o.Expresses.Single().ShipperCode);
            Assert.Contains("SF:SF2000000001", run.Store.Subscriptions);
            Assert.Contains("快递单号:SF2000000001", run.Screen);
        }

        /// <summary>The status range of each order tab decides its rows' button; the role decides re-buy.</summary>
        [Fact]
        public void Each_order_tab_takes_a_status_range_and_its_button_follows_from_it()
        {
            using var run = new AppRun();
            // Each tab of the buyer's list is formatted as title, Step1-Step2 range, button text
            // and re-buy flag.
            var tabs = IoC.Get<OrderListViewModel>().SubVMs.Select(t => $"{t.Title} {t.Step1}-{t.Step2} {t.CmdTxt} {t.CanBuyAgain}").ToList();
            Assert.Contains("进行中 1-4 确认收货 True", tabs);
            Assert.Contains("已完成 5-6 评价 True", tabs);
            // The button text comes from Role and Step1: a buyer at step 0 pays, and a seller at
            // WatingToProcess ships with no re-buy. A role the code does not match gives no text.
            Assert.Equal("去付款", new SellerMyOrderListViewModel { Role = "buy", Step1 = 0 }.CmdTxt);
            var sale = new SellerMyOrderListViewModel { Role = "Sale", Step1 = EcOrderState.WatingToProcess };
            Assert.Equal(("去发货", false), (sale.CmdTxt, sale.CanBuyAgain));
            Assert.Equal("", new SellerMyOrderListViewModel { Role = "send" }.CmdTxt);
        }
    }
}
