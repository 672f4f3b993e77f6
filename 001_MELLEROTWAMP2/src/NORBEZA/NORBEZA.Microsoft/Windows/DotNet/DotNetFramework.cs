/*
 * Creates a WinRegistryHelper for the .NET Framework 4 setup registry key on construction and
 * keeps no reference to it.
 */
using Microsoft.Win32;

namespace NORBEZA.Microsoft.Windows.DotNet
{
    public class DotNetFramework
    {
        private string BASE_PATH = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4";

        public DotNetFramework()
        {
            var registryHelper = new WinRegistryHelper(BASE_PATH);
        }
    }
}
