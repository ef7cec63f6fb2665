/*
 * Code-behind for a Xamarin.Forms page whose layout comes from its XAML.
 */
using Xamarin.Forms;

namespace TalroVia.Views
{
	/// <summary>
	/// 注册界面
	/// </summary>
	public partial class RegistView : ContentPage
	{
		public RegistView ()
		{
			// Named XAML elements stay unset until this call runs.
			InitializeComponent ();
		}
	}
}
