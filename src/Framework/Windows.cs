/*
 * Adds or removes a per-user Windows startup entry under the current user's Run registry key,
 * named by the application name with the executable path as its value, and reports whether that
 * entry exists.
 */
using Microsoft.Win32;

namespace SoldaRio.Framework
{
    public static class Windows
    {
        public static void RegisterInStartup(bool isChecked, string AppName, string AppExePath)
        {
            using (var registryKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
            {
                if (isChecked)
                {
                    // If the Run key cannot be opened, the null-conditional call makes this a
                    // no-op.
                    registryKey?.SetValue(AppName, AppExePath);
                }
                else
                {
                    // Deleting only an existing value avoids DeleteValue throwing on a missing
                    // name.
                    if (IsRegisterInStartup(AppName))
                        registryKey?.DeleteValue(AppName);
                }
            }
        }

        public static bool IsRegisterInStartup(string AppName)
        {
            var registryKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
            return registryKey?.GetValue(AppName) != null;
        }
    }
}
