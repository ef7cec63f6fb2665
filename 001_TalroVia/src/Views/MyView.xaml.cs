using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
    public partial class MyView : ContentView
    {
		/// <summary>
		/// InitializeComponent must run first; named XAML elements stay null until then.
		/// </summary>
		public MyView()
		{
			InitializeComponent();
		}
	}
}
