// Stand-in for the Plugin.Permissions library (not served by NuGet here): every permission is granted.
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus { Denied, Granted }
}

namespace Plugin.Permissions
{
    public class BasePermission { }
    public class CameraPermission : BasePermission { }
    public class StoragePermission : BasePermission { }

    public static class CrossPermissions
    {
        public static Permissions Current { get; } = new Permissions();
    }

    public class Permissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Granted);

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Granted);

        /// <summary>
        /// Always false here and opens nothing; the real plugin opens the app's settings page.
        /// </summary>
        public bool OpenAppSettings() => false;
    }
}
