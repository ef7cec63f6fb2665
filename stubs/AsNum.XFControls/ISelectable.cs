// Stand-in for AsNum.XFControls (not served): the selectable-item contract TabView/TabbedView drive.
using System.Windows.Input;

namespace AsNum.XFControls
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }
        ICommand SelectedCommand { get; set; }
        ICommand UnSelectedCommand { get; set; }
    }
}
