/*
 * Drives the SelectFileStore dialog through its controls, found by type and button text. The tests
 * check the folder tree, the OK button and the free-space pie as folders are chosen, and the
 * folder saved through the registry file from one dialog to the next. They also check how the tree
 * responds to folders made or removed while it is open. The constructor gives each test its own
 * working folder and registry file, and Dispose puts the working folder back.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using FENTETRO.NevoUtil;
using Xunit;

/// <summary>
/// Each test starts the dialog as Main does, in a new working folder that holds the device's
/// root folder \ with a few folders, and with a new registry file.
/// </summary>
public class SelectFileStoreTests : IDisposable {
	/// <summary>
	/// Read when the test object is built, before the constructor moves the working folder, so
	/// Dispose can return to it.
	/// </summary>
	readonly string _startFolder = Environment.CurrentDirectory;
	readonly string _windows = Path.Combine("\\", "Windows");

	public SelectFileStoreTests() {
		Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		Directory.CreateDirectory(Path.Combine("\\", "My Documents", "Nevo"));
		Directory.CreateDirectory(_windows);
		// The path is made absolute now, inside the new folder, so the dialogs of one test share a
		// registry file and tests never share one.
		Environment.SetEnvironmentVariable("COREDLL_REGISTRY", Path.GetFullPath("registry.txt"));
	}

	public void Dispose() {
		Environment.CurrentDirectory = _startFolder;
		// Turns back off the cross-thread check that the tree test turns on, so it does not carry
		// into later tests.
		Control.CheckForIllegalCrossThreadCalls = false;
	}

	static TreeView Tree(Form dialog) {
		return dialog.Controls.OfType<TreeView>().Single();
	}

	static Button Button(Form dialog, string text) {
		return dialog.Controls.OfType<Button>().Single(button => button.Text == text);
	}

	static TreeNode Folder(Form dialog, string path) {
		// Only the root's direct children are searched, by the full path in their Tag; null means
		// the folder is not listed.
		return Tree(dialog).Nodes[0].Nodes.Cast<TreeNode>().SingleOrDefault(node => (string)node.Tag == path);
	}

	/// <summary>The colour of the pie just left of twelve o'clock, where the free slice ends.</summary>
	static Color FreeSlice(Form dialog) {
		return ((Bitmap)dialog.Controls.OfType<PictureBox>().Single().Image).GetPixel(22, 4);
	}

	[Fact]
	public void TreeListsTheDeviceAndSelectingAFolderChecksItsSpace() {
		using (SelectFileStore dialog = new SelectFileStore()) {
			TreeNode root = Tree(dialog).Nodes[0];
			Assert.Equal("My Device", root.Text);
			// The root lists exactly the two top-level folders; the Nevo folder inside My
			// Documents does not appear at this level.
			Assert.Equal(new[] { Path.Combine("\\", "My Documents"), _windows }, root.Nodes.Cast<TreeNode>().Select(node => (string)node.Tag).OrderBy(path => path));

			Tree(dialog).SelectedNode = Folder(dialog, _windows);
			Assert.Equal(_windows, dialog.SelectedFolder);
			Assert.True(Button(dialog, "OK").Enabled);
			Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), FreeSlice(dialog).ToArgb());
			Assert.StartsWith("Total: ", dialog.Controls.OfType<Label>().Single(label => label.Text.Contains("\nFree: ")).Text);
		}
	}

	[Fact]
	public void FolderWithNoMoreThanTheMinimumFreeDisablesOK() {
		using (SelectFileStore dialog = new SelectFileStore()) {
			// No folder can have more than long.MaxValue bytes free, so OK stays off and the free
			// slice turns red.
			dialog.SetMinDiskSpaces = long.MaxValue;
			Tree(dialog).SelectedNode = Folder(dialog, _windows);
			Assert.False(Button(dialog, "OK").Enabled);
			Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), FreeSlice(dialog).ToArgb());
		}
	}

	[Fact]
	public void OKSavesTheFolderThatTheNextDialogPreselectsAndCancelSavesNothing() {
		using (SelectFileStore dialog = new SelectFileStore()) {
			// PerformClick does nothing on a button that cannot be selected, so the dialog is
			// shown first.
			dialog.Show();
			Tree(dialog).SelectedNode = Folder(dialog, _windows);
			Button(dialog, "OK").PerformClick();
			Assert.Equal(DialogResult.OK, dialog.DialogResult);
		}
		using (SelectFileStore dialog = new SelectFileStore()) {
			Assert.Equal(_windows, dialog.SelectedFolder);
			Assert.Equal(_windows, (string)Tree(dialog).SelectedNode.Tag);
			dialog.Show();
			// Selecting the root and then cancelling must leave the saved folder as it was, which
			// the third dialog checks.
			Tree(dialog).SelectedNode = Tree(dialog).Nodes[0];
			Button(dialog, "Cancel").PerformClick();
			Assert.Equal(DialogResult.Cancel, dialog.DialogResult);
		}
		using (SelectFileStore dialog = new SelectFileStore()) {
			Assert.Equal(_windows, dialog.SelectedFolder);
		}
	}

	[Fact]
	public void FoldersMadeOrRemovedUnderTheRootReachTheTree() {
		string added = Path.Combine("\\", "Nevo2");
		// as under a debugger: a control's window touched off the thread that made it throws
		Control.CheckForIllegalCrossThreadCalls = true;
		using (SelectFileStore dialog = new SelectFileStore()) {
			dialog.Show();
			// the monitor thread arms its watch on \ first
			Thread.Sleep(500);
			Directory.CreateDirectory(added);
			Directory.Delete(_windows);
			Assert.True(Eventually(() => Folder(dialog, added) != null && Folder(dialog, _windows) == null));
		}
	}

	static bool Eventually(Func<bool> condition) {
		// Polls up to 100 times at 100 ms intervals, pumping messages so changes handed to the UI
		// thread can run, then checks once more.
		for (int i = 0; i < 100 && !condition(); i++) {
			Application.DoEvents();
			Thread.Sleep(100);
		}
		return condition();
	}
}
