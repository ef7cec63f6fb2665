/*
 * Code-behind for a popup page that, when the page disappears, calls the bound
 * ChoiceRegionViewModel's OkCb on a thread-pool task.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TalroVia.ViewModels;
using Caliburn.Micro;
using Xamarin.Forms.Internals;
using Rg.Plugins.Popup.Pages;

namespace TalroVia.Views
{
	public partial class ChoiceRegionView : PopupPage
	{
		public ChoiceRegionView()
		{
			InitializeComponent();
		}

		void DetailAddrEntry_Completed(object sender, EventArgs e)
		{
		
			var entry = (Entry)sender;
			var vm = BindingContext;
		}



		void ChoiceRegionView_Disappearing(object sender, EventArgs e)
		{
			// The returned task is not awaited, so the handler returns before OkCb completes.
			ChoiceRegionView_BackgroundClicked();

		}

		Task ChoiceRegionView_BackgroundClicked()
		{
			return Task.Run(async () =>
			{
				var bd = BindingContext as ChoiceRegionViewModel;
				// A null binding context or one of another type skips the callback.
				if (bd != null)
				{
					await bd.OkCb();
				}
			});
		}
	}
}
