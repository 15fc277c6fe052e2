using System;
using System.Linq;
using System.Security;

using Microsoft.Win32;

using WelviMex.Basic.Properties;

namespace WelviMex.ZenmeLia.Codebook.Application
{
public class RegistryUtils
{
    /// <summary>
    /// returns the root RegistryKey.
    /// </summary>
    /// <param name="rootKey"></param>
    /// <returns></returns>
    static RegistryKey GetRegistryRootKey (RegistryRootKeys rootKey)
    {
        RegistryKey ret1 = null;
        // Any root not listed here yields null, and callers then dereference that null.
        switch (rootKey)
        {
        case RegistryRootKeys.HKEY_CLASSES_ROOT:
            ret1 = Registry.ClassesRoot;
            break;
        case RegistryRootKeys.HKEY_CURRENT_CONFIG:
            ret1 = Registry.CurrentConfig;
            break;
        case RegistryRootKeys.HKEY_CURRENT_USER:
            ret1 = Registry.CurrentUser;
            break;
        case RegistryRootKeys.HKEY_LOCAL_MACHINE:
            ret1 = Registry.LocalMachine;
            break;
        case RegistryRootKeys.HKEY_PERFORMANCE_DATA :
            ret1 = Registry.PerformanceData;
            break;
        case RegistryRootKeys.HKEY_USERS:
            ret1 = Registry.Users;
            break;
        }
        return ret1;
    }

    public static object ReadValue (RegistryRootKeys rootKey, string keyPath, string valueName, object defaultValue)
    {
        RegistryKey regKey = GetRegistryRootKey (rootKey).OpenSubKey (keyPath);
        object ret1 = defaultValue;
        // The default is used when the key or the value is missing.
        if (regKey != null)
            ret1 = regKey.GetValue (valueName, defaultValue);
        return ret1;
    }

    /// <summary>
    /// Allows to write (name, value) pairs in the registry, creating sub-keys if they don't exist
    /// </summary>
    /// <param name="rootKey">Root key</param>
    /// <param name="keyPath">Path to value</param>
    /// <param name="valueName">Name</param>
    /// <param name="value">Value to write into registry</param>
    public static void WriteValue (RegistryRootKeys rootKey, string keyPath, string valueName,
        object value, bool createIfNotExist)
    {
        // Add from top
        RegistryKey rKey = GetRegistryRootKey (rootKey);
        // Walks the path one segment at a time, opening each level writable. For example,
        // "Software\welviMex\colymp" takes three steps.
        String[] subKeys = keyPath.Split ('\\');

        // For some reason regedit ignores the last sub key if used recursively
        RegistryKey rSub = null;

        for (int i = 0; i < subKeys.Length; i++)
        {
            if (null == rKey)
                break;

            // Open
            rSub = rKey.OpenSubKey (subKeys [i], true);
            // Without createIfNotExist, a missing segment leaves rKey null. The loop then stops
            // and the key-not-found exception is thrown.
            if (null == rSub && createIfNotExist)
            {
                // Add sub key
                rSub = rKey.CreateSubKey (subKeys [i]);
            }
            rKey = rSub;
        }

        if (rKey != null)
            rKey.SetValue (valueName, value);
        else
            ThrowKeyNotFoundException (rootKey, keyPath);
    }

    static void ThrowKeyNotFoundException (RegistryRootKeys rootKey, string keyPath)
    {
        // The message is the resource text, then the root name, a backslash, the path and the
        // not-found text.
        throw new Exception (Resources.Error_RegKey_Key + rootKey.ToString () + @"\" + keyPath + Resources.Error_not_found);
    }


    /// <summary>
    /// This will delete the 'valueName' (not the 'keyPath') and everything beneath!
    /// </summary>
    /// <param name="rootKey"></param>
    /// <param name="keyPath"></param>
    public static void DeleteValue (RegistryRootKeys rootKey, string keyPath, string valueName)
    {
        // Removes only the named value. A missing value is ignored because throwOnMissingValue is
        // false, but a missing key throws.
        RegistryKey reg = GetRegistryRootKey (rootKey).OpenSubKey (keyPath, true);
        if (reg != null)
            reg.DeleteValue (valueName, false);
        else
            ThrowKeyNotFoundException (rootKey, keyPath);
    }

    public static void DeleteKey (RegistryRootKeys rootKey, string keyPath)
    {
        // For example, "Software\welviMex\colymp" splits into parent "Software\welviMex" and name
        // "colymp"; a path without a backslash names a key directly under the root.
        int pos = keyPath.LastIndexOf ("\\");
        string parentKeyPath = keyPath.Substring (0, Math.Max (pos, 0));
        string subKeyName = keyPath.Substring (pos + 1, keyPath.Length - pos - 1);
        RegistryKey reg = GetRegistryRootKey (rootKey).OpenSubKey (parentKeyPath, true);
        // DeleteSubKey throws if the key still has subkeys or does not exist.
        if (reg != null)
            reg.DeleteSubKey(subKeyName);
        else
            ThrowKeyNotFoundException (rootKey, keyPath);
    }
}
}
