/*
 * Static helpers that read, write, delete and test for Windows registry keys, each addressed by a
 * root key and a subkey path relative to it. Reads and existence checks open keys read-only,
 * writing creates the path when it is missing, and deleting opens the path writable.
 */
using Microsoft.Win32;

namespace ToolBox.Core
{
    public static class RegistryHelper
    {
        ////// Read Registry Value
        public static string GetRegistryData(RegistryKey root, string subkey, string name)
        {
            // Stays empty when the subkey is missing, and becomes null when the subkey exists but
            // holds no value under name, since GetValue returns null then.
            string value = "";
            try
            {
                // The key is opened read-only and closed again after the read.
                using (RegistryKey myregKey = root.OpenSubKey(subkey))
                {
                    if (myregKey != null)
                    {
                        value = (string)myregKey.GetValue(name);
                    }
                }
            }
            catch (System.Exception)
            {
                // A failed open, or a stored value that is not a string such as a DWORD, ends up
                // here and gives an empty result.
                value = string.Empty;
            }
            return value;
        }
       ////// Write Registry's Value
        public static void SetRegistryData(RegistryKey root, string subkey, string name, string value)
        {
            // CreateSubKey opens the path writable and creates any missing keys along it.
            RegistryKey myregKey = root.CreateSubKey(subkey);
            myregKey.SetValue(name, value);
        }
       ////// Delete Specific Path's registry
        public static void DeleteRegist(RegistryKey root, string subkey, string name)
        {
            var regKey = root.OpenSubKey(subkey,true);
            if (regKey == null)
                return;
            string[] subkeyNames = regKey.GetSubKeyNames();
            foreach (string keyName in subkeyNames)
            {
                // The match is exact and case-sensitive. A match removes that child with all its
                // descendants, and no match leaves the registry unchanged.
                if (keyName == name)
                    regKey.DeleteSubKeyTree(name);
            }
        }

       ///// Does Subkey Exist
        public static bool IsRegistryExist(RegistryKey root, string subkey, string name)
        {
            bool exists = false;
            string[] subkeyNames;
            using (RegistryKey regKey = root.OpenSubKey(subkey))
            {
                if (regKey != null)
                {
                    subkeyNames = regKey.GetSubKeyNames();
                    foreach (string keyName in subkeyNames)
                    {
                        // Only child key names are compared here, not value names under the
                        // subkey.
                        if (keyName == name)
                        {
                            exists = true;
                            return exists;
                        }
                    }
                }
            }
            return exists;
        }
    }
}
