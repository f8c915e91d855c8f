using System.Windows;
using System.Xml.Serialization;
using NLog;
using System;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;

namespace priroRo.Organizer.OP.Manager.Code {
  /// <summary>
  /// This class is used to help out with application functions, such as path checks and directory permissions.
  /// </summary>
  public static class ApplicationHelper {
    /// <summary>
    /// Windows shell API that reports whether a path is a UNC or mapped network path.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("shlwapi.dll")]
    public static extern bool PathIsNetworkPath(string Path);

    /// <summary>
    /// Grants everyone full control on the given directory and its subdirectories, creating it if needed.
    /// </summary>
    public static void GrantAccess(string file) {
      try {
        DirectoryInfo dInfo = new DirectoryInfo(file);
        if (!dInfo.Exists) {
          Directory.CreateDirectory(file);
        }
        // dInfo was built before the directory was created, but the ACL is read from the disk.
        DirectorySecurity dSecurity = dInfo.GetAccessControl();

        // Grants the Everyone SID full control, on this folder and, inherited, on its child files
        // and folders.
        dSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
        dInfo.SetAccessControl(dSecurity);

        // Recurses into existing subfolders, so each one gets the rule explicitly.
        foreach (DirectoryInfo childDInfo in dInfo.GetDirectories()) {
          GrantAccess(childDInfo.FullName);
        }

        LogManager.GetLogger(typeof(ApplicationHelper).Name).Info("INFO: Permissions updated for data directory " + file + ".");
      } catch (Exception ex) {
        // Failures are only logged, so callers continue without the permissions.
        LogManager.GetLogger(typeof(ApplicationHelper).Name).Warn(ex, "WARNING: Unable to set permissions for data directory " + file);
      }
    }
  }
}
