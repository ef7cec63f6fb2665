/*
 * Backs a popup page whose constructor only loads its XAML-defined layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using TalroVia.ServiceRef;
using TalroVia.Service.Entity.RRDelivery;
using Caliburn.Micro;

namespace TalroVia.Views
{
    public partial class ReceiverView : PopupPage
    {
        public ReceiverView()
        {
            // Builds the controls declared in the XAML markup before the page can be shown.
            InitializeComponent();
        }
    }
}
