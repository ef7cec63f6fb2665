/*
 * Xamarin.Forms view whose layout comes entirely from its paired XAML file.
 */
using AsNum.XFControls;
using AsNum.XFControls.Binders;
using AsNum.XFControls.Effects;
using Xamarin.Forms;


namespace TalroVia.Views
{
    public partial class EcHomeSearchBar :ContentView
    {
        public EcHomeSearchBar()
        {
            // Named XAML elements stay null until this call builds them.
            InitializeComponent();
        }
    }
}
