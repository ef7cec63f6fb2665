/*
 * Drives the real app through AppRun against a fresh server and checks the address list, picking
 * an address at checkout, the ten-address limit, the add and edit form with its region picker, and
 * the store home region picker. Extra addresses are put straight into the server's Store before
 * login, so the app fetches them like any other. Taps go by on-screen text; when a label repeats
 * on every row, Nth picks one by its order. Assertions check both the rendered screen and the
 * server's Store.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using TalroVia.Service.Entity;
using Xunit;

namespace TalroVia.Tests
{
    /// <summary>Issue 12: my addresses, add or edit an address, the region picker.</summary>
    public class AddressTests
    {
        /// <summary>
        /// Single throws unless exactly one seeded user has this phone, so a second user with the
        /// same phone fails every caller.
        /// </summary>
        static TalroVia.Server.User Me(AppRun run) => run.Store.Users.Single(u => u.Phone == "13800000000");

        static void AddToStore(AppRun run, string name, string tel, string addr)
        {
            // Locks the Store because the server may be serving requests from it; the receiver's
            // phone goes into Code and the street into Loc.Addr, as the list rows show them.
            lock (run.Store)
                Me(run).Addresses.Add(new BaseDto { Id = "X" + name, Name = name, Code = tel, Loc = new LbsPostion(112.9, 28.2) { Addr = addr } });
        }

        /// <summary>The number of the k-th (0-based) tappable line holding text.</summary>
        static int Nth(AppRun run, string text, int k) =>
            Regex.Matches(run.Screen, @"^\s*\[(\d+)\][^\n]*" + Regex.Escape(text), RegexOptions.Multiline).Select(m => int.Parse(m.Groups[1].Value)).ElementAt(k);

        /// <summary>Types into the entry that follows the label line (the address form's entries have no placeholder).</summary>
        static string Field(AppRun run, string label, string text)
        {
            // Lines are trimmed of '\r' so IndexOf(label) matches a whole line exactly on CRLF
            // screens; a missing label gives -1, and Skip(0) then searches from the top.
            var lines = run.Screen.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            // Takes the first tappable line after the label and reads its number; First throws if
            // no such line follows.
            var n = Regex.Match(lines.Skip(lines.IndexOf(label) + 1).First(l => l.TrimStart().StartsWith("[")), @"\[(\d+)\]").Groups[1].Value;
            return run.Do("type " + n + " " + text);
        }

        [Fact]
        public void My_addresses_mark_the_default_which_cannot_be_deleted_and_delete_by_index()
        {
            using var run = new AppRun();
            AddToStore(run, "李四", "13700001111", "长沙市岳麓区麓山路1号");
            WalletTests.Login(run);
            run.Tap("我的地址");
            // The seeded 张三 must show as checked and default, and the added 李四 must show with an
            // unchecked image.
            var s = WalletTests.Until(run, "row: 李四");
            Assert.Contains("row: 张三 13800000000 湖南省常德市汉寿县龙阳镇1号 (image checked) 默认地址", s);
            Assert.Contains("row: 李四 13700001111 长沙市岳麓区麓山路1号 (image )", s);
            // Index 0 is the button on the default address's row, which is refused with a toast
            // and removes nothing.
            Assert.Contains("toast: : 默认地址不能删除", run.Do("tap " + Nth(run, "button 删除", 0)));
            run.Do("tap " + Nth(run, "button 删除", 1));
            s = WalletTests.Until(run, "toast: : 操作成功");
            Assert.DoesNotContain("李四", s);
            // The deletion reached the server: only the default address is left.
            Assert.Equal(new[] { "张三" }, Me(run).Addresses.Select(a => a.Name));
        }

        [Fact]
        public void A_row_tapped_in_the_list_opened_from_checkout_fills_in_the_checkout()
        {
            using var run = new AppRun();
            AddToStore(run, "李四", "13700001111", "长沙市岳麓区麓山路1号");
            WalletTests.Login(run);
            run.Tap("首页");
            run.Tap("image mai");
            WalletTests.Until(run, "有机大米5kg");
            run.Tap("加入购物车");
            WalletTests.Until(run, "1 购物车");
            // This icon opens the cart, from which 去结算 leads to checkout.
            run.Tap("<f07a>");
            run.Tap("去结算");
            run.Tap("常用地址选择");
            // Tapping a row in a list opened from checkout returns to CommitOrderView and fills
            // its address, name and phone entries.
            var s = run.Tap("李四");
            Assert.Contains("[CommitOrderView]", s);
            Assert.Contains("entry \"请输入或选择地址\": 长沙市岳麓区麓山路1号", s);
            Assert.Contains("entry \"姓名\": 李四", s);
            Assert.Contains("entry \"电话\": 13700001111", s);
        }

        [Fact]
        public void An_eleventh_address_is_refused()
        {
            using var run = new AppRun();
            // Adds nine addresses (i = 2..10), which with the seeded one makes ten; the phone for
            // i = 2 is 13700000001.
            for (int i = 2; i <= 10; i++)
                AddToStore(run, "收件人" + i, "1370000000" + (i - 1), "地址" + i);
            WalletTests.Login(run);
            run.Tap("我的地址");
            WalletTests.Until(run, "row: 收件人10");
            // With ten addresses the add button stays on MyAddressView and only shows the failure
            // toast.
            var s = run.Tap("添加常用地址");
            Assert.Contains("[MyAddressView]", s);
            Assert.Contains("toast: : 操作失败,最多只能有10个常用地址", s);
        }

        [Fact]
        public void An_address_is_added_with_the_region_picker_and_edited()
        {
            using var run = new AppRun();
            WalletTests.Login(run);
            run.Tap("我的地址");
            var s = run.Tap("添加常用地址");
            Assert.Contains("[AddAddressView]", s);
            // Saving the empty form is refused before anything is sent.
            Assert.Contains("toast: 缺少输入数据: 请填写姓名、电话和地址", run.Tap("保存"));
            Field(run, "姓名", "王五");
            Field(run, "电话", "13600002222");
            // Opens the region picker, whose entries load in the background.
            run.Tap("arrow_right");
            WalletTests.Until(run, "常德");
            run.Tap("常德");
            run.Tap("汉寿县");
            s = run.Tap("》");
            Assert.Contains("● 龙阳街道", s);
            run.Tap("城北社区");
            run.Type("详细地址", "建设路8号");
            // Confirming composes one address from the picked province, city, county, street and
            // community, followed by the detail line.
            Assert.Contains("湖南常德汉寿县龙阳街道城北社区建设路8号", run.Tap("确定"));
            run.Tap("设为默认地址");
            run.Tap("保存");
            s = WalletTests.Until(run, "row: 王五");
            Assert.Contains("row: 王五 13600002222 湖南常德汉寿县龙阳街道城北社区建设路8号 (image checked) 默认地址", s);
            var added = Me(run).Addresses.Last();
            // After 设为默认地址, Qty is expected to be 0 for the seeded address and 1 for the added
            // one.
            Assert.Equal(new[] { 0, 1 }, Me(run).Addresses.Select(a => a.Qty));
            Assert.Equal("汉寿县", added.Loc.District);

            // The first 编辑 button belongs to the seeded 张三 row.
            run.Do("tap " + Nth(run, "button 编辑", 0));
            Field(run, "电话", "13800009999");
            run.Tap("保存");
            WalletTests.Until(run, "row: 张三 13800009999");
            Assert.Equal("13800009999", Me(run).Addresses[0].Code);
            // Editing changes the address in place rather than adding one.
            Assert.Equal(2, Me(run).Addresses.Count);
        }

        [Fact]
        public void The_region_picker_sets_the_store_home_region_and_cancel_keeps_it()
        {
            using var run = new AppRun();
            run.Tap("image shop");
            run.Tap("汉寿县");
            WalletTests.Until(run, "○ 长沙");
            // Runs as a guest: the region picker opens from the store home's region line.
            run.Tap("长沙");
            run.Tap("岳麓区");
            Assert.Contains("[2] 岳麓区", run.Tap("确定"));
            run.Tap("岳麓区");
            run.Tap("广东");
            var s = run.Tap("取消");
            Assert.Contains("[2] 岳麓区", s);
        }
    }
}
