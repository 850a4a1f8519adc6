/*
 * Opens or creates the application's registry key under the current user, or a subkey of it.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace PocketMonitor
{
    public static class AppSettings
    {
      public static RegistryKey Settings()
      {
        return Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\dallaRo\\PocketMonitor");
      }
      public static RegistryKey Settings(string SubKey)
      {
        // Only the parent key is disposed here; the caller closes the returned subkey.
        using (RegistryKey SettingsKey = Settings())
        {
          return SettingsKey.CreateSubKey(SubKey);
        }
      }
    }
}	
