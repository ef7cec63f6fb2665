/*
 * A Xamarin.Forms content view whose layout comes entirely from its XAML markup.
 */
using AsNum.XFControls;
using Caliburn.Micro;
using TalroVia.Services;
using TalroVia.ViewModels;
using Xamarin.Forms;

namespace TalroVia.Views
{
    public partial class EcHomeHeader : ContentView
    {
        public EcHomeHeader()
        {
            // Loads the XAML-declared child elements.
            InitializeComponent();
        }
    }
}
