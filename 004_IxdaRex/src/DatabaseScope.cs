namespace IxdaRex
{
    using System;
    using System.Security.Principal;

    using Microsoft.Win32;

    /// <summary>
    ///   Wrapper for the registry
    /// </summary>
    internal static class DatabaseScope
    {
        /// DefaultView
        private const RegistryView DefaultView = RegistryView.Registry32;

        /// <summary>
        /// GetHive
        /// </summary>
        /// <param name="keyPath">
        /// Key path including hive
        /// </param>
        /// <exception cref="ArgumentException">
        /// An invalid registry path was provided (must include hive - e.g. "HKEY_LOCAL_MACHINE")
        /// </exception>
        private static RegistryHive GetHive(string keyPath)
        {
            // The hive is the first segment, compared case-insensitively; leading backslashes are
            // dropped by RemoveEmptyEntries, so "hkey_users\S-1\X" gives "HKEY_USERS". A null path
            // throws NullReferenceException and an empty one IndexOutOfRangeException.
            string hiveString = keyPath.Split(
                new[] { '\\' },
                2,
                StringSplitOptions.RemoveEmptyEntries)[0]
                .ToUpperInvariant();

            switch (hiveString)
            {
                case "HKEY_CURRENT_USER":
                    return RegistryHive.CurrentUser;
                case "HKEY_LOCAL_MACHINE":
                    return RegistryHive.LocalMachine;
                case "HKEY_USERS":
                    return RegistryHive.Users;
                case "HKEY_CURRENT_CONFIG":
                    return RegistryHive.CurrentConfig;
                case "HKEY_CLASSES_ROOT":
                    return RegistryHive.ClassesRoot;
                case "HKEY_DYN_DATA":
                    return unchecked((RegistryHive)(int)0x80000006);
                case "HKEY_PERFORMANCE_DATA":
                    return RegistryHive.PerformanceData;
            }

            // Only full hive names are matched; short forms such as "HKLM" reach this throw.
            throw new ArgumentException(@"An invalid registry path was provided (must include hive - e.g. ""HKLM"" or ""HKEY_LOCAL_MACHINE"")");
        }

        /// <summary>
        ///   Gets a value from the registry. Simple type-inference wrapper around the default <see
        ///   cref="RegistryKey.GetValue(string)" />
        /// </summary>
        /// <typeparam name="TType">
        ///   The type of the value being fetched. This parameter is one of the primary reasons for this wrapper's existence, and will throw a <see cref="InvalidCastException" />
        ///   if the fetched value is the incorrect type.
        /// </typeparam>
        /// <param name="keyPath">
        ///   Key path including hive (like "HKEY_LOCAL_MACHINE")
        /// </param>
        /// <param name="valueName">
        ///   The value to fetch inside the key identified by <paramref name="keyPath" />
        /// </param>
        /// <param name="defaultValue">
        ///   Optional value denoting what to default to if the given value was not present in the given registry key
        /// </param>
        public static TType GetValue<TType>(string keyPath, string valueName, TType defaultValue = null)
            where TType : class
        {
            // The hive is validated first, so a bad hive throws before any registry access.
            RegistryHive hive = DatabaseScope.GetHive(keyPath);
            // Everything after the first backslash is the subpath, kept whole. A path holding only
            // a hive, such as "HKEY_CURRENT_USER", has no second element and throws
            // IndexOutOfRangeException; SetValue, DeleteValue and DeleteKeyTree split the same
            // way.
            string subpath = keyPath.Split(new[] { '\\' }, 2, StringSplitOptions.RemoveEmptyEntries)[1];
            return DatabaseScope.GetValue<TType>(hive, subpath, valueName, defaultValue);
        }

        /// <summary>
        ///   Gets a value from the registry. Simple type-inference wrapper around the default <see
        ///   cref="RegistryKey.GetValue(string)" />.
        /// </summary>
        /// <typeparam name="TType">
        ///   The type of the value being fetched. This parameter is one of the primary reasons for this wrapper's existence, and will throw a <see cref="InvalidCastException" />
        ///   if the fetched value is the incorrect type.
        /// </typeparam>
        /// <param name="hive">
        ///   Hive being getting the subpath from (like RegistryHive.LocalMachine)
        /// </param>
        /// <param name="subpath">
        ///   Registry path to open and get the value from (like HARDWARE\\DEVICEMAP\\SERIALCOMM, not HKLM\\HARDWARE\\DEVICEMAP\\SERIALCOMM)
        /// </param>
        /// <param name="valueName">
        ///   The value to get inside registry key/subpath <paramref name="subpath" />
        /// </param>
        /// <param name="defaultValue">
        ///   Optional value denoting what to default to if the given value was not present in the given registry key
        /// </param>
        public static TType GetValue<TType>(RegistryHive hive, string subpath, string valueName, TType defaultValue = null)
            where TType : class
        {
            // Always the 32-bit view, so on 64-bit Windows HKLM\SOFTWARE paths resolve under
            // WOW6432Node. A missing subkey gives null, which the next overload turns into the
            // default.
            using (RegistryKey regBase = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
            using (RegistryKey subKey = regBase.OpenSubKey(subpath))
            {
                return DatabaseScope.GetValue<TType>(subKey, valueName, defaultValue);
            }
        }

        /// <summary>
        ///   Gets a value from the registry. Simple type-inference wrapper around the default <see
        ///   cref="RegistryKey.GetValue(String)" />.
        /// </summary>
        /// <typeparam name="TType">
        ///   The type of the value being fetched. This parameter is one of the primary reasons for this wrapper's existence, and will throw a <see cref="InvalidCastException" />
        ///   if the fetched value is the incorrect type.
        /// </typeparam>
        /// <param name="key">
        ///   Key to get value from
        /// </param>
        /// <param name="valueName">
        ///   Value to get from registry key/subpath <paramref name="key" />
        /// </param>
        /// <param name="defaultValue">
        ///   Optional value denoting what to default to if the given value was not present in the given registry key
        /// </param>
        public static TType GetValue<TType>(RegistryKey key, string valueName, TType defaultValue = null)
            where TType : class
        {
            // A null key and a missing value both end in defaultValue.
            object regResult = key?.GetValue(valueName);

            // Non-string types are cast as stored and throw InvalidCastException on mismatch; a
            // REG_MULTI_SZ value must be requested as string[].
            if (regResult != null)
            {
                // Strings are fetched through ToString to ensure conversion is correct
                if (typeof(TType) == typeof(string))
                {
                    // An empty string counts as absent and yields defaultValue.
                    if (!string.IsNullOrEmpty(regResult.ToString()))
                    {
                        // Any stored kind can be read as string: a DWORD of 42 gives "42", while a
                        // REG_MULTI_SZ gives "System.String[]".
                        return (TType)(object)regResult.ToString();
                    }
                }
                else
                {
                    // Result assumed to be boxed, we'll let C# figure this one out by itself
                    return (TType)regResult;
                }
            }

            // Everything went well in the end - but no value was found in the registry for whatever reason, so using the given default
            return defaultValue;
        }

        /// <summary>
        /// Opens the current user's key below HKEY_USERS
        /// </summary>
        public static RegistryKey OpenUserKey()
        {
            // The USERNAME variable is mapped to a SID, which names the user's key below
            // HKEY_USERS; an unmapped name throws IdentityNotMappedException. The key is read-only
            // and the caller must dispose it.
            string toString = new NTAccount(
                Environment.GetEnvironmentVariable("USERNAME")).Translate(
                typeof(SecurityIdentifier)).ToString();

            return RegistryKey.OpenBaseKey(
                RegistryHive.Users,
                RegistryView.Registry32).OpenSubKey(toString);
        }

        /// <summary>
        /// Opens HKEY_CURRENT_USER
        /// </summary>
        public static RegistryKey OpenCurrentUser()
        {
            // The caller owns and must dispose the returned key.
            return RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
        }

        /// <summary>
        /// Opens HKEY_LOCAL_MACHINE
        /// </summary>
        public static RegistryKey OpenLocalMachine()
        {
            try
            {
                // Errors give null rather than an exception, so callers must check the result.
                return RegistryKey.OpenBaseKey(
                    RegistryHive.LocalMachine,
                    RegistryView.Registry32);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Opens a subkey of HKEY_LOCAL_MACHINE
        /// </summary>
        /// <param name="subpath">
        /// The subpath.
        /// </param>
        public static RegistryKey OpenLocalMachine(string subpath)
        {
            try
            {
                // The subkey has its own handle and stays usable after the base key is disposed.
                // Null when the subkey is missing or opening fails.
                using (RegistryKey key = DatabaseScope.OpenLocalMachine())
                {
                    return key?.OpenSubKey(subpath);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        ///   Adds a value to the registry. Simple wrapper around the default <see cref="RegistryKey.SetValue(string,object)" />
        /// </summary>
        /// <param name="keyPath">
        ///   Key path including hive (like "HKEY_LOCAL_MACHINE")
        /// </param>
        /// <param name="valueName">
        ///   Value to set inside key identified by <paramref name="keyPath" />
        /// </param>
        /// <param name="data">
        ///   Data to insert into given value at the given key
        /// </param>
        /// <param name="valueKind">
        ///   Explicit value kind to insert data into (e.g. REG_SZ, REG_EXPAND_SZ)
        /// </param>
        public static void SetValue(string keyPath, string valueName, object data, RegistryValueKind? valueKind = null)
        {
            RegistryHive hive = DatabaseScope.GetHive(keyPath);
            string subpath = keyPath.Split(new[] { '\\' }, 2, StringSplitOptions.RemoveEmptyEntries)[1];
            DatabaseScope.SetValue(hive, subpath, valueName, data, valueKind);
        }

        /// <summary>
        ///   Adds a value to the registry. Simple wrapper around the default <see cref="RegistryKey.SetValue(string,object)" />
        /// </summary>
        /// <param name="hive">
        ///   Hive the key is located in (like RegistryHive.LocalMachine)
        /// </param>
        /// <param name="subpath">
        ///   Path to the key + subkey to set the value in (like "SERIALCOMM")
        /// </param>
        /// <param name="valueName">
        ///   Value to set inside registry key/subpath <paramref name="subpath" />
        /// </param>
        /// <param name="data">
        ///   Data to set value to
        /// </param>
        /// <param name="valueKind">
        ///   Explicit value kind to insert data into (e.g. REG_SZ, REG_EXPAND_SZ)
        /// </param>
        public static void SetValue(RegistryHive hive, string subpath, string valueName, object data, RegistryValueKind? valueKind = null)
        {
            RegistryKey subKey = RegistryKey.OpenBaseKey(
                hive,
                RegistryView.Registry32);
            
            try
            {
                // CreateSubKey opens the key for writing and creates it and any missing parents,
                // so a new path needs no setup; it still throws when access is denied.
                using (var key = subKey.CreateSubKey(subpath))
                {
                    DatabaseScope.SetValue(key, valueName, data, valueKind);
                }
            }
            finally
            {
                // The base key is released even when creating the subkey or writing throws.
                subKey?.Dispose();
            }
        }

        /// <summary>
        ///   Adds a value to the registry. Simple wrapper around the default <see cref="RegistryKey.SetValue(string,object)" />
        /// </summary>
        /// <param name="key">
        ///   Key to set value into
        /// </param>
        /// <param name="valueName">
        ///   Value to set inside registry key <paramref name="key" />
        /// </param>
        /// <param name="data">
        ///   Data to set value to
        /// </param>
        /// <param name="valueKind">
        ///   Explicit value kind to insert data into (e.g. REG_SZ, REG_EXPAND_SZ)
        /// </param>
        public static void SetValue(RegistryKey key, string valueName, object data, RegistryValueKind? valueKind = null)
        {
            // Without a kind the type is inferred: int becomes REG_DWORD, string REG_SZ, string[]
            // REG_MULTI_SZ, byte[] REG_BINARY, other types their string form.
            if (valueKind.HasValue)
            {
                key.SetValue(valueName, data, valueKind.Value);
            }
            else
            {
                key.SetValue(valueName, data);
            }
        }

        /// <summary>
        /// DeleteValue
        /// </summary>
        /// <param name="keyPath">
        /// The key, including hive.
        /// </param>
        /// <param name="valueName">
        /// The value name.
        /// </param>
        public static void DeleteValue(string keyPath, string valueName)
        {
            RegistryHive hive = DatabaseScope.GetHive(keyPath);
            string subpath = keyPath.Split(new[] { '\\' }, 2, StringSplitOptions.RemoveEmptyEntries)[1];
            DatabaseScope.DeleteValue(hive, subpath, valueName);
        }

        /// <summary>
        /// DeleteValue
        /// </summary>
        /// <param name="hive">
        /// The hive.
        /// </param>
        /// <param name="subpath">
        /// The key.
        /// </param>
        /// <param name="valueName">
        /// The value name.
        /// </param>
        public static void DeleteValue(RegistryHive hive, string subpath, string valueName)
        {
            using (RegistryKey regBase = RegistryKey.OpenBaseKey(
                hive,
                RegistryView.Registry32))
            {
                DatabaseScope.DeleteValue(regBase, subpath, valueName);
            }
        }

        /// <summary>
        /// DeleteValue
        /// </summary>
        /// <param name="baseKey">
        ///   Base key that may contain the subkey holding the value.
        /// </param>
        /// <param name="subpath">
        /// The inner key path/subpath.
        /// </param>
        /// <param name="valueName">
        /// The value name.
        /// </param>
        public static void DeleteValue(RegistryKey baseKey, string subpath, string valueName)
        {
            if (baseKey != null)
            {
                // Opened writable because deletion needs write access; a missing subkey is skipped
                // silently.
                using (RegistryKey subKey = baseKey.OpenSubKey(subpath, true))
                {
                    if (subKey != null)
                    {
                        DatabaseScope.DeleteValue(subKey, valueName);
                    }
                }
            }
        }

        /// <summary>
        /// DeleteValue
        /// </summary>
        /// <param name="key">
        ///   Key to delete the value from.
        /// </param>
        /// <param name="valueName">
        /// The name.
        /// </param>
        public static void DeleteValue(RegistryKey key, string valueName)
        {
            if (key != null)
            {
                // false suppresses the exception for a missing value, so repeated deletes are
                // harmless.
                key.DeleteValue(valueName, false);
            }
        }

        /// <summary>
        ///   Deletes a subkey and its contents
        /// </summary>
        /// <param name="keyPath">
        ///   The key, including hive and subkey (like "HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\DeleteMe")
        /// </param>
        public static void DeleteKeyTree(string keyPath)
        {
            RegistryHive hive = DatabaseScope.GetHive(keyPath);
            string subpath = keyPath.Split(new[] { '\\' }, 2, StringSplitOptions.RemoveEmptyEntries)[1];
            DatabaseScope.DeleteKeyTree(hive, subpath);
        }

        /// <summary>
        ///   Deletes a key and its contents
        /// </summary>
        /// <param name="hive">
        ///   The hive that owns the key to delete (like RegistryHive.LocalMachine).
        /// </param>
        /// <param name="subpath">
        ///   The key + subkey to delete (like SYSTEM\CurrentControlSet\Services\DeleteMe)
        /// </param>
        public static void DeleteKeyTree(RegistryHive hive, string subpath)
        {
            using (var key = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
            {
                if (key != null)
                {
                    DatabaseScope.DeleteKeyTree(key, subpath);
                }
            }
        }

        /// <summary>
        ///   Deletes a key and its contents.
        /// </summary>
        /// <param name="baseKey">
        ///   The base key that owns the key to delete
        /// </param>
        /// <param name="subpath">
        ///   The key + subkey path to delete (like SYSTEM\CurrentControlSet\Services\DeleteMe)
        /// </param>
        public static void DeleteKeyTree(RegistryKey baseKey, string subpath)
        {
            if (baseKey != null)
            {
                // Removes the key with all its subkeys and values; false makes a missing key a
                // no-op.
                baseKey.DeleteSubKeyTree(subpath, false);
            }
        }
    }
}
