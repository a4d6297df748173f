/*
 * Exercises Win32Registry and Win32Wrapper directly: storing and reading registry values, disk
 * space checks, folder change handles and finding a window by its title. The constructor points
 * COREDLL_REGISTRY at a fresh temporary file before each test. Tests in the assembly run one at a
 * time, since they share that variable and Win32Registry.Singleton.
 */
using System;
using System.IO;
using System.Windows.Forms;
using FENTETRO.NevoUtil;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Win32Tests {
	const string Key = NevoDefines.NEVOREGISTRY_USERKEY;
	const Win32Registry.CERootRegistryKey User = Win32Registry.CERootRegistryKey.HKEY_CURRENT_USER;

	public Win32Tests() {
		Environment.SetEnvironmentVariable("COREDLL_REGISTRY", Path.GetTempFileName());
	}

	[Fact]
	public void RegistryKeepsStringDwordAndBinaryValuesOnAReopenedKey() {
		Win32Registry registry = Win32Registry.Singleton;
		Assert.True(registry.OpenRegistry(User, Key));
		Assert.True(registry.SetRegistryValue(NevoDefines.NEVOREGISTRY_TEMPDIR, "\\My Documents\\Nevo"));
		// -1 is stored as a DWORD and comes back as the unsigned 4294967295, UInt32.MaxValue.
		Assert.True(registry.SetRegistryValue(NevoDefines.NEVOREGISTRY_ACTIVEROOM, -1));
		Assert.True(registry.SetRegistryValue(NevoDefines.NEVOREGISTRY_PRODUCTID, new byte[] { 1, 0, 255 }));
		registry.CloseRegistry();

		// Opening afresh after CloseRegistry shows the three values outlived the close.
		Assert.True(new Win32Registry().OpenRegistry(User, Key));
		registry = Win32Registry.Singleton;
		Assert.Equal("\\My Documents\\Nevo", registry.GetRegistryValue(NevoDefines.NEVOREGISTRY_TEMPDIR, null));
		Assert.Equal(UInt32.MaxValue, registry.GetRegistryValue(NevoDefines.NEVOREGISTRY_ACTIVEROOM, null));
		Assert.Equal(new byte[] { 1, 0, 255 }, registry.GetRegistryValue(NevoDefines.NEVOREGISTRY_PRODUCTID, null));
		registry.CloseRegistry();
	}

	[Fact]
	public void MissingValueGivesTheDefaultAndWritesItBack() {
		Win32Registry registry = Win32Registry.Singleton;
		Assert.True(registry.OpenRegistry(User, Key));
		// A missing value returns the given default, 7, and stores it, so the next read with no
		// default gets 7 back as a uint.
		Assert.Equal(7, registry.GetRegistryValue(NevoDefines.NEVOREGISTRY_COMPORT, 7));
		Assert.True(registry.OpenRegistry(User, Key));
		Assert.Equal(7u, registry.GetRegistryValue(NevoDefines.NEVOREGISTRY_COMPORT, null));
		registry.CloseRegistry();
	}

	[Fact]
	public void UnsupportedTypeIsRefusedAndClosesTheKey() {
		Win32Registry registry = Win32Registry.Singleton;
		Assert.True(registry.OpenRegistry(User, Key));
		// A long is not a supported type: the call fails and drops the open key, and later reads
		// return null even with a default.
		Assert.False(registry.SetRegistryValue(NevoDefines.NEVOREGISTRY_OPENFLAG, 1L));
		Assert.False(registry.HasRegistryKey());
		Assert.Null(registry.GetRegistryValue(NevoDefines.NEVOREGISTRY_OPENFLAG, 1));
	}

	[Fact]
	public void DiskSpaceMustExceedTheMinimumOfAnExistingFolder() {
		string folder = Path.GetTempPath();
		Assert.True(Win32Wrapper.HasEnoughDiskSpace(folder, 0));
		Assert.False(Win32Wrapper.HasEnoughDiskSpace(folder, long.MaxValue));
		// A folder that does not exist fails even against a minimum of 0.
		Assert.False(Win32Wrapper.HasEnoughDiskSpace(Path.Combine(folder, Guid.NewGuid().ToString()), 0));
	}

	[Fact]
	public void ChangeHandleSignalsWhenAFolderIsMadeInTheWatchedTree() {
		string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Nevo")).Parent.FullName;
		uint handle = Win32Wrapper.SetFolderChangeNotification(folder);
		Assert.NotEqual(Win32Wrapper.INVALID_HANDLE, handle);
		// With nothing changed, the handle stays unsignalled for the 200 ms wait.
		Assert.Equal((uint)Win32Wrapper.WAIT_SIGNAL.WAIT_TIMEOUT, Win32Wrapper.WaitForSingleObject(handle, 200));

		// The new folder sits two levels below the watched one, so the signal shows the watch
		// covers the whole tree.
		Directory.CreateDirectory(Path.Combine(folder, "Nevo", "Favorites"));
		Assert.Equal((uint)Win32Wrapper.WAIT_SIGNAL.WAIT_OBJECT_0, Win32Wrapper.WaitForSingleObject(handle, 5000));
		Assert.True(Win32Wrapper.CloseHandle(handle));
		Assert.Equal(Win32Wrapper.INVALID_HANDLE, Win32Wrapper.SetFolderChangeNotification(Path.Combine(folder, "Missing")));
	}

	[Fact]
	public void FindWindowFindsAShownFormByItsTitle() {
		string title = "Nevo " + Guid.NewGuid();
		using (Form form = new Form()) {
			form.Text = title;
			form.Show();
			// Messages are pumped so the window exists with its title before FindWindow looks.
			Application.DoEvents();
			Assert.NotEqual(0u, Win32Wrapper.FindWindow(title));
			Assert.Equal(0u, Win32Wrapper.FindWindow(title + " closed"));
		}
	}
}
