using AsNum.XFControls;
using Caliburn.Micro;
using Rg.Plugins.Popup.Services;
using TalroVia.Models;
using TalroVia.ViewModels;
using Xamarin.Forms;

namespace TalroVia.Views {
    public partial class CommitOrderView : ContentPage {
        /// <summary>
        /// Code-behind only builds the XAML; all state and commands come from the bound view model.
        /// </summary>
        public CommitOrderView() {
            InitializeComponent();
        }
    }
}
