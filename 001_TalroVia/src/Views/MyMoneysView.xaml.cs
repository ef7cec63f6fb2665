/*
 * A Xamarin.Forms content view whose layout is declared in its XAML markup.
 */
using AsNum.XFControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
    public partial class MyMoneysView : ContentView
    {
        public MyMoneysView()
        {
            // Builds the XAML-declared controls, so they exist only after this call.
            InitializeComponent();
        }
    }
}
