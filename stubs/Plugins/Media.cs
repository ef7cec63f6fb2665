// Stand-in for Plugin.Media (CrossMedia) and Plugin.Media.Abstractions: a device without a camera or
// gallery; a test may hand it a picture through Picture.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }
}

namespace Plugin.Media.Abstractions
{
    public class MediaImplementation
    {
        /// <summary>Bytes of the picture the camera/gallery returns; null = none (no camera, no gallery).</summary>
        public byte[] Picture { get; set; }

        public bool IsCameraAvailable => Picture != null;
        public bool IsTakePhotoSupported => Picture != null;
        public bool IsPickPhotoSupported => Picture != null;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => PickPhotoAsync();

        /// <summary>null when there is no picture, as when the user cancels.</summary>
        public Task<MediaFile> PickPhotoAsync() => Task.FromResult(Picture == null ? null : new MediaFile(Picture));
    }

    public enum PhotoSize { Custom }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public int CompressionQuality { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CustomPhotoSize { get; set; }
    }

    public class MediaFile : IDisposable
    {
        readonly byte[] bytes;

        public MediaFile(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public Stream GetStream() => new MemoryStream(bytes, false);

        public void Dispose()
        {
        }
    }
}
