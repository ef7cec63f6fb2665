/*
 * Runs an in-app upgrade from a popup. The Go command calls GoUpgrade, which finds a progress bar
 * in this view model's view, hands it to the platform device service's install and waits for that
 * install to finish.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using AppClient;
using TalroVia.Service.Entity;
using TalroVia.Services;
namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.InstancePerRequest)]
    public class UpgradeViewModel : PopupPageBaseVM
    {
        public override string Title
        {
            get { return "在线升级"; }
        }

        public ICommand Go
        {
            get;
        }

        public UpgradeViewModel()
        {
            this.Go = new Command(async () =>
            {
                await GoUpgrade();
            });
        }

        public async Task GoUpgrade()
        {
            var device = DependencyService.Get<IDevice>();
            this.IsBusy = true;
            ProgressBar progressBar = null;
            // If no view is located, or the view has no element named "progressBar", null is
            // passed and the install runs without a progress display.
            var common = ViewLocator.LocateForModel(this, null, null);
            if (common != null)
            {
                progressBar = common.FindByName<ProgressBar>("progressBar");
            }
            try
            {
                // A failure of the install is shown, and IsBusy is always reset afterwards.
                await device.InstallApp(null, progressBar);
            }
            catch (Exception ex)
            {
                // The toast is not awaited, so IsBusy is cleared while it may still be showing.
                UIHelper.ShowToast(ex.GetAllMsg(), "出错啦:)", Plugin.Toasts.ToastNotificationType.Error);
            }

            this.IsBusy = false;
        }

        protected override void OnActivate()
        {
            DependencyService.Get<IDataCollect>().OnPageStart("UpgradeView");
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("UpgradeView");
            base.OnDeactivate(close);
        }
    }
}
