/*
 * Code-behind of the password-change page; it only loads its XAML layout.
 */
using Xamarin.Forms;

namespace TalroVia.Views
{
    /// <summary>
    /// 修改密码
    /// </summary>
    public partial class EditPwdView : ContentPage
    {
        public EditPwdView()
        {
            InitializeComponent();
        }
    }
}
