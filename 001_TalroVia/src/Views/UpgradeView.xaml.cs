/*
 * Popup page that starts an upgrade when it is shown: the constructor loads the XAML and
 * subscribes to Appearing, and the handler passes the work to an UpgradeViewModel binding context.
 */
namespace TalroVia.Views
{
  using System;
  using System.Xml.Serialization;

  using Rg.Plugins.Popup.Pages;
  using TalroVia.Common;
  using TalroVia.Service;
  using TalroVia.Service.Model;
  using TalroVia.ViewModels;

  using Toasts.Forms.Plugin.Abstractions;

  using Xamarin.Forms;
  using Xamarin.Forms.Xaml;

  using XForms.Core;

  using Mvx = Xamarin.Forms.MessagingCenter;


  /// <summary>
  /// 应用程序升级页面
  /// </summary>
  public partial class UpgradeView : PopupPage
  {
    /// <summary>
    /// 初始化 <see cref="UpgradeView"/> 类的新实例。
    /// </summary>
    public UpgradeView()
    {
      this.InitializeComponent();

      // Appearing can fire each time the popup is shown, so GoUpgrade may run more than once.
      this.Appearing += this.UpgradeView_Appearing;
    }

    /// <summary>
    /// 页面显示时触发升级操作
    /// </summary>
    /// <param name="sender">传入参数</param>
    /// <param name="e">传入参数</param>
    private void UpgradeView_Appearing(object sender, EventArgs e)
    {
      var vm = this.BindingContext as UpgradeViewModel;
      // A missing binding context or one of another type makes the cast yield null, so nothing
      // runs.
      if (vm != null)
      {
        vm.GoUpgrade();
      }
    }
  }
}
