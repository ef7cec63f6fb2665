// Stand-in for Caliburn.Micro.Xamarin.Forms (the Xamarin.Forms platform provider): UI-thread work goes
// through Device; views are Xamarin.Forms elements.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Caliburn.Micro.Xamarin.Forms
{
    public class FormsPlatformProvider : IPlatformProvider
    {
        public bool InDesignMode => false;

        public bool PropertyChangeNotificationsOnUIThread => true;

        public void BeginOnUIThread(System.Action action) => Device.BeginInvokeOnMainThread(action);

        public Task OnUIThreadAsync(Func<Task> action) => Device.InvokeOnMainThreadAsync(action);

        /// <summary>Runs at once on the UI thread; from another thread it is queued there (never waited on, so a blocked UI thread cannot deadlock it).</summary>
        public void OnUIThread(System.Action action)
        {
            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(action);
            else
                action();
        }

        public object GetFirstNonGeneratedView(object view) => view;

        public void ExecuteOnFirstLoad(object view, Action<object> handler) => handler(view);

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler) => handler(view);

        /// <summary>Closing a view model pops its page.</summary>
        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            return ct => views.OfType<Page>().FirstOrDefault()?.Navigation.PopAsync() ?? Task.CompletedTask;
        }
    }
}
