// Stand-in for the Xam.Plugin.Media package: the "camera" is the image file that the
// CAMERA_PHOTO setting names; with it unset, no camera is available.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Custom }

    public enum CameraDevice { Front }

    public class StoreCameraMediaOptions
    {
        public int CompressionQuality { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int MaxWidthHeight { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public bool SaveMetaData { get; set; }
    }

    public class MediaFile : IDisposable
    {
        readonly string path;

        public MediaFile(string path)
        {
            this.path = path;
        }

        public Stream GetStream()
        {
            return File.OpenRead(path);
        }

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        class Media : IMedia
        {
            static string Photo => Environment.GetEnvironmentVariable("CAMERA_PHOTO");

            public Task<bool> Initialize() => Task.FromResult(true);

            public bool IsCameraAvailable => !string.IsNullOrEmpty(Photo) && File.Exists(Photo);

            public bool IsTakePhotoSupported => IsCameraAvailable;

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                // The options are ignored and the named file is returned unchanged; the plugin
                // opens a camera and resizes and compresses the photo as the options ask.
                return Task.FromResult(IsCameraAvailable ? new MediaFile(Photo) : null);
            }
        }

        public static IMedia Current { get; } = new Media();
    }
}
