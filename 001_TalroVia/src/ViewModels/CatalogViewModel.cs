using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AsNum.XFControls;
using System.Collections.Generic;
using System.Windows.Input;
using AsNum.XFControls.InternalRes;
using TalroVia.Models;
using System.Windows.Input;
using TalroVia.Services;
using TalroVia.Views;
using Xamarin.Forms;
using AsNum.XFControls.MVVM;

namespace TalroVia.ViewModels
{
	/// <summary>
	/// 商品类别
	/// </summary>
	[Regist(InstanceMode.Singleton)]
	public class CatalogViewModel : NLevelViewModel<GoodsCategoryTreeNode>
	{
		public override string Title => "分类";

		/// <summary>
		/// Up to three ids from Model are joined with slashes, and Trim('/') removes the separators
		/// left by a missing id: a null PID with ID "12" joins to "/12" and returns "12".
		/// </summary>
		public string Selected
		{
			get
			{
				if (Model == null) return "";
				// Without a grandparent id, the path holds only the parent and node ids.
				if (Model.Parent == null || string.IsNullOrEmpty(Model.Parent.PId))
				{
					return string.Join("/", Model.PID, Model.ID).Trim('/');
				}
				else
				{
					return string.Join("/", Model.Parent.PId, Model.PID, Model.ID).Trim('/');
				}
			}
		}

		public override bool CanShow2
		{
			get
			{
				// The second column shows only when it is enabled and the chosen first-level node
				// has children.
				return Show2Category && Cat1 != null && Cat1.Subs.Count() > 0;
			}
		}

		public override bool CanShow3
		{
			get
			{
				// The third column stays visible until a second-level node is chosen, then only if
				// that node has children.
				return (Cat2 == null || Cat2.Subs.Count() > 0) && Show3Category;
			}
		}

		/// <summary>
		/// Shared by the Cat2 and Cat3 setters so that a nested set of either property while
		/// GoOkCmd runs does not run the command again.
		/// </summary>
		bool isExccuting = false;
		public override GoodsCategoryTreeNode Cat2
		{
			set
			{
				// The base value is stored before the command runs so that the command sees the
				// new selection. A null value is stored without running it.
				base.Cat2 = value;
				if (value != null && !isExccuting)
				{
					isExccuting = true;
					GoOkCmd.Execute(this);
					isExccuting = false;
				}
			}
		}

		public override GoodsCategoryTreeNode Cat3
		{
			set
			{
				base.Cat3 = value;
				if (value != null && !isExccuting)
				{
					isExccuting = true;
					GoOkCmd.Execute(this);
					isExccuting = false;
				}
			}
		}

		public IEnumerable<GoodsCategoryTreeNode> Catalogs { get; private set; }

		public ICommand ItemTapedCmd { get; }

		public CatalogViewModel()
		{
            // The delayed start keeps loading off the constructor; the continuation returns a Task
            // that nobody awaits, so LoadCats shows its own failure.
            Task.Delay(300).ContinueWith(async t => await LoadCats());
		}

		public CatalogViewModel(int level, string channel = "all")
		{
            Task.Delay(100).ContinueWith(async t => await LoadCats(level, channel));
		}

		/// <summary>
		/// The tree is fetched only while Catalogs is null, so later calls reuse and re-filter the
		/// held sequence.
		/// </summary>
		async Task LoadCats(int level = 3, string channel = "all")
		{
            IsBusy = true;
            try
            {
                if (Catalogs == null) Catalogs = await App.CurApp.GetCatalogsTree(level);
                if (channel != "all")
                {
                    // Keeps only the top-level node whose ID equals the channel.
                    Catalogs = Catalogs.Where(o => o.ID == channel);
                }
                NotifyOfPropertyChange(() => Catalogs);
            }
            catch (Exception ex)
            {
                UIHelper.ShowToast(ex.GetAllMsg(), "出错啦:)", Plugin.Toasts.ToastNotificationType.Error);
            }
            // Runs after the catch as well, so a failed load still clears the busy flag.
            IsBusy = false;
		}

        /// <summary>
        /// With levelN 2, curObj3 is a third-level node: Parent.PId names its first-level node and
        /// PID its second-level node. Otherwise PID names the first-level node.
        /// </summary>
        public override void ChangedCurParent(GoodsCategoryTreeNode curObj3, int levelN = 2)
        {
            if (curObj3 == null || Catalogs == null) return;
            if (levelN == 2)
            {
                // Cat1 is updated first because the Cat2 lookup searches Cat1.Subs.
                if (Cat1 == null || Cat1.ID != curObj3.Parent.PId)
                {
                    UpdateCat1(
                        Catalogs.FirstOrDefault(o => o.ID == curObj3.Parent.PId));
                }
                if (Cat2 == null || Cat2.ID != curObj3.PID)
                {
                    UpdateCat2(
                        Cat1.Subs.FirstOrDefault(o => o.ID == curObj3.PID));
                }
            }
            else
            {
                if (Cat1 == null || Cat1.ID != curObj3.PID)
                {
                    UpdateCat1(
                        Catalogs.FirstOrDefault(o => o.ID == curObj3.PID));
                }
            }
        }

        public override Tuple<string, string, string> GetIds(GoodsCategoryTreeNode obj)
        {
            string cat1Id = null, cat2Id = null, cat3Id = null;
            // A null or unselected node yields three null ids.
            if (obj != null && obj.IsSelected)
            {
                if (obj.Parent != null)
                {
                    cat1Id = obj.Parent.PId;
                }
                // A node whose Sub is "大类" supplies the first- and second-level ids, and one
                // marked "小类" supplies the second- and third-level ids.
                if (obj.Data.Sub == "大类")
                {
                    cat1Id = obj.PID;
                    cat2Id = obj.ID;
                }
                else if (obj.Data.Sub == "小类")
                {
                    cat2Id = obj.PID;
                    cat3Id = obj.ID;
                }
            }
            return Tuple.Create(cat1Id, cat2Id, cat3Id);
        }

		protected override void OnActivate()
		{
			// Page start and end are reported under the same name, so the two calls pair up.
			Xamarin.Forms.DependencyService.Get<IDataCollect>().OnPageStart("CatalogView");
			base.OnActivate();
		}

		protected override void OnDeactivate(bool close)
		{
			Xamarin.Forms.DependencyService.Get<IDataCollect>().OnPageEnd("CatalogView");
			base.OnDeactivate(close);
		}
	}
}
