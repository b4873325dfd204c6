// Stand-in for the SimpleDiskUtils plugin (free disk space); the plugin is not available here.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace SimpleDiskUtils
{
    public static class DiskUtils
    {
        // Free megabytes on the drive holding `drive`; a drive that does not exist here (such as
        // "C:/" on Linux) reads the drive of Application.persistentDataPath.
        public static int CheckAvailableSpace(string drive = "")
        {
            var path = !string.IsNullOrEmpty(drive) && Directory.Exists(drive) && Path.IsPathRooted(drive) ? drive : Application.persistentDataPath;
            Directory.CreateDirectory(path);
            var full = Path.GetFullPath(path);
            var mount = DriveInfo.GetDrives().Where(d => d.IsReady && full.StartsWith(d.RootDirectory.FullName, StringComparison.Ordinal))
                .OrderByDescending(d => d.RootDirectory.FullName.Length).FirstOrDefault() ?? new DriveInfo(Path.GetPathRoot(full));
            var free = mount.AvailableFreeSpace / (1024L * 1024L);
            return (int)Math.Min(free, int.MaxValue);
        }
    }
}
