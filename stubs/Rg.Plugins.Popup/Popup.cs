// Stand-in for Rg.Plugins.Popup (PopupPage and PopupNavigation), written from this app's calls only:
// popups are kept on a stack shown over the current page; there is no platform layer or animation.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>A page shown over the current page (see PopupNavigation).</summary>
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty IsSystemPaddingProperty =
            BindableProperty.Create(nameof(IsSystemPadding), typeof(bool), typeof(PopupPage), false);

        public static readonly BindableProperty AnimationNameProperty =
            BindableProperty.Create(nameof(AnimationName), typeof(string), typeof(PopupPage), null);

        public bool IsSystemPadding
        {
            get => (bool)GetValue(IsSystemPaddingProperty);
            set => SetValue(IsSystemPaddingProperty, value);
        }

        public string AnimationName
        {
            get => (string)GetValue(AnimationNameProperty);
            set => SetValue(AnimationNameProperty, value);
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Pages;

    /// <summary>The open popups, the last one on top of the screen.</summary>
    public static class PopupNavigation
    {
        static readonly List<PopupPage> stack = new List<PopupPage>();

        public static IReadOnlyList<PopupPage> PopupStack => stack.AsReadOnly();

        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            stack.Add(page);
            // Under the application so its resources resolve; the popup's own Navigation
            // pushes onto the page beneath it.
            page.Parent = Application.Current;
            if (page.Navigation is NavigationProxy proxy && Application.Current?.MainPage != null)
                proxy.Inner = Application.Current.MainPage.Navigation;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public static Task PopAsync(bool animate = true)
        {
            return stack.Count == 0 ? Task.CompletedTask : RemovePageAsync(stack[stack.Count - 1], animate);
        }

        public static Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (stack.Remove(page))
                page.SendDisappearing();
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>Placeholder: the app only imports this namespace.</summary>
    public static class ExtensionsPlaceholder { }
}

namespace Rg.Plugins.Popup.Contracts
{
    /// <summary>Placeholder: the app only imports this namespace.</summary>
    public static class ContractsPlaceholder { }
}
