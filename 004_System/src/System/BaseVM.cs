/*
 * Base view model for Caliburn.Micro screens in Xamarin.Forms. It keeps a busy flag, builds
 * commands that run work in the background, and offers ready commands for opening a URL, raising
 * the GoCb callback and toggling a filter panel. It also forwards Caliburn's async activation
 * hooks to plain virtual methods. BaseVM<T> adds a model that is created on first read.
 */
using Caliburn.Micro.Xamarin.Forms;
using System.Windows.Input;
using Xamarin.Forms;
using Caliburn.Micro;
using System.Runtime.CompilerServices;
using System;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Plugin.Toasts;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.ComponentModel;

namespace System
{
    public abstract class BaseVM : Screen
    {
        protected INavigationService NS;

        protected SimpleContainer container;

        public virtual string Title { get; set; }

        bool _IsBusy;
        public virtual bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                _IsBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        /// <summary>
        /// Runs the action on a thread-pool thread with IsBusy raised. An exception is shown as an
        /// error toast instead of escaping the command. IsBusy clears only after a further 500 ms
        /// wait, on success or failure alike.
        /// </summary>
        protected virtual ICommand GetCmd(Action<object> execute)
        {
            return new Command(async (o) =>
            {
                IsBusy = true;
                try
                {
                    await Task.Run(() => execute?.Invoke(o));
                }
                catch (Exception e)
                {
                    string msg = e.GetAllMsg();
                    UIHelper.ShowToast($"{msg}", "出错啦,请稍后重试", ToastNotificationType.Error);
                }
                await Task.Delay(500);
                IsBusy = false;
            });
        }

        bool _IsShowSb;
        public virtual bool IsShowSb
        {
            get { return _IsShowSb; }
            set
            {
                _IsShowSb = value;
                NotifyOfPropertyChange(() => IsShowSb);
            }
        }

        public virtual ICommand GoUrlCmd { get; protected set; }

        public virtual ICommand GoCmd { get; protected set; }

        public event Action<object> GoCb;

        public BaseVM()
        {
            // This runs before any derived constructor body, so a Title override that reads a
            // field set there is not yet seen here.
            DisplayName = Title;
            GoUrlCmd = new Command(o =>
            {
                // The argument must be a string holding an absolute URI, or the cast or Uri
                // constructor throws before GoCb is raised.
                Device.OpenUri(new Uri((string)o));
                GoCb?.Invoke(o);
            });
            GoCmd = new Command(o =>
            {
                GoCb?.Invoke(o);
            });
            ShowFilterCmd = new Command(() =>
            {
                IsShowFilter = !IsShowFilter;
                // The IsShowFilter setter raises no change notice, so the toggle raises it here.
                NotifyOfPropertyChange(() => IsShowFilter);
            });
        }

        bool _IsShowFilter;
        public virtual bool IsShowFilter
        {
            get { return _IsShowFilter; }
            set
            {
                _IsShowFilter = value;
            }
        }

        public virtual ICommand ShowFilterCmd { get; set; }

        // Caliburn.Micro 5 only has the async hooks; the view models override these two.
        protected virtual void OnActivate() { }

        protected virtual void OnDeactivate(bool close) { }

        protected override async Task OnActivatedAsync(Threading.CancellationToken cancellationToken)
        {
            // The hook runs after base activation, while on deactivation it runs before the base
            // call.
            await base.OnActivatedAsync(cancellationToken);
            OnActivate();
        }

        protected override async Task OnDeactivateAsync(bool close, Threading.CancellationToken cancellationToken)
        {
            OnDeactivate(close);
            await base.OnDeactivateAsync(close, cancellationToken);
        }
    }

    public class BaseVM<T> : BaseVM where T : new()
    {
        T _Model;
        public virtual T Model
        {
            get
            {
                // A null assigned through the setter is replaced by a new T on the next read.
                if (_Model == null) _Model = new T();
                return _Model;
            }
            set
            {
                _Model = value;
                NotifyOfPropertyChange(() => Model);
            }
        }
    }
}
