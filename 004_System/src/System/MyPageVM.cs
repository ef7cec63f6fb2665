using AsNum.XFControls;
using Caliburn.Micro;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace System
{
    /// <summary>
    /// A page shown as a tab: selecting it activates it and runs OnSelected; leaving it runs
    /// OnUnselected and deactivates it.
    /// </summary>
    public class MyPageVM<T> : BaseVM<T>, ISelectable where T : new()
    {
        /// <summary>
        /// The tab's font glyph.
        /// </summary>
        public virtual char Icon { get; }

        /// <summary>
        /// Whether the navigation bar shows with this page.
        /// </summary>
        public virtual bool IsNavBar => true;

        bool _IsSelected;
        public virtual bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        public virtual ICommand SelectedCommand { get; set; }

        public virtual ICommand UnSelectedCommand { get; set; }

        public MyPageVM()
        {
            SelectedCommand = new Command(async () =>
            {
                await ScreenExtensions.TryActivateAsync(this);
                await OnSelected();
            });
            UnSelectedCommand = new Command(async () =>
            {
                await OnUnselected();
                await ScreenExtensions.TryDeactivateAsync(this, false);
            });
        }

        protected virtual Task OnSelected()
        {
            return Task.CompletedTask;
        }

        protected virtual Task OnUnselected()
        {
            return Task.CompletedTask;
        }
    }
}
