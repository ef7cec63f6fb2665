using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace TalroVia.Views{ 
public partial class SellerMyOrderListView : ContentView {
/// <summary>
/// Builds this view's controls at run time by parsing its XAML markup.
/// </summary>
void __InitComponentRuntime () {
 // Passing this view's own type selects which embedded XAML resource is loaded.
 Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this,typeof(global::TalroVia.Views.SellerMyOrderListView));
}
}}
