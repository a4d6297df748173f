using System;
using System.Runtime.InteropServices;

namespace FENTETRO.NevoUtil
{
    /// <summary>
    /// Utility class to wrap win32 API exposed to .Net/C# in a managable object oriented
    /// API.
    /// </summary>
    public class Win32Wrapper
    {
        public const string SHELLEXECUTEEX_OPEN = "open";

        #region Structures/Enums

        public enum WAIT_SIGNAL : uint
        {
            WAIT_OBJECT_0 = 0x00000000,
            WAIT_TIMEOUT = 0x00000102,
            WAIT_FAILED = 0xFFFFFFFF,
        };

        private enum FILE_NOTIFY : uint
        {
            FILE_NOTIFY_CHANGE_FILE_NAME = 0x00000001,   // file name changed
            FILE_NOTIFY_CHANGE_DIR_NAME = 0x00000002,   // directory name changed
            FILE_NOTIFY_CHANGE_ATTRIBUTES = 0x00000004,   // attributes changed
            FILE_NOTIFY_CHANGE_SIZE = 0x00000008,   // file size changed
            FILE_NOTIFY_CHANGE_LAST_WRITE = 0x00000010,   // last write time changed
        };

        public const uint INVALID_HANDLE = 0xFFFFFFFF;

        /// <summary>
        /// Shows windows
        /// </summary>
        public const int SW_SHOW = 5;

        /// <summary>
        /// The SIP states
        /// </summary>
        public enum SIP
        {
            UP = 0,
            DOWN = 1,
            FORCEDOWN = 2,
            UNCHANGED = 3,
            INPUTDIALOG = 4
        }

        /// <summary>
        /// Codes for VK_APPx messages.
        /// </summary>
        public enum VKAPP : byte
        {
            APP1 = 0xc1,
            APP2 = 0xc2,
            APP3 = 0xc3,
            APP4 = 0xc4
        }

        public const uint SH_MESSAGEID = 0x984;    // magic id

        // uFlag value of ShNotificationStruct is SHNF_DISPLAYON
        private enum SHFS : uint
        {
            SHOWTASKBAR = 0x0001,
            HIDETASKBAR = 0x0002,
            SHOWSIPBUTTON = 0x0004,
            HIDESIPBUTTON = 0x0008,
            SHOWSTARTICON = 0x0010,
            HIDESTARTICON = 0x0020
        }

        // uType value of ShNotificationStruct
        private enum SHNP : uint
        {
            INFORM = 0x1b1,
            ICONIC = 0
        }

        // uFlag value of ShNotificationStruct
        private enum SHNUM : uint
        {
            SHNF_STRAIGHTTOTRAY = 0x0001,
            SHNF_CRITICAL = 0x0002, // this notification cannot wait, we must display it now
            SHNF_FORCEMESSAGE = 0x0008, // force message notification to be displayed 
            SHNF_DISPLAYON = 0x0010 // display or hide a certain component, specified using the ShNotificationStruct
        }

        const uint SHNUM_DEFAULT1 = 1;

        #endregion

        [DllImport("coredll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("coredll.dll", EntryPoint = "GetDiskFreeSpaceEx")]
        public static extern bool GetDiskFreeSpaceEx(string folderName, ref long uliFreeBytesToUser,
                ref long uliTotalBytes, ref long uliFreeBytes);

        [DllImport("coredll.dll", EntryPoint = "FindFirstChangeNotification")]
        public static extern uint FindFirstChangeNotification(string folderName, bool bWatchSubtree,
                uint dwNotifyFilter);

        [DllImport("coredll.dll", EntryPoint = "WaitForSingleObject")]
        public static extern uint WaitForSingleObject(uint handle, uint dwMilliseconds);

        [DllImport("coredll.dll", EntryPoint = "CloseHandle")]
        public static extern bool CloseHandle(uint handle);


        [DllImport("coredll.dll", EntryPoint = "SendMessage")]
        public static extern IntPtr SendMessage(uint handle, uint message, uint wparam, uint lparam);


        [DllImport("coredll.dll", EntryPoint = "GetFocus")]
        public static extern uint GetFocus();


        /// <summary>
        /// Each new instance replaces the shared one, so constructing directly changes what
        /// Singleton returns.
        /// </summary>
        static Win32Wrapper _singleton = null;

        public Win32Wrapper()
        {
            _singleton = this;
        }

        public static Win32Wrapper Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new Win32Wrapper();
                }

                return _singleton;
            }
        }



        /// <summary>
        /// Stored only; nothing in this class reads it, so setting it has effect only where other
        /// code uses it.
        /// </summary>
        static uint _hwndParent = 0;

        /// <summary>
        /// Set per application to indicate it's owner.  Reflects what the parent
        /// window is.  This affects dialogs and will show it's parent.
        /// 
        /// NOTE:  Please run this ASAP
        /// </summary>
        public static uint ParentWindow
        {
            get { return _hwndParent; }
            set { _hwndParent = value; }
        }

        /// <summary>
        /// Find a window handle by name
        /// </summary>
        /// <param name="windowName"></param>
        /// <returns></returns>
        public static uint FindWindow(string windowName)
        {
            // Passing a null class name matches on the title alone; zero means no window was
            // found.
            return (uint)(FindWindow(null, windowName)).ToInt32();
        }

        /// <summary>
        /// Find if there is enough space given specified folder name (mounted path) and a minimum value
        /// to be required
        /// </summary>
        /// <param name="folderName"></param>
        /// <param name="minStorageSize"></param>
        /// <returns></returns>
        public static bool HasEnoughDiskSpace(string folderName, long minStorageSize)
        {
            long uliFreeBytesToUser = 0;
            long uliTotalBytes = 0;
            long uliFreeBytes = 0;

            bool retVal = false;

            try
            {
                if (GetDiskFreeSpaceEx(folderName, ref uliFreeBytesToUser, ref uliTotalBytes, ref uliFreeBytes))
                {
                    // The free space has to be strictly greater than the minimum; equal space
                    // returns false, as does any failed call.
                    if (uliFreeBytesToUser > minStorageSize)
                    {
                        retVal = true;
                    }
                }
            }
            catch (Exception) { }

            return retVal;
        }


        /// <summary>
        /// Set change notification of a folder
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public static uint SetFolderChangeNotification(string folderName)
        {
            // A null folder returns INVALID_HANDLE without calling the system, and callers must
            // compare against it before waiting on or closing the handle.
            uint retVal = INVALID_HANDLE;
            if (folderName != null)
            {
                // Subtrees are watched but only directory name changes are reported; file creation
                // or writes inside them do not signal the handle.
                retVal = FindFirstChangeNotification(folderName, true,
                        (uint)FILE_NOTIFY.FILE_NOTIFY_CHANGE_DIR_NAME);
            }
            return retVal;
        }

    }
}
