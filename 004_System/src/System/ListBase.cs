using AsNum.XFControls;
using Caliburn.Micro;
using Plugin.Toasts;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace System
{
    /// <summary>
    /// A paged list. A reload fetches page 0 and replaces Datas; each load-more fetches NextPage and
    /// appends. A page shorter than PageSize means there is no more. As a tab, selecting it
    /// activates it and loads the first page when the list is empty.
    /// </summary>
    public class ListBase<T> : BaseVM<T>, ISelectable where T : new()
    {
        public virtual ObservableCollection<T> Datas { get; protected set; } = new ObservableCollection<T>();

        public virtual int PageSize { get; set; } = 10;

        /// <summary>
        /// The 0-based page the next load-more asks for.
        /// </summary>
        public virtual int NextPage { get; protected set; }

        public virtual bool InLoading { get; protected set; }

        public virtual bool IsHadMore { get; protected set; } = true;

        public virtual ICommand RefreshCmd { get; protected set; }

        public virtual ICommand LoadMoreCmd { get; protected set; }

        bool _IsSelected;
        public virtual bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        public virtual ICommand SelectedCommand { get; set; }

        public virtual ICommand UnSelectedCommand { get; set; }

        public ListBase()
        {
            RefreshCmd = new Command(async () => await LoadData(true));
            LoadMoreCmd = new Command(async () =>
            {
                if (!InLoading && IsHadMore)
                    await LoadData(false);
            });
            SelectedCommand = new Command(async () =>
            {
                await ScreenExtensions.TryActivateAsync(this);
                if (Datas.Count == 0)
                    await LoadData(true);
            });
            UnSelectedCommand = new Command(async () => await ScreenExtensions.TryDeactivateAsync(this, false));
        }

        /// <summary>
        /// Fetches one page; true when it succeeded. Subclasses supply the request.
        /// </summary>
        protected virtual Task<Tuple<bool, IEnumerable<T>>> GetDatas(int page, string resUrl = "api/{0}/{1}", string baseUrl = null, string token = null)
        {
            return Task.FromResult(Tuple.Create(true, (IEnumerable<T>)new T[0]));
        }

        /// <summary>
        /// reload: from page 0, replacing Datas (IsBusy shows the refresh); else the next page,
        /// appended. A failed page stops load-more; an exception becomes a toast.
        /// </summary>
        public virtual async Task LoadData(bool reload)
        {
            var page = reload ? 0 : NextPage;
            InLoading = true;
            if (reload)
                IsBusy = true;
            try
            {
                var result = await GetDatas(page);
                var items = new List<T>(result.Item2 ?? new T[0]);
                if (reload)
                {
                    Datas = new ObservableCollection<T>(items);
                    NotifyOfPropertyChange(() => Datas);
                }
                else
                {
                    foreach (var item in items)
                        Datas.Add(item);
                }
                if (result.Item1)
                    NextPage = page + 1;
                IsHadMore = result.Item1 && items.Count >= PageSize;
            }
            catch (Exception e)
            {
                UIHelper.ShowToast(e.GetAllMsg(), "出错啦,请稍后重试", ToastNotificationType.Error);
            }
            finally
            {
                InLoading = false;
                if (reload)
                    IsBusy = false;
            }
        }
    }
}
