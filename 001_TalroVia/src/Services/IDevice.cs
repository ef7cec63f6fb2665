using Xamarin.Forms;
using System.Threading.Tasks;
using ZXing;

namespace TalroVia.Services
{
    /// <summary>
    /// Platform contract for device details, app install and barcode scanning, implemented per
    /// platform.
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// 获取缩略图的尺寸
        /// </summary>
        /// <param name="imageData">图片二进制</param>
        /// <returns></returns>
        Size GetImageSize(byte[] imageData);

        /// <summary>
        /// 获取缩略图尺寸
        /// </summary>
        /// <param name="ImgUrl">图片URL</param>
        /// <returns></returns>
        Size GetImageSize(string ImgUrl);
        /// <summary>
        /// 获取手机号
        /// </summary>
        /// <returns></returns>
        string GetPhoneNumber();
        /// <summary>
        /// 获取设备号，android无效(会返回-1)
        /// </summary>
        /// <returns></returns>
        string GetDeviceID();
        /// <summary>
        /// Installed app version number, used to compare with a newer build.
        /// </summary>
        int GetVersionCode();
        /// <summary>
        /// 安装app
        /// </summary>
        /// <returns></returns>
        Task InstallApp(string filePath = null, ProgressBar progressBar = null);
        /// <summary>
        /// 扫描条形码
        /// </summary>
        /// <returns></returns>
        Task<Result> ScanBarcodeWithAVCapture();
    }
}
