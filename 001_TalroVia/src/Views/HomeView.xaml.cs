/*
 * Code-behind for a Xamarin.Forms content view whose constructor only builds its XAML-declared
 * layout.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Cache;
using FFImageLoading.Work;
using Caliburn.Micro;

namespace TalroVia.Views
{
    public partial class HomeView : ContentView 
	{
        
		public HomeView()
        {
            
			// Named XAML elements stay null until this call creates them.
			InitializeComponent();


		}




	}
}
