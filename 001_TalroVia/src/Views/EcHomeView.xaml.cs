using AsNum.XFControls.Binders;
using Xamarin.Forms;

namespace TalroVia.Views
{
    public partial class EcHomeView : ContentView
    {
        private AsNum.XFControls.Flip adsFlip;
        private ListView lst;

        void __InitComponentRuntime()
        {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(EcHomeView));
            adsFlip = this.FindByName<AsNum.XFControls.Flip>("adsFlip");
            lst = this.FindByName<ListView>("lst");
        }

        private DataTemplate CreateAdsTemplate()
        {
            return new DataTemplate(() =>
            {
                var img = new Image { Aspect = Aspect.Fill };
                img.SetBinding(Image.SourceProperty, new Binding("Desc", converter: FindConverter("urlImgCvt")));
                // The command is read from the element named "root" rather than the image's own
                // context, because each image's BindingContext is one banner item, not the view
                // model that owns GotoAdsCmd.
                img.SetBinding(TapBinder.CmdProperty, new Binding("BindingContext.GotoAdsCmd", source: this.FindByName<object>("root")));
                // The tapped item itself is passed as the command parameter, so the handler knows
                // which advertisement to open.
                img.SetBinding(TapBinder.ParamProperty, new Binding("."));
                return img;
            });
        }

        private IValueConverter FindConverter(string key)
        {
            object value;
            // Local resources win over application resources; a missing key or a non-converter
            // value yields null.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }
    }
}
