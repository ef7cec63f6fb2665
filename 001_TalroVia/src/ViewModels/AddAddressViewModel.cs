/*
 * Edits one saved address held in Model. Name and Code hold the contact and phone, Loc holds the
 * location, and Qty marks the default address. The shared region picker is opened under RegionFlag
 * 4, and its reply arrives as an AllRegSel message. OnActivate subscribes to that message and
 * OnRegionSelected writes the reply into Model.Loc. SaveCmd posts Model either to the add endpoint
 * or to the update endpoint with index, then refreshes pModel's list and navigates back.
 * SearchAddress matches free address text against the built-in region tree, one level at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppClient;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using Plugin.Toasts;
using TalroVia.Models;
using TalroVia.Service.Entity;
using TalroVia.Services;
using Xamarin.Forms;
using Region = TalroVia.Models.Region;

namespace TalroVia.ViewModels
{
    /// <summary>
    /// Adds a saved address, or edits the one at index in the list of pModel.
    /// </summary>
    [Regist(InstanceMode.PerRequest)]
    public class AddAddressViewModel : BaseVM<BaseDto>
    {
        /// <summary>
        /// The region picker's RegionFlag while it is opened from this page.
        /// </summary>
        const int RegionFlag = 4;

        /// <summary>
        /// Chooses the endpoint in SaveCmd: true adds a new item, false updates the item at index.
        /// </summary>
        public bool isAdd { get; set; }
        public ChoicedRegion SenderRegion { get; set; }
        /// <summary>
        /// Used only when isAdd is false, as the index query value of the update endpoint.
        /// </summary>
        public int index { get; set; }
        /// <summary>
        /// The list page that is refreshed after a successful save; when it is null, saving just
        /// navigates back.
        /// </summary>
        public MyAddressViewModel pModel { get; set; }

        /// <summary>
        /// Qty 1 marks the default address, as MyAddressViewModel reads it.
        /// </summary>
        public bool IsDefaultAddr
        {
            // Any Qty other than 1 reads as not default, so 0 and 2 both give false.
            get { return Model.Qty == 1; }
            set
            {
                Model.Qty = value ? 1 : 0;
                NotifyOfPropertyChange(() => IsDefaultAddr);
            }
        }

        public double BtnHeight => Const.ButtonDefaultHeight;

        public ICommand ShowChoiceRegionCmd { get; }
        public ICommand CheckAddressCmd { get; }
        public ICommand SaveCmd { get; }

        public AddAddressViewModel(INavigationService ns)
        {
            NS = ns;
            ShowChoiceRegionCmd = new Command(() =>
            {
                // The picker is one shared instance, so the flag must be set before it opens;
                // OnRegionSelected drops replies sent under any other flag.
                App.CurApp.RegionFlag = RegionFlag;
                var regionVM = IoC.Get<ChoiceRegionViewModel>();
                // Before any region has been picked, fixed names preselect the picker. Update
                // matches them by prefix, so a short name also finds the full one.
                regionVM.Update(SenderRegion ?? new ChoicedRegion() { ProvinceName = "湖南", CityName = "常德", CountyName = "汉寿县" });
                PopupHelper.PopupAsync(regionVM);
            });
            CheckAddressCmd = new Command(o =>
            {
                // Only a bool parameter changes the flag; any other value is ignored.
                if (o is bool)
                    IsDefaultAddr = (bool)o;
            });
            SaveCmd = new Command(async () =>
            {
                // Contact, phone and address text are required; a missing region is not checked,
                // since Loc.Addr alone passes.
                if (string.IsNullOrWhiteSpace(Model.Name) || string.IsNullOrWhiteSpace(Model.Code) || Model.Loc == null || string.IsNullOrWhiteSpace(Model.Loc.Addr))
                {
                    await UIHelper.ShowToast(Application.Current.MainPage, "请填写姓名、电话和地址", "缺少输入数据", ToastNotificationType.Warning);
                    return;
                }
                // Both the success path and the catch fall through to the reset below, so the busy
                // state always ends; an early return skips it only before it is set.
                IsBusy = true;
                try
                {
                    var url = isAdd ? "api/Account/AddAddressItem" : $"api/Account/UpdateAddressItem?index={index}";
                    // Do returns a pair whose first item is the error text, so an empty Item1
                    // means success.
                    var tok = await new LbsApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<string>(url, false, Model);
                    if (string.IsNullOrEmpty(tok.Item1))
                    {
                        // This toast is not awaited, so navigation back is not held up by it.
                        UIHelper.ShowToast("", "操作成功", ToastNotificationType.Success);
                        pModel?.RefreshCmd.Execute(null);
                        await NS.GoBackAsync();
                    }
                    else
                    {
                        await UIHelper.ShowToast(Application.Current.MainPage, tok.Item1, "操作失败", ToastNotificationType.Error);
                    }
                }
                catch (Exception ex)
                {
                    await UIHelper.ShowToast(Application.Current.MainPage, ex.GetAllMsg(), "操作失败", ToastNotificationType.Error);
                }
                IsBusy = false;
            });
        }

        /// <summary>
        /// Finds the province, city and county named in an address text, e.g. "湖南省常德市汉寿县…",
        /// in the built-in region list. Levels that cannot be found stay empty; null when none is.
        /// </summary>
        public async Task<ChoicedRegion> SearchAddress(string addr)
        {
            if (string.IsNullOrEmpty(addr))
                return null;
            var all = await Region.GetAll().ConfigureAwait(false);
            // Each level is searched only under the level found above it. If the text lacks the
            // province name, city and county stay null even when the text names them, because
            // FindIn returns null for a null list.
            var province = FindIn(all, addr);
            var city = FindIn(province?.Children, addr);
            var county = FindIn(city?.Children, addr);
            // The deepest match found supplies the coordinates; the city, or the deepest match
            // when there is no city, fills Region2.
            var deepest = county ?? city ?? province;
            if (deepest == null)
                return null;
            return new ChoicedRegion()
            {
                ProvinceName = province?.AreaName,
                CityName = city?.AreaName,
                CountyName = county?.AreaName,
                FullName = addr,
                Region = ChoiceRegionViewModel.ToChoiced(deepest),
                Region2 = ChoiceRegionViewModel.ToChoiced(city ?? deepest),
            };
        }

        static Region FindIn(IEnumerable<Region> list, string addr)
        {
            // Empty names are skipped because Contains("") is true for any text and would match
            // the first region. Otherwise the first region whose name appears anywhere in the text
            // wins.
            return list?.FirstOrDefault(r => !string.IsNullOrEmpty(r.AreaName) && addr.Contains(r.AreaName));
        }

        void OnRegionSelected(ChoiceRegionViewModel s, ChoicedRegion p)
        {
            // Replies to a picker opened by another page carry a different flag and are ignored.
            if (App.CurApp.RegionFlag != RegionFlag)
                return;
            SenderRegion = p;
            // The existing Loc is reused, so its fields not set below survive; a new one is
            // created only when Loc is null.
            var loc = Model.Loc ?? new LbsPostion();
            loc.Province = p.ProvinceName;
            loc.City = p.CityName;
            loc.District = p.CountyName;
            // The picker's full name replaces any typed address line.
            loc.Addr = p.FullName;
            // A region without coordinates keeps the previous longitude and latitude.
            loc.Longitude = p.Region.Lng ?? loc.Longitude;
            loc.Latitude = p.Region.Lat ?? loc.Latitude;
            Model.Loc = loc;
            // BaseDto raises no change events, so the address entry is refreshed through Model.
            NotifyOfPropertyChange(() => Model);
        }

        protected override void OnActivate()
        {
            // Unsubscribing first means a repeated activation leaves one handler, not two.
            MessagingCenter.Unsubscribe<ChoiceRegionViewModel, ChoicedRegion>(this, ChoiceRegionViewModel.AllRegSel_MESSAGE_KEY);
            MessagingCenter.Subscribe<ChoiceRegionViewModel, ChoicedRegion>(this, ChoiceRegionViewModel.AllRegSel_MESSAGE_KEY, OnRegionSelected);
            DependencyService.Get<IDataCollect>().OnPageStart("AddAddressView");
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            // Only a close drops the subscription; a deactivation that is not a close keeps it, so
            // later replies still arrive.
            if (close)
                MessagingCenter.Unsubscribe<ChoiceRegionViewModel, ChoicedRegion>(this, ChoiceRegionViewModel.AllRegSel_MESSAGE_KEY);
            DependencyService.Get<IDataCollect>().OnPageEnd("AddAddressView");
            base.OnDeactivate(close);
        }
    }
}
