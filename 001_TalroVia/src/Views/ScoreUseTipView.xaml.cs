/*
 * Popup page whose constructor only builds the layout declared in its paired XAML.
 */
using TalroVia.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Caliburn.Micro;
using Xamarin.Forms;

namespace TalroVia.Views{
    public partial class ScoreUseTipView : PopupPage{
        public ScoreUseTipView() {
            // Must run before any named XAML element is accessed.
            InitializeComponent();
        }
    }
}
