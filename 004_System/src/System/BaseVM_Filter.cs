/*
 * Backs the filter panel of a master-detail screen: Init stores the parent, then GoCmd sets the
 * detail list's Model from GetFilter, refreshes the list and runs the parent's ShowFilterCmd.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace System
{
	public class BaseVM_Filter<T> : BaseVM<T> where T : new()
	{
		public virtual BaseVM_MasterDetail<T> ParentVM { get; set; }

		public override string Title => "搜索过滤";

		public virtual List<MvvmKeyItem> Types { get; set; } = new List<MvvmKeyItem>();

		public virtual MvvmKeyItem Type { get; set; }

		public virtual ICommand ResetCmd { get; set; }

		public BaseVM_Filter()
		{
			ResetCmd = new Command(() =>
			{
				if(ParentVM != null)
					ParentVM.ShowFilterCmd.Execute(null);
			});

			GoCmd = new Command(() =>
			{
				if(ParentVM != null && ParentVM.DetailVM != null)
				{
					// Model is assigned before RefreshCmd so the refresh reads the new filter.
					ParentVM.DetailVM.Model = GetFilter();
					ParentVM.DetailVM.RefreshCmd.Execute(null);
					ParentVM.ShowFilterCmd.Execute(null);
				}
				
			});
			
		}

		public virtual void Init(BaseVM_MasterDetail<T> p)
		{
			ParentVM = p;
		}

		public virtual T GetFilter()
		{
			// Subclasses must override this, because GoCmd calls it once a parent and detail list
			// are set.
			throw new Exception("子类没有实现条件结果生成功能");
		}

	}
}
