/*
 * A modal dialog for choosing a storage folder on the device. It builds a full-depth tree of
 * directories under the root "\". Selecting a node copies its path into the text box and runs a
 * free-space check, which draws a pie chart and a size label. OK is enabled only while the free
 * bytes exceed the minimum, and an accepted choice is written to the TempDir registry value. A
 * low-priority background thread waits on a change notification for the root folder and resyncs
 * the root's direct children on the tree's own thread. Setting _bThreadWorking to false, as
 * Dispose and Closing do, ends that thread's loop.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using System.Threading;

namespace FENTETRO.NevoUtil {
	public class SelectFileStore : System.Windows.Forms.Form
	{
		/// <summary>
		/// This is a wait in milliseconds. Together with the 200 ms sleep, the monitor loop checks
		/// its stop flags about every 3.2 seconds at most.
		/// </summary>
		const Int32 _MONITORFOLDERTIMEOUT = 3000;
		private System.Windows.Forms.TreeView tvwDirectories;
		private System.Windows.Forms.ImageList DirectoryImageList;
		private System.Windows.Forms.Label lblDialogTitle;
		private System.Windows.Forms.TextBox txtFolderName;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.PictureBox picPieBox;
		private System.Windows.Forms.Label lblDiskSpaces;
		/// <summary>
		/// The value is copied from NevoDefines when the dialog is built, and can be changed later
		/// through SetMinDiskSpaces.
		/// </summary>
		private Int64 _MinDiskSpaces = NevoDefines.Nevo_MinStorageSize;
		private System.Windows.Forms.TreeNode _RootNode;
		private System.Windows.Forms.TreeNode _CurSelNode;
		private System.Windows.Forms.Label _txtSubTitle;
		/// <summary>
		/// Only CheckDiskSpaces sets this flag. It decides whether OK, and any close that is not a
		/// cancel, go through.
		/// </summary>
		private Boolean _bHasEnoughSpaces = false;
		private Boolean _ShowProgressbar = true;
		private System.Drawing.Graphics pieGraphic = null;
		private System.Drawing.Bitmap pieBitmap = null;
		private Thread _threadFolderMonitor = null;
		/// <summary>
		/// This flag is shared with the monitor thread. Clearing it, or nulling
		/// _threadFolderMonitor, ends the thread's loop.
		/// </summary>
		private Boolean _bThreadWorking = false;

		public SelectFileStore()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Add folder Icons
			System.Resources.ResourceManager rm = new System.Resources.ResourceManager(typeof(SelectFileStore));
			// The order of the images sets their indexes: 0 and 1 are the closed and open folder,
			// 2 and 3 the closed and open memory folder. SetTreeNodeImages and the root node rely
			// on these indexes.
			System.Drawing.Bitmap bmap = new System.Drawing.Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FENTETRO.NevoUtil.FolderIcon.png"));
			DirectoryImageList.Images.Add(bmap);
			bmap = new System.Drawing.Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FENTETRO.NevoUtil.FolderOpenIcon.png"));
			DirectoryImageList.Images.Add(bmap);
			bmap = new System.Drawing.Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FENTETRO.NevoUtil.MemoryFolderIcon.png"));
			DirectoryImageList.Images.Add(bmap);
			bmap = new System.Drawing.Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("FENTETRO.NevoUtil.MemoryFolderOpenIcon.png"));
			DirectoryImageList.Images.Add(bmap);
			tvwDirectories.ImageList = DirectoryImageList;

			// CheckDiskSpaces draws into this bitmap through pieGraphic. Dispose releases both.
			pieBitmap = new Bitmap(50, 50);
			pieGraphic = System.Drawing.Graphics.FromImage(pieBitmap);
			picPieBox.Image = pieBitmap;

			// Create root node with following subfolder list
			_RootNode = new TreeNode();
			_RootNode.Text = rm.GetString("txtMyDevice");
			_RootNode.Tag = @"\";
			_RootNode.ImageIndex = 0;
			_RootNode.SelectedImageIndex = 1;

			// This must run before GetSubFolders, so that the text box already holds the stored
			// path and the matching node can become _CurSelNode.
			GetFolderNameFromRegistry();
			tvwDirectories.Nodes.Add(_RootNode);
			_CurSelNode = _RootNode;

			// Process current sub folders
			GetSubFolders(_RootNode);
			tvwDirectories.CollapseAll();

			// start folder monitoring thread
			_bThreadWorking = true;
			// The thread starts only after the tree is built, because CheckFolders works on
			// _RootNode's children.
			_threadFolderMonitor = new Thread(new ThreadStart(ProcessMonitoringFolders));
			_threadFolderMonitor.Priority = ThreadPriority.Lowest;
			_threadFolderMonitor.Start();

			_RootNode.Expand();
			// In Windows Forms, setting SelectedNode raises AfterSelect. That handler copies the
			// node's path and runs the first free-space check.
			tvwDirectories.SelectedNode = _CurSelNode;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The flag is only cleared here. The monitor thread is not waited for and leaves its
			// loop at its next check.
			_bThreadWorking = false;
			_threadFolderMonitor = null;
			base.Dispose( disposing );
			if (disposing) {
				pieGraphic.Dispose();
				pieBitmap.Dispose();
			} // end if
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SelectFileStore));
			this.tvwDirectories = new System.Windows.Forms.TreeView();
			this.lblDialogTitle = new System.Windows.Forms.Label();
			this.DirectoryImageList = new System.Windows.Forms.ImageList();
			this.txtFolderName = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.picPieBox = new System.Windows.Forms.PictureBox();
			this.lblDiskSpaces = new System.Windows.Forms.Label();
			this._txtSubTitle = new System.Windows.Forms.Label();
			// 
			// tvwDirectories
			// 
			this.tvwDirectories.Enabled = ((bool)(resources.GetObject("tvwDirectories.Enabled")));
			this.tvwDirectories.ImageIndex = ((int)(resources.GetObject("tvwDirectories.ImageIndex")));
			this.tvwDirectories.Location = ((System.Drawing.Point)(resources.GetObject("tvwDirectories.Location")));
			this.tvwDirectories.SelectedImageIndex = ((int)(resources.GetObject("tvwDirectories.SelectedImageIndex")));
			this.tvwDirectories.Size = ((System.Drawing.Size)(resources.GetObject("tvwDirectories.Size")));
			this.tvwDirectories.Text = resources.GetString("tvwDirectories.Text");
			this.tvwDirectories.Visible = ((bool)(resources.GetObject("tvwDirectories.Visible")));
			this.tvwDirectories.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwDirectories_AfterSelect);
			// 
			// lblDialogTitle
			// 
			this.lblDialogTitle.Enabled = ((bool)(resources.GetObject("lblDialogTitle.Enabled")));
			this.lblDialogTitle.Font = ((System.Drawing.Font)(resources.GetObject("lblDialogTitle.Font")));
			this.lblDialogTitle.Location = ((System.Drawing.Point)(resources.GetObject("lblDialogTitle.Location")));
			this.lblDialogTitle.Size = ((System.Drawing.Size)(resources.GetObject("lblDialogTitle.Size")));
			this.lblDialogTitle.Text = resources.GetString("lblDialogTitle.Text");
			this.lblDialogTitle.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblDialogTitle.TextAlign")));
			this.lblDialogTitle.Visible = ((bool)(resources.GetObject("lblDialogTitle.Visible")));
			// 
			// DirectoryImageList
			// 
			this.DirectoryImageList.ImageSize = ((System.Drawing.Size)(resources.GetObject("DirectoryImageList.ImageSize")));
			// 
			// txtFolderName
			// 
			this.txtFolderName.Enabled = ((bool)(resources.GetObject("txtFolderName.Enabled")));
			this.txtFolderName.Font = ((System.Drawing.Font)(resources.GetObject("txtFolderName.Font")));
			this.txtFolderName.Location = ((System.Drawing.Point)(resources.GetObject("txtFolderName.Location")));
			this.txtFolderName.MaxLength = ((int)(resources.GetObject("txtFolderName.MaxLength")));
			this.txtFolderName.Multiline = ((bool)(resources.GetObject("txtFolderName.Multiline")));
			this.txtFolderName.PasswordChar = ((char)(resources.GetObject("txtFolderName.PasswordChar")));
			this.txtFolderName.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("txtFolderName.ScrollBars")));
			this.txtFolderName.Size = ((System.Drawing.Size)(resources.GetObject("txtFolderName.Size")));
			this.txtFolderName.Text = resources.GetString("txtFolderName.Text");
			this.txtFolderName.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("txtFolderName.TextAlign")));
			this.txtFolderName.Visible = ((bool)(resources.GetObject("txtFolderName.Visible")));
			this.txtFolderName.WordWrap = ((bool)(resources.GetObject("txtFolderName.WordWrap")));
			// 
			// btnOK
			// 
			this.btnOK.Enabled = ((bool)(resources.GetObject("btnOK.Enabled")));
			this.btnOK.Font = ((System.Drawing.Font)(resources.GetObject("btnOK.Font")));
			this.btnOK.Location = ((System.Drawing.Point)(resources.GetObject("btnOK.Location")));
			this.btnOK.Size = ((System.Drawing.Size)(resources.GetObject("btnOK.Size")));
			this.btnOK.Text = resources.GetString("btnOK.Text");
			this.btnOK.Visible = ((bool)(resources.GetObject("btnOK.Visible")));
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Enabled = ((bool)(resources.GetObject("btnCancel.Enabled")));
			this.btnCancel.Font = ((System.Drawing.Font)(resources.GetObject("btnCancel.Font")));
			this.btnCancel.Location = ((System.Drawing.Point)(resources.GetObject("btnCancel.Location")));
			this.btnCancel.Size = ((System.Drawing.Size)(resources.GetObject("btnCancel.Size")));
			this.btnCancel.Text = resources.GetString("btnCancel.Text");
			this.btnCancel.Visible = ((bool)(resources.GetObject("btnCancel.Visible")));
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// picPieBox
			// 
			this.picPieBox.Image = ((System.Drawing.Image)(resources.GetObject("picPieBox.Image")));
			this.picPieBox.Location = ((System.Drawing.Point)(resources.GetObject("picPieBox.Location")));
			this.picPieBox.Size = ((System.Drawing.Size)(resources.GetObject("picPieBox.Size")));
			this.picPieBox.SizeMode = ((System.Windows.Forms.PictureBoxSizeMode)(resources.GetObject("picPieBox.SizeMode")));
			this.picPieBox.Text = resources.GetString("picPieBox.Text");
			this.picPieBox.Visible = ((bool)(resources.GetObject("picPieBox.Visible")));
			// 
			// lblDiskSpaces
			// 
			this.lblDiskSpaces.Enabled = ((bool)(resources.GetObject("lblDiskSpaces.Enabled")));
			this.lblDiskSpaces.Font = ((System.Drawing.Font)(resources.GetObject("lblDiskSpaces.Font")));
			this.lblDiskSpaces.Location = ((System.Drawing.Point)(resources.GetObject("lblDiskSpaces.Location")));
			this.lblDiskSpaces.Size = ((System.Drawing.Size)(resources.GetObject("lblDiskSpaces.Size")));
			this.lblDiskSpaces.Text = resources.GetString("lblDiskSpaces.Text");
			this.lblDiskSpaces.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblDiskSpaces.TextAlign")));
			this.lblDiskSpaces.Visible = ((bool)(resources.GetObject("lblDiskSpaces.Visible")));
			// 
			// _txtSubTitle
			// 
			this._txtSubTitle.Enabled = ((bool)(resources.GetObject("_txtSubTitle.Enabled")));
			this._txtSubTitle.Font = ((System.Drawing.Font)(resources.GetObject("_txtSubTitle.Font")));
			this._txtSubTitle.Location = ((System.Drawing.Point)(resources.GetObject("_txtSubTitle.Location")));
			this._txtSubTitle.Size = ((System.Drawing.Size)(resources.GetObject("_txtSubTitle.Size")));
			this._txtSubTitle.Text = resources.GetString("_txtSubTitle.Text");
			this._txtSubTitle.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("_txtSubTitle.TextAlign")));
			this._txtSubTitle.Visible = ((bool)(resources.GetObject("_txtSubTitle.Visible")));
			// 
			// SelectFileStore
			// 
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			this.ControlBox = false;
			this.Controls.Add(this._txtSubTitle);
			this.Controls.Add(this.lblDiskSpaces);
			this.Controls.Add(this.picPieBox);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtFolderName);
			this.Controls.Add(this.tvwDirectories);
			this.Controls.Add(this.lblDialogTitle);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = resources.GetString("$this.Text");
			this.Visible = ((bool)(resources.GetObject("$this.Visible")));
			this.Closing += new System.ComponentModel.CancelEventHandler(this.SelectFileStore_Closing);

		}
		#endregion

		/// <summary>
		/// Setting this after the constructor changes only the text. It does not change the tree
		/// selection and does not trigger a space check.
		/// </summary>
		public String SelectedFolder {
			get { return txtFolderName.Text; }
			set { txtFolderName.Text = value; }
		} // end property

		public String SetDialogTitle {
			set{ lblDialogTitle.Text = value;}
		} // end property

		/// <summary>
		/// The free-space test is strictly greater than this value, and a new value takes effect at
		/// the next CheckDiskSpaces call.
		/// </summary>
		public Int64 SetMinDiskSpaces {
			get { return _MinDiskSpaces; }
			set { _MinDiskSpaces = value; }
		} // end property

		/// <summary>
		/// When this is false, CheckDiskSpaces skips the pie and the label, but it still enforces
		/// the minimum and still enables or disables OK.
		/// </summary>
		public Boolean ShowProgressbar {
			set{ _ShowProgressbar = value; picPieBox.Visible = value; lblDiskSpaces.Visible = value;}
		} // end property


		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static int Main() 
		{
			SelectFileStore form = new SelectFileStore();
			Application.Run(form);
			// The dialog result becomes the process exit code.
			return (int)form.DialogResult;
		}

		private void tvwDirectories_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e) {
			if (e.Node != null){
				// The node's Tag holds its full path, so the text box always shows a full path and
				// not the node's label.
				txtFolderName.Text = (String)(e.Node.Tag);
				_CurSelNode = e.Node;
				CheckDiskSpaces();
			} // end if
		}

		private void SetTreeNodeImages(System.Windows.Forms.TreeNode node) {
			DirectoryInfo curDir = new DirectoryInfo((String)(node.Tag));
			
			if (curDir != null) {
				// Folders with the Temporary attribute get the memory-folder icons (2 and 3); all
				// other folders get the plain folder icons (0 and 1).
				if ((curDir.Attributes & FileAttributes.Temporary) != 0){
					node.ImageIndex = 2;
					node.SelectedImageIndex = 3;
				}else{
					node.ImageIndex = 0;
					node.SelectedImageIndex = 1;
				} // end if
			} // end if
			return;
		} // end fucntion

		/// <summary>
		/// The method recurses to full depth. Only IOException is caught. An IOException from a
		/// child's own listing is caught inside that child's call, but one thrown while handling a
		/// child in this loop stops the remaining siblings from being added.
		/// </summary>
		private void GetSubFolders(System.Windows.Forms.TreeNode ParentNode) {
			try {
				String ParentPath = (String)(ParentNode.Tag);
				String[] subDirs = Directory.GetDirectories(ParentPath);
			
				if (subDirs != null){
					TreeNode curNode;
					foreach (String curDir in subDirs)
					{
						curNode = new TreeNode();
						curNode.Tag = curDir;
						SetTreeNodeImages(curNode);

						// This is an exact string comparison, so a stored path with different
						// letter case or separators than GetDirectories returns does not select
						// that node.
						if (txtFolderName.Text == curDir) {
							_CurSelNode = curNode;
						} // end if

						// The node's label is the last path segment: "\My Documents\Nevo" becomes
						// "Nevo".
						curNode.Text = curDir.Substring(curDir.LastIndexOf("\\") + 1);
						GetSubFolders(curNode);
						ParentNode.Nodes.Add(curNode);
					} // end foreach
				} // end if
			}catch(System.IO.IOException) {
				return; 
			} // end try
		} // end function

		private void SelectFileStore_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			// A close that is not marked Cancel goes through only if the last space check passed;
			// otherwise the close is cancelled.
			if (this.DialogResult != DialogResult.Cancel) {
				if (this._bHasEnoughSpaces) {
					this.DialogResult = DialogResult.OK;
					this.Close();
				} else {
					e.Cancel = true;
				}
			} 

			_bThreadWorking = false;
			_threadFolderMonitor = null;
			return;
		}

		private void btnCancel_Click(object sender, System.EventArgs e) {
			// DialogResult is set before Close so that the Closing handler lets the close through.
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		/// <summary>
		/// The folder is saved to the registry only when the space check has passed; otherwise the
		/// click does nothing.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e) {
			if (this._bHasEnoughSpaces){
				this.DialogResult = DialogResult.OK;
				SaveToRegistry();
				this.Close();
			} // end if
		}

		private Boolean CheckDiskSpaces() {
			Int64 freeBytesAvailableToCaller = 0;
			Int64 totalNumberOfBytes = 0;
			Int64 totalNumberOfFreeBytes = 0;
			// The flag is reset first, so a failed API call or any exception leaves it false and
			// blocks OK.
			_bHasEnoughSpaces = false;
			try {
				if (Win32Wrapper.GetDiskFreeSpaceEx(txtFolderName.Text, ref freeBytesAvailableToCaller, ref totalNumberOfBytes, ref totalNumberOfFreeBytes)) {
					Double startAngle = 0;
					Double endAngle = 0;
					SolidBrush usedBrush = new SolidBrush(Color.FromArgb(0, 0, 255));
					SolidBrush curBrush = null;
					Pen blackPen = new Pen(Color.Black);
					Point center = new Point(picPieBox.Size.Width/2, picPieBox.Size.Height/2);
					Rectangle area = new Rectangle(0, 0, picPieBox.Size.Width - 1, picPieBox.Size.Height - 1);
					Size pieSize = new Size(picPieBox.Size.Width - 1, picPieBox.Size.Height - 1);

					// clear the pie graphic
					pieGraphic.Clear(Color.White);
					pieGraphic.FillEllipse(usedBrush, area);
					// The test is strictly greater: exactly 1,048,576 free bytes fails against the
					// default minimum.
					if (freeBytesAvailableToCaller > _MinDiskSpaces) {
						_bHasEnoughSpaces = true;
						curBrush = new SolidBrush(Color.FromArgb(0, 255, 0));
						btnOK.Enabled = true;
					} else {
						curBrush = new SolidBrush(Color.FromArgb(255, 0, 0));
						btnOK.Enabled = false;
					} // end if

					if (_ShowProgressbar && totalNumberOfBytes > 0) {
						// Get the pie diagram
						Int32 freePercentage = (Int32)((freeBytesAvailableToCaller * 100) / totalNumberOfBytes);
						if (freePercentage > 100){
							freePercentage = 100;	// Workaround to avoid overflow exception
						} // end if
						// This is integer arithmetic: (25*360)/100 = 90, so startAngle is 270 and
						// the free slice spans 90 degrees. The blue ellipse behind it shows the
						// used part.
						startAngle = 360 - (freePercentage * 360) / 100;
						endAngle = 360;
						NevoUtils.FillPie(pieGraphic, curBrush, center, pieSize, startAngle, endAngle);
						pieGraphic.DrawEllipse(blackPen, area);

						// Output the memory status in form of text
						NumberFormatInfo nfi = CultureInfo.CurrentCulture.NumberFormat;
						// Bytes are converted to MiB. The "N" format uses the current culture's
						// grouping and decimal marks.
						Double FreeMB = freeBytesAvailableToCaller/1024.0/1024.0;
						Double TotalMB = totalNumberOfBytes/1024.0/1024.0;
						System.Resources.ResourceManager rm = new System.Resources.ResourceManager(typeof(SelectFileStore));
						// Two resource format strings are joined by a newline: {0} receives the
						// total and {1} the free space.
						lblDiskSpaces.Text = String.Format(rm.GetString("txtFormatTotalSpace") + "\n" + rm.GetString("txtFormatFreeSpace"), TotalMB.ToString("N", nfi), FreeMB.ToString("N", nfi));
					} // end if
					usedBrush.Dispose();
					curBrush.Dispose();
					blackPen.Dispose();

					picPieBox.Image = pieBitmap;
				} // end if

			} catch (Exception) {
			}

			return _bHasEnoughSpaces;
		}

		/// <summary>
		/// Syncs only the root's direct children with the folders now on disk; deeper levels stay
		/// as first built. Called on the monitor thread, it hands itself on to the tree's own thread
		/// once the tree has a window.
		/// </summary>
		private void CheckFolders() {
			TreeNodeCollection nodes = _RootNode.Nodes;
			try {
				// On the monitor thread, this call queues itself on the tree's thread and returns
				// right away.
				if (tvwDirectories.InvokeRequired) {
					tvwDirectories.BeginInvoke(new MethodInvoker(CheckFolders));
				} else if (nodes != null){
					String ParentPath = (String)(_RootNode.Tag);
					String[] subDirs = Directory.GetDirectories(ParentPath);
			
					if (subDirs != null){
						TreeNode curNode;
						Boolean bFound = false;
						for (int i = 0; i < nodes.Count; i++) {
							curNode = nodes[i];
							if (curNode != null) {
								bFound = false;
								for (int j = 0; j < subDirs.Length; j++) {
									if ( (String)(curNode.Tag)==subDirs[j]) {
										// A matched entry is blanked, so that after the loop only
										// the folders with no node remain non-empty.
										subDirs[j] = "";
										bFound = true;
										break;
									} // end if
								} // next j
							} // end if

							if (!bFound) {
								nodes.Remove(curNode);
								// Removing a node shifts the next one into index i, so i is
								// stepped back to avoid skipping it.
								i--;
							} // end if
						} // next i

						for (int j = 0; j < subDirs.Length; j++) {
							if (subDirs[j].Length>0) {
								TreeNode newNode = new TreeNode();
								newNode.Tag = subDirs[j];
								SetTreeNodeImages(newNode);

								newNode.Text = subDirs[j].Substring(subDirs[j].LastIndexOf("\\") + 1);
								// New folders get their whole subtree built before they are added.
								GetSubFolders(newNode);

								tvwDirectories.BeginUpdate();
								nodes.Add(newNode);
								tvwDirectories.EndUpdate();
							} // end if
						} // next j
					} // end if
				} // end if
			}catch(System.Exception) {
			} // end try
		} // end function

		private void ProcessMonitoringFolders() {
			// The notification watches the root "\", and CheckFolders works from the same root.
			UInt32 handleMonitor = Win32Wrapper.SetFolderChangeNotification(@"\");

			UInt32 nEvent = UInt32.MaxValue;
			// The loop ends when the stop flag is cleared, when the thread field is null, or when
			// no valid handle could be obtained.
			while (_bThreadWorking && _threadFolderMonitor != null && handleMonitor != Win32Wrapper.INVALID_HANDLE) {
				nEvent = Win32Wrapper.WaitForSingleObject(handleMonitor, _MONITORFOLDERTIMEOUT);
				// WAIT_OBJECT_0 means the handle was signalled; it is closed before the rescan and a
				// fresh one requested after.
				if (nEvent == (UInt32)Win32Wrapper.WAIT_SIGNAL.WAIT_OBJECT_0) {
					// Check all subfolders
					Win32Wrapper.CloseHandle(handleMonitor);
					CheckFolders();
					handleMonitor = Win32Wrapper.SetFolderChangeNotification(@"\");
					nEvent = UInt32.MaxValue;
				} // end if

				Thread.Sleep(200);
			} // end while

			if (handleMonitor != Win32Wrapper.INVALID_HANDLE) {
				Win32Wrapper.CloseHandle(handleMonitor);
			} // end if
			// This is the same field that Dispose and Closing null out.
			_threadFolderMonitor = null;
		}

		private void SaveToRegistry() {
			Win32Registry registry = Win32Registry.Singleton;

			if (registry != null){
				// If the key cannot be opened, nothing is saved and no error is reported.
				if (registry.OpenRegistry(Win32Registry.CERootRegistryKey.HKEY_CURRENT_USER, NevoDefines.NEVOREGISTRY_USERKEY)){
					registry.SetRegistryValue(NevoDefines.NEVOREGISTRY_TEMPDIR, txtFolderName.Text);
					registry.CloseRegistry();
				}
			} // end if
		} // end function

		private void GetFolderNameFromRegistry() {
			Win32Registry registry = Win32Registry.Singleton;

			if (registry != null){
				if (registry.OpenRegistry(Win32Registry.CERootRegistryKey.HKEY_CURRENT_USER, NevoDefines.NEVOREGISTRY_USERKEY)){
					Object objValue = registry.GetRegistryValue(NevoDefines.NEVOREGISTRY_TEMPDIR, txtFolderName.Text);
					// The text is replaced only when a non-null value comes back; otherwise the
					// text set by InitializeComponent stays.
					if (objValue != null){
						txtFolderName.Text = objValue.ToString();
					}
					registry.CloseRegistry();
				}
			} // end if
		} // end function
	}
}
