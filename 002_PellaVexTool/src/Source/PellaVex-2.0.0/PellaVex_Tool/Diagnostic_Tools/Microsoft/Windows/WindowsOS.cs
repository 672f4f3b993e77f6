/*
 * Exposes the major and minor OS version numbers, read once from Environment.OSVersion when the
 * type is first used.
 */
using System;

namespace PellaVex.Diagnostic_Tools.Microsoft.Windows
{
    public class WindowsOS
    {
        public static readonly int WinMajorVersion = Environment.OSVersion.Version.Major;
        public static readonly int WinMinorVersion = Environment.OSVersion.Version.Minor;
    }
}
