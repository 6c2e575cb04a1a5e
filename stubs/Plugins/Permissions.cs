// Stand-in for the Plugin.Permissions package (not served here): the phone's permission store.
// A request is answered with RequestAnswer (granted unless a test sets another), and the answer is kept.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Phone }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }
}

namespace Plugin.Permissions
{
    public class Permissions
    {
        readonly Dictionary<Permission, PermissionStatus> statuses = new Dictionary<Permission, PermissionStatus>();

        public PermissionStatus RequestAnswer { get; set; } = PermissionStatus.Granted;

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (statuses)
                return Task.FromResult(statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Unknown);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            lock (statuses)
                foreach (var permission in permissions)
                    results[permission] = statuses[permission] = RequestAnswer;
            return Task.FromResult(results);
        }

        /// <summary>Forgets every answer, as a fresh install would.</summary>
        public void Reset()
        {
            lock (statuses)
                statuses.Clear();
        }
    }

    public static class CrossPermissions
    {
        public static Permissions Current { get; } = new Permissions();
    }
}
