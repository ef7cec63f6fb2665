// Stand-in for Caliburn.Micro.Xamarin.Forms (FormsApplication): an Application whose root is a
// NavigationPage driven by NavigationPageAdapter.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Caliburn.Micro.Xamarin.Forms
{
    public class FormsApplication : Application
    {
        public FormsApplication()
        {
            PlatformProvider.Current = new FormsPlatformProvider();
        }

        protected NavigationPage RootNavigationPage { get; private set; }

        /// <summary>Runs once the root NavigationPage exists, before the first view model is resolved.</summary>
        protected virtual void PrepareViewFirst(NavigationPage navigationPage)
        {
        }

        protected Task DisplayRootView<T>() where T : Page
        {
            return CreateRoot().NavigateToViewAsync<T>(null, false);
        }

        protected Task DisplayRootViewFor<TViewModel>()
        {
            return CreateRoot().NavigateToViewModelAsync<TViewModel>(null, false);
        }

        NavigationPageAdapter CreateRoot()
        {
            RootNavigationPage = new NavigationPage();
            PrepareViewFirst(RootNavigationPage);
            MainPage = RootNavigationPage;
            return new NavigationPageAdapter(RootNavigationPage);
        }
    }
}
