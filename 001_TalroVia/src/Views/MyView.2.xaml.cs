using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
    public partial class MyView : ContentView
    {
        /// <summary>
        /// Builds this view's layout at runtime from its paired XAML markup.
        /// </summary>
        private void __InitComponentRuntime ()
        {
            // typeof(MyView) selects which embedded markup resource gets loaded.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(MyView));
        }
    }
}
