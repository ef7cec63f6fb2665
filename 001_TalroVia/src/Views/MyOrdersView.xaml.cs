using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views
{
    public partial class MyOrdersView : ContentView
    {
        public MyOrdersView()
        {
            // Builds the XAML list, whose refresh, paging and tap commands bind through
            // BindingContext.
            InitializeComponent();
        }
    }
}
