/*
 * Small static wrappers around RuntimeInformation.IsOSPlatform that report whether the process
 * runs on Windows, macOS or Linux.
 */
using System;
using System.Runtime.InteropServices;

namespace O365SyncService.Tools
{
    public static class OperatingSystem
    {
        public static bool IsWindows() =>

        RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        public static bool IsMacOS() =>

#pragma warning disable CA1416
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
#pragma warning restore CA1416

        public static bool IsLinux() =>

            RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
    }
}
