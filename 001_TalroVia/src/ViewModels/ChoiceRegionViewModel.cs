using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TalroVia.Models;
using TalroVia.Services;
using Xamarin.Forms;
using Region = TalroVia.Models.Region;

namespace TalroVia.ViewModels
{
    /// <summary>
    /// Cascading region picker shared by every page (one instance). Page one picks province, city
    /// and county; page two picks town and village plus a detail line. The page that opens it sets
    /// App.CurApp.RegionFlag and keeps only the AllRegSel messages sent under its own flag.
    /// </summary>
    [Regist(InstanceMode.Singleton)]
    public class ChoiceRegionViewModel : PopupPageBaseVM
    {
        public static string AllRegSel_MESSAGE_KEY = "ALLREGSEL";

        public IEnumerable<Region> Datas { get; private set; }

        Region _province, _city, _county, _town, _village;

        /// <summary>
        /// Each level keeps its child only when the child belongs to it, otherwise it takes its
        /// first child, so the chain is always consistent.
        /// </summary>
        public Region Province
        {
            get { return _province; }
            set
            {
                _province = value;
                NotifyOfPropertyChange(() => Province);
                City = Child(value, City);
            }
        }

        public Region City
        {
            get { return _city; }
            set
            {
                _city = value;
                NotifyOfPropertyChange(() => City);
                County = Child(value, County);
            }
        }

        public Region County
        {
            get { return _county; }
            set
            {
                _county = value;
                NotifyOfPropertyChange(() => County);
                NotifyOfPropertyChange(() => VillageDatas);
                NotifyOfPropertyChange(() => IsCanSelectDetail);
                // Towns are chosen only on page two, so a new county starts without one.
                if (_town != null && (value?.Children == null || !value.Children.Contains(_town)))
                    Town = null;
            }
        }

        public Region Town
        {
            get { return _town; }
            set
            {
                _town = value;
                NotifyOfPropertyChange(() => Town);
                Village = value == null ? null : Child(value, Village);
            }
        }

        public Region Village
        {
            get { return _village; }
            set
            {
                _village = value;
                NotifyOfPropertyChange(() => Village);
            }
        }

        /// <summary>
        /// The towns of the chosen county.
        /// </summary>
        public IEnumerable<Region> VillageDatas => County?.Children;

        public string DetailAddress { get; set; }

        bool showTwo;
        public bool IsShowOne => !showTwo;
        public bool IsShowTwo => showTwo;
        public bool IsCanSelectDetail => !showTwo && VillageDatas != null && VillageDatas.Any();

        /// <summary>
        /// Page one: three pickers and a narrow "》" column; page two: a narrow "《" column and two
        /// pickers.
        /// </summary>
        public GridLength c1Width => showTwo ? new GridLength(40) : GridLength.Star;
        public GridLength c2Width => GridLength.Star;
        public GridLength c3Width => GridLength.Star;
        public GridLength c4Width => showTwo ? new GridLength(0) : new GridLength(40);

        public ICommand ChangeDetailCmd { get; }

        ChoicedRegion pending;

        public ChoiceRegionViewModel()
        {
            ChangeDetailCmd = new Command(() => ShowPage(!showTwo));
            LoadDatas();
        }

        async void LoadDatas()
        {
            Datas = await Region.GetAll();
            NotifyOfPropertyChange(() => Datas);
            if (pending != null)
                Update(pending);
        }

        /// <summary>
        /// Preselects the levels by name; a name may be short ("湖南" for "湖南省"). Until the region
        /// list has loaded the request is kept and applied afterwards.
        /// </summary>
        public void Update(ChoicedRegion r)
        {
            if (Datas == null)
            {
                pending = r;
                return;
            }
            pending = null;
            Province = Find(Datas, r?.ProvinceName);
            City = Find(Province?.Children, r?.CityName);
            County = Find(City?.Children, r?.CountyName);
            Town = null;
            DetailAddress = null;
            NotifyOfPropertyChange(() => DetailAddress);
            ShowPage(false);
        }

        void ShowPage(bool two)
        {
            showTwo = two;
            if (showTwo && Town == null)
                Town = VillageDatas?.FirstOrDefault();
            NotifyOfPropertyChange(() => IsShowOne);
            NotifyOfPropertyChange(() => IsShowTwo);
            NotifyOfPropertyChange(() => IsCanSelectDetail);
            NotifyOfPropertyChange(() => c1Width);
            NotifyOfPropertyChange(() => c4Width);
        }

        /// <summary>
        /// Sends the deepest level chosen. It only reads the selection, so running it a second time
        /// (OK and then the page's Disappearing) sends the same region again.
        /// </summary>
        public override Task OkCb()
        {
            var deepest = (showTwo ? Village ?? Town : null) ?? County ?? City ?? Province;
            if (deepest == null)
                return Task.FromResult(0);
            var levels = new[] { Province, City, County, showTwo ? Town : null, showTwo ? Village : null };
            var r = new ChoicedRegion()
            {
                ProvinceName = Province?.AreaName,
                CityName = City?.AreaName,
                CountyName = County?.AreaName,
                FullName = string.Concat(levels.Where(l => l != null).Select(l => l.AreaName)) + DetailAddress,
                Region = ToChoiced(deepest),
                Region2 = ToChoiced(City ?? deepest),
            };
            MessagingCenter.Send(this, AllRegSel_MESSAGE_KEY, r);
            return Task.FromResult(0);
        }

        static Region Find(IEnumerable<Region> list, string name)
        {
            if (list == null)
                return null;
            return list.FirstOrDefault(x => !string.IsNullOrEmpty(name) && x.AreaName != null && x.AreaName.StartsWith(name)) ?? list.FirstOrDefault();
        }

        static Region Child(Region parent, Region current)
        {
            var children = parent?.Children;
            if (children == null)
                return null;
            return current != null && children.Contains(current) ? current : children.FirstOrDefault();
        }

        /// <summary>
        /// The picked level as ChoicedRegion carries it (name and coordinates).
        /// </summary>
        public static ChoicedRegion.RegionItem ToChoiced(Region r)
        {
            return new ChoicedRegion.RegionItem() { AreaName = r.AreaName, Lng = (double)r.Lng, Lat = (double)r.Lat };
        }

        protected override void OnActivate()
        {
            DependencyService.Get<IDataCollect>().OnPageStart("ChoiceRegionView");
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            DependencyService.Get<IDataCollect>().OnPageEnd("ChoiceRegionView");
            base.OnDeactivate(close);
        }
    }
}
