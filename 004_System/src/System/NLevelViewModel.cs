/*
 * Drives a cascading picker of up to three tree levels. Choosing a node at one level clears the
 * deeper levels, keeps IsSelected on only the current node of each level, and raises
 * SelectedChanged. Confirming publishes the deepest visible choice through Model and OnSelected.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace System
{
	/// <summary>
	/// 通用级联弹层
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class NLevelViewModel<T> : PopupPageBaseVM<T> where T : TreeNode, new()
	{
		IEnumerable<T> datas;
		public virtual IEnumerable<T> Datas
		{
			get { return datas; }
			set
			{
				datas = value;
				NotifyOfPropertyChange(() => Datas);
			}
		}

		public event Action<T> OnSelected = null;

		public override async Task OkCb()
		{
			//上层取最后的结果
			if(CanShow3 && Cat3 != null)
				Model = Cat3;
			else if(CanShow2 && Cat2 != null)
				Model = Cat2;
			else
				Model = Cat1;

			NotifyOfPropertyChange(() => Model);

			TriggerSelected();
		}

		protected virtual void TriggerSelected()
		{
			OnSelected?.Invoke(this.Model);
		}

		public event EventHandler SelectedChanged = null;

		T cat1;
		T cat2;
		T cat3;

		public virtual T Cat1
		{
			get { return cat1; }
			set
			{
				if(cat1 == value) return;
				// Clearing Cat2 cascades to Cat3, so each deeper setter that held a value raises
				// SelectedChanged before this one does, innermost first.
				UpdateCat1(value);

				//清空后两级
				Cat2 = null;

				SelectedChanged?.Invoke(this, new EventArgs());
			}
		}

		protected virtual void UpdateCat1(T value)
		{
			if(cat1 != null) cat1.IsSelected = false;

			cat1 = value;
			if(value != null) value.IsSelected = true;

			NotifyOfPropertyChange(() => Cat1);
			// CanShow2 only mirrors Show2Category, but it is announced again so bindings re-read
			// it after a first-level change.
			NotifyOfPropertyChange(() => CanShow2);
		}

		protected virtual void UpdateCat2(T value)
		{
			if(cat2 != null) cat2.IsSelected = false;

			cat2 = value;
			if(value != null) value.IsSelected = true;

			NotifyOfPropertyChange(() => Cat2);
			NotifyOfPropertyChange(() => CanShow3);
		}

		public virtual T Cat2
		{
			get { return cat2; }
			set
			{
				if(cat2 == value) return;

				UpdateCat2(value);

				//清空后一级
				Cat3 = null;

				ChangedCurParent(value, 1);

				SelectedChanged?.Invoke(this, new EventArgs());
			}
		}

		public virtual T Cat3
		{
			get { return cat3; }
			set
			{
				if(cat3 == value) return;

				if(cat3 != null) cat3.IsSelected = false;
				cat3 = value;
				if(value != null) value.IsSelected = true;
				NotifyOfPropertyChange(() => Cat3);
				// levelN is 2 here and 1 from Cat2; Cat1 never calls this hook, which does nothing
				// by default.
				ChangedCurParent(value, 2);

				SelectedChanged?.Invoke(this, new EventArgs());
			}
		}

		public virtual bool Show2Category { get; set; } = true;
		public virtual bool CanShow2
		{
			get { return Show2Category; }
		}

		public virtual bool Show3Category { get; set; } = true;

		public virtual bool CanShow3
		{
			get { return Show3Category; }
		}

		public virtual void ChangedCurParent(T curObj3, int levelN = 2)
		{
		}

		public virtual Tuple<string, string, string> GetIds(T curObj)
		{
			return new Tuple<string, string, string>(null, null, null);
		}

	}
}
