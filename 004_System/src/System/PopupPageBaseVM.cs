/*
 * Gives popup view models OK and Cancel commands, in a generic and a non-generic form. In both
 * forms, the commands close the popup through PopupHelper, and OK then awaits the overridable OkCb
 * callback, which does nothing by default.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace System
{
	public class PopupPageBaseVM<T> : BaseVM<T> where T : new()
	{
		readonly ICommand goCancelCmd;
		public ICommand GoCancelCmd
		{
			get { return goCancelCmd; }
		}

		readonly ICommand goOkCmd;
		public ICommand GoOkCmd
		{
			get { return goOkCmd; }
		}

		public PopupPageBaseVM()
		{
			goCancelCmd = new Command(CancelCb);
			goOkCmd = new Command(OkClicked);
		}
		

		public virtual async Task OkCb()
		{
		}

		void CancelCb()
		{
			PopupHelper.CloseMe(this);
		}

		async void OkClicked()
		{
			// The popup closes before OkCb runs; because this method is async void, the command's
			// caller does not wait for OkCb.
			PopupHelper.CloseMe(this);
			await this.OkCb();
		}

	}

    public class PopupPageBaseVM : BaseVM
    {
        public PopupPageBaseVM()
        {
            GoCancelCmd = new Command(GoCancel);
            GoOkCmd = new Command((Action)GoOk);
        }

        /// <summary>
        /// 取消事件
        /// </summary>
        public ICommand GoCancelCmd { get; private set; }

        /// <summary>
        /// 确认命令
        /// </summary>
        public ICommand GoOkCmd { get; private set; }

        #region 回调
        /// <summary>
        /// 弹出确认框回调
        /// <para>每一个弹出框都有一个确认框，每个弹出框实现自己的确认框回调ok()</para>
        /// </summary>
        /// <returns></returns>
        public virtual async Task OkCb()
        {

        }
        #endregion

        private void GoCancel()
        {
            PopupHelper.CloseMe(this);
        }

        /// <summary>
        /// Same order as the generic form: the popup closes first, then OkCb runs without the
        /// command waiting for it.
        /// </summary>
        private async void GoOk()
        {
            PopupHelper.CloseMe(this);
            await this.OkCb();
        }
    }
}
