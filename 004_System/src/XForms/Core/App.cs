using Caliburn.Micro.Xamarin.Forms;
using Xamarin.Forms;
using System;
using Caliburn.Micro;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Linq;
namespace XForms.Core
{
    /// <summary>
    /// App base that keeps the access token and install flag in application settings and chooses
    /// how the root page is shown.
    /// </summary>
    public class MyFormsApp : FormsApplication
    {
        protected SimpleContainer Container;


        protected virtual INavigationService NavSv
        {
            get
            {
                var navigationService = Container.GetInstance<INavigationService>();
                // With no navigation service registered yet, wrap the root navigation page and
                // register the adapter so later calls reuse it.
                if (navigationService == null)
                {
                    navigationService = new NavigationPageAdapter(RootNavigationPage);
                    Container.Instance(navigationService);
                }
                return navigationService;
            }
        }

        public MyFormsApp(SimpleContainer container)
        {
            Container = container;
        }

        // The root page's view model is resolved right after this, so the service must be registered now.
        protected override void PrepareViewFirst(NavigationPage navigationPage)
        {
            var navigationService = NavSv;
        }

        string token;
        public virtual string Token
        {
            get
            {

                // Null or empty counts as unset, so an empty cached token makes each read go back
                // to settings; a token removed from settings (logout) is unset too.
                if (!string.IsNullOrEmpty(token) && Application.Current.Properties.ContainsKey("access_token"))
                    return token;
                token = Application.Current.Get<string>("access_token");
                return token;
            }
            set
            {
                token = value;
                Application.Current.Set("access_token", value);
            }
        }


        public virtual Boolean IsInstall
        {
            get
            {
                // A missing key reads as false, which marks a first start.
                if (!Application.Current.Properties.ContainsKey("IsInstall"))
                    return false;
                return Application.Current.Get<Boolean>("IsInstall");
            }
            set
            {
                Application.Current.Set("IsInstall", value);
            }
        }

        string _baseUrl = "http://192.168.43.42:17600";
        public virtual string baseUrl
        {
            get
            {
                return _baseUrl;
            }
            set
            {
                _baseUrl = value;
            }
        }

       
        public virtual async Task ShowRootView<T>() where T : Xamarin.Forms.Page
        {
            try
            {
                // No navigation page exists yet on first start, so the page is displayed directly.
                if (RootNavigationPage == null)
                {
                    DisplayRootView<T>();
                }
                else
                {

                    await NavSv.NavigateToViewAsync<T>();
                    
                    var nav = MainPage.Navigation;
                    // Every entry but the last is an old page under the new one.
                    foreach (var last_page in nav.NavigationStack.Take(nav.NavigationStack.Count - 1).ToList())
                    {
                        // An old page already of type T is kept.
                        if (last_page!=null&&!(last_page is T))
                        {
                            nav.RemovePage(last_page);
                        }
                    }
                }

            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

    }




}

namespace System
{
    public enum SettingCatlogs
    {
        Global
    }
}
