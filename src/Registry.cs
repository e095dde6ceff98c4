/*
 * Wraps registry access for the application: each read, write or delete opens a key with
 * CreateSubKey under HKEY_CURRENT_USER (RegWriteStringHKLM under HKEY_LOCAL_MACHINE), does one
 * operation and closes the key, and on an exception logs the failure through WriteLogEntry to
 * LogFilePath instead of throwing. The static WriteLogEntry keeps a tab-separated text log that a
 * "Header" message starts over. RenameEmptyCLSID checks one CLSID key in two HKCU locations, using
 * CheckKey to count string values through the whole tree. When the tree has subkeys but no such
 * values, it renames the key by copying it with CopyKey and RecurseCopyKey and then deleting the
 * original.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace PST_Mover_for_Outlook
{
    /// <summary>
    /// Inside this class the bare name Registry resolves to this class, so calls to the framework
    /// registry spell out Microsoft.Win32.Registry in full.
    /// </summary>
    class Registry
    {
        /// <summary>
        /// Log target for the error path of every instance method. While it is null or shorter than
        /// four characters, WriteLogEntry writes nothing and errors are dropped silently.
        /// </summary>
        private String logFilePath;

        public string LogFilePath
        {
            get { return logFilePath; }
            set { logFilePath = value; }
        }

        /// <summary>
        /// Reads a REG_MULTI_SZ value. CreateSubKey creates the key if it is absent, so a read can
        /// leave an empty key behind. A missing value yields null. A value of another kind makes
        /// the cast throw, which is logged and leaves strRegReturn as the caller passed it.
        /// </summary>
        public void RegReadStringArray(string strRegKey, string strRegValue, ref string[] strRegReturn)
        {
            try
            {
                RegistryKey HKCURegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(strRegKey);
                strRegReturn = (string[])HKCURegKey.GetValue(strRegValue);
                HKCURegKey.Close();
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error reading registry key - " + strRegValue, ex.Message);
            }
        }

        /// <summary>
        /// Same lookup as the ref overload, but it returns the array, which is null when the value
        /// is missing or any step fails.
        /// </summary>
        public string[] RegReadStringArray(string strRegKey, string strRegValue)
        {
            String[] stringArray = null;
            try
            {
                RegistryKey HKCURegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(strRegKey);
                stringArray = (string[])HKCURegKey.GetValue(strRegValue);
                HKCURegKey.Close();
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error reading registry key - " + strRegValue, ex.Message);
            }
            return stringArray;
        }

        public void RegWriteStringArray(string strRegKey, string strRegValue, String[] strRegWrite)
        {
            try
            {
                RegistryKey HKCURegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(strRegKey);
                HKCURegKey.SetValue(strRegValue, strRegWrite, RegistryValueKind.MultiString);
                HKCURegKey.Close();
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error writing registry key - " + strRegValue, ex.Message);
            }
        }

        /// <summary>
        /// A missing value sets strRegReturn to null, not to an empty string. Only a failure, such
        /// as a non-string value making the cast throw, sets it to "".
        /// </summary>
        public void RegReadString(string strRegKey, string strRegValue, ref string strRegReturn)
        {
            try
            {
                RegistryKey HKCURegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(strRegKey);
                strRegReturn = (string)HKCURegKey.GetValue(strRegValue);
                HKCURegKey.Close();
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error reading registry key - " + strRegValue, ex.Message);
                strRegReturn = "";
            }
        }

        /// <summary>
        /// The cast result replaces the "" default, so a missing value returns null. An exception
        /// is logged and returns "".
        /// </summary>
        public string RegReadString(string strRegKey, string strRegValue)
        {
            String returnString = "";
            try
            {
                RegistryKey HKCURegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(strRegKey);
                returnString = (string)HKCURegKey.GetValue(strRegValue);
                HKCURegKey.Close();
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error reading registry key - " + strRegValue, ex.Message);
                return "";
            }
            return returnString;
        }

        public void RegWriteString(string strRegKey, string strRegValue, String strRegWrite)
        {
            try
            {
                RegistryKey HKCURegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(strRegKey);
                HKCURegKey.SetValue(strRegValue, strRegWrite, RegistryValueKind.String);
                HKCURegKey.Close();
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error writing registry key - " + strRegValue, ex.Message);
            }
        }

        /// <summary>
        /// The one-byte array {0} comes back only when an exception occurs before the assignment,
        /// for example when the stored value is not a byte array. A missing value returns null.
        /// </summary>
        public byte[] RegReadBinary(string strRegKey, string strRegValue)
        {
            byte[] regReturn = { 0 };
            try
            {
                RegistryKey HKCURegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(strRegKey);
                regReturn = (byte[])HKCURegKey.GetValue(strRegValue);
                HKCURegKey.Close();
                return regReturn;
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error reading registry key - " + strRegValue, ex.Message);
                return regReturn;
            }
        }

        public void RegWriteBinary(string strRegKey, string strRegValue, byte[] RegWrite)
        {
            try
            {
                RegistryKey HKCURegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(strRegKey);
                HKCURegKey.SetValue(strRegValue, RegWrite, RegistryValueKind.Binary);
                HKCURegKey.Close();
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error writing registry key - " + strRegValue, ex.Message);
            }
        }

        public void RegWriteStringHKCU(string strRegKey, string strRegValue, String strRegWrite)
        {
            try
            {
                RegistryKey HKCURegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(strRegKey);
                HKCURegKey.SetValue(strRegValue, strRegWrite, RegistryValueKind.String);
                HKCURegKey.Close();
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error writing registry key - " + strRegValue, ex.Message);
            }
        }

        /// <summary>
        /// Writes under HKEY_LOCAL_MACHINE. Creating or writing keys there needs write rights on
        /// that hive, and a refusal is logged like any other failure.
        /// </summary>
        public void RegWriteStringHKLM(string strRegKey, string strRegValue, String strRegWrite)
        {
            try
            {
                RegistryKey HKLMRegKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(strRegKey);
                HKLMRegKey.SetValue(strRegValue, strRegWrite, RegistryValueKind.String);
                HKLMRegKey.Close();
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error writing registry key - " + strRegValue, ex.Message);
            }
        }

        /// <summary>
        /// Deleting a value that does not exist throws, and the exception is logged. The key is
        /// created first if it was absent, so it remains after the call.
        /// </summary>
        public void RegDeleteValue(string strRegKey, string strRegValue)
        {
            try
            {
                RegistryKey HKCURegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(strRegKey);
                HKCURegKey.DeleteValue(strRegValue);
                HKCURegKey.Close();
            }
            catch (Exception ex)
            {
                WriteLogEntry(logFilePath, "Error deleting registry key - " + strRegValue, ex.Message);
            }
        }

        /// <summary>
        /// Appends one line per call. A path under four characters, including the empty string, is
        /// ignored. Every exception, a null path or null data included, is swallowed, so logging
        /// never interrupts the caller.
        /// </summary>
        public static void WriteLogEntry(string path, string message, string data)
        {
            try
            {
                if (path.Length >= 4)
                {
                    // A "Header" message deletes the old file so that AppendText starts a fresh
                    // log.
                    if (message == "Header")
                    {
                        File.Delete(path);
                    }
                    using (StreamWriter sw = File.AppendText(path))
                    {
                        if (message == "Header")
                        {
                            sw.WriteLine(data);
                            sw.WriteLine(DateTime.Now + "\t" + "Running Process Name" + "\t" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name);
                            sw.WriteLine(DateTime.Now + "\t" + "Process Version" + "\t" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
                        }
                        else
                        {
                            // Tabs and line breaks are stripped from data so it cannot add lines
                            // or columns, e.g. "Access\r\ndenied" becomes "Accessdenied".
                            string logline = DateTime.Now + "\t" + message + "\t" + data.Replace("\t", "").Replace("\n", "").Replace("\r", "");
                            sw.WriteLine(logline);
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// When replace is true, six characters become numeric codes without a trailing semicolon,
        /// e.g. "C:\a" becomes "C&amp;#58&amp;#92a". None of the inserted codes contains a
        /// character that a later Replace changes, so nothing is encoded twice. A null source
        /// throws, and the catch returns null.
        /// </summary>
        public string WS1ReplaceStrings(string source, bool replace)
        {
            try
            {
                if (replace)
                {
                    return source.Replace("\"", "&#34").Replace("'", "&#39").Replace("\\", "&#92").Replace("/", "&#47").Replace(":", "&#58").Replace(";", "&#59");
                }
                else
                {
                    return source;
                }
            }
            catch
            {
                return source;
            }
        }

        /// <summary>
        /// Adds text only for locations where the key exists, so an empty result means neither
        /// location was found. Any exception discards the text gathered so far and returns the
        /// fixed error message.
        /// </summary>
        public string RenameEmptyCLSID()
        {
            string returnString = "";
            #region rename empty clsid and replace in registry
            try
            {
                System.Collections.Generic.List<string> outlookPstSearchValue = new System.Collections.Generic.List<string>();
                outlookPstSearchValue.Add("SOFTWARE\\Classes\\CLSID\\{0006F033-0000-0000-C000-000000000046}");
                outlookPstSearchValue.Add("SOFTWARE\\WOW6432Node\\Classes\\CLSID\\{0006F033-0000-0000-C000-000000000046}");
                string keyName = "{0006F033-0000-0000-C000-000000000046}";

                foreach (string location in outlookPstSearchValue)
                {
                    // The counters reset for each location. keyCount includes the key itself, and
                    // valueCount counts qualifying string values anywhere in its tree.
                    int valueCount = 0;
                    int keyCount = 0;
                    RegistryKey originalKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(location, true);
                    // Opens the Key for read/write access
                    if (originalKey != null)
                    //Have Key   
                    {
                        keyCount = keyCount + 1;
                        System.Collections.Generic.List<string> keyValueNames = new System.Collections.Generic.List<string>(originalKey.GetValueNames());
                        foreach (string keyValueName in keyValueNames)
                        {
                            // Only REG_SZ values of four or more characters count, so an empty
                            // default value or a short string does not block the rename. Other
                            // value kinds are ignored.
                            if (originalKey.GetValueKind(keyValueName) == RegistryValueKind.String && originalKey.GetValue(keyValueName).ToString().Length > 3)
                            {
                                valueCount = valueCount + 1;
                            }
                        }

                        System.Collections.Generic.List<string> keySubKeyNames = new System.Collections.Generic.List<string>(originalKey.GetSubKeyNames());
                        foreach (string keySubKeyName in keySubKeyNames)
                        {
                            // Subkeys are opened read-only. CheckKey adds to both counters through
                            // ref and closes each child. Its returned text is not used.
                            CheckKey(originalKey.OpenSubKey(keySubKeyName), ref valueCount, ref keyCount);
                        }

                        // Renames only when no value was counted and at least one subkey exists.
                        // For example, the key plus one subkey holding an empty default gives
                        // valueCount 0 and keyCount 2. A key with no subkeys keeps keyCount at 1
                        // and takes the else branch even when it has no values.
                        if (valueCount == 0 && keyCount > 1)
                        {
                            //Rename clsid key
                            RegistryKey parentKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(location.Replace("\\" + keyName,""), true);
                            // The parent is the location with "\" + keyName removed. It is opened
                            // writable because RenameSubKey creates and deletes subkeys under it.
                            if (parentKey != null)
                            {
                                returnString = returnString + RenameSubKey(parentKey, keyName, keyName + "-Renamed") + "  \r\n";
                                parentKey.Close();
                            }
                        }
                        else
                        {
                            returnString = returnString + originalKey.Name + " contains values within tree and will not be renamed.  ";
                        }
                        originalKey.Close();
                    }
                }
                #endregion
                return returnString;
            }
            catch
            {
                return "Error cleaning up empty CLSID";
            }
        }

        /// <summary>
        /// Adds key and all its descendants to keyCount and their qualifying strings to valueCount,
        /// then closes key. A null key, as OpenSubKey returns for a missing subkey, is skipped. An
        /// exception ends only this branch: the counts already added remain.
        /// </summary>
        public string CheckKey(RegistryKey key, ref int valueCount, ref int keyCount)
        {
            string retString = "";
            #region count values in key tree
            try
            {
                if (key != null)
                //Have Key   
                {
                    keyCount = keyCount + 1;
                    System.Collections.Generic.List<string> keyValueNames = new System.Collections.Generic.List<string>(key.GetValueNames());
                    foreach (string keyValueName in keyValueNames)
                    {
                        if (key.GetValueKind(keyValueName) == RegistryValueKind.String && key.GetValue(keyValueName).ToString().Length > 3)
                        {
                            valueCount = valueCount + 1;
                        }
                    }
                    System.Collections.Generic.List<string> keySubKeyNames = new System.Collections.Generic.List<string>(key.GetSubKeyNames());
                    foreach (string keySubKeyName in keySubKeyNames)
                    {
                        CheckKey(key.OpenSubKey(keySubKeyName), ref valueCount, ref keyCount);
                    }
                    key.Close();
                }
                #endregion
                return retString;
            }
            catch
            {
                return "Error checking key.";
            }
        }

        /// <summary>
        /// RegistryKey offers no rename, so the key is copied under the new name and the original
        /// tree is then deleted. If the copy throws, the delete is skipped and the original stays
        /// in place.
        /// </summary>
        public string RenameSubKey(RegistryKey pKey, string sourceKeyName, string newName)
        {
            try
            {
                CopyKey(pKey, sourceKeyName, newName);
                pKey.DeleteSubKeyTree(sourceKeyName);
            return "Renamed " + pKey.Name + @"\" + sourceKeyName + " without error.  Outlook and PSTM will need to be restarted for the changes to take effect.";
            }
            catch
            {
                return "Error renaming key.  " + sourceKeyName;
            }
        }

        /// <summary>
        /// CreateSubKey opens destKey if it already exists, so the copy merges into an existing
        /// destination. A missing srcKey leaves sKey null and the recursion throws to the caller.
        /// Otherwise the result is true.
        /// </summary>
        public bool CopyKey(RegistryKey pKey, string srcKey, string destKey)
        {
            RegistryKey oKey = pKey.CreateSubKey(destKey);
            RegistryKey sKey = pKey.OpenSubKey(srcKey);
            RecurseCopyKey(sKey, oKey);
            sKey.Close();
            oKey.Close();
            return true;
        }

        /// <summary>
        /// Copies depth-first: first the values, keeping each value's kind, then each subkey is
        /// created and filled, with both child handles closed before the next sibling.
        /// </summary>
        private void RecurseCopyKey(RegistryKey sKey, RegistryKey destKey)
        {
            string[] valueNames = sKey.GetValueNames();
            foreach (string valueName in valueNames)
            {
                object objValue = sKey.GetValue(valueName);
                RegistryValueKind valKind = sKey.GetValueKind(valueName);
                destKey.SetValue(valueName, objValue, valKind);
            }
            string[] sNames = sKey.GetSubKeyNames();
            foreach (string sName in sNames)
            {
                RegistryKey sourceChild = sKey.OpenSubKey(sName);
                RegistryKey destChild = destKey.CreateSubKey(sName);
                RecurseCopyKey(sourceChild, destChild);
                sourceChild.Close();
                destChild.Close();
            }
        }
    }
}
