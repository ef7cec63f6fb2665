/*
 * Runs a store search page: keywords arrive through SearchCmd or TextChangedHandler, result pages
 * come from api/sku/Search through GetDatas, and picking a result navigates away. Setting
 * SearchKeyWords clears SelectedItem. Setting SelectedItem to a non-null value goes at once to
 * GoodsViewModel when the item is Checked, or to ShopViewModel otherwise. Activating the page
 * again while keywords are set reloads the list after a short delay. When GetDatas gets an error,
 * the stored login token is removed and a temporary token is fetched.
 */
using AppClient;
using TalroVia.Service.Entity;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using TalroVia.Services;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.Singleton)]
    public class SearchSuggestViewModel : ListBase<EcDto>
    {
        public override string Title => "商城搜索";

        private Guid _searchSequenceKey = Guid.Empty;
        private string _searchKeyWords;

        public string SearchKeyWords
        {
            get { return _searchKeyWords; }
            set
            {
                // Only a real change notifies; clearing SelectedItem here does not navigate,
                // because its setter acts only on non-null values.
                if (_searchKeyWords != value)
                {
                    _searchKeyWords = value;
                    this.NotifyOfPropertyChange(() => SearchKeyWords);
                    SelectedItem = null;
                }
            }
        }
        private EcDto _selectedItem;
        public EcDto SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Picking the same item again does nothing; a null value is stored without a
                // change notification.
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    if (_selectedItem != null)
                    {
                        NotifyOfPropertyChange(() => SelectedItem);
                        // SearchCommandHandler is async void, so navigation starts without being
                        // awaited.
                        SearchCommandHandler();
                    }
                }
            }
        }
        
        public ICommand SearchCmd { get; }

        public SearchSuggestViewModel(SimpleContainer container, INavigationService ns)
        {
            this.NS = ns;
            this.container = container;
            // A null or empty parameter is ignored; any other value, through its ToString, becomes
            // the keywords and the list is reloaded with LoadData(true).
            SearchCmd = new Command(async o =>
            {
                if(o == null || string.IsNullOrEmpty(o.ToString()))
                {
                    return;
                }
                SearchKeyWords  = o.ToString();
                await LoadData(true);
            });
        }

        /// <summary>
        /// Page start is reported before base activation; with no keywords set, nothing is
        /// reloaded.
        /// </summary>
        protected async override void OnActivate()
        {
            DependencyService.Get<IDataCollect>().OnPageStart("SearchSuggestView");
            base.OnActivate();
            if (!string.IsNullOrEmpty(SearchKeyWords))
            {
                // The reload waits half a second after activation and then runs on the
                // activating call's thread, which also awaits it.
                await Task.Delay(500).ContinueWith(async t =>
                {
                    await LoadData(true);
                }, TaskScheduler.FromCurrentSynchronizationContext()).Unwrap();
            }
        }

        /// <summary>
        /// newKeyWord is only tested for emptiness; the refresh that follows queries with the
        /// current SearchKeyWords, not with this text.
        /// </summary>
        public void TextChangedHandler(string newKeyWord)
        {
            if (string.IsNullOrEmpty(newKeyWord))
            {
                return;
            }
            // Each non-empty text change gets a fresh Guid here.
            _searchSequenceKey = Guid.NewGuid();
            RefreshCmd.Execute(null);
        }

        /// <summary>
        /// The client is built from App.CurApp settings, and the resUrl argument is replaced by the
        /// search query below.
        /// </summary>
        protected override async Task<Tuple<bool, System.Collections.Generic.IEnumerable<EcDto>>> GetDatas(int page, string resUrl = "api/{0}/{1}", string baseUrl = null,
            string token = null)
        {
            // The login token is used when set; otherwise the temporary token is used.
            var client = new LbsApiBase(App.CurApp.baseUrl, string.IsNullOrEmpty(App.CurApp.Token) ? App.CurApp.TempToken : App.CurApp.Token)
            {
                Page = page
            };
            // The keywords are URI-escaped into the query string; results are ordered by SaleAll,
            // descending.
            resUrl = string.Format("api/sku/Search?page={0}&tag=1&keyStr={1}&sort=SaleAll&isDescending=true",
                page, Uri.EscapeDataString(SearchKeyWords ?? ""));
            // Item1 is an error string that is empty on success, and Item2 holds the results.
            var tok = await client.Do<System.Collections.Generic.IEnumerable<EcDto>>(resUrl);
            // A non-empty Item1 is taken to mean the token was rejected: the stored token is
            // dropped, a temporary one is fetched, and the list is refreshed again once; an error
            // without a login token is returned.
            if (!string.IsNullOrEmpty(tok.Item1)) //---token 不正確
            {
                var hadToken = !string.IsNullOrEmpty(App.CurApp.Token);
                PropertiesHelper.Remove(App.CurApp, "access_token");
                App.CurApp.Token = null;
                await App.CurApp.GetTempToken();
                if (hadToken) RefreshCmd.Execute(null);
            }

            // Item1 of the result is true only when no error came back; Item2 is passed on either
            // way.
            return new Tuple<bool, System.Collections.Generic.IEnumerable<EcDto>>(string.IsNullOrEmpty(tok.Item1), tok.Item2);
        }

        /// <summary>
        /// Example: a Checked item opens GoodsViewModel with the item as Model; an unchecked one is
        /// marked IsShop and opens ShopViewModel.
        /// </summary>
        async void SearchCommandHandler()
        {
            if (SelectedItem != null)
            {
                if (SelectedItem.Checked)
                {
                    IoC.Get<INavigationService>()
                        .For<GoodsViewModel>()
                        .WithParam(g => g.Model, SelectedItem)
                        .Navigate();
                }
                else
                {
                    // IsShop makes ShopViewModel.GetDatas use the item's Title as ShopName instead
                    // of its Code.
                    SelectedItem.IsShop = true;
                    IoC.Get<INavigationService>()
                        .For<ShopViewModel>()
                        .WithParam(s => s.ShopOrGoods, SelectedItem)
                        .Navigate();
                }
            }
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("SearchSuggestView");
            base.OnDeactivate(close);
        }
    }
}
