/*
 * Xamarin.Forms page whose constructor only loads its XAML-defined layout.
 */
using Caliburn.Micro;
using Xamarin.Forms;

namespace TalroVia.Views
{
    public partial class TraceView : ContentPage
    {
        public TraceView()
        {
            // Named XAML elements stay null until this call creates them.
            InitializeComponent();
        }
    }
}
