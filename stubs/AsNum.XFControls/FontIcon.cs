// Stands in for AsNum.XFControls (not served): an icon-font glyph, built on a Label and written
// from this code's calls.
using Xamarin.Forms;

namespace AsNum.XFControls
{
    /// <summary>
    /// A Label showing Glyph in Color; the font is the app's "FontAwesome" resource unless
    /// FontFamily is set.
    /// </summary>
    public class FontIcon : Label
    {
        public static readonly BindableProperty GlyphProperty = BindableProperty.Create(nameof(Glyph), typeof(string), typeof(FontIcon), null,
            propertyChanged: (b, o, n) => ((FontIcon)b).Text = (string)n);

        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(FontIcon), Color.Default,
            propertyChanged: (b, o, n) => ((FontIcon)b).TextColor = (Color)n);

        public FontIcon()
        {
            SetDynamicResource(FontFamilyProperty, "FontAwesome");
        }

        public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }
}
