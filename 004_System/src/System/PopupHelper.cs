using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Linq;
using System.Threading.Tasks;

namespace System
{
    /// <summary>
    /// Shows a view model in its popup page (TalroVia.ViewModels.FooViewModel in TalroVia.Views.FooView).
    /// </summary>
    public static class PopupHelper
    {
        /// <summary>
        /// The view model is activated before the popup shows, and closed (then onClosed runs)
        /// when the popup is removed; the closed page lets go of it, so a view model shown again
        /// is bound to its new page alone.
        /// </summary>
        public static async Task PopupAsync<TVM>(TVM vm, Action onClosed = null, bool flag = false)
        {
            var page = (PopupPage)ViewLocator.LocateForModel(vm, null, null);
            ViewModelBinder.Bind(vm, page, null);
            EventHandler closed = null;
            closed = async (s, e) =>
            {
                page.Disappearing -= closed;
                await ScreenExtensions.TryDeactivateAsync(vm, true);
                // Afterwards: letting go resets the page's two-way pickers into the view model,
                // and an OK callback running after the close still reads the choice.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => page.BindingContext = null);
                onClosed?.Invoke();
            };
            page.Disappearing += closed;
            await ScreenExtensions.TryActivateAsync(vm);
            await PopupNavigation.PushAsync(page);
        }

        /// <summary>
        /// Removes the open popup whose BindingContext is vm; nothing when none is open.
        /// </summary>
        public static Task CloseMe(object vm)
        {
            var page = PopupNavigation.PopupStack.LastOrDefault(p => p.BindingContext == vm);
            return page == null ? Task.CompletedTask : PopupNavigation.RemovePageAsync(page);
        }
    }
}
