/*
 * A fresh session opens on the root page with a guest token that the server store also holds, and
 * the 我的 tab opens without logging in.
 */
using Xunit;

namespace TalroVia.Tests
{
    public class StartTests
    {
        [Fact]
        public void The_launcher_shows_the_root_page_with_a_guest_token()
        {
            using var run = new AppRun();
            Assert.Contains("[RootView]", run.Screen);
            Assert.False(string.IsNullOrEmpty(TalroVia.App.CurApp.TempToken));
            Assert.Contains(TalroVia.App.CurApp.TempToken, run.Store.Tokens.Keys);
            Assert.Contains("我的信息", run.Tap("我的"));
        }
    }
}
