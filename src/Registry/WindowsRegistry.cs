/*
 * Reads, writes and deletes string values and subkeys under HKEY_LOCAL_MACHINE and
 * HKEY_CURRENT_USER. In a 64-bit process, HKLM writes and deletes whose path contains "software"
 * in any letter case are repeated on a second path. That path has Wow6432Node inserted as its
 * second segment, built the same way in HKLM_WriteValue and HKLM_DeleteWow6432NodeSubKey. Write
 * and delete failures are rethrown as WindowsRegistryException with the original failure as the
 * inner exception. Reads swallow every failure and return "".
 */
using System;
using Microsoft.Win32;

namespace Talvitra.Registry
{
    /// <summary>
    ///     For writing and reading to Windows Registry
    /// </summary>
    public static class WindowsRegistry
    {
        /// <summary>
        ///     Writes to HKLM a value into the Registry using the specified
        ///     key and RegistryKey.
        /// </summary>
        public static void HKLM_WriteValue(string masterKey, string key, string value)
        {
            try
            {
                // CreateSubKey opens the key if it exists and creates it otherwise. SetValue with
                // a string stores the value as a registry string.
                using (var _key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(masterKey))
                {
                    _key.SetValue(key, value);
                }

                if (Environment.Is64BitProcess)
                {
                    // The test matches "software" anywhere in the path, not only in the first
                    // segment, so "System\\SoftwareX" also gets the second write.
                    if (masterKey.ToLower().Contains("software"))
                    {
                        // For example, "SOFTWARE\\Vendor\\App" splits into three parts and becomes
                        // "SOFTWARE\\Wow6432Node\\Vendor\\App\\", always with a trailing
                        // backslash. A single segment such as "Software" only gains the backslash,
                        // because no second segment exists.
                        var folders = masterKey.Split('\\');
                        masterKey = "";
                        for (var i = 0; i < folders.Length; i++)
                        {
                            if (i == 1)
                            {
                                masterKey += "Wow6432Node";
                                masterKey += "\\";
                            }

                            masterKey += folders[i];
                            masterKey += "\\";
                        }

                        // The first write has already happened at this point, so a failure here
                        // leaves the value written on the first path only, and the failure is
                        // still rethrown.
                        using (var _key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(masterKey))
                        {
                            _key.SetValue(key, value);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Every failure from either write, including a null masterKey, ends up as the
                // inner exception of this WindowsRegistryException.
                throw new WindowsRegistryException(
                    "Exception in '" + System.Reflection.MethodBase.GetCurrentMethod().Name + "'. " + "Please see inner exception for more details.",
                    exp);
            }
        }

        /// <summary>
        /// Returns the value as text, or "" when it is missing or cannot be read. Unlike the HKLM
        /// writes, this method reads only the given path and never its Wow6432Node copy.
        /// </summary>
        public static string HKLM_GetValue(string masterKey, string key)
        {
            try
            {
                using (var _key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(masterKey))
                {
                    // OpenSubKey returns null for a missing key, and GetValue on that null throws.
                    // The catch below then turns it into "".
                    var _Result = _key.GetValue(key);

                    if (_Result == null)
                        return "";
                    else
                        return _Result.ToString();
                }
            }
            catch (Exception)
            {
                // Any failure, including a missing key or a refused access, looks the same to the
                // caller as an empty or absent value.
                return "";
            }
        }

        /// <summary>
        ///     Deletes a sub key from HKEY_LOCAL_MACHINE using the specified
        ///     key.
        /// </summary>
        public static void HKLM_DeleteSubKey(string masterKey)
        {
            try
            {
                // DeleteSubKey throws for a missing key or a key that still has subkeys. The inner
                // catch adds the process bitness to the message before the outer catch wraps it.
                try
                {
                    Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(masterKey);
                }
                catch (Exception exp)
                {
                    var _ExceptionText = "";
                    if (Environment.Is64BitProcess)
                    {
                        if (masterKey.ToLower().Contains("software"))
                        {
                            _ExceptionText = "64-bit App: " + exp.Message;
                            try
                            {
                                // Even when the main delete failed, the Wow6432Node copy is tried,
                                // and the message reports whether that attempt worked.
                                HKLM_DeleteWow6432NodeSubKey(masterKey);
                                _ExceptionText += " Key for 32-bit App was deleted successfuly though.";
                            }
                            catch (Exception wowExp)
                            {
                                _ExceptionText = _ExceptionText + ". " + wowExp.Message;
                            }
                        }
                        else
                        {
                            _ExceptionText = "64-bit App: " + exp.Message;
                        }
                    }
                    else
                    {
                        _ExceptionText = "32-bit App: " + exp.Message;
                    }

                    // This plain Exception carries only the built text, not exp as an inner
                    // exception, so the original stack is lost once the outer catch wraps it.
                    throw new Exception(_ExceptionText);
                }

                // Reached only after the main delete succeeded. The Wow6432Node copy must then
                // also exist, or its delete throws and the whole call fails.
                if (Environment.Is64BitProcess)
                {
                    if (masterKey.ToLower().Contains("software"))
                    {
                        HKLM_DeleteWow6432NodeSubKey(masterKey);
                    }
                }
            }
            catch (Exception exp)
            {
                throw new WindowsRegistryException(
                    "Exception in '" + System.Reflection.MethodBase.GetCurrentMethod().Name + "'. " + "Please see inner exception for more details.",
                    exp);
            }
        }

        /// <summary>
        /// Rebuilds the path with Wow6432Node as the second segment, in the same way as
        /// HKLM_WriteValue, and deletes that subkey. It reports failure as an exception whose
        /// message starts with "32-bit App: ", keeping the original exception as the inner one.
        /// </summary>
        private static void HKLM_DeleteWow6432NodeSubKey(string masterKey)
        {
            var folders = masterKey.Split('\\');
            masterKey = "";
            for (var i = 0; i < folders.Length; i++)
            {
                if (i == 1)
                {
                    masterKey += "Wow6432Node";
                    masterKey += "\\";
                }

                masterKey += folders[i];
                masterKey += "\\";
            }

            try
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(masterKey);
            }
            catch (Exception exp)
            {
                throw new Exception("32-bit App: " + exp.Message, exp);
            }
        }

        /// <summary>
        ///     Writes a value into the Registry using the specified key and
        ///     RegistryKey.
        /// </summary>
        public static void HKCU_WriteValue(string masterKey, string key, string value)
        {
            // The HKCU write only uses the given path and has no Wow6432Node copy.
            try
            {
                using (var _key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(masterKey))
                {
                    _key.SetValue(key, value);
                }
            }
            catch (Exception exp)
            {
                throw new WindowsRegistryException(
                    "Exception in '" + System.Reflection.MethodBase.GetCurrentMethod().Name + "'. " + "Please see inner exception for more details.",
                    exp);
            }
        }

        /// <summary>
        ///     Returns a value for the associated key from the Registry.  If
        ///     not found, returns a blank ("") value.
        /// </summary>
        public static string HKCU_GetValue(string masterKey, string key)
        {
            // Same pattern as HKLM_GetValue: a missing key or value, or any failure, returns "".
            try
            {
                using (var _key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(masterKey))
                {
                    var _Result = _key.GetValue(key);

                    if (_Result == null)
                        return "";
                    else
                        return _Result.ToString();
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        ///     Deletes a sub key from HKEY_CURRENT_USER using the specified
        ///     key.
        /// </summary>
        public static void HKCU_DeleteSubKey(string masterKey)
        {
            try
            {
                // Only the given path is deleted. A missing key or one with subkeys throws and is
                // wrapped below.
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(masterKey);
            }
            catch (Exception exp)
            {
                throw new WindowsRegistryException(
                    "Exception in '" + System.Reflection.MethodBase.GetCurrentMethod().Name + "'. " + "Please see inner exception for more details.",
                    exp);
            }
        }
    }
}
