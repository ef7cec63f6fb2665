/*
 * Drives an order-tracking page for one Ec_Express shipment: it derives layout sizes from the
 * shipment and the platform, and reports page entry and exit to a data-collection service around
 * activation.
 */
using System;
using System.Linq;
using System.Net.Http;
using Caliburn.Micro;
using TalroVia.Service.Entity;
using Toasts.Forms.Plugin.Abstractions;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
	[Regist(InstanceMode.Transient)]
	public class TraceViewModel : BaseVM<EcDto>
	{
		public Ec_Express Express {
			get;
			set;
		}

		public int ExpressHeight {
			// Grows by 60 per trace entry, so three traces give 180; with no Express set it is 0.
			get {
				if (Express != null) {
					return (Express.Traces.Count () * 60);
				} else {
					return 0;
				}
			}
		}

		public System.Windows.Input.ICommand GoTracesCmd { get; }

		public System.Windows.Input.ICommand ShowGoodsCmd { get; }

		public TraceViewModel ()
		{
		}

		public override string Title => "订单跟踪";

		public int Size
		{
			get
			{
				// 34 on Android, 28 on every other platform.
				return Device.OS == TargetPlatform.Android ? 34 : 28;
			}
		}

		protected override void OnActivate ()
		{
			// Uses the same "TraceView" key as OnDeactivate, so start and end events pair up.
			DependencyService.Get<TalroVia.Services.IDataCollect> ().OnPageStart ("TraceView");
			base.OnActivate ();
		}

		protected override void OnDeactivate (bool close)
		{
			DependencyService.Get<TalroVia.Services.IDataCollect> ().OnPageEnd ("TraceView");
			base.OnDeactivate (close);
		}

	}

}
