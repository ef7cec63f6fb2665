// Stand-in for ZXing.Net.Mobile.Forms (ZXingScannerPage), written from this app's calls only.
// There is no camera: Scan(...) is handed a still picture (PNG, JPEG, BMP, ...) in place of a camera
// frame, decodes it with ZXing.Net and raises OnScanResult when it holds a barcode.
using System;
using System.IO;
using StbImageSharp;
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        readonly Label top = new Label { HorizontalTextAlignment = TextAlignment.Center };
        readonly Label bottom = new Label { HorizontalTextAlignment = TextAlignment.Center };

        public ZXingScannerPage()
        {
            Content = new StackLayout { Children = { top, bottom } };
        }

        public string DefaultOverlayTopText { get => top.Text; set => top.Text = value; }

        public string DefaultOverlayBottomText { get => bottom.Text; set => bottom.Text = value; }

        /// <summary>The page scans from the start; results are raised only while this is true.</summary>
        public bool IsScanning { get; set; } = true;

        public event Action<Result> OnScanResult;

        /// <summary>Scans a picture file as one camera frame; returns the barcode found, else null.</summary>
        public Result Scan(string file) => Scan(File.ReadAllBytes(file));

        /// <summary>Scans an encoded picture (PNG, JPEG, BMP, ...) as one camera frame.</summary>
        public Result Scan(byte[] imageBytes)
        {
            var image = ImageResult.FromMemory(imageBytes, ColorComponents.RedGreenBlueAlpha);
            var luminance = new RGBLuminanceSource(image.Data, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
            var result = new BarcodeReaderGeneric { Options = { TryHarder = true } }.Decode(luminance);
            if (result != null && IsScanning)
                OnScanResult?.Invoke(result);
            return result;
        }
    }
}
