/*
 * Tests of parcel sending and of the courier's work, run through AppRun against the in-process
 * server Store. Parcel seeds a SendRec with its Order straight into the store. The tests then log
 * in as the sender or the courier, open the courier list and tap through its popups, waiting with
 * Until or Reloaded for background reloads. They check the screen, the toast log and the seeded
 * records, which the server changes in place. The last two tests set view-model properties
 * directly to check the price arithmetic and the step and button flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Caliburn.Micro;
using Plugin.Toasts;
using TalroVia.Server;
using TalroVia.Service.Entity;
using TalroVia.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TalroVia.Tests
{
    public class ParcelTests
    {
        /// <summary>
        /// The courier account's phone, used both to log in and to find that user in the store.
        /// </summary>
        const string Courier = "13700000000";

        /// <summary>
        /// Arrange: a parcel of the seeded buyer at the first service point, put straight into the store (sending is another
        /// job). A picked one has a pickup time off the full hour: the list shows 补差价 by GetT.Minute.
        /// </summary>
        static SendRec Parcel(Store s, OrderStatus status, User courier = null)
        {
            // The first service point supplies ExpressId, ExpressDesc, FPrice and CPrice. With
            // these, the order counts as one of that point's orders.
            var sp = s.ServicePoints[0];
            // Status is taken as given, and a parcel with no courier gets a default GetT.
            var o = new Order
            {
                Id = s.NextId("D"), OrderNO = "BT" + s.Digits(10), Sender = "李四", FromTel = "13500000000", FromAddr = "湖南常德汉寿县建设路9号",
                Consignee = "王五", ToTel = "13600000000", TargetAddr = "湖南常德武陵区人民路3号", To = new LbsPostion(111.69, 29.03) { District = "3" },
                Qty = 1, Weight = 1, ExpressId = sp.Id, ExpressDesc = sp.Title, DeliveryType = "上门取件", DoorFee = 3, Price = 13, Price2 = 13,
                FPrice = sp.Price, CPrice = sp.PostPrice, PayType = 1, Status = status, UpT = DateTime.Now, GetT = courier == null ? default : DateTime.Today.AddHours(9).AddMinutes(30),
                Expresses = new List<Ec_Express>()
            };
            // The pickup and delivery popups check these codes, and both have the six digits those
            // popups require.
            var r = new SendRec { Order = o, Sender = s.Users.First(u => u.Phone == "13800000000"), Courier = courier, PickCode = "246810", FinishCode = "135790" };
            // The store is shared with server threads, so the record is added under its lock.
            lock (s) s.Sends.Add(r);
            return r;
        }

        static User UserOf(Store s, string phone) => s.Users.First(u => u.Phone == phone);

        static string LastToast => ToastNotificatorImplementation.Shown.LastOrDefault();

        /// <summary>Work started in the background (lists, service points) lands a little later.</summary>
        static string Until(AppRun run, string text)
        {
            // At most 50 rounds of 200 ms, about 10 seconds. Unlike the order tests' Until, it
            // asserts that the text showed up.
            for (int i = 0; i < 50 && !run.Screen.Contains(text); i++)
            {
                run.Phone.Settle(200);
                run.Screen = run.Phone.Screen();
            }
            Assert.Contains(text, run.Screen);
            return run.Screen;
        }

        /// <summary>The number of the k-th tappable line holding text (the form has two 姓名 and two 电话 entries).</summary>
        static int Nth(AppRun run, string text, int k) =>
            run.Screen.Split('\n').Where(l => l.Contains(text)).Select(l => Regex.Match(l, @"^\s*\[(\d+)\]")).Where(m => m.Success)
                .Select(m => int.Parse(m.Groups[1].Value)).ElementAt(k);

        /// <summary>Back on the list after a popup's action: its reload runs in the background.</summary>
        static string Reloaded(AppRun run)
        {
            // A fixed 1.5 second wait, because the reloaded list may look the same and gives no
            // text to poll for.
            run.Phone.Settle(1500);
            return run.Screen = run.Phone.Screen();
        }

        static void OpenCourierOrders(AppRun run, string phone)
        {
            run.Login(phone);
            run.Tap("<f2b7> 快递");
        }

        [Fact]
        public void Sending_a_parcel_charges_the_service_points_fees_and_pays_by_balance_after_alipay_answers_unpaid()
        {
            using var run = new AppRun();
            run.Login();
            run.Tap("首页");
            run.Tap("(image song)");
            Assert.Contains("[PleaseSendView]", run.Screen);
            // The form has two 姓名 and two 电话 entries: index 0 is the sender's and index 1 is the
            // receiver's.
            run.Do($"type {Nth(run, "姓名", 0)} 李四");
            run.Do($"type {Nth(run, "电话", 0)} 13500000000");
            run.Tap("请选择寄件地址");
            run.Type("详细地址", "建设路9号");
            run.Tap("确定");
            run.Do($"type {Nth(run, "电话", 1)} 13600000000");
            run.Tap("请选择收件地址");
            run.Tap("武陵区");
            run.Type("详细地址", "人民路3号");
            run.Tap("确定");
            run.Tap("请选择服务点");
            Until(run, "汉寿城关服务点");
            run.Tap("汉寿城关服务点");
            // With the first service point chosen, the door fee is 3 and the total is 13.
            Assert.Contains("上门费￥3", run.Screen);
            Assert.Contains("订单金额：￥13", run.Screen);
            run.Tap("分享(");
            run.Tap("QQ空间");
            Until(run, "分享折扣");
            // Sharing applies the share discount: 10% of 13 is 1.3, so 13 becomes 11.7.
            Assert.Contains("订单金额：￥11.7", run.Screen);

            run.Tap("下单");
            // With no receiver name the order is refused, and nothing reaches the store.
            Assert.Equal("缺少输入数据: 请填写收件人、电话和收件地址", LastToast);
            Assert.Empty(run.Store.Sends);

            run.Do($"type {Nth(run, "姓名", 1)} 王五");
            // The online payment answers unpaid here. The record is stored with status New, the
            // balance stays at 500 and the form stays open.
            run.Tap("支付宝支付");
            run.Tap("下单");
            var r = Assert.Single(run.Store.Sends);
            Assert.Equal(OrderStatus.New, r.Order.Status);
            Assert.Equal(500, UserOf(run.Store, "13800000000").Balance);
            Assert.Contains("[PleaseSendView]", run.Screen);

            // Paying again by balance reuses the same record, as the Same check shows, and marks
            // it Paied.
            run.Tap("余额支付");
            run.Tap("下单");
            Assert.Equal("下单成功: 请等待师傅上门取件", LastToast);
            Assert.Same(r, Assert.Single(run.Store.Sends));
            Assert.Equal(OrderStatus.Paied, r.Order.Status);
            // Price keeps the full 13 and Price2 holds the discounted 11.7. FPrice 10 and CPrice 2
            // come from the service point.
            Assert.Equal((13m, 11.7m, 10.0, 2.0), (r.Order.Price, r.Order.Price2, r.Order.FPrice, r.Order.CPrice));
            // The balance drops by Price2: 500 - 11.7 = 488.3, compared to 6 decimal places.
            Assert.Equal(488.3, UserOf(run.Store, "13800000000").Balance, 6);
            // The sender's phone is texted a message that ends with the pickup code.
            Assert.Contains(run.Store.Sms, m => m.StartsWith("13500000000: ") && m.EndsWith(r.PickCode));
            Until(run, r.Order.OrderNO);
            Assert.Contains("我的快递", run.Screen);
        }

        [Fact]
        public void My_courier_orders_page_refresh_and_open_their_detail()
        {
            using var run = new AppRun();
            // Eleven paid parcels, listed newest first in pages of 10, so the last seeded one
            // shows first and the first one needs a scroll.
            var sent = Enumerable.Range(0, 11).Select(i => Parcel(run.Store, OrderStatus.Paied)).ToList();
            // A tracking parcel on this order gives its detail page a tracking row to tap.
            sent[10].Order.Expresses = new List<Ec_Express> { new Ec_Express { ShipperCode = "SF", ShipperName = "顺丰速运", LogisticCode = "SF1234567890" } };
            OpenCourierOrders(run, "13800000000");
            Until(run, sent[10].Order.OrderNO);
            Assert.Equal(10, Regex.Matches(run.Screen, "订单:BT").Count);
            run.Do("scroll 1");
            Assert.Equal(11, Regex.Matches(Until(run, sent[0].Order.OrderNO), "订单:BT").Count);
            // A parcel added after loading appears only once the list is pulled to refresh.
            var late = Parcel(run.Store, OrderStatus.Paied);
            run.Do("pull 1");
            Until(run, late.Order.OrderNO);

            run.Tap(sent[10].Order.OrderNO);
            Assert.Contains("[MyOrderDetailView]", run.Screen);
            Assert.Contains(":13500000000", run.Screen);
            Assert.Contains("SF1234567890 物流信息 [H5_CmsView]", run.Tap("SF1234567890"));
        }

        /// <summary>The courier opens the parcel from the courier's list.</summary>
        static void OpenParcel(AppRun run, SendRec r)
        {
            OpenCourierOrders(run, Courier);
            Until(run, r.Order.OrderNO);
            run.Tap(r.Order.OrderNO);
        }

        [Fact]
        public void A_courier_confirms_pickup_and_delivery_with_the_codes()
        {
            using var run = new AppRun();
            var r = Parcel(run.Store, OrderStatus.Paied);
            // delivery is confirmed for one of the receivers the courier has entered (ReceiverView)
            r.Order.Expresses = new List<Ec_Express> { new Ec_Express { OrderCode = r.Order.Id, ShipperCode = "13600000000", ShipperName = "王五", LogisticCode = "人民路3号" } };
            OpenCourierOrders(run, Courier);
            Until(run, r.Order.OrderNO);
            run.Tap(r.Order.OrderNO);
            run.Tap("确认取货");
            // A five-digit code keeps the confirm button hidden.
            run.Type("请输入取货密码", "24681");
            Assert.DoesNotContain("button 确认取货", run.Screen);
            run.Type("请输入取货密码", "111111");
            run.Tap("确认取货");
            // A wrong six-digit code is refused on the popup, and the status does not change.
            Assert.Contains("取货码错误", run.Screen);
            run.Type("请输入取货密码", "246810");
            run.Tap("确认取货");
            Assert.Equal("操作成功: 已确认取货，请及时配送！", LastToast);
            // Pickup adds the Geted and Picked flags, assigns the logged-in courier and records
            // the courier's location.
            Assert.Equal(OrderStatus.Paied | OrderStatus.Geted | OrderStatus.Picked, r.Order.Status);
            Assert.Same(UserOf(run.Store, Courier), r.Courier);
            Assert.NotNull(r.Courier.LastLoc);

            // After the list reloads, the parcel is reopened to confirm delivery with the delivery
            // code.
            Reloaded(run);
            run.Tap(r.Order.OrderNO);
            run.Tap("确认送达");
            run.Type("请输入收货密码", "135790");
            run.Tap("确认送达");
            Assert.Equal("操作成功: 已确认送达，请继续努力！", LastToast);
            Assert.True(r.Order.Status.HasFlag(OrderStatus.Deliveried));
            // The receiver entry is marked successful and the finish time OkT is set.
            Assert.True(r.Order.Expresses.Single().Success);
            Assert.NotNull(r.Order.OkT);
        }

        [Fact]
        public void A_delivery_that_is_not_same_city_is_confirmed_without_a_carrier()
        {
            using var run = new AppRun();
            var r = Parcel(run.Store, OrderStatus.Paied | OrderStatus.Geted | OrderStatus.Picked, UserOf(run.Store, Courier));
            // The order is no longer same-city, so delivery is confirmed while its Expresses list
            // stays empty.
            r.Order.ExpressDesc = "普通快递";
            OpenParcel(run, r);
            run.Tap("确认送达");
            run.Type("请输入收货密码", "135790");
            run.Tap("确认送达");
            Assert.Equal("操作成功: 已确认送达，请继续努力！", LastToast);
            Assert.True(r.Order.Status.HasFlag(OrderStatus.Deliveried));
        }

        [Fact]
        public void The_courier_adds_the_receivers_details_to_a_picked_parcel()
        {
            using var run = new AppRun();
            var r = Parcel(run.Store, OrderStatus.Paied | OrderStatus.Geted | OrderStatus.Picked, UserOf(run.Store, Courier));
            OpenParcel(run, r);
            run.Tap("收货人");
            run.Type("收货人姓名", "王五");
            run.Tap("确认取货");
            // A receiver with no phone is refused on the popup.
            Assert.Contains("请输入电话！", run.Screen);
            run.Type("收货人电话", "13600000000");
            run.Type("收货地址", "人民路3号");
            r.Courier = UserOf(run.Store, "13900000000");   // taken over meanwhile: the server refuses, and says so on the popup
            Assert.Contains("无权操作此订单", run.Tap("确认取货"));
            // The refused save added no receiver.
            Assert.Empty(r.Order.Expresses);
            r.Courier = UserOf(run.Store, Courier);
            run.Tap("确认取货");
            var e = Assert.Single(r.Order.Expresses);
            // The receiver is kept in an Ec_Express: the name in ShipperName, the phone in
            // ShipperCode and the address in LogisticCode.
            Assert.Equal(("王五", "13600000000", "人民路3号"), (e.ShipperName, e.ShipperCode, e.LogisticCode));
            Assert.Contains("我的快递", Reloaded(run));
            Assert.Contains("人民路3号 王五", run.Tap(r.Order.OrderNO));
        }

        [Fact]
        public void The_courier_asks_a_surcharge_and_the_sender_pays_it_from_the_balance()
        {
            using var run = new AppRun();
            var r = Parcel(run.Store, OrderStatus.Paied | OrderStatus.Geted | OrderStatus.Picked, UserOf(run.Store, Courier));
            r.Order.PayType = 0;     // one popup serves every order: the courier's opening takes WeChat, the sender's must show its own
            OpenCourierOrders(run, Courier);
            Until(run, r.Order.OrderNO);
            run.Tap(r.Order.OrderNO);
            run.Tap("请求差价");
            run.Tap("请求");
            // With no amounts entered, the total is invalid and the request is refused.
            Assert.Contains("无效的差价总额，请确认后再试！", run.Screen);
            run.Do($"type {Nth(run, "entry", 0)} 1");
            run.Do($"type {Nth(run, "entry", 1)} 2");
            run.Do($"type {Nth(run, "entry", 2)} 5");
            // The entries are extra pieces, extra weight and remote fee. At this point's rates of
            // 10 a piece and 2 a weight unit, 1×10 + 2×2 + 5 = 19.
            Assert.Contains("差价总额：￥19", run.Screen);
            run.Tap("请求");
            // The surcharge is stored as requested, with pay flag 0 meaning not yet paid.
            Assert.Equal((19.0, 0), (r.Order.TotalDPrice, r.Order.DPricePayFlag));
            r.Order.PayType = 1;     // the sender's own order pays by balance

            OpenCourierOrders(run, "13800000000");
            // The sender's list shows the remote fee part of the surcharge.
            Assert.Contains("偏远加价:￥5", Until(run, r.Order.OrderNO));
            run.Do("pull 1");     // the rows the courier's login loaded are fetched again
            Until(run, r.Order.OrderNO);
            run.Tap("补差价");
            Assert.Contains("差价总额：￥19", run.Screen);
            Assert.Contains("● 余额支付", Until(run, "(尚有余额500)"));     // the order's pay type, taken on opening
            run.Tap("支付差价");
            // Paying sets the flag to 1 and takes 19 from the balance: 500 - 19 = 481.
            Assert.Equal(1, r.Order.DPricePayFlag);
            Assert.Equal(481, UserOf(run.Store, "13800000000").Balance, 6);
            // The paid total becomes 13 + 19 = 32.
            Until(run, "实付￥32");
        }

        [Fact]
        public void The_parcel_price_and_its_surcharge_follow_the_orders_rates()
        {
            using var run = new AppRun();
            var send = IoC.Get<PleaseSendViewModel>();
            // Sends the second service point as though it were picked on the service page, which
            // PleaseSendViewModel takes as its point.
            MessagingCenter.Send(new ServicesViewModel(), ServicesViewModel.Select_MESSAGE_KEY, run.Store.ServicePoints[1]);
            send.AddPrice = 2;
            // With door pickup and an extra 2, the door fee is 5 and the base is 15.
            Assert.Equal((5.0, 15.0), (send.DoorFee, send.BaseAmount));
            send.IsDoor = false;
            send.AddPrice = -4;
            // With no door pickup the door fee is 0, and a negative extra reads back as 0, which
            // leaves a base of 8.
            Assert.Equal((0.0, 0, 8.0), (send.DoorFee, send.AddPrice, send.BaseAmount));
            App.CurApp.ShareRate = 10;
            // A share rate of 10 takes 10% off: 8 × 0.1 gives -0.8, and the amount is 7.2.
            Assert.Equal((-0.8, 7.2), (send.ShareMoney, send.Amount));

            var order = new Order { FPrice = 10, CPrice = 2, AddCount = 3, Weight = 4, FarAddPrice = 6, CusDPrice = 7, To = new LbsPostion(0, 0) { District = "3" } };
            var surcharge = IoC.Get<RequestDPriceViewModel>();
            surcharge.SendOrder = order;
            // ActionType 1 prices the values entered: 1 piece × 10 + 2 weight × 2 + 5 remote + 4
            // custom = 23.
            surcharge.ActionType = 1;
            surcharge.AddCount = 1;
            surcharge.AddWeight = 2;
            surcharge.FarAddPrice = 5;
            surcharge.CusDPrice = "4";
            Assert.Equal((10.0, 4.0, 23.0), (surcharge.AddCountPrice, surcharge.AddWeightPrice, surcharge.TotalDPrice));
            // ActionType 0 prices the order's own values instead: 3 × 10 + 4 × 2 + 6 + 7 = 51.
            surcharge.ActionType = 0;
            Assert.Equal((30.0, 8.0, 51.0), (surcharge.AddCountPrice, surcharge.AddWeightPrice, surcharge.TotalDPrice));
        }

        [Fact]
        public void The_courier_steps_follow_the_status_and_the_code_length()
        {
            using var run = new AppRun();
            var detail = IoC.Get<MyOrderDetailViewModel>();
            // A parcel can be picked once it is Paied and not yet Picked, and delivered once it is
            // Picked and not yet Deliveried. A New parcel allows neither.
            var steps = new[] { OrderStatus.New, OrderStatus.Paied, OrderStatus.Paied | OrderStatus.Geted | OrderStatus.Picked, OrderStatus.Paied | OrderStatus.Geted | OrderStatus.Picked | OrderStatus.Deliveried }
                .Select(st => { detail.Data = new Order { Status = st }; return (detail.CanPick, detail.CanDeliver); });
            Assert.Equal(new[] { (false, false), (true, false), (false, true), (false, false) }, steps);

            var confirm = IoC.Get<ConfirmByPswViewModel>();
            // For a same-city order, only the delivery confirmation shows the receiver section,
            // which is 120 high.
            confirm.SendOrder = new Order { ExpressDesc = "同城配送" };
            confirm.ConfirmType = 1;
            Assert.Equal(("确认取货", false), (confirm.BtnText, confirm.ShowExpress));
            confirm.ConfirmType = 2;
            Assert.Equal(("确认送达", true, 120), (confirm.BtnText, confirm.ShowExpress, confirm.ExpressHeight));
            // The confirm button shows only when the entered code has six characters.
            confirm.TextChangedHandler("123456");
            Assert.True(confirm.ShowBtn);
            confirm.TextChangedHandler("12345");
            Assert.False(confirm.ShowBtn);
        }
    }
}
