/*
 * Code-behind for a reusable Xamarin.Forms view whose layout is declared in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
    public partial class CommentListView : ContentView
    {
        public CommentListView()
        {
            // Builds the XAML-declared elements, so it must run before anything uses them.
            InitializeComponent();
        }
    }
}
