// Stand-in for Caliburn.Micro.Xamarin.Forms (INavigationService): the navigation calls this app makes.
using System.Threading.Tasks;

namespace Caliburn.Micro.Xamarin.Forms
{
    public interface INavigationService
    {
        /// <summary>parameter: null or an IDictionary&lt;string, object&gt; of property names and values set on the view model.</summary>
        Task NavigateToViewModelAsync<TViewModel>(object parameter = null, bool animated = true);

        Task NavigateToViewAsync<TView>(object parameter = null, bool animated = true);

        Task GoBackAsync(bool animated = true);

        Task GoBackToRootAsync(bool animated = true);
    }
}
