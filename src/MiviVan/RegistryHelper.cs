/*
 * Reads and writes string values under one fixed per-user registry key, and can create that key or
 * a named subkey beneath it when absent. CreateRegistryKeyReg strips the hive prefix because
 * Registry.CurrentUser takes a relative path, while GetString and SetString pass the full path to
 * the static Registry methods.
 */
using Microsoft.Win32;

namespace MiviVan
{
    public static class RegistryHelper
    {
        public static string RegistryPath => @"HKEY_CURRENT_USER\Software\Jalrelix\OfficeAddin";
        public static string RegistryPathReg => RegistryPath;
        public static void CreateRegistryKeyReg(string skey = null)
        {
            // For example, skey "Opts" gives "Software\Jalrelix\OfficeAddin\Opts" relative to
            // HKEY_CURRENT_USER.
            string sregkeypath = RegistryPathReg.Replace(@"HKEY_CURRENT_USER\", "");
            if (skey != null)
            {
                sregkeypath = sregkeypath + "\\" + skey;
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(sregkeypath))
            {
                if (key == null)
                {
                    Registry.CurrentUser.CreateSubKey(sregkeypath).Dispose();
                }
            }
        }

        internal static string GetString(string key)
        {
            // A missing value name under an existing key yields the default "", so the result is
            // an empty string.
            return Registry.GetValue(RegistryPath, key, "").ToString();
        }

        internal static void SetString(string key, string value)
        {
            Registry.SetValue(RegistryPathReg, key, value);
        }
    }
}
