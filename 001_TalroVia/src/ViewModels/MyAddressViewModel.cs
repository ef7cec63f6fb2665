/*
 * Lists the user's saved addresses and handles adding, editing, deleting and choosing one.
 * GetDatas fetches the list from the account API and mirrors it into Datas2 as BaseDtoEx wrappers,
 * which carry the default-address flag. Adding and editing navigate to AddAddressViewModel with
 * parameters. Deleting calls the server by index and then re-runs RefreshCmd, and selecting
 * broadcasts the chosen address through AppMessagingCenter. The instance is registered as a
 * singleton, so it and its lists persist between visits, and every activation triggers a refresh.
 */
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using TalroVia.Service.Entity;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Linq.Expressions;
using AppClient;
using Xamarin.Forms;
using AsNum.XFControls;
using AsNum.XFControls.Services;
using TalroVia.Services;
using TalroVia.Models;
using TalroVia.Utils;
namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.Singleton)]
    public class MyAddressViewModel : ListBase<BaseDto>
    {

        public override string Title
        {
            get
            {
                return "我的常用地址";
            }
        }
        /// <summary>
        /// Wrapped copy of the last successfully loaded list; the 10-address limit and EditAddress
        /// work on this collection.
        /// </summary>
        private ObservableCollection<BaseDtoEx> _Datas2 = new ObservableCollection<BaseDtoEx>();
        public ObservableCollection<BaseDtoEx> Datas2
        {
            get
            {
                return _Datas2;
            }
            set
            {
                _Datas2 = value;
            }
        }
        public ICommand AddAddrCmd { get; }
        public ICommand EditAddress { get; }
        public ICommand DeleteAddress { get; }

        public ICommand SelectAddressCmd { get; }
        public ICommand DefaultAddrCmd { get; }
        public double BtnHeight
        {
            get
            {
                return Const.ButtonDefaultHeight;
            }
        }
        #region constructor

        public MyAddressViewModel(SimpleContainer container, INavigationService ns) : base()
        {
            //新增常用地址
            AddAddrCmd = new Command(() =>
            {
                // The count comes from the last successful refresh, so with 10 entries loaded the
                // add page is not opened.
                if (Datas2.Count >= 10)
                    DependencyService.Get<IToast>().Show("操作失败,最多只能有10个常用地址");
                else
                {
                    // Without a current location the add page starts from an empty position;
                    // otherwise the region from InitCurPos prefills coordinates, province, city,
                    // district and full address.
                    if (App.CurApp.CurLoc == null)
                    {
                        // Qty 0 marks a new address as not default, since BaseDtoEx treats only
                        // Qty == 1 as default.
                        ns.For<AddAddressViewModel>()
                            .WithParam(p => p.Title, "新增地址")
                            .WithParam(p => p.isAdd, true)
                            .WithParam(p => p.Model, new BaseDto()
                            {
                                Name = "",
                                Code = "",
                                Loc = new LbsPostion(),
                                Qty = 0
                            })
                            .WithParam(p => p.SenderRegion, null)
                            .WithParam(p => p.IsDefaultAddr, false)
                            .Navigate();
                    }
                    else
                    {
                        // Region.Lng and Region.Lat are read through .Value, so the returned
                        // region must carry both coordinates.
                        var chosed = App.CurApp.InitCurPos();
                        ns.For<AddAddressViewModel>()
                           .WithParam(p => p.Title, "新增地址")
                           .WithParam(p => p.isAdd, true)
                           .WithParam(p => p.Model, new BaseDto()
                           {
                               Name = "",
                               Code = "",
                               Loc = new LbsPostion(chosed.Region.Lng.Value, chosed.Region.Lat.Value)
                               {
                                   Province = chosed.ProvinceName,
                                   City = chosed.CityName,
                                   District = chosed.CountyName,
                                   Addr = chosed.FullName
                               },
                               Qty = 0
                           })
                           .WithParam(p => p.SenderRegion, chosed)
                           .WithParam(p => p.IsDefaultAddr, false)
                           .Navigate();
                    }
                }
            });

            //编辑地址
            EditAddress = new Command((o) =>
            {
                var data = o as BaseDtoEx;
                // Entries are matched on name, code and street address together; if two entries
                // agree on all three, the first one is edited.
                var index = Datas2.FindIndex(m => m.Model.Name == data.Model.Name && m.Model.Code == data.Model.Code && m.Model.Loc.Addr == data.Model.Loc.Addr);
                //修改
                var model = Datas2[index];
                // SenderRegion is looked up synchronously on a separate AddAddressViewModel from
                // IoC, blocking until SearchAddress returns; index and pModel let the edit page
                // refer back to this list and position.
                ns.For<AddAddressViewModel>()
                    .WithParam(p => p.Title, "编辑地址")
                    .WithParam(p => p.isAdd, false)
                    .WithParam(p => p.SenderRegion, AsyncHelper.RunSync(() => IoC.Get<AddAddressViewModel>().SearchAddress(model.Model.Loc.Addr)))
                    .WithParam(p => p.Model, model.Model)
                    .WithParam(p => p.index, index)
                    .WithParam(p => p.pModel, this)
                    .WithParam(p => p.IsDefaultAddr, model.IsDefaultAddr)
                    .Navigate();
            });

            //删除该项地址
            DeleteAddress = new Command(async (o) =>
            {
                var data = o as BaseDtoEx;
                // The position is taken from Datas, not Datas2, and is sent to the server as the
                // index query parameter.
                var index = Datas.FindIndex(a => a.Code == data.Model.Code && a.Loc.Addr == data.Model.Loc.Addr && a.Name == data.Model.Name);
                //禁止删除默认地址
                if (data.IsDefaultAddr)
                {
                    DependencyService.Get<IToast>().Show("默认地址不能删除");
                    return;
                }
                var tu = await new LbsApiBase(App.CurApp.baseUrl, App.CurApp.Token).Do<string>($"api/Account/RemoveAddressItem?index={index}", true);
                // Success is judged by the raw response text ending in "true", ignoring case; a
                // null response counts as failure. On success the list is reloaded.
                if (tu.Item2?.ToLower().EndsWith("true") == true)
                {
                    DependencyService.Get<IToast>().Show($"操作成功");
                    RefreshCmd.Execute(null);
                }
                else
                    DependencyService.Get<IToast>().Show($"操作失败");


            });
            //选择该地址
            SelectAddressCmd = new Command((o) =>
            {
                var data = o as BaseDtoEx;
                // Publishes the underlying BaseDto, not the wrapper, as a search-address message.
                AppMessagingCenter.SharedInstance.SendSearchAddressMessage(this, data.Model);
            });

        }

        #endregion

        #region 业务方法
        protected override void OnActivate()
        {
            DependencyService.Get<IDataCollect>().OnPageStart("MyAddressView");
            base.OnActivate();
            // Reloads on every activation because the singleton keeps its previous lists.
            RefreshCmd.Execute(null);
        }
        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("MyAddressView");
            base.OnDeactivate(close);
        }
        /// <summary>
        /// The resUrl, baseUrl and token parameters are ignored; the request always goes to
        /// api/Account/GetAddressItems with the app's base URL and token, and only the page varies.
        /// </summary>
        protected async override Task<Tuple<bool, System.Collections.Generic.IEnumerable<BaseDto>>> GetDatas(int page, string resUrl = "api/{0}/{1}", string baseUrl = null, string token = null)
        {
            var e = await new LbsApiBase(App.CurApp.baseUrl, App.CurApp.Token)
            {
                Page = page
            }.Do<System.Collections.Generic.IEnumerable<BaseDto>>("api/Account/GetAddressItems", true);
            // Datas2 is rebuilt only when no error message comes back; on failure it keeps its
            // previous entries and false is returned.
            if (string.IsNullOrEmpty(e.Item1))
            {
                Datas2.Clear();
                foreach (var item in e.Item2.ToList())
                {
                    Datas2.Add(new BaseDtoEx(item));
                }
            }
            return new Tuple<bool, System.Collections.Generic.IEnumerable<BaseDto>>(string.IsNullOrEmpty(e.Item1), e.Item2);
        }
        #endregion
    }

    /// <summary>
    /// Display wrapper around one address; the default flag is recomputed from Model.Qty on each
    /// read, so it follows changes to the wrapped model.
    /// </summary>
    public class BaseDtoEx
    {
        public BaseDtoEx(BaseDto model)
        {
            Model = model;
        }

        public BaseDto Model { get; set; }
        public bool IsDefaultAddr
        {
            get
            {
                return Model.Qty == 1;
            }
        }
        public string DefaultAddrMsg
        {
            get
            {
                if (!IsDefaultAddr)
                    return "";
                else
                    return $"默认地址";
            }
        }
        /// <summary>
        /// Returns the image name "checked" for the default address and an empty string otherwise,
        /// the same rule DefaultAddrMsg follows.
        /// </summary>
        public string ImageSource
        {
            get
            {
                return IsDefaultAddr ? "checked" : "";
            }
        }
    }
}
