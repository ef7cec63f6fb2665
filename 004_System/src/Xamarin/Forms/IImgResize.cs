/*
 * Declares a contract that takes image bytes and a target width and height, and returns resized
 * image bytes.
 */
namespace Xamarin.Forms
{
    public interface IImgResize
    {
        byte[] ResizeImage(byte[] imageData, float width, float height);
    }
}
