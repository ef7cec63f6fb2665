using Xamarin.Forms;

namespace TalroVia.Views
{
    /// <summary>
    /// 拜托送 order form.
    /// </summary>
    public partial class PleaseSendView : ContentPage
    {
        public PleaseSendView()
        {
            InitializeComponent();
        }
    }
}
