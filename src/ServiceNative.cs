/*
 * Uses the advapi32 Service Control Manager functions to register an automatically starting
 * service, delete a service by name, and check whether a service exists. The install and remove
 * paths each connect to the local service database (null machine and database names), create or
 * open a service handle through it, and close both handles before returning a Boolean. The
 * existence check skips the native calls and uses ServiceController instead. No handle is kept
 * between calls, so the methods do not depend on being called in any order.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;

/// <summary>
/// Provides methods to install, remove and look up Windows services.
/// </summary>
internal static class ServiceNative {

    #region private constants

    private const Int32 ScManagerCreateService = 0x0002;

    private const Int32 ServiceWin32OwnProcess = 0x0010;

    private const Int32 ServiceErrorNormal = 0x0001;

    private const Int32 ServiceAutoStart = 0x0002;

    private const Int32 ServiceAllAccess = 0xF01FF;

    private const Int32 GenericWrite = 0x40000000;

    private const Int32 Delete = 0x10000;

    #endregion

    #region public imports

    [DllImport("advapi32.dll", EntryPoint = "OpenSCManager")]
    public static extern IntPtr OpenSCManager(String machineName, String databaseName, Int32 desiredAccess);

    [DllImport("advapi32.dll", EntryPoint = "CreateService")]
    public static extern IntPtr CreateService(IntPtr scManager, String serviceName, String displayName, Int32 desiredAccess, Int32 serviceType, Int32 startType, Int32 errorControl, String binaryPathName, String loadOrderGroup, Int32 tagId, String dependencies, String serviceStartName, String password);

    [DllImport("advapi32.dll", EntryPoint = "CloseServiceHandle")]
    public static extern void CloseServiceHandle(IntPtr handle);

    [DllImport("advapi32.dll", EntryPoint = "StartService")]
    public static extern Int32 StartService(IntPtr service, Int32 argumentCount, String arguments);

    [DllImport("advapi32.dll", EntryPoint = "OpenService", SetLastError = true)]
    public static extern IntPtr OpenService(IntPtr scManager, String serviceName, Int32 desiredAccess);

    [DllImport("advapi32.dll", EntryPoint = "DeleteService")]
    public static extern Int32 DeleteService(IntPtr service);

    [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
    public static extern Int32 GetLastError();

    #endregion

    #region public methods

    /// <summary>
    /// Installs an automatically starting service.
    /// </summary>
    /// <param name="binaryPath">The service executable path.</param>
    /// <param name="serviceName">The service name.</param>
    /// <param name="displayName">The display name.</param>
    /// <returns>true, when the service was created, otherwise false.</returns>
    public static Boolean InstallService(String binaryPath, String serviceName, String displayName) {

        // Only the create-service right is requested from the manager, since CreateService is the
        // only call made through this handle.
        IntPtr scManager = OpenSCManager(null, null, ScManagerCreateService);

        if(scManager != IntPtr.Zero) {

            // The service runs in its own process, starts automatically and uses normal error
            // control. Load order group, tag, dependencies, account name and password are all left
            // empty, and Windows treats a null account as LocalSystem.
            IntPtr service = CreateService(scManager, serviceName, displayName, ServiceAllAccess, ServiceWin32OwnProcess, ServiceAutoStart, ServiceErrorNormal, binaryPath, null, 0, null, null, null);

            // A zero handle means the service manager refused to create the service, so the method
            // reports false.
            if(service == IntPtr.Zero) {

                CloseServiceHandle(service);
                CloseServiceHandle(scManager);

                return false;
            }

            CloseServiceHandle(service);
            CloseServiceHandle(scManager);

            return true;
        }

        CloseServiceHandle(scManager);

        return false;
    }

    /// <summary>
    /// Removes the service.
    /// </summary>
    /// <param name="serviceName">The service name.</param>
    /// <returns>true, when the service was deleted, otherwise false.</returns>
    public static Boolean RemoveService(String serviceName) {

        // Generic write access to the manager is enough for opening the service. The delete right
        // is asked for separately on the service handle.
        IntPtr scManager = OpenSCManager(null, null, GenericWrite);

        if(scManager != IntPtr.Zero) {

            IntPtr service = OpenService(scManager, serviceName, Delete);

            if(service != IntPtr.Zero) {

                // DeleteService returns nonzero on success. It only marks the service for
                // deletion, and Windows removes it once every open handle to it is closed, which
                // is why both handles are closed on each path.
                Int32 result = DeleteService(service);

                if(result != 0) {

                    CloseServiceHandle(service);
                    CloseServiceHandle(scManager);

                    return true;
                }

                CloseServiceHandle(service);
                CloseServiceHandle(scManager);

                return false;
            }

            CloseServiceHandle(service);
            CloseServiceHandle(scManager);

            return false;
        }

        CloseServiceHandle(scManager);

        return false;
    }

    /// <summary>
    /// Determines whether the service exists.
    /// </summary>
    /// <param name="serviceName">The service name.</param>
    /// <returns>true, when the service exists, otherwise false.</returns>
    public static Boolean ServiceExists(String serviceName) {

        // The using block disposes the controller on every return, including the false return from
        // the catch.
        using(var controller = new ServiceController(serviceName)) {

            try {

                // Reading Status makes the controller query the service manager, which throws
                // InvalidOperationException for an unknown service name. The value is discarded
                // because only that exception matters.
                _ = controller.Status;
            }
            catch(InvalidOperationException) {

                return false;
            }

            return true;
        }
    }

    #endregion
}
