// Stand-ins for device plug-ins and services that cannot be had here: OneSignal push (no notifications arrive),
// Plugin.Media (no camera; the gallery pick reads a picture file's path from standard input), Plugin.Geolocator
// (no position), Plugin.Permissions (granted) and Plugin.CurrentActivity.
using System;
using System.IO;
using System.Threading.Tasks;

namespace OneSignalSDK.Xamarin.Core
{
    public class Notification { public string body; }
    public class NotificationOpenedResult { public Notification notification; }
}

namespace OneSignalSDK.Xamarin
{
    using OneSignalSDK.Xamarin.Core;

    public class OneSignal
    {
        public static OneSignal Default { get; } = new OneSignal();
        public delegate void NotificationOpenedDelegate(NotificationOpenedResult result);
        public delegate Notification NotificationWillShowDelegate(Notification notification);
        public event NotificationOpenedDelegate NotificationOpened;
        public event NotificationWillShowDelegate NotificationWillShow;
        public void Initialize(string appId) { }
        /// <summary>
        /// No prompt is shown and the answer is always false, as if the user declined. OneSignal
        /// returns the user's actual choice.
        /// </summary>
        public Task<bool> PromptForPushNotificationsWithUserResponse() => Task.FromResult(false);
        public Task<bool> SetExternalUserId(string externalId) => Task.FromResult(true);
    }
}

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full, Custom, MaxWidthHeight }
    public enum CameraDevice { Rear, Front }

    public class PickMediaOptions
    {
        /// <summary>
        /// PickPhotoAsync ignores PhotoSize and gives the file as it is, while Plugin.Media resizes
        /// a picked photo to this size.
        /// </summary>
        public PhotoSize PhotoSize { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
        public int CompressionQuality { get; set; }
        public int CustomPhotoSize { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int? MaxWidthHeight { get; set; }
        public CameraDevice DefaultCamera { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public Stream GetStream() => File.OpenRead(Path);
        public void Dispose() { }
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public class CrossMedia
    {
        public static CrossMedia Current { get; } = new CrossMedia();
        public bool IsCameraAvailable => false;
        public bool IsTakePhotoSupported => false;
        public bool IsPickPhotoSupported => true;
        /// <summary>
        /// The result is always null, which Plugin.Media also returns when the user cancels the
        /// camera.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult<MediaFile>(null);

        /// <summary>The gallery: the picture's path is read from standard input; no input cancels.</summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            Console.WriteLine("[Gallery] path of the picture:");
            var path = Console.In.ReadLine()?.Trim();
            return Task.FromResult(string.IsNullOrEmpty(path) ? null : new MediaFile(path));
        }
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public class Position { }
}

namespace Plugin.Geolocator
{
    public class CrossGeolocator
    {
        public static CrossGeolocator Current { get; } = new CrossGeolocator();
        public double DesiredAccuracy { get; set; }
        /// <summary>
        /// The result is always null, the value Plugin.Geolocator gives when the device has no
        /// cached position.
        /// </summary>
        public Task<Abstractions.Position> GetLastKnownLocationAsync() => Task.FromResult<Abstractions.Position>(null);
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Camera, Storage, Location }
    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }
}

namespace Plugin.Permissions
{
    using Plugin.Permissions.Abstractions;

    public class BasePermission { }
    public class CameraPermission : BasePermission { }

    public class CrossPermissions
    {
        public static CrossPermissions Current { get; } = new CrossPermissions();
        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission => Task.FromResult(PermissionStatus.Granted);
        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission => Task.FromResult(PermissionStatus.Granted);
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);
    }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();
        public void Init(Android.App.Application application) { }
    }
}
