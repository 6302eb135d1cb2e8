using Microsoft.Win32;

namespace GalbeFen
{
    /// <summary>
    /// Settings kept in the registry under HKEY_CURRENT_USER\Software\&lt;key&gt;.
    /// </summary>
    public static class Helpers
    {
        private const string SoftwareKey = @"Software\";

        /// <summary>
        /// Returns the value, or null when the key or the value is missing.
        /// </summary>
        public static object GetRegValue(string key, string name)
        {
            using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(SoftwareKey + key))
            {
                return regKey == null ? null : regKey.GetValue(name);
            }
        }

        /// <summary>
        /// Creates the key when it is missing; an int is stored as a DWORD, a string as text.
        /// </summary>
        public static void WriteRegValue(string key, string name, object value)
        {
            using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(SoftwareKey + key))
            {
                regKey.SetValue(name, value);
            }
        }
    }
}
