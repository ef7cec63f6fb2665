/*
 * Xamarin.Forms content page whose code-behind only loads the layout defined in its XAML file.
 */
namespace TalroVia.Views
{
  using System.Xml.Serialization;

  using TalroVia.Service;

  using Xamarin.Forms;
  using Xamarin.Forms.Xaml;

  using XForms.Core;

  using Mvx = Xamarin.Forms.MessagingCenter;


  public partial class H5_CmsView : ContentPage
  {
    public H5_CmsView()
    {
      InitializeComponent();
    }
  }
}
