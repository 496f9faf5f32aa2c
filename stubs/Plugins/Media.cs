// Stand-in for the Plugin.Media library (not served by NuGet here): no camera; the gallery asks for the path of an image file and hands back that file.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public Stream GetStream() => new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.Read);
        public void Dispose() { }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Media();

        // Asks the user a question and gives back the answer line; the platform host replaces it.
        public static Func<string, Task<string>> Ask { get; set; } = prompt =>
        {
            Console.Out.WriteLine(prompt);
            return Task.Run(() => Console.In.ReadLine());
        };
    }

    class Media : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);
        /// <summary>
        /// Fixed at false in this stub, where the real plugin reports whether the device has a
        /// usable camera.
        /// </summary>
        public bool IsCameraAvailable => false;
        public bool IsTakePhotoSupported => false;
        public bool IsPickPhotoSupported => true;
        /// <summary>
        /// Always null here with no camera shown; the real plugin opens the camera and gives null
        /// only when the user cancels.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult<MediaFile>(null);

        public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            var answer = await CrossMedia.Ask("gallery: path of an image file (empty line: cancel)");
            if (string.IsNullOrWhiteSpace(answer)) return null;
            var path = answer.Trim();
            return File.Exists(path) ? new MediaFile(path) : null;
        }
    }
}
