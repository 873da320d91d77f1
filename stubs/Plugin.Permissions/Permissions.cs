// Stand-in for the Plugin.Permissions package: this machine has no permission prompt, and
// location is reported granted.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Location }

    public enum PermissionStatus { Denied, Granted, Unknown }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        class Permissions : IPermissions
        {
            /// <summary>
            /// Granted for any permission without checking, unlike the plugin, which reports the
            /// device's real status.
            /// </summary>
            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
            {
                return Task.FromResult(PermissionStatus.Granted);
            }

            public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
            {
                return Task.FromResult(false);
            }

            /// <summary>
            /// Grants everything at once, with no prompt for the user.
            /// </summary>
            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
            {
                var results = new Dictionary<Permission, PermissionStatus>();
                foreach (var p in permissions)
                {
                    results[p] = PermissionStatus.Granted;
                }
                return Task.FromResult(results);
            }
        }

        public static IPermissions Current { get; } = new Permissions();
    }
}
