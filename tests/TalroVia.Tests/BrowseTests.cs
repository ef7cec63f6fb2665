/*
 * Checks the browsing flows: home tiles opening the store by section, paging and filtering of the
 * store home, search for goods and shops, sorting and filtering a shop's goods, the goods page,
 * its comments by level, and two background behaviours. Lists are fetched in the background, so
 * each step waits with Until before it asserts on the screen. Until and Rows read AppRun's screen
 * text, and Until stores the latest screen back into run.Screen so that following taps find
 * numbers on what is really shown. Two tests reach past the screen, into the server log or a
 * page's view model.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

namespace TalroVia.Tests
{
    /// <summary>Issue 7: home tiles, store home, search, shop page with categories, goods detail with comments.</summary>
    public class BrowseTests
    {
        /// <summary>Lets the app work until the screen shows text: list pages are fetched in the background.</summary>
        static string Until(AppRun run, string text) => Until(run, s => s.Contains(text), text);

        /// <summary>
        /// Polls the phone screen every 100 ms for up to 10 s, writing each read into run.Screen;
        /// on timeout the assertion message carries the last screen.
        /// </summary>
        static string Until(AppRun run, Func<string, bool> shows, string what)
        {
            var clock = Stopwatch.StartNew();
            while (!shows(run.Screen = run.Phone.Screen()) && clock.ElapsedMilliseconds < 10000)
                run.Phone.Settle(100);
            Assert.True(shows(run.Screen), what + " did not come:\n" + run.Screen);
            return run.Screen;
        }

        /// <summary>
        /// Counts the tappable lines whose text starts with "row:"; the "]" before it skips row
        /// text that is not tappable.
        /// </summary>
        static int Rows(string screen) => Regex.Matches(screen, @"\] row:").Count;

        /// <summary>The store home of the 买 tile, with its first page of goods.</summary>
        static string StoreHome(AppRun run)
        {
            run.Tap("image mai");
            return Until(run, "有机大米5kg");
        }

        [Fact]
        public void Home_tiles_open_the_store_by_section_and_the_farms_and_send_a_guest_to_login()
        {
            using var run = new AppRun();
            var s = StoreHome(run);
            Assert.Contains("[EcRootView]", s);
            Assert.Contains("生态农品", s);
            Assert.DoesNotContain("生活超市", s);
            run.Do("back");
            run.Tap("image shop");
            s = Until(run, "拜托啦冰箱");
            Assert.Contains("生活超市", s);
            Assert.DoesNotContain("生态农品", s);
            run.Do("back");
            Assert.Contains("[FarmListView]", run.Tap("image farm"));
            run.Do("back");
            // A guest tapping this tile is sent to LoginView; after logging in the app shows
            // RootView and GotoFlag is 0 again.
            Assert.Contains("[LoginView]", run.Tap("image jie"));
            s = run.LoginHere();
            Assert.Contains("[RootView]", s);
            Assert.Equal(0, TalroVia.App.CurApp.GotoFlag);
        }

        [Fact]
        public void Store_home_pages_on_scroll_until_the_store_runs_out_and_filters_by_channel_and_region()
        {
            using var run = new AppRun();
            var s = StoreHome(run);
            Assert.Contains("(image " + run.Server.BaseUrl + "/upload/Img/Ec_Ad_1.jpg)", s);
            Assert.Equal(5, Rows(s));   // ten goods, two a row
            // Scrolling to the end fetches the next page; a second scroll adds no rows because the
            // store has nothing more.
            run.Do("scroll 1");
            s = Until(run, "生菜");
            Assert.Equal(7, Rows(s));
            run.Do("scroll 1");
            Assert.Equal(7, Rows(run.Screen));
            // Pulling reloads from the first page, so the list drops back to five rows.
            run.Do("pull 1");
            run.Phone.Settle(500);
            Assert.Equal(5, Rows(Until(run, "有机大米5kg")));
            // The channel filter leaves the single group-sale row and hides the other goods.
            run.Tap("团购专区");
            s = Until(run, "团购土鸡");
            Assert.Equal(1, Rows(s));
            Assert.DoesNotContain("有机大米5kg", s);
            // The "] " prefix picks the tappable region line, not other text holding the county
            // name.
            s = run.Tap("] 汉寿县");
            Assert.Contains("[ChoiceRegionView]", s);
            run.Tap("鼎城区");
            s = run.Tap("确定");
            Assert.Contains("] 鼎城区", s);
            Assert.Contains("[RootView]", run.Tap("<f100> 首页"));
        }

        [Fact]
        public void Search_lists_goods_and_shops_and_opens_either_and_an_unknown_word_gives_an_empty_list()
        {
            using var run = new AppRun();
            StoreHome(run);
            run.Type("请输商品或店名", "没有这种东西");
            var s = run.Tap("搜索");
            Assert.Contains("[SearchSuggestView]", s);
            // No text is awaited for an empty result, so the screen is read once after a fixed
            // pause; it must hold no rows and no toast.
            run.Phone.Settle(800);
            s = run.Screen = run.Phone.Screen();
            Assert.Equal(0, Rows(s));
            Assert.DoesNotContain("toast", s);
            run.Type("输入商品或店铺名称", "汉寿");
            // Searching a word lists matching shops, with their images from the server's upload
            // path, and matching goods.
            s = Until(run, "row: (image " + run.Server.BaseUrl + "/upload/Img/S01.png) 汉寿生态农场");
            Assert.Contains("野生蜂蜜", s);
            Assert.Contains("[ShopView]", run.Tap("汉寿生态农场"));
            Until(run, "有机大米5kg");
            // The shop page's title line starts with "==" and the shop name.
            Assert.StartsWith("== 汉寿生态农场", run.Screen);
            run.Do("back");
            s = run.Tap("野生蜂蜜");
            Assert.Contains("[GoodsView]", s);
            Assert.Contains("野生蜂蜜，产地直供", s);
        }

        [Fact]
        public void Shop_page_sorts_by_sales_or_price_and_filters_by_a_category_picked_in_the_popup()
        {
            using var run = new AppRun();
            StoreHome(run);
            run.Tap("有机大米5kg");
            run.Tap("店铺");
            Until(run, "秒杀土鸡蛋");
            run.Tap("价格");
            // Line [4] is the first goods line; sorting by price puts 油菜苔 at ￥5 there, and sorting
            // by sales puts 秒杀土鸡蛋 there.
            Until(run, "[4] (image " + run.Server.BaseUrl + "/upload/Img/G15.png) 油菜苔 ￥5 ");
            run.Tap("销量");
            Until(run, "[4] (image " + run.Server.BaseUrl + "/upload/Img/G10.png) 秒杀土鸡蛋");
            run.Tap("筛选");
            Until(run, "[CatalogView]");
            run.Tap("大米");
            // The old list stays until the filtered one arrives, so the wait is for ShopView
            // without 秒杀土鸡蛋 rather than for a text appearing.
            var s = Until(run, x => x.Contains("[ShopView]") && !x.Contains("秒杀土鸡蛋"), "the list of 大米");
            Assert.Contains("有机大米5kg", s);
            Assert.DoesNotContain("新鲜菜心", s);
        }

        [Fact]
        public void Goods_page_shows_the_terms_counts_and_calls_and_lists_comments_by_level()
        {
            using var run = new AppRun();
            StoreHome(run);
            var s = run.Tap("野生蜂蜜");
            Assert.Contains("￥68\n￥88", s.Replace("\r", ""));   // promotion price, then the old price
            Assert.Contains("暂时无货", s);
            run.Do("back");
            s = run.Tap("新鲜菜心");
            foreach (var text in new[] { "￥12.5", "销量:80", "运费:￥8", "满99包邮", "库存量:50" })
                Assert.Contains(text, s);
            // Two increments and one decrement leave 2 in the count entry.
            run.Tap("] +");
            run.Tap("] +");
            Assert.Contains("entry \"\": 2", run.Tap("] -"));
            // 客服 opens a VIEW intent with the shop's tel: number.
            Assert.Contains("opened: android.intent.action.VIEW tel:0736-1234567", run.Tap("客服"));
            run.Tap("评论");
            // The tab counts add up: 3 + 1 + 1 = 5, and all five rows are listed.
            s = Until(run, "全部(5)");
            foreach (var text in new[] { "好评(3)", "中评(1)", "差评(1)" })
                Assert.Contains(text, s);
            Assert.Equal(5, Rows(s));
            run.Tap("差评(1)");
            s = Until(run, x => Rows(x) == 1, "one row");
            Assert.Contains("送到时已经蔫了", s);
            Assert.Contains("[ShopView]", run.Tap("店铺"));
        }

        [Fact]
        public void A_comment_list_the_server_fails_is_fetched_once_more_and_not_without_end()
        {
            using var run = new AppRun();
            run.Login();
            run.Tap("首页");
            StoreHome(run);
            run.Store.Comments.Add(null);   // the server's comment query now fails (and logs no line)
            run.Tap("新鲜菜心");
            // The log is captured after the failure is set up and before 评论 is tapped, so it
            // counts only requests from then on.
            var log = run.ServerLog();
            run.Tap("评论");
            run.Phone.Settle(2000);
            // each failure fetches a temporary token; once the reload with it has failed too, no more come
            var calls = Regex.Matches(log(), "/token ").Count;
            run.Phone.Settle(2000, 4000);
            // If the reload retried without end, more /token requests would appear during this
            // further settling.
            Assert.Equal(calls, Regex.Matches(log(), "/token ").Count);
        }

        [Fact]
        public void A_group_sale_countdown_stops_when_its_goods_page_is_left()
        {
            using var run = new AppRun();
            StoreHome(run);
            run.Tap("团购专区");
            Until(run, "团购土鸡");
            run.Tap("团购土鸡");
            // The top page's view model holds sub view models; the first one carries the
            // group-sale countdown text.
            var info = (TalroVia.ViewModels.GoodsInfoViewModel)((TalroVia.ViewModels.GoodsViewModel)run.Phone.TopPage.BindingContext).SubVMs[0];
            run.Phone.Settle(1500, 1500);   // the countdown ticks each second
            Assert.StartsWith("还剩:", info.ShowGroupStopDate);
            run.Do("back");
            // After leaving the page and letting a tick pass, the text is captured; after 2.5 s
            // more it must not have changed.
            run.Phone.Settle(1500, 1500);
            var shown = info.ShowGroupStopDate;
            run.Phone.Settle(2500, 2500);
            Assert.Equal(shown, info.ShowGroupStopDate);
        }
    }
}
