/*
 * Decodes image bytes into a bitmap, scales it to exactly the given width and height (truncated to
 * whole pixels, aspect ratio not kept) and returns it re-encoded.
 */
using System.IO;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(TalroVia.Services.ImgResize))]
namespace TalroVia.Services
{
    public class ImgResize : IImgResize
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            using (var bitmap = Android.Graphics.BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length))
            using (var resizedBitmap = Android.Graphics.Bitmap.CreateScaledBitmap(bitmap, (int)width, (int)height, false))
            using (MemoryStream ms = new MemoryStream())
            {
                // The output is JPEG at quality 100 whatever format the input had.
                resizedBitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, ms);
                return ms.ToArray();
            }
        }
    }
}
