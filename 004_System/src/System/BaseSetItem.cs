/*
 * Abstract base for setting items. Subclasses must implement Execute, which receives the container
 * and navigation service, and may override the other defaults. IsTipN is true only while TipN is
 * positive.
 */
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using System.Threading.Tasks;

namespace System
{
    public abstract class BaseSetItem : ISettingItem
    {
        public abstract Task Execute(SimpleContainer container, INavigationService ns);

        public virtual bool CanUse => true;

        public virtual SettingCatlogs? Catlog => null;

        public virtual string CustomCatlog => "";

        public virtual string Icon => null;

        public virtual int Order => 1;

        public virtual string Title => "";

        public virtual int TipN { get; set; }

        public virtual bool IsTipN => TipN > 0;
    }
}
