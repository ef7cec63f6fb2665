/*
 * Checks the cart and ordering flows end to end: adding to the cart, editing it, checking out as a
 * guest, paying from the balance, WeChat and Alipay reporting unpaid, paying an unpaid order again
 * and buying a finished order again. The server's Store is seeded directly, with cart lines or
 * placed orders, and read back to check what requests reached it. Toasts are matched through
 * ToastNotificatorImplementation.Shown, a list that keeps growing across runs, so toastsSeen marks
 * where the current run starts. One test works on ShoppingCart.Instance without the screen to
 * trace the fee and threshold arithmetic.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Caliburn.Micro;
using Plugin.Toasts;
using TalroVia.Server;
using TalroVia.Service.Entity;
using TalroVia.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace TalroVia.Tests
{
    /// <summary>Issue 8: add to cart, edit the cart, check out and pay, pay an unpaid order again, buy again.</summary>
    public class CartTests
    {
        /// <summary>Lets the app work until ok holds: requests and payments run in the background.</summary>
        static string Until(AppRun run, Func<bool> ok, string what, int ms = 40000)
        {
            // Checks ok every 100 ms for up to ms (40 s unless given), reads the screen once at
            // the end, and asserts with that screen in the message.
            var clock = Stopwatch.StartNew();
            while (!ok() && clock.ElapsedMilliseconds < ms)
                run.Phone.Settle(100);
            run.Screen = run.Phone.Screen();
            Assert.True(ok(), what + " did not come:\n" + run.Screen);
            return run.Screen;
        }

        /// <summary>
        /// Reads the live screen on each check rather than run.Screen, which only changes when a
        /// command runs.
        /// </summary>
        static string Until(AppRun run, string text) => Until(run, () => run.Phone.Screen().Contains(text), text);

        /// <summary>
        /// Index into Shown of the first toast that belongs to the current run; NewRun and
        /// PayUnpaid set it.
        /// </summary>
        static int toastsSeen;

        /// <summary>
        /// Looks only at toasts shown after toastsSeen, so a message from an earlier run or step
        /// cannot satisfy a later check.
        /// </summary>
        static bool Toasted(string text) => ToastNotificatorImplementation.Shown.ToList().Skip(toastsSeen).Any(t => t.Contains(text));

        /// <summary>A fresh app and server.</summary>
        static AppRun NewRun()
        {
            var run = new AppRun();
            // Recorded after the app has started, so toasts from earlier runs are skipped.
            toastsSeen = ToastNotificatorImplementation.Shown.Count;
            return run;
        }

        static User Buyer(AppRun run) => run.Store.Users.First(u => u.Phone == "13800000000");

        static EcDto Goods(AppRun run, string id) => run.Store.Goods.First(g => g.Id == id);

        /// <summary>A goods item as the server's cart keeps it (AddCartItem posts the whole SKU).</summary>
        static EcDto CartLine(AppRun run, string id, int qty)
        {
            var c = Routes.Clone(Goods(run, id));
            c.Qty = qty;
            return c;
        }

        /// <summary>An order of the seeded buyer, put straight into the server's store as checkout would leave it.</summary>
        static EcDto PlaceOrder(AppRun run, int tag, string goods = "G01", int qty = 1)
        {
            var g = Goods(run, goods);
            // One order line with a fixed fee of 8 and a free-delivery threshold of 99; its unit
            // is the first value of the goods' Items.
            var lines = new List<EcDto> { new EcDto { Id = g.Id, Name = g.Name, Code = g.Code, Price = g.Price, Qty = qty, Unit = g.Items.Values.First(), Price0 = 8, FreePost = 99, IsGroupSales = g.IsGroupSales } };
            var o = new EcDto
            {
                Id = run.Store.NextId("E"), PId = "T" + run.Store.Digits(8), Title = g.Code, Code = g.Code, Name = "张三", Tel = "13800000000", Loc = Buyer(run).Addresses[0].Loc,
                Tag = tag, Upt = DateTime.Now, N = qty, Price = g.Price * qty < 99 ? g.Price * qty + 8 : g.Price * qty, Price0 = 8, IsGroupSales = g.IsGroupSales, Expresses = new List<Ec_Express>(),
                Data = new Dictionary<string, byte[]> { [g.Code] = PbfHelper.Serialize(lines) }
            };
            // Adds the order and records its buyer in EcBuyer under one lock, so the server never
            // sees one without the other.
            lock (run.Store) { run.Store.EcOrders.Add(o); run.Store.EcBuyer[o.Id] = Buyer(run); }
            return o;
        }

        static string StoreHome(AppRun run)
        {
            run.Tap("首页");
            run.Tap("image mai");
            return Until(run, "有机大米5kg");
        }

        /// <summary>Taps the k-th tappable line that holds text.</summary>
        static string TapNth(AppRun run, string text, int k)
        {
            // k counts from 1 (ElementAtOrDefault(k - 1)); the number is the text between the
            // leading "[" and the first "]". With fewer than k matches, or k = 0, n is null and
            // the assertion shows the screen.
            var n = run.Screen.Split('\n').Where(l => l.TrimStart().StartsWith("[") && l.Contains(text)).Select(l => l.TrimStart().Substring(1).Split(']')[0]).ElementAtOrDefault(k - 1);
            Assert.True(n != null, $"no {k}. '{text}' on the screen:\n{run.Screen}");
            return run.Do("tap " + n);
        }

        static string OpenCart(AppRun run) => run.Tap("<f07a>");

        [Fact]
        public void Goods_go_to_the_cart_from_the_list_and_the_goods_page_grouped_by_shop()
        {
            using var run = NewRun();
            // Limits the server cart to two distinct lines, so a third goods item is refused with
            // the cart-full toast.
            run.Store.CartMax = 2;
            run.Login();
            StoreHome(run);
            run.Tap("加入购物车");
            Assert.True(Toasted("添加到购物车成功"));
            // The third add button on the store home belongs to an item that is out of stock.
            TapNth(run, "加入购物车", 3);
            Assert.True(Toasted("暂时无货"));
            run.Tap("新鲜菜心");
            // One + before adding puts two of this item in, so the server cart holds two lines
            // totalling 3.
            run.Tap("+");
            run.Tap("加购物车");
            Until(run, () => Buyer(run).Cart.Count == 2 && Buyer(run).Cart.Sum(c => c.Qty) == 3, "the server cart");
            run.Do("back");
            run.Tap("团购专区");
            Until(run, "团购土鸡");
            run.Tap("加入购物车");
            Assert.True(Toasted("购物车已满"));

            var cart = OpenCart(run);
            Assert.Contains("row: S01 运费8", cart);
            // S01 has 59.9 + 2 × 12.5 = 84.9; 99 − 84.9 = 14.1, shown rounded up as 15.
            Assert.Contains("差15免邮去凑单", cart);
            Assert.Contains("￥12.5 2", cart);
            Assert.Contains("￥59.9 1", cart);
            Assert.Contains("去结算(3)", cart);
            Assert.Equal(new[] { "G01:1", "G02:2" }, Buyer(run).Cart.Select(c => c.Id + ":" + c.Qty).OrderBy(x => x));
        }

        [Fact]
        public void Ticking_counting_and_deleting_rows_move_the_totals_the_shop_fees_and_the_server_cart()
        {
            using var run = NewRun();
            Buyer(run).Cart.AddRange(new[] { CartLine(run, "G01", 1), CartLine(run, "G02", 2), CartLine(run, "G05", 1) });
            run.Login();
            StoreHome(run);
            OpenCart(run);
            // 59.9 + 25 + 75 = 159.9 before fees; adding 8 for S01 and 10 for S03 gives 177.90.
            var cart = Until(run, "合计:￥159.90");
            Assert.Contains("row: S01 运费8", cart);
            Assert.Contains("差15免邮", cart);
            Assert.Contains("row: S03 运费10", cart);
            Assert.Contains("总额:￥177.90", cart);

            // G02 goes to 3: S01 has 97.4, 1.6 short, shown as 2; the second + makes 109.9, so
            // S01's fee drops to 0 and the total is 184.9 + 10 = 194.90.
            TapNth(run, "button +", 1);
            Assert.Contains("差2免邮", run.Screen);
            cart = TapNth(run, "button +", 1);
            Assert.Contains("row: S01 运费0", cart);
            Assert.Contains("总额:￥194.90", cart);
            Until(run, () => Buyer(run).Cart.First(c => c.Id == "G02").Qty == 4, "G02 x4 on the server");

            // The second tick box is G01's: S01 keeps only 50, 49 short of 99, so its fee returns
            // and the total is 50 + 75 + 8 + 10 = 143.00.
            cart = TapNth(run, "☑", 2);
            Assert.Contains("row: S01 运费8", cart);
            Assert.Contains("差49免邮", cart);
            Assert.Contains("总额:￥143.00", cart);
            Assert.Contains("总额:￥194.90", run.Tap("全选"));

            // The third delete button is on G05's row; S03 leaves the cart, and 59.9 + 50 = 109.9
            // keeps S01 free of the fee.
            cart = TapNth(run, "<f00d>", 3);
            Assert.DoesNotContain("S03", cart);
            Assert.Contains("总额:￥109.90", cart);
            Until(run, () => Buyer(run).Cart.All(c => c.Id != "G05"), "G05 gone from the server cart");
        }

        [Fact]
        public void A_guest_checks_out_after_login_and_pays_from_the_balance_once_it_is_enough()
        {
            using var run = NewRun();
            var buyer = Buyer(run);
            StoreHome(run);
            run.Tap("加入购物车");
            OpenCart(run);
            Assert.Contains("[LoginView]", run.Tap("去结算"));
            run.LoginHere();
            Until(run, "湖南省常德市汉寿县龙阳镇1号");
            Assert.Contains("[CommitOrderView]", run.Screen);
            run.Type("请输入或选择地址", "湖南省常德市汉寿县城关镇9号");
            run.Type("姓名", "李四");
            run.Tap("保存为常用地址");
            // The switch turns on points: 1000 points take ￥10 off 67.9, leaving 57.9.
            run.Tap("switch");
            Assert.Contains("积分抵扣", run.Screen);
            Assert.Contains("订单金额：￥57.9", run.Screen);
            run.Tap("余额支付");

            // Balances are set on the server user directly; at 20 the submission is refused and no
            // order is stored.
            buyer.Balance = 20;
            run.Tap("提交");
            Until(run, () => Toasted("您当前余额20不足"), "the short balance message");
            Assert.Empty(run.Store.EcOrders);

            buyer.Balance = 500;
            run.Tap("提交");
            Until(run, () => Toasted("下达订单成功"), "the paid order");
            var o = run.Store.EcOrders.Single();
            Assert.Equal((1, 57.9, "李四", "湖南省常德市汉寿县城关镇9号"), (o.Tag, o.Price, o.Name, o.Loc.Addr));
            // The seeded balance of 500 less 57.9 leaves 442.1, and all points are spent.
            Assert.Equal((442.1, 0), (Math.Round(buyer.Balance, 2), buyer.Points));
            Assert.Contains(buyer.Addresses, a => a.Name == "李四");
            // The bought line leaves the server cart in the background, so this is awaited.
            Until(run, () => buyer.Cart.Count == 0, "the bought lines leaving the server cart");
            Assert.Contains("去结算(0)", run.Screen);
            run.Do("back");
            run.Tap("订单");
            Until(run, o.PId);
        }

        [Fact]
        public void WeChat_and_Alipay_answer_unpaid_so_the_order_stays_unpaid_and_a_retry_pays_that_same_order()
        {
            using var run = NewRun();
            PayUnpaid(run);
        }

        /// <summary>
        /// Pays one order twice, with WeChat and then Alipay; both report unpaid, so the order
        /// keeps Tag 0, the cart line stays and the balance stays 500.
        /// </summary>
        static void PayUnpaid(AppRun run)
        {
            Buyer(run).Cart.Add(CartLine(run, "G01", 1));
            run.Login();
            StoreHome(run);
            OpenCart(run);
            Until(run, "去结算(1)");
            run.Tap("去结算");
            Until(run, "湖南省常德市汉寿县龙阳镇1号");
            run.Tap("微信支付");
            run.Tap("提交");
            Until(run, () => Toasted("订单尚未支付"), "the unpaid report");
            var o = run.Store.EcOrders.Single();
            Assert.Equal(0, o.Tag);
            Assert.Single(Buyer(run).Cart);

            // Moved forward so the first unpaid toast cannot satisfy the second wait.
            toastsSeen = ToastNotificatorImplementation.Shown.Count;
            run.Tap("支付宝支付");
            run.Tap("提交");
            Until(run, () => Toasted("订单尚未支付"), "the unpaid report");
            // Still a single order: the retry pays the order already made rather than placing a
            // new one.
            Assert.Equal(0, run.Store.EcOrders.Single().Tag);
            Assert.Equal(500, Buyer(run).Balance);
        }

        [Fact]
        public void An_unpaid_order_is_paid_again_from_the_balance_by_its_button()
        {
            using var run = NewRun();
            var o = PlaceOrder(run, 0);
            run.Login();
            run.Tap("订单");
            run.Tap("待付款");
            Until(run, o.PId);
            run.Tap("去付款");
            Until(run, "[CommitOrderView]");
            Assert.Contains("有机大米5kg", run.Screen);
            Assert.Contains("订单金额：￥67.9", run.Screen);
            Assert.Contains("订单金额：￥57.9", run.Tap("switch"));     // 积分抵扣: 1000 points are worth ￥10
            run.Tap("余额支付");
            run.Tap("提交");
            Until(run, () => Toasted("下达订单成功"), "the paid order");
            // Asserts on the order object put into the Store by PlaceOrder, which the server is
            // expected to update with the payment.
            Assert.Equal((1, 57.9, 1000), (o.Tag, o.Price, o.Score));
            Assert.Equal((500 - 57.9, 0), (Buyer(run).Balance, Buyer(run).Points));
            Assert.Single(run.Store.EcOrders);
        }

        [Fact]
        public void Buying_a_finished_order_again_puts_its_lines_in_the_cart_but_not_a_group_buy()
        {
            using var run = NewRun();
            // Two finished orders (Tag 6); the group-buy order is placed first.
            var group = PlaceOrder(run, 6, "G04", 1);
            var o = PlaceOrder(run, 6, "G02", 3);
            run.Login();
            run.Tap("订单");
            run.Tap("已完成");
            Until(run, o.PId);
            // The group-buy order's PId appears after the first 再次购买 button, so the second button
            // belongs to it.
            Assert.Contains(group.PId, run.Screen.Split("再次购买")[1]);
            TapNth(run, "再次购买", 2);
            Assert.True(Toasted("团购商品不能再次购买"));
            TapNth(run, "再次购买", 1);
            // The other order had 3 of G02, which fills the cart popup with three items.
            var cart = Until(run, "去结算(3)");
            Assert.Contains("[ShoppingCartPopupView]", cart);
            Assert.Contains("新鲜菜心", cart);
            Assert.DoesNotContain("团购土鸡", cart);
        }

        /// <summary>
        /// Each shop with checked goods adds its fee unless the amount charged for them (sale prices)
        /// reaches its free-delivery threshold; a negative threshold never frees it. The shop row
        /// shows the fee and what is still missing, after adds, count and tick changes and deletes.
        /// </summary>
        [Fact]
        public void Cart_totals_add_each_shops_fee_until_its_threshold_is_reached()
        {
            using var run = NewRun();
            // AppRun gives every run a new Lazy, so this cart starts empty.
            var cart = ShoppingCart.Instance.Value;
            EcDto Line(string id, int n) { var g = Routes.Clone(Goods(run, id)); g.Qty = n; return g; }
            ShoppingCartItem Row(string id) => cart.Datas.First(d => d.Data.Id == id);
            // Describes a shop row by its fee and the missing amount; "none" when the shop has no
            // row.
            string Shop(string code) { var r = cart.Datas.FirstOrDefault(d => d.Data.IsShop && d.Data.Code == code); return r == null ? "none" : $"fee {r.PostPrice} missing {r.FreePost}"; }
            // Sends the same message the view model sends for adding to the cart, which the cart
            // handles.
            void Add(params EcDto[] lines) => MessagingCenter.Send<ShoppingCartViewModel, IEnumerable<EcDto>>(IoC.Get<ShoppingCartViewModel>(), ShoppingCartViewModel.MESSAGE_KEY_AddToCart, lines);

            // S01: threshold 99, fee 8; G10 costs 15 but sells at 9.9. S03: threshold -1, fee 10.
            Add(Line("G10", 7), Line("G09", 3));
            // S01 has 7 × 9.9 = 69.3, 29.7 short of 99 and shown as 30; S03's negative threshold
            // leaves nothing missing but keeps its fee.
            Assert.Equal(("fee 8 missing 30", "fee 10 missing 0"), (Shop("S01"), Shop("S03")));
            // G09 is 3 × 39 = 117, so the base is 69.3 + 117 = 186.3, and with fees of 8 and 10 it
            // is 204.3.
            Assert.Equal((186.3, 204.3), (Math.Round(cart.BaseAmount, 2), Math.Round(cart.AmountWithDeliveryFee, 2)));

            // 11 × 9.9 = 108.9 reaches 99, so S01's fee becomes 0.
            Row("G10").Count = 11;
            Assert.Equal("fee 0 missing 0", Shop("S01"));
            Row("G09").Checked = false;
            // An unticked G09 leaves S03 with no checked goods, so its fee of 10 is not added
            // either.
            Assert.Equal((108.9, 108.9), (Math.Round(cart.BaseAmount, 2), Math.Round(cart.AmountWithDeliveryFee, 2)));
            Row("G09").Checked = true;
            cart.RemoveCmd.Execute(Row("G09"));
            Assert.Equal("none", Shop("S03"));

            Add(Line("G01", 2));
            cart.RemoveCmd.Execute(Row("G10"));
            Assert.Equal("fee 0 missing 0", Shop("S01"));
            // Two G01 at 59.9 make 119.8 ≥ 99, with no fee; one G01 is 59.9 + 8 = 67.9, 39.1 short
            // and shown as 40.
            Assert.Equal(119.8, Math.Round(cart.AmountWithDeliveryFee, 2));
            Row("G01").Count = 1;
            Assert.Equal("fee 8 missing 40", Shop("S01"));
            Assert.Equal(67.9, Math.Round(cart.AmountWithDeliveryFee, 2));
        }

        [Fact]
        public void A_cart_spanning_two_shops_is_paid_at_once_as_one_order_per_shop()
        {
            using var run = NewRun();
            Buyer(run).Cart.AddRange(new[] { CartLine(run, "G01", 1), CartLine(run, "G09", 1) });
            run.Login();
            StoreHome(run);
            OpenCart(run);
            Until(run, "去结算(2)");
            run.Tap("去结算");
            Until(run, "湖南省常德市汉寿县龙阳镇1号");
            Assert.Contains("订单金额：￥116.9", run.Screen);
            run.Tap("余额支付");
            run.Tap("提交");
            Until(run, () => Toasted("下达订单成功"), "the paid orders");
            // One order per shop: S01 is 59.9 + 8 = 67.9 and S03 is 39 + 10 = 49, paid together as
            // 116.9.
            Assert.Equal(new[] { "S01 1 67.9", "S03 1 49" }, run.Store.EcOrders.Select(o => $"{o.Title} {o.Tag} {o.Price}").OrderBy(x => x));
            Assert.Equal(500 - 116.9, Buyer(run).Balance, 2);
        }
    }
}
