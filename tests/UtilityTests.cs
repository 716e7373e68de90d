/*
 * Tests the file-management classes on copies of the test assembly placed in a temporary folder.
 * xUnit creates a new class instance for each test, so each test gets its own folder. The tests
 * cover listing executables with their version info and sort order, numbered copies, rename and
 * delete, grid-row cell values, row ordering, removing startup shortcuts, running a file and
 * seeing it exit, and finding settings files and pruning their empty folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Yahoo_MailChecker;
using ユーティリティ;

public class UtilityTests {
	private static readonly string Exe = typeof( MainForm ).Assembly.Location;

	/// <summary>
	/// Each test instance gets a fresh folder, which nothing here deletes afterwards.
	/// </summary>
	private readonly string dir = Temp.Dir();

	private FileInfoClass CopyOfTheProgram( string name ) {
		string file = Path.Combine( dir, name );
		// Creates any subfolder in the name first, so a name like "old/a.exe" can be copied.
		Directory.CreateDirectory( Path.GetDirectoryName( file ) );
		File.Copy( Exe, file );
		return new FileInfoClass( file );
	}

	[Fact]
	public void ExeFilesAreListedWithTheirVersionInfoDownTheFoldersTheRunningOneFirst() {
		CopyOfTheProgram( "Yahoo_MailChecker.exe" );
		CopyOfTheProgram( Path.Combine( "old", "a.exe" ) );
		// This copy has the running executable's file name, which is why it sorts first.
		FileInfoClass own = CopyOfTheProgram( Path.GetFileName( System.Windows.Forms.Application.ExecutablePath ) );
		// The .txt file must stay out of the list, while the .exe in the subfolder must be
		// included.
		File.WriteAllText( Path.Combine( dir, "readme.txt" ), "" );

		var list = FileInfoClass.GetDataList( dir );
		list.Sort();

		Assert.Equal( new[] { own.FileName, "a.exe", "Yahoo_MailChecker.exe" }, list.Select( f => f.FileName ) );
		Assert.All( list, f => Assert.Equal( "Yahoo_MailChecker", f.Title ) );
		Assert.All( list, f => Assert.Equal( "1.0.0.0", f.Version ) );
		Assert.Equal( 0, own.CompareTo( own ) );
		// A positive result means other files sort after the running program's copy.
		Assert.True( list[1].CompareTo( own ) > 0 );
	}

	[Fact]
	public void CopyNumbersTheSourceFirstThenTheCopiesAfterIt() {
		var data = new UtilData( CopyOfTheProgram( "Yahoo_MailChecker.exe" ) );

		// Copy renames the source to "(1)" and names the new file "(2)".
		UtilData copy = data.Copy();

		Assert.Equal( "Yahoo_MailChecker (1).exe", data.Info.FileName );
		Assert.Equal( "Yahoo_MailChecker (2).exe", copy.Info.FileName );
		// Copying the copy gives "(3)" and leaves the copy as "(2)", so only an unnumbered source
		// gets renumbered.
		Assert.Equal( "Yahoo_MailChecker (3).exe", copy.Copy().Info.FileName );
		Assert.Equal( "Yahoo_MailChecker (2).exe", copy.Info.FileName );
		Assert.Equal( "1.0.0.0", copy.Info.Version );

		var dotted = new UtilData( CopyOfTheProgram( "Mail.Checker v1.2.exe" ) );
		// Dots inside the name are kept; the number goes only before the final extension.
		Assert.Equal( "Mail.Checker v1.2 (2).exe", dotted.Copy().Info.FileName );
		Assert.Equal( "Mail.Checker v1.2 (1).exe", dotted.Info.FileName );
	}

	[Fact]
	public void RenameRefusesATakenNameAndDeleteRemovesTheFile() {
		FileInfoClass a = CopyOfTheProgram( "a.exe" ), b = CopyOfTheProgram( "b.exe" );

		// A name already in use gives false, and FileName stays as it was.
		Assert.False( a.Rename( "b.exe" ) );
		Assert.Equal( "a.exe", a.FileName );
		Assert.True( a.Rename( "c.exe" ) );
		Assert.True( File.Exists( Path.Combine( dir, "c.exe" ) ) );

		Assert.True( a.Delete( true ) );
		Assert.True( b.Delete( false ) );
		// Both delete modes removed their file, including "c.exe" from the rename.
		Assert.Empty( Directory.GetFiles( dir ) );
	}

	[Fact]
	public void RowCellsTellTheFileItsStateAndItsShortcuts() {
		FileInfoClass info = CopyOfTheProgram( "Yahoo_MailChecker.exe" );
		var data = new UtilData( info );
		// The first cell is the row object itself, then name, version and three action texts.
		Assert.Equal( new object[] { data, "Yahoo_MailChecker.exe", "1.0.0.0", "起動", "登録", "削除" }, data.GetObject() );

		// A non-zero Handle and two shortcuts change the action texts, and the shortcut count
		// appears in the register cell.
		data.Handle = new IntPtr( 1 );
		data.StartupList.Add( new ShortcutClass( info, dir ) );
		data.StartupList.Add( new ShortcutClass( info, dir ) );
		Assert.Equal( new object[] { data, "Yahoo_MailChecker.exe", "1.0.0.0", "表示", "解除(2)", "削除" }, data.GetObject() );

		// A shortcut whose target does not exist yields a broken-link row with placeholder cells.
		var broken = new UtilData( new ShortcutClass { TargetPath = Path.Combine( dir, "gone.exe" ) } );
		Assert.Equal( new object[] { broken, "gone.exe", "リンク切れ", "-", "解除", "-" }, broken.GetObject() );
		Assert.False( broken.IsLinked );
	}

	[Fact]
	public void RowsSortBrokenLinksFirstThenNewerVersionsThenByPath() {
		var b = new UtilData( CopyOfTheProgram( "b.exe" ) );
		var a = new UtilData( CopyOfTheProgram( "a.exe" ) );
		var newer = new UtilData( CopyOfTheProgram( "m.exe" ) );
		newer.Info.Version = "2.0.0.0";
		var broken = new UtilData( new ShortcutClass { TargetPath = "gone.exe" } );

		var list = new[] { b, a, newer, broken }.ToList();
		list.Sort();

		// Broken links come first, then the higher version, then a before b whatever the insertion
		// order.
		Assert.Equal( new[] { broken, newer, a, b }, list );
	}

	[Fact]
	public void UnregisterDeletesEveryShortcutAndStopsAtOneThatFails() {
		var data = new UtilData( CopyOfTheProgram( "Yahoo_MailChecker.exe" ) );
		for( int i = 0 ; i < 2 ; i++ ) {
			var s = new ShortcutClass( data.Info, dir );
			// An empty file at the shortcut's path gives the deletion something to remove.
			File.WriteAllText( s.FullName, "" );
			data.StartupList.Add( s );
		}

		Assert.True( data.Unregister() );
		Assert.False( data.IsStartup );
		Assert.Empty( Directory.GetFiles( dir, "*.lnk" ) );

		// A folder in the shortcut's place cannot be deleted as a file
		data.StartupList.Add( new ShortcutClass { FullName = Directory.CreateDirectory( Path.Combine( dir, "x.lnk" ) ).FullName } );
		// The failing entry stays in the list, so IsStartup is true again.
		Assert.False( data.Unregister() );
		Assert.True( data.IsStartup );
	}

	[Fact]
	public void RunStartsTheFileAndExitedIsRaisedWhenItEndsWithZero() {
		// The shell script is named tool.exe and records its argument in arg.txt.
		var data = new UtilData( new FileInfoClass( Temp.Script( Path.Combine( dir, "tool.exe" ) ) ) );
		var exited = new ManualResetEventSlim();
		data.Exited += ( sender, e ) => exited.Set();

		// Mono gives no window handle, so Run reports false though the process starts
		Assert.False( data.Run() );
		// Waits up to five seconds for Exited; a timeout fails the test.
		Assert.True( exited.Wait( 5000 ) );
		Assert.False( data.IsRun );
		Assert.True( File.Exists( Path.Combine( dir, "arg.txt" ) ) );
	}

	[Fact]
	public void SettingsFilesAreFoundParsedAndTheirEmptyFoldersPruned() {
		// The variable stays set for the rest of the process.
		Environment.SetEnvironmentVariable( "XDG_DATA_HOME", Path.Combine( dir, "share" ) );
		// The layout is type, company, app folder, version, then user.config.
		string local = Path.Combine( dir, "Local", "Company", "App.exe_Url_abc123", "1.0.0.0" );
		string roaming = Path.Combine( dir, "Roaming", "Company", "App.exe_Url_abc123", "1.0.0.0" );
		Directory.CreateDirectory( local );
		Directory.CreateDirectory( roaming );
		File.WriteAllText( Path.Combine( local, "user.config" ), "" );
		File.WriteAllText( Path.Combine( roaming, "user.config" ), "" );
		// This file sits directly in the company folder and is counted as the third entry.
		File.WriteAllText( Path.Combine( dir, "Roaming", "Company", "other.config" ), "" );

		var list = ConfigClass.GetDataList( new[] { "Local", "Roaming" }, "Company" );

		Assert.Equal( 3, list.Count );
		ConfigClass config = list.Single( c => c.FullName == Path.Combine( local, "user.config" ) );
		// Title is the app folder name up to "_Url_", FileName is the whole app folder name, and
		// Type is the top folder.
		Assert.Equal( new[] { "App.exe", "1.0.0.0", "Company", "Local", "App.exe_Url_abc123" }, new[] { config.Title, config.Version, config.Company, config.Type, config.FileName } );

		Assert.True( config.Delete( true ) );
		Assert.True( config.DeleteDirectory() );
		// Local held nothing else, so pruning removes folders up to and including Company.
		Assert.False( Directory.Exists( Path.Combine( dir, "Local", "Company" ) ) );

		config = list.Single( c => c.FullName == Path.Combine( roaming, "user.config" ) );
		Assert.True( config.Delete( false ) );
		Assert.True( config.DeleteDirectory() );
		Assert.False( Directory.Exists( Path.GetDirectoryName( roaming ) ) );
		// Pruning stops at Company because other.config still lives there.
		Assert.True( Directory.Exists( Path.Combine( dir, "Roaming", "Company" ) ) );
	}
}
