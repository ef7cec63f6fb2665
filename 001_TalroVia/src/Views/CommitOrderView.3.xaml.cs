using AsNum.XFControls;
using TalroVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
	public partial class CommitOrderView : ContentPage
	{
		/// <summary>
		/// Builds this page's controls by parsing its XAML markup at runtime.
		/// </summary>
		void __InitComponentRuntime() {
			// Uses this page's type to locate the XAML resource to parse.
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(CommitOrderView));
		}
	}
}
