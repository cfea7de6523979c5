// Stand-in for Plugin.Permissions: the phone's permission state and its permission dialog. Nothing
// is granted at first; a request shows the dialog and waits for the user's answer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Location,
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown,
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static DevicePermissions Current { get; } = new DevicePermissions();
    }

    public class DevicePermissions
    {
        readonly Dictionary<Permission, PermissionStatus> _status = new Dictionary<Permission, PermissionStatus>();
        TaskCompletionSource<Dictionary<Permission, PermissionStatus>> _request;

        /// <summary>Raised when the permission dialog appears, with what it asks for.</summary>
        public event Action<Permission[]> RequestShown;

        /// <summary>The permissions the dialog on screen asks for, or null.</summary>
        public Permission[] PendingRequest { get; private set; }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (_status)
            {
                return Task.FromResult(_status.TryGetValue(permission, out var status) ? status : PermissionStatus.Unknown);
            }
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            lock (_status)
            {
                if (permissions.All(p => _status.TryGetValue(p, out var s) && s == PermissionStatus.Granted))
                    return Task.FromResult(permissions.ToDictionary(p => p, p => PermissionStatus.Granted));
                _request = new TaskCompletionSource<Dictionary<Permission, PermissionStatus>>(TaskCreationOptions.RunContinuationsAsynchronously);
                PendingRequest = permissions;
            }
            Console.WriteLine("[device] permission dialog: allow SelneVel to use " + string.Join(", ", permissions) + "?");
            RequestShown?.Invoke(permissions);
            return _request.Task;
        }

        /// <summary>The user's answer to the dialog on screen: every permission it asks for is granted or denied.</summary>
        public void AnswerRequest(bool allow)
        {
            TaskCompletionSource<Dictionary<Permission, PermissionStatus>> request;
            Dictionary<Permission, PermissionStatus> results;
            lock (_status)
            {
                if (PendingRequest == null) return;
                results = PendingRequest.ToDictionary(p => p, p => allow ? PermissionStatus.Granted : PermissionStatus.Denied);
                foreach (var result in results) _status[result.Key] = result.Value;
                request = _request;
                PendingRequest = null;
            }
            request.SetResult(results);
        }

        /// <summary>Sets a permission as the phone's settings screen would.</summary>
        public void SetStatus(Permission permission, PermissionStatus status)
        {
            lock (_status)
            {
                _status[permission] = status;
            }
        }

        public bool OpenAppSettings()
        {
            Console.WriteLine("[device] the app's settings page opens");
            return true;
        }
    }
}
