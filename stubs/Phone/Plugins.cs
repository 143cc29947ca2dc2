// Stands in for the Plugin.Permissions and Plugin.DeviceOrientation packages and for the
// Android.Runtime part that the generated Resource class calls. On this machine every
// permission is granted, as when the device's permission dialog answers "allow".
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        Photos,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        /// <summary>
        /// No rationale is due: nothing has been denied.
        /// </summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(false);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (Permission permission in permissions)
            {
                results[permission] = PermissionStatus.Granted;
            }
            return Task.FromResult(results);
        }
    }
}

namespace Plugin.DeviceOrientation.Abstractions
{
    public enum DeviceOrientations
    {
        Portrait,
        Landscape
    }
}

namespace Plugin.DeviceOrientation
{
    public static class CrossDeviceOrientation
    {
        public static DeviceOrientationImplementation Current { get; } = new DeviceOrientationImplementation();
    }

    public class DeviceOrientationImplementation
    {
        /// <summary>
        /// The app locks the orientation on iOS only; this stand-in runs as Android, so there is
        /// no screen to lock and the call does nothing.
        /// </summary>
        public void LockOrientation(DeviceOrientations orientation)
        {
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// On Android this renumbers the resource ids of referenced libraries; there are none
        /// here, so it does nothing.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
