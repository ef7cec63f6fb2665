/*
 * Pairs a filter side panel view model with the detail list it filters.
 */
using Xamarin.Forms;

namespace System
{
	public class BaseVM_MasterDetail<T> : BaseVM<T> where T : new()
	{
		//侧拉状态
		public virtual BaseVM_Filter<T> MasterVM { get; set; }
		//主业务区域
		public virtual ListBase<T> DetailVM { get; set; }

	}
}
