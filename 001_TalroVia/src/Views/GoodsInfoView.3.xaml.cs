using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalroVia.Views {
    public partial class GoodsInfoView : ContentView {
        void __InitComponentRuntime() {
            this.LoadFromXaml(typeof(GoodsInfoView));
        }

        static DataTemplate CreateGoodsImageTemplate() {
            return new DataTemplate(() => {
                // AspectFill crops to cover the whole cell; downsampling to the view size keeps
                // decoded bitmaps no larger than shown.
                var img = new CachedImage() {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Aspect = Aspect.AspectFill,
                    DownsampleToViewSize = true
                };
                // Binds Key, not Value, so items here are expected to carry the picture source in
                // Key.
                img.SetBinding(CachedImage.SourceProperty, "Key");
                return img;
            });
        }

        static DataTemplate CreateSizedImageCellTemplate() {
            return new DataTemplate(() => {
                var img = new Image();
                img.SetBinding(Image.SourceProperty, "Value");
                // Width comes from the item's Key.Longitude and height from Key.Latitude, so each
                // item's Key must expose both; if a path is missing or null the request stays
                // unset and the image sizes itself.
                img.SetBinding(VisualElement.WidthRequestProperty, "Key.Longitude");
                img.SetBinding(VisualElement.HeightRequestProperty, "Key.Latitude");
                // ListView rows need a Cell, so the image is wrapped in a ViewCell.
                return new ViewCell() {
                    View = img
                };
            });
        }

        static DataTemplate CreateGoodsPreviewTemplate() {
            return new DataTemplate(() => {
                var img = new CachedImage() {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    Aspect = Aspect.AspectFill,
                    DownsampleToViewSize = true
                };
                img.SetBinding(CachedImage.SourceProperty, "Key");
                return img;
            });
        }
    }
}
