/*
 * Shared constants for the Nevo code, all in one class with no instance state: values for the
 * active PDA section, wheel-control icon types, a menu command enum, file and folder paths,
 * registry key and value names, and capacity limits. All are compile-time constants except the
 * minimum storage size, a public static field that can be changed at run time. SelectFileStore
 * copies that field once, when each dialog is built. It also uses the user registry key and its
 * TempDir value name to load and save the chosen folder.
 */
namespace FENTETRO.NevoUtil {
    public class NevoDefines {
        #region definitions
		//
		// Active section for PDA used in NevoPDA object
		//	Home Section, the first page is the Device page and the following pages are user's own pages
		//	Shortcut Section, currently not used
		//	Control Section, current page is Device page
		//	Favorite Section, current page is user's own pages
		//	Media Manager Section, user media assignment
		//
        public const int VALSTATUS_ACTIVESECTION_HOME = 0;
		/// <summary>
		/// These are plain int constants, not an enum, so nothing stops a caller from passing a
		/// value outside 0 to 4.
		/// </summary>
		public const int VALSTATUS_ACTIVESECTION_SHORTCUTS = 1;
		public const int VALSTATUS_ACTIVESECTION_CONTROL = 2;
		public const int VALSTATUS_ACTIVESECTION_FAVORITES = 3;
		public const int VALSTATUS_ACTIVESECTION_MEDIAMANAGER = 4;

        //
		// Wheel Control used in Device, Shortcut, Favorite pages
        //
		public const int VALHALLAWHEELCTRL_WHEELSTEPS = 2;
		/// <summary>
		/// Icon type codes start at 1, so 0 is not a defined icon type.
		/// </summary>
		public const int VALHALLAWHEELICONTYPE_DEVICE = 1;
		public const int VALHALLAWHEELICONTYPE_SHORTCUT = 2;
		public const int VALHALLAWHEELICONTYPE_FUNCTION = 3;
		public const int VALHALLAWHEELICONTYPE_UPNP = 4;

        /// <summary>
        /// This is a separate constant from NEVOMAXROOMDEVICES, which is also 14, so changing one
        /// does not change the other.
        /// </summary>
        public const int VALHALLAWHEELCTRL_MAXDEVICES =14;


		/// <summary>
		/// Every member has an explicit value from 1 to 22 and none is 0, so
		/// default(NevoMenuCommand) is not a named command.
		/// </summary>
		public enum NevoMenuCommand {
			NEVOMENU_ADDDEVICE	= 1,
			NEVOMENU_EDITDEVICE = 2,
			NEVOMENU_DELETEDEVICE = 3,
			NEVOMENU_STORAGEOPTIONS = 4,

			NEVOMENU_ADDPAGE = 5,
			NEVOMENU_EDITPAGE = 6,
			NEVOMENU_DELETEPAGE = 7,
			NEVOMENU_ADDDWIDGET = 8,
			NEVOMENU_EDITWIDGET = 9,
			NEVOMENU_DELETEWIDGET = 10,

			NEVOMENU_ADDSHORTCUT = 11,
			NEVOMENU_EDITSHORTCUT = 12,
			NEVOMENU_DELETESHORTCUT = 13,
			NEVOMENU_ADDFAVORITE = 14,
			NEVOMENU_EDITFAVORITE = 15,
			NEVOMENU_DELETEFAVORITE = 16,

			NEVOMENU_ABOUTNEVO = 17,

			NEVOMENU_ADDROOM = 18,
			NEVOMENU_EDITROOM = 19,
			NEVOMENU_ADDUSER = 20,
			NEVOMENU_EDITUSER = 21,
			NEVOMENU_SHOWROOMDEVICES = 22
		};

		/// <summary>
		/// The two file names carry no folder. The paths below start with a backslash and have no
		/// drive letter, so they are rooted at the top of the device file system.
		/// </summary>
		public const string NEVOCONFIGURATIONFILE = "NevoCFG.xml";
		public const string NEVOASSETSFILE = "NevoAssets.bin";
		public const string NEVO_DEFAULTFILESTORE = "\\iPAQ File Store";
		public const string NEVO_DEFAULTFILESYNCSTORE = "\\My Documents\\Nevo";

		public const string NEVOUSERDATADIR = "\\Nevo2\\UserData";
		public const string NEVOEXTENSIONSDIR = "\\Nevo2\\Extensions";
		public const string NEVOWEBDOWNLOADDIR = "\\Nevo2\\WebDownload";
		public const string NEVOWEBDOWNLOADCONTROLSDIR = "\\Nevo2\\WebDownload\\Controls";
		public const string NEVOWEBDOWNLOADFAVORITESDIR = "\\Nevo2\\WebDownload\\Favorites";
		public const string NEVOWEBDOWNLOADDEVICESDIR = "\\Nevo2\\WebDownload\\Devices";
		public const string NEVOEXTERNALDBFILEINEXTENSION = "\\Nevo\\Extensions\\FENTETRONev.bin";

		public const string NEVOTEMPLATEDIR = "\\My Documents\\Nevo";
		public const string NEVOTEMPLATEFAVORITESDIR = "\\My Documents\\Nevo\\Favorites";
		public const string NEVOTEMPLATECONTROLSDIR = "\\My Documents\\Nevo\\Controls";
		public const string NEVOTEMPLATEDEVICESSDIR = "\\My Documents\\Nevo\\Devices";
		public const string NEVOTEMPLATEEXTENSIONSDIR = "\\My Documents\\Nevo\\Extensions";
		public const string NEVODEFAULTTEMPLATEFILENAME = "Goto_MyNevo.htm";
		public const string NEVOEXTERNALDBFILEINWINDOWS = "\\Windows\\FENTETRONev.bin";
		/// <summary>
		/// Both values are wildcard patterns ("*." plus an extension), written to be used as file
		/// search patterns rather than as file names.
		/// </summary>
		public const string NEVODEVICEUPGRADESEXTENSION="*.irc";
		public const string NEVOEXTENDEDFUNCTIONSEXTENSION="*.mgc";

		public const string NEVO_DEFAULT_ROOMNAME = "Living Room";
		public const string NEVO_DEFAULT_USERNAME = "Victoria";

		// registry keys
		public const string NEVOREGISTRY_USERKEY = @"Software\FENTETRO\Nevo\Settings";
		/// <summary>
		/// SelectFileStore reads and writes TempDir under NEVOREGISTRY_USERKEY in
		/// HKEY_CURRENT_USER.
		/// </summary>
		public const string NEVOREGISTRY_ACTIVEROOM = "ActiveRoom";
		public const string NEVOREGISTRY_ACTIVEUSER = "ActiveUser";
		public const string NEVOREGISTRY_DISPLAYLABELS = "DisplayLabels";
		public const string NEVOREGISTRY_KEYGUIDE = "KeyGuide";
		public const string NEVOREGISTRY_STORAGE = "Storage";
		public const string NEVOREGISTRY_SYNCSTORE = "SyncStorage";
		public const string NEVOREGISTRY_ROOTDIR = "RootDir";
		public const string NEVOREGISTRY_TEMPDIR = "TempDir";

		// device specific installation information
		public const string NEVOREGISTRY_KEY = @"Software\ixvevo\Nevo\Settings";
		public const string NEVOREGISTRY_PRODUCTID = "ProductID";
		public const string NEVOREGISTRY_COMPORT = "ComPort";
		public const string NEVOREGISTRY_OPENFLAG = "OpenFlag";
		public const string NEVOREGISTRY_IRPLATFORM = "IRPlatform";
		public const string NEVOREGISTRY_INSTALLDIR = "InstallDir";

		// Nevo capacities
		public const int NEVOMAXROOMDEVICES = 14;
		public const int NEVOMAXROOMS = 12;
		public const int NEVOMAXUSERS = 12;
		public const int NEVOMAXDEVICEPAGES = 8;
		public const int NEVOMAXUSERFAVORITEPAGES = 8;
		public const int NEVOMAXWIDGETSPERPAGE = 15;

		// storage minimum requirements
		public static long NevoMinStorageSize {
			get {
				return Nevo_MinStorageSize;
			}
			set {
				Nevo_MinStorageSize = value;
			}
		}
		/// <summary>
		/// 1024 * 1024 * 1 = 1,048,576 bytes (1 MiB). SelectFileStore copies this value into each
		/// dialog when the dialog is built, so changing it later does not affect a dialog that is
		/// already open.
		/// </summary>
		public static long Nevo_MinStorageSize = 1024 * 1024 * 1;

        #endregion definitions

        /// <summary>
        /// The constructor does nothing, because every member is const or static.
        /// </summary>
        public NevoDefines() {
			return;
		}
	}// endclass
}
