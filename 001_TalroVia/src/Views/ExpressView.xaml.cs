/*
 * Hosts a popup that passes entry text changes and barcode scan results to an ExpressViewModel
 * binding context. On Android, scanning pushes a ZXing camera page and hides the popup until that
 * page goes away. On other platforms it awaits the IDevice dependency service's AVCapture scan and
 * hands over the result.
 */
using System;

using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using TalroVia.ViewModels;
using TalroVia.Services;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace TalroVia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpressView : PopupPage
    {
        public ExpressView()
        {
            InitializeComponent();
        }

        void Entry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The cast gives null when the binding context is unset or of another type, so text
            // changes are then ignored.
            var vm = (this.BindingContext as ExpressViewModel);
            if (vm != null)
            {
                vm.TextChangedHandler(e.NewTextValue);
            }
        }

        async void btnScan_Click(object sender, System.EventArgs e)
        {
            var vm = (this.BindingContext as ExpressViewModel);
            if (Device.OS == TargetPlatform.Android)
            {
                var scanPage = new ZXingScannerPage();
                scanPage.DefaultOverlayTopText = "请将条形码对准方框内";
                scanPage.DefaultOverlayBottomText = "自动扫描";
                scanPage.OnScanResult += (result) =>
                {
                    // Scanning stops at the first result so later frames raise no further
                    // callbacks before the page is popped.
                    scanPage.IsScanning = false;
                    // The result callback may run off the UI thread, so navigation and visibility
                    // changes are marshalled to the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.Navigation.PopAsync();
                        if (vm != null)
                        {
                            vm.HandleScanResult(result);
                        }
                        this.IsVisible = true;
                    });
                };
                // The popup is hidden before pushing the camera page and shown again when that page
                // goes, with or without a scan result, so it stays off screen while scanning.
                scanPage.Disappearing += (s, a) => this.IsVisible = true;
                this.IsVisible = false;
                await this.Navigation.PushAsync(scanPage);
            }
            else
            {
                var result = await DependencyService.Get<IDevice>().ScanBarcodeWithAVCapture();
                if (vm != null)
                {
                    vm.HandleScanResult(result);
                }
            }
        }
    }
}
