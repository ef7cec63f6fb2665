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

		/// <summary>
		/// The popup closes before OkCb runs, so OkCb runs after the page is gone and its
		/// exceptions escape through async void.
		/// </summary>
		async void OkClicked()
		{
			PopupHelper.CloseMe(this);
			await this.OkCb();
		}

	}
}
