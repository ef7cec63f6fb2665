/*
 * Drives the home tab: it builds the advertisement image addresses from the app's base URL and
 * wires the tab's commands to navigation or to actions that need a signed-in user. Send, GotoGet
 * and Distribute each check the shared App.CurApp.Token. Without a token, they set ReturnFlag to
 * 1, store their own code in GotoFlag (5, 8 or 9) and open the login setting. After login,
 * LoginGoto reads GotoFlag, clears both flags and reruns the matching action, so the user resumes
 * the step that was interrupted.
 */
using AppClient;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using TalroVia.Service.Entity;
using TalroVia.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.InstancePerRequest)]
    public class HomeViewModel : BaseVM
    {
        SimpleContainer Container;
        public override string Title
        {
            get { return "拜托啦师傅"; }
        }

        public string TabName
        {
            get { return "首页"; }
        }

        public char TabIcon
        {
            get { return '\uF015'; }
        }

        public List<string> AdImgs { get; set; }

        public ICommand ShareFarmCmd { get; set; }
        public ICommand SendCmd { get; set; }
        public ICommand GetCmd { get; set; }
        public ICommand BuyCmd { get; set; }
        public ICommand DistributeCmd { get; set; }
        public ICommand InfoACmd { get; set; }
        public ICommand InfoBCmd { get; set; }

        public HomeViewModel(SimpleContainer container, INavigationService ns)
        {
            this.Container = container;
            this.NS = ns;

            // Six images, three for the home page and three for the shop, all under the server's
            // upload folder below the base URL.
            var list = new List<string>();
            list.Add(string.Format("{0}/upload/Img/Home_Ad_1.jpg", App.CurApp.baseUrl));
            list.Add(string.Format("{0}/upload/Img/Home_Ad_2.jpg", App.CurApp.baseUrl));
            list.Add(string.Format("{0}/upload/Img/Home_Ad_3.jpg", App.CurApp.baseUrl));
            list.Add(string.Format("{0}/upload/Img/Ec_Ad_1.jpg", App.CurApp.baseUrl));
            list.Add(string.Format("{0}/upload/Img/Ec_Ad_2.jpg", App.CurApp.baseUrl));
            list.Add(string.Format("{0}/upload/Img/Ec_Ad_3.jpg", App.CurApp.baseUrl));
            this.AdImgs = list;

            ShareFarmCmd = new Command(() => 
            {
                NS.NavigateToViewModelAsync<FarmListViewModel>();
            });

            SendCmd = new Command(() =>
            {
                Send();
            });

            GetCmd = new Command(() =>
            {
                GotoGet();
            });

            DistributeCmd = new Command(() => 
            {
                Distribute();
            });

            BuyCmd = new Command(async o =>
            {
                // The command parameter must be integer text such as "2"; other text makes
                // int.Parse throw, and a null parameter fails on ToString.
                App.CurApp.ShopFlag = int.Parse(o.ToString());
                App.CurApp.ShopHomeSelected = false;
                await App.CurApp.GoEcHome(false);
            });
        }

        public void Send()
        {
            if (string.IsNullOrEmpty(App.CurApp.Token))
            {
                App.CurApp.ReturnFlag = 1;
                App.CurApp.GotoFlag = 5;
                App.CurApp.ExecuteSetting("登录");
                return;
            }
            else
            {
                //如果登录成功，清除分享信息
                App.CurApp.WXShareFlag = false;
                App.CurApp.QQShareFlag = false;
                App.CurApp.WeiBoShareFlag = false;
                // The local share choices and rate are reset first, and then the server-side rate
                // is cleared.
                App.CurApp.ShareRate = 0;//最终分享分润比例
                // This request is not awaited, so navigation to the send page starts without
                // waiting for its result.
                new ApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<string>("api/Account/ClearShareRate", true);
                NS.NavigateToViewModelAsync<PleaseSendViewModel>();
            }
        }

        public async void GotoGet()
        {
            if (string.IsNullOrEmpty(App.CurApp.Token))
            {
                App.CurApp.ReturnFlag = 1;
                App.CurApp.GotoFlag = 8;
                App.CurApp.ExecuteSetting("登录");
            }
            else
            {
                var tok = await new ApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<IEnumerable<string>>("api/Account/GetMyValues");
                bool shareStatus = false;
                // When the server returns an error text, nothing changes and no message is shown.
                if (string.IsNullOrEmpty(tok.Item1))
                {
                    // Expects at least six values: index 0 becomes MyName and index 5 is read as a
                    // boolean, so a shorter list throws.
                    var datas = tok.Item2.ToList();
                    App.CurApp.MyName = datas[0];
                    // TryParse leaves shareStatus false when the text is not "true" or "false" in
                    // some casing.
                    bool.TryParse(datas[5], out shareStatus);
                }
            }
        }

        public void Distribute()
        {
            if (string.IsNullOrEmpty(App.CurApp.Token))
            {
                App.CurApp.ReturnFlag = 1;
                App.CurApp.GotoFlag = 9;
                App.CurApp.ExecuteSetting("登录");
            }
        }

        public void LoginGoto()
        {
            // Each branch clears the flags before rerunning its action, so if the token is still
            // missing the action sets them again. A GotoFlag other than 5, 8 or 9 leaves both
            // flags untouched.
            if (App.CurApp.GotoFlag == 5)
            {
                App.CurApp.GotoFlag = 0;
                App.CurApp.ReturnFlag = 0;
                Send();
                return;
            }

            if (App.CurApp.GotoFlag == 8)
            {
                App.CurApp.GotoFlag = 0;
                App.CurApp.ReturnFlag = 0;
                GotoGet();
                return;
            }

            if (App.CurApp.GotoFlag == 9)
            {
                App.CurApp.GotoFlag = 0;
                App.CurApp.ReturnFlag = 0;
                Distribute();
                return;
            }
        }
    }
}
