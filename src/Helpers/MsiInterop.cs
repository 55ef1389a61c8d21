/*
 * Finds an installed product by scanning the subkeys of the Uninstall keys under HKLM, in both the
 * native and the WOW6432Node paths, and comparing each subkey's DisplayName with the given name.
 */
using Microsoft.Win32;

namespace Downloader.Helpers
{
    public static class MsiInterop
    {
        private static readonly string[] UninstallKeys =
        {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

        /// <summary>
        /// The version of the installed product of that name, null when it is not installed.
        /// </summary>
        public static string GetProductVersion(string productName)
        {
            foreach (string uninstallKey in UninstallKeys)
            {
                using (RegistryKey products = Registry.LocalMachine.OpenSubKey(uninstallKey))
                {
                    // A path that does not exist on this machine is skipped.
                    if (products == null)
                    {
                        continue;
                    }

                    foreach (string subKeyName in products.GetSubKeyNames())
                    {
                        using (RegistryKey product = products.OpenSubKey(subKeyName))
                        {
                            // The match is exact and case-sensitive. The first match wins, and its
                            // DisplayVersion is null when that value is missing or not a string.
                            if (product?.GetValue("DisplayName") as string == productName)
                            {
                                return product.GetValue("DisplayVersion") as string;
                            }
                        }
                    }
                }
            }

            return null;
        }
    }
}
