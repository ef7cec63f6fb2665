/*
 * Drives the app through the AppRun harness by tapping and typing on screen text, then checks both
 * what the screen showed and the in-memory server state in run.Store: users, tokens, QQ binds,
 * captchas and the SMS log. Since server answers arrive later, Tap polls the screen until an
 * expected text appears and gathers every screen it saw. Each test opens its own AppRun in a using
 * block, so the app and store are disposed when that test ends. A login is proved by looking up
 * the app's current token in Store.Tokens and comparing the user it maps to.
 */
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xunit;

namespace TalroVia.Tests
{
    /// <summary>Issue 6: log in, register, forgotten password, third-party login, change password, log out, settings.</summary>
    public class AccountTests
    {
        /// <summary>
        /// Single throws when no user, or more than one, has this phone, so a registration that did
        /// not create the account exactly once fails here.
        /// </summary>
        static TalroVia.Server.User User(AppRun run, string phone) => run.Store.Users.Single(u => u.Phone == phone);

        /// <summary>
        /// Matches the "phone: text" form that Store.SendSms writes; Last throws if that phone
        /// never got an SMS.
        /// </summary>
        static string LastSms(AppRun run, string phone) => run.Store.Sms.Last(m => m.StartsWith(phone + ": "));

        /// <summary>Taps the text and watches the screen until it shows expect (a server answer may take a moment); returns all it showed.</summary>
        static string Tap(AppRun run, string text, string expect)
        {
            var all = run.Tap(text);
            // Runs at most 100 rounds of Settle(100) and stops as soon as the text is seen.
            for (int i = 0; i < 100 && !all.Contains(expect); i++)
            {
                run.Phone.Settle(100);
                // Each new screen is appended instead of replacing the last one, so a toast that
                // showed only briefly still counts; run.Screen is updated so later checks read the
                // latest screen.
                all += "\n" + (run.Screen = run.Phone.Screen());
            }
            // The gathered text is the failure message, so a failed wait prints every screen seen.
            Assert.True(all.Contains(expect), all);
            return all;
        }

        static string LogIn(AppRun run, string pwd, string button, string expect)
        {
            // Always the seeded buyer's phone; only the password and the button vary, so the same
            // helper serves both 登录 and 绑定.
            run.Type("手机", "13800000000");
            run.Type("密码", pwd);
            return Tap(run, "button " + button, expect);
        }

        static void OpenLogin(AppRun run)
        {
            run.Tap("我的");
            Tap(run, "] 登录", "[LoginView]");
        }

        [Fact]
        public void Logging_in_from_a_guest_job_resumes_that_job()
        {
            using var run = new AppRun();
            Assert.Contains("[LoginView]", run.Tap("image song"));     // 送 asks a guest to log in first (GotoFlag 5)
            // With a phone but no password, the login button stays disabled.
            Assert.Contains("(disabled) button 登录", run.Type("手机", "13800000000"));
            LogIn(run, "654321", "登录", "toast: 登录失败：: 用户名或密码错误");
            // After a good login the app resumes the guest's job (PleaseSendView) instead of
            // returning to the 我的 tab.
            LogIn(run, "123456", "登录", "[PleaseSendView]");
            // Tokens maps each issued token to its user, so Assert.Same proves the app holds the
            // buyer's token and not a guest one.
            Assert.Same(User(run, "13800000000"), run.Store.Tokens[TalroVia.App.CurApp.Token]);
        }

        [Fact]
        public void Registering_checks_the_picture_and_sms_codes_and_fills_in_the_login_phone()
        {
            using var run = new AppRun();
            OpenLogin(run);
            // The screen shows the captcha picture; the user reads its digits.
            var url = Regex.Match(run.Tap("用户注册"), @"\(image (http\S+ValidateCode\?key=(\w+)\S*)\)");
            using (var http = new HttpClient())
                http.GetByteArrayAsync(url.Groups[1].Value).Wait();
            run.Type("手机号", "13700000001");
            // The code is read from Captchas by the key only after the picture has been
            // downloaded.
            run.Type("\"验证码\"", run.Store.Captchas[url.Groups[2].Value]);
            Tap(run, "获取验证码", "秒后重发");
            var sms = LastSms(run, "13700000001");
            // The SMS code is taken as the last six characters of the message.
            run.Type("短信验证码", sms.Substring(sms.Length - 6));
            run.Type("\"密码\"", "abc123");
            run.Type("确认密码", "abc124");
            run.Type("推荐码", "10001");
            // With the two passwords different, the 注册 button is still disabled after the switch
            // is tapped.
            Assert.Contains("(disabled) button 注册", run.Tap("switch"));
            run.Type("确认密码", "abc123");
            var s = Tap(run, "button 注册", "[LoginView]");
            Assert.Contains("entry \"手机号\": 13700000001", s);
            Assert.Equal("abc123", User(run, "13700000001").Pwd);
            // Referral code 10001 is the seeded buyer's Id (NewUser gives 10001 + Users.Count, and
            // he is added first); registering with it adds 5 to his bonus: 12.5 + 5 = 17.5.
            Assert.Equal(12.5 + 5, User(run, "13800000000").Bonus);
        }

        [Fact]
        public void A_wrong_picture_code_is_refused_and_a_new_picture_is_shown()
        {
            using var run = new AppRun();
            OpenLogin(run);
            var before = Regex.Match(run.Tap("用户注册"), @"\(image (http\S+)\)").Value;
            run.Type("手机号", "13700000001");
            run.Type("\"验证码\"", "xxxx");
            Tap(run, "获取验证码", "toast: 获取验证码失败: 图片验证码错误");
            Assert.Contains("button 获取验证码", run.Screen);
            // A refused code must bring a new picture, so the old URL must no longer appear.
            Assert.DoesNotContain(before, run.Screen);
            // A wrong picture code means no SMS is sent at all.
            Assert.Empty(run.Store.Sms);
        }

        [Fact]
        public void A_forgotten_password_is_sent_by_sms()
        {
            using var run = new AppRun();
            OpenLogin(run);
            Assert.Contains("toast: 缺少输入数据: 请先填写手机号", run.Tap("忘记密码"));
            run.Type("手机", "13700000009");
            Tap(run, "忘记密码", "toast: 找回密码失败: 该手机号未注册");
            run.Type("手机", "13800000000");
            Tap(run, "忘记密码", "toast: 密码已成功发送到您的手机");
            // The SMS carries the new password, and it must equal the one the store now holds for
            // the user.
            Assert.Equal("13800000000: 您的新密码是" + User(run, "13800000000").Pwd, LastSms(run, "13800000000"));
        }

        [Fact]
        public void A_qq_id_bound_by_a_password_login_then_logs_in_by_itself()
        {
            using var run = new AppRun();
            OpenLogin(run);
            Assert.Contains("请绑定已有账号！", Tap(run, "QQ", "button 绑定"));
            // Logging in with the 绑定 button ties the QQ id to the account that logs in.
            LogIn(run, "123456", "绑定", "我的信息");
            var me = User(run, "13800000000");
            // Binds keys are "type:openid"; exactly one QQ entry must exist and point at the
            // buyer.
            Assert.Same(me, run.Store.Binds.Single(b => b.Key.StartsWith("QQ:")).Value);
            run.Tap("退出登录");
            run.Tap("确定");
            OpenLogin(run);
            // Once bound, tapping QQ alone logs straight into the account.
            Tap(run, "QQ", "我的信息");
            Assert.Same(me, run.Store.Tokens[TalroVia.App.CurApp.Token]);
        }

        [Fact]
        public void A_changed_password_is_the_one_that_logs_in()
        {
            using var run = new AppRun();
            OpenLogin(run);
            LogIn(run, "123456", "登录", "我的信息");
            // The log reader is taken here and called at the end, after the change request.
            var log = run.ServerLog();
            run.Tap("修改密码");
            run.Type("原密码", "111111");
            run.Type("新密码", "654321");
            Tap(run, "确定修改", "toast: 密码修改失败: 原密码错误");
            run.Type("原密码", "123456");
            Assert.Contains("[LoginView]", Tap(run, "确定修改", "toast: 您的密码已成功修改"));
            // The old password no longer works.
            LogIn(run, "123456", "登录", "登录失败");
            // A good login returns to the password page that sent the user to the login.
            LogIn(run, "654321", "登录", "[EditPwdView]");
            Assert.Contains("POST /api/Account/ChangeMyPwd -> 200", log());   // the passwords are not in the logged URL
        }

        [Fact]
        public void Logging_out_needs_the_confirmation_and_leaves_a_guest()
        {
            using var run = new AppRun();
            OpenLogin(run);
            Assert.DoesNotContain("我的交易", LogIn(run, "123456", "登录", "我的信息"));     // the buyer has no shop
            var token = TalroVia.App.CurApp.Token;
            Assert.Contains("您确定要退出吗？", run.Tap("退出登录"));
            run.Tap("取消");
            // Cancelling keeps the same token.
            Assert.Equal(token, TalroVia.App.CurApp.Token);
            run.Tap("退出登录");
            Assert.Contains("image song", run.Tap("确定"));     // the home tab
            Assert.Null(TalroVia.App.CurApp.Token);
        }

        [Fact]
        public void The_settings_items_log_in_show_the_faq_and_log_out()
        {
            using var run = new AppRun();
            run.Tap("我的");
            // The grouped items close the list: 退出, 登录, 常见问题 (MyView's own 常见问题 row comes earlier).
            int Item(string title) => Regex.Matches(run.Screen, @"\[(\d+)\] " + title + @"\r?$", RegexOptions.Multiline).Select(m => int.Parse(m.Groups[1].Value)).Last();
            Assert.Contains("[LoginView]", run.Do("tap " + Item("登录")));
            LogIn(run, "123456", "登录", "我的信息");
            Assert.Contains("[H5_CmsView]", run.Do("tap " + Item("常见问题")));
            // The top page's content is cast to a WebView to read the URL it loads.
            var web = (WebView)((ContentPage)run.Phone.TopPage).Content;
            Assert.Equal("http://www.faqsite.example/App/Faq", ((UrlWebViewSource)web.Source).Url);
            run.Do("back");
            run.Do("tap " + Item("退出"));
            Assert.Contains("[LoginView]", run.Tap("确定"));
            // After logging out from settings, the login page is the only page on the stack.
            Assert.Single(Application.Current.MainPage.Navigation.NavigationStack);
            Assert.Null(TalroVia.App.CurApp.Token);
            LogIn(run, "123456", "登录", "[RootView]");     // the root tabs come back in place of the login page
            // RootView replaces the login page and is the only page left on the stack.
            Assert.IsType<TalroVia.Views.RootView>(Application.Current.MainPage.Navigation.NavigationStack.Single());
        }
    }
}
