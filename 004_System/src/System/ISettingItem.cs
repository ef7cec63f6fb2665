using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using System.Threading.Tasks;

namespace System
{
    /// <summary>
    /// An entry of the app's settings/menu lists, run by title.
    /// </summary>
    public interface ISettingItem
    {
        Task Execute(SimpleContainer container, INavigationService ns);

        bool CanUse { get; }

        SettingCatlogs? Catlog { get; }

        string CustomCatlog { get; }

        string Icon { get; }

        int Order { get; }

        string Title { get; }

        int TipN { get; set; }

        bool IsTipN { get; }
    }
}
