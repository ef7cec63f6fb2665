/*
 * Shows a web page inside the app, taking the page title from Model.Name and the address from
 * Model.Id. Activation and deactivation report page start and end to the data collection service
 * under one fixed page name.
 */
using System;
using TalroVia.Service.Entity;
using TalroVia.Services;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    /// <summary>
    /// In-app web page. Callers pass "Model" = BaseDto with Name = page title and Id = page address.
    /// </summary>
    [Regist(InstanceMode.PerRequest)]
    public class H5_CmsViewModel : BaseVM<BaseDto>
    {
        public override string Title => Model.Name;

        public string Url => Model.Id;

        public override BaseDto Model
        {
            get { return base.Model; }
            set
            {
                // Title and Url are computed from Model and have no setters of their own, so these
                // notices are the only way the view learns that a new page was set.
                base.Model = value;
                NotifyOfPropertyChange(() => Title);
                NotifyOfPropertyChange(() => Url);
            }
        }

        protected override void OnActivate()
        {
            DependencyService.Get<IDataCollect>().OnPageStart("H5_CmsView");
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("H5_CmsView");
            base.OnDeactivate(close);
        }
    }
}
