using Microsoft.Win32;

namespace EBInstaller
{
    public static class WindowsKeyDecoder
    {
        /// <summary>Reads a value from the 64-bit registry view; null when the key or value is absent.</summary>
        public static object GetValue(RegistryHive hive, string key, string name)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            using (var subKey = baseKey.OpenSubKey(key))
            {
                return subKey?.GetValue(name);
            }
        }
    }
}
