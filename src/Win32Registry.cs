/*
 * Wraps the Windows CE coredll registry functions around a single open key handle that reads and
 * writes go through. OpenRegistry closes any current handle, then opens the subkey or creates it
 * if opening fails. The handle is kept in _CurrentRegistryKey, which the other methods check, with
 * 0 meaning closed. SetRegistryValue turns a string, byte array or 32-bit integer into bytes plus
 * a type code. GetRegistryValue asks for the size first, then the data, converts it back, and
 * writes the default when the value is missing. An exception in either closes the key, so
 * OpenRegistry must be called again before further access.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace FENTETRO.NevoUtil
{
    /// <summary>
    /// Registry API for Windows CE 5.0
    /// </summary>
    public class Win32Registry
    {
        #region Enumeration Definitions

        // used to represent the possible values for the root node of the registry
        public enum CERootRegistryKey : uint
        {
            /// <summary>
            /// These values are cast to uint and passed straight in as hKey to RegOpenKeyEx and
            /// RegCreateKeyEx.
            /// </summary>
            HKEY_CLASSES_ROOT = 0x80000000,
            HKEY_CURRENT_USER = 0x80000001,
            HKEY_LOCAL_MACHINE = 0x80000002,
            HKEY_USERS = 0x80000003
        }

        // possible return values for registry functions
        public enum RegistryReturnValue
        {
            /// <summary>
            /// The code only ever compares against ERROR_SUCCESS, so any nonzero native result
            /// counts as failure, not just ERROR_FAIL.
            /// </summary>
            ERROR_SUCCESS = 0,
            ERROR_FAIL = 1
        }

        // possible value types to store in a registry entry
        public enum RegistryValueType : uint
        {
            /// <summary>
            /// Passed as dwType to RegSetValueEx and compared with lpType from RegQueryValueEx;
            /// only REG_SZ, REG_EXPAND_SZ, REG_BINARY and REG_DWORD are converted by this class.
            /// </summary>
            REG_NONE = 0x00000000,
            REG_SZ = 0x00000001,
            REG_EXPAND_SZ = 0X00000002,
            REG_BINARY = 0X00000003,
            REG_DWORD = 0X00000004,
            REG_DWORD_BIG_ENDIAN = 0X00000005,
            REG_LINK = 0X00000006,
            REG_MULTI_SZ = 0X00000007,
            REG_RESOURCE_LIST = 0X00000008,
            REG_FULL_RESOURCE_DESCRIPTOR = 0X00000009,
            REG_RESOURCE_REQUIREMENTS_LIST = 0X0000000A,
            REG_QWORD = 0X0000000B,
            REG_MUI_SZ = 0X00000015,
        }

        #endregion

        /// <summary>
        /// Native handle of the open key; 0 means none is open, which HasRegistryKey, CloseRegistry
        /// and both value methods depend on, and Init and the failure paths reset it to 0.
        /// </summary>
        private uint _CurrentRegistryKey;

        [DllImport("coredll.dll", EntryPoint = "RegOpenKeyEx")]
        public static extern int RegOpenKeyEx(uint hKey, string lpSubKey, uint ulOptions,
                uint samDesired, ref uint phkResult);

        [DllImport("coredll.dll", EntryPoint = "RegCreateKeyEx", SetLastError = true)]
        private static extern int RegCreateKeyEx(uint hKey, string lpSubKey, uint lpReserved,
                string lpClass, uint dwOptions, uint samDesired, System.IntPtr lpSecurityAttributes,
                ref uint phkResult, ref uint lpdwDisposition);


        [DllImport("coredll.dll", EntryPoint = "RegQueryValueEx")]
        public static extern int RegQueryValueEx(uint hKey, string lpValueName, uint lpReserved,
                ref uint lpType, byte[] lpData, ref uint lpcbData);


        [DllImport("coredll.dll", EntryPoint = "RegSetValueEx")]
        public static extern int RegSetValueEx(uint hKey, string lpValueName, uint Reserved,
                uint dwType, byte[] lpData, uint cbData);


        [DllImport("coredll.dll", EntryPoint = "RegCloseKey")]
        public static extern int RegCloseKey(uint hKey);

        static Win32Registry _singleton = null;

        public Win32Registry()
        {
            // Each construction replaces the shared instance, so Singleton returns the most
            // recently constructed object, and each instance keeps its own key handle.
            _singleton = this;
            // initialize all value to it's default value
            Init();
        }

        public static Win32Registry Singleton
        {
            get
            {
                // Created on first access only if no constructor has run yet.
                if (_singleton == null)
                {
                    _singleton = new Win32Registry();
                }

                return _singleton;
            }
        }

        private void Init()
        {
            _CurrentRegistryKey = 0;
        }

        public void Dispose()
        {
            // Only releases the native handle; the object can still be reopened with OpenRegistry.
            CloseRegistry();
        }

        /// <summary>
        /// Opens a registry key, creating it if it does not exist. SubKey is the path of the entry e.g.
        /// "software\\NevoStudios"
        /// </summary>
        /// <param name="rootKey"></param>
        /// <param name="subKeyName"></param>
        /// <returns></returns>
        public bool OpenRegistry(CERootRegistryKey rootKey, string subKeyName)
        {
            bool rtnVal = false;
            try
            {
                // Closing first releases the previous handle before the ref parameter below
                // overwrites _CurrentRegistryKey with the new one.
                CloseRegistry();

                int result = RegOpenKeyEx((uint)rootKey, subKeyName, 0, 0, ref _CurrentRegistryKey);
                if (result == (int)RegistryReturnValue.ERROR_SUCCESS)
                {
                    // registry key is opened successfully
                    rtnVal = true;
                }
                else
                {
                    // Create the key
                    uint lpdwDisposition = 0;

                    // Reached whenever the open call fails for any reason; the disposition telling
                    // whether the key was created or already existed is not read.
                    result = RegCreateKeyEx((uint)rootKey, subKeyName, 0, "", 0, 0, System.IntPtr.Zero, ref _CurrentRegistryKey, ref lpdwDisposition);
                    if (result == (int)RegistryReturnValue.ERROR_SUCCESS)
                    {
                        // registry key is created and opened successfully
                        rtnVal = true;
                    }
                }
            }
            catch (Exception)
            {
                // Resetting makes HasRegistryKey report closed after an interop exception, even if
                // a handle was partly written.
                _CurrentRegistryKey = 0;
                rtnVal = false;
            }

            return rtnVal;
        }

        /// <summary>
        /// Closes a registry entry
        /// </summary>
        public void CloseRegistry()
        {
            if (_CurrentRegistryKey != 0)
            {
                RegCloseKey(_CurrentRegistryKey);
                _CurrentRegistryKey = 0;
            }
        }

        /// <summary>
        /// Returns if registry is opened
        /// </summary>
        /// <returns></returns>
        public bool HasRegistryKey()
        {
            if (_CurrentRegistryKey == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Sets a value in the registry key store.
        /// 
        /// Supported Types are: String, Byte[], Int32 and UInt32
        /// 
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="objValue"></param>
        public bool SetRegistryValue(string fieldName, object objValue)
        {
            bool rtnVal = false;

            try
            {
                // A null value and a closed key both end in the catch below, so the method returns
                // false and closes the key.
                if (HasRegistryKey() && objValue != null)
                {
                    RegistryValueType registryValueType;

                    byte[] data;
                    // Matching on the exact type name means, for example, an Int64 or Int16 value
                    // falls to the default case and the write fails.
                    switch (objValue.GetType().ToString())
                    {
                        case "System.String":
                            registryValueType = RegistryValueType.REG_SZ;
                            // Stores UTF-16 bytes with no terminating null, e.g. "ab" becomes 4
                            // bytes; GetRegistryValue trims trailing nulls, so the string reads
                            // back either way.
                            data = System.Text.Encoding.Unicode.GetBytes((string)objValue);
                            break;
                        case "System.Byte[]":
                            registryValueType = RegistryValueType.REG_BINARY;
                            data = (byte[])objValue;
                            break;
                        case "System.Int32":
                            registryValueType = RegistryValueType.REG_DWORD;
                            // Int32 and UInt32 are both stored as REG_DWORD in machine byte order,
                            // and GetRegistryValue returns UInt32, so storing -1 reads back as
                            // 4294967295.
                            data = BitConverter.GetBytes((Int32)objValue);
                            break;
                        case "System.UInt32":
                            registryValueType = RegistryValueType.REG_DWORD;
                            data = BitConverter.GetBytes((UInt32)objValue);
                            break;
                        default:
                            throw new ArgumentException("Value type is not a supported type");
                    }

                    if (RegSetValueEx(_CurrentRegistryKey, fieldName, 0, (uint)registryValueType, data, (uint)data.Length) ==
                        (int)RegistryReturnValue.ERROR_SUCCESS)
                    {
                        rtnVal = true;
                    }
                    else
                    {
                        throw new ExternalException("Error writing to the RegistryKey");
                    }
                }
                else
                {
                    throw new UnauthorizedAccessException("Cannot set value on RegistryKey because Registry is not opened");
                }
            }
            catch (Exception)
            {
                // Any failure closes the key, so later reads and writes fail until OpenRegistry
                // succeeds again.
                CloseRegistry();
                rtnVal = false;
            }

            return rtnVal;

        } // end of method SetRegistryValue

        /// <summary>
        /// Get value from registry key store
        /// 
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public object GetRegistryValue(string fieldName, object defaultValue)
        {
            object rtnVal = defaultValue;
            try
            {
                if (HasRegistryKey())
                {
                    uint lpType = 0;
                    uint lpcbData = 0;
                    byte[] data = null;

                    // Get the correct size of the data
                    int result = RegQueryValueEx(_CurrentRegistryKey, fieldName, 0, ref lpType, null, ref lpcbData);
                    // The first query passes a null buffer only to learn the size in lpcbData; a
                    // failed query or a zero length is treated as a missing value.
                    if (result == (int)RegistryReturnValue.ERROR_SUCCESS && lpcbData > 0)
                    {
                        // Make room for the data
                        data = new byte[lpcbData];

                        // Get the value in that location
                        result = RegQueryValueEx(_CurrentRegistryKey, fieldName, 0, ref lpType, data, ref lpcbData);
                        if (result == (int)RegistryReturnValue.ERROR_SUCCESS && data != null)
                        {
                            RegistryValueType registryValueType = (RegistryValueType)lpType;

                            switch (registryValueType)
                            {
                                case RegistryValueType.REG_BINARY:
                                    rtnVal = data;
                                    break;
                                case RegistryValueType.REG_DWORD:
                                    // A DWORD always comes back as UInt32, whatever integer type
                                    // was written.
                                    rtnVal = BitConverter.ToUInt32(data, 0);
                                    break;
                                case RegistryValueType.REG_SZ:
                                case RegistryValueType.REG_EXPAND_SZ:
                                    // Decodes the byte count reported by the second query and
                                    // drops trailing null characters, e.g. the 6 bytes of "ab\0"
                                    // give "ab".
                                    rtnVal = System.Text.Encoding.Unicode.GetString(data, 0, (int)lpcbData).TrimEnd('\0');
                                    break;
                                default:
                                    // Other types, such as REG_MULTI_SZ or REG_QWORD, return
                                    // defaultValue without overwriting the stored value.
                                    rtnVal = defaultValue;
                                    break;
                            }
                        }

                        // Returns here even when the second query fails, yielding defaultValue
                        // without writing it.
                        return rtnVal;
                    }

                    // Store the default
                    if (defaultValue != null)
                    {
                        // Writes the default back so the next read finds it; if the write fails,
                        // SetRegistryValue closes the key but the default is still returned.
                        SetRegistryValue(fieldName, defaultValue);
                    }
                }
                else
                {
                    // A closed key is turned into an exception so that the catch below returns
                    // null rather than defaultValue.
                    throw new ObjectDisposedException("The RegistryKey being manipulated is closed (closed keys cannot be accessed).");
                }
            }
            catch (Exception)
            {
                CloseRegistry();
                // On any failure callers get null instead of defaultValue, and the key is closed.
                rtnVal = null;
            }

            return rtnVal;

        }// end of method GetRegistryValue
    }
}
