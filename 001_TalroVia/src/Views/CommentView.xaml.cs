/*
 * Code-behind for a Xamarin.Forms page whose constructor builds its XAML-defined layout.
 */
using Xamarin.Forms;

namespace TalroVia.Views
{
    public partial class CommentView : ContentPage
    {
        public CommentView()
        {
            InitializeComponent();
        }
    }
}
