/*
 * Reads, creates, retargets, numbers and deletes .lnk shortcut files for a folder launcher.
 * GetDataList scans a directory and passes each .lnk path to GetShortcut. GetShortcut opens the
 * file through a COM class created from a fixed CLSID and copies its properties into a new
 * instance with late-bound InvokeMember calls. Create and ChangeTarget use the same COM class to
 * set properties and call Save. The constructor that takes a FileInfoClass builds an unsaved
 * shortcut pointing at that file, named through GetFilePath. A COM failure caused by
 * UnauthorizedAccessException becomes an exception asking for administrator rights; other failures
 * become null or false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ユーティリティ {
	/// ------------------------------------------------------------
	/// <summary>
	/// フォルダランチャー用ショートカットクラス
	/// </summary>
	/// ------------------------------------------------------------
	public class ShortcutClass : IComparable {
		//------------------------------------------------------------
		// 公開変数
		//------------------------------------------------------------

		/// <summary>引数</summary>
		public string				Arguments		= string.Empty;

		/// <summary>説明</summary>
		public string				Description		= string.Empty;

		/// <summary>フルパス</summary>
		public string				FullName		= string.Empty;

		/// <summary>ホットキー</summary>
		public string				Hotkey			= string.Empty;

		/// <summary>アイコンのパス</summary>
		public string				IconPath		= string.Empty;

		/// <summary>アイコンのインデックス</summary>
		public int					IconIndex		= 0;

		/// <summary>対象のパス</summary>
		public string				TargetPath		= string.Empty;

		/// <summary>ウィンドウスタイル</summary>
		public WindowStyle			WindowStyle		= WindowStyle.通常のウィンドウ;

		/// <summary>作業ディレクトリ</summary>
		public string				WorkingDirectory= string.Empty;

		/// <summary>ファイル情報</summary>
		public FileInfoClass		FileInfo		= null;

		/// ------------------------------------------------------------
		/// <summary>
		/// バージョン情報
		/// </summary>
		/// ------------------------------------------------------------
		public FileVersionInfo VerInfo {
			get {
				// The file is read again on every access, so InternalName, which reads this
				// property twice, loads the version data twice. An empty FullName or one naming no
				// existing file gives null.
				if ( File.Exists( FullName ) ) return FileVersionInfo.GetVersionInfo( FullName );
				return null;
			}
		}

		/// ------------------------------------------------------------
		/// <summary>
		/// 内部名
		/// </summary>
		/// ------------------------------------------------------------
		public string InternalName {
			get {
				if ( VerInfo != null ) return VerInfo.InternalName;
				return string.Empty;
			}
		}

		/// ------------------------------------------------------------
		/// <summary>
		/// アイコン情報
		/// </summary>
		/// ------------------------------------------------------------
		public string IconLocation {
			// Produces the "path,index" text that the setter splits; for example, IconPath
			// "C:\a.exe" with IconIndex 2 gives "C:\a.exe,2".
			get { return string.Format( "{0},{1}", IconPath, IconIndex ); }
			set {
				// The index follows the last comma, so a path may contain commas. An index that is
				// missing or not a number leaves IconIndex at 0.
				int i = value.LastIndexOf( ',' );
				IconPath = i < 0 ? value : value.Remove( i );
				// TryParse writes 0 into IconIndex on failure, replacing any earlier value. A
				// space after the comma, as in the constructor's "x, 0", still parses, because the
				// default integer style allows leading white space.
				int.TryParse( value.Substring( i + 1 ), out IconIndex );
			}
		}

		/// ------------------------------------------------------------
		/// <summary>
		/// ファイル名のみ
		/// </summary>
		/// ------------------------------------------------------------
		public string FileName {
			get {
				// The result includes the extension, so sorting and ToString work on names such as
				// "App (1).lnk".
				if ( !string.IsNullOrEmpty( FullName ) ) return Path.GetFileName( FullName );
				return string.Empty;
			}
		}

		/// ------------------------------------------------------------
		/// <summary>
		/// タイトル
		/// </summary>
		/// ------------------------------------------------------------
		public string Title {
			get {
				// FileInfo is set only by the FileInfoClass constructor, so shortcuts from
				// GetShortcut or the parameterless constructor give an empty Title and an empty
				// Version.
				if ( FileInfo != null ) return FileInfo.Title;
				return string.Empty;
			}
		}

		/// ------------------------------------------------------------
		/// <summary>
		/// バージョン情報
		/// </summary>
		/// ------------------------------------------------------------
		public string Version {
			get {
				if ( FileInfo != null ) return FileInfo.Version;
				return string.Empty;
			}
		}

		/// ------------------------------------------------------------
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// ------------------------------------------------------------
		public ShortcutClass() {
		}

		/// ------------------------------------------------------------
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="data">ファイル情報</param>
		/// <param name="dir">対象ディレクトリ</param>
		/// ------------------------------------------------------------
		public ShortcutClass( FileInfoClass data, string dir ) {
			FileInfo = data;
			Arguments = string.Empty;
			Description = string.Empty;
			// The title always goes through numbering, so the name ends in at least " (1)". If
			// "dir\App (1).lnk" already exists, the recursion returns "dir\App (2).lnk". data must
			// not be null, because its members are read without a check.
			FullName = GetFilePath( dir, data.Title, 1, ".lnk" );
			Hotkey = string.Empty;
			// Uses icon 0 of the target file itself; the IconLocation setter splits this text into
			// IconPath and IconIndex.
			IconLocation = string.Format( "{0}, {1}", data.FullName, "0" );
			TargetPath = data.FullName;
			WindowStyle = WindowStyle.通常のウィンドウ;
			// The working directory is the folder that contains the target file.
			WorkingDirectory = Path.GetDirectoryName( data.FullName );
		}
		
		/// ------------------------------------------------------------
		/// <summary>
		/// 比較処理(インターフェースの実装)
		/// </summary>
		/// <param name="obj">比較対象</param>
		/// <returns>数値</returns>
		/// ------------------------------------------------------------
		public int CompareTo( object obj ) {
			ShortcutClass obj2 = obj as ShortcutClass;
			// An argument that is not a ShortcutClass, including null, makes this instance compare
			// as the smaller one.
			if ( obj2 == null ) return -1;
			// Orders by file name with the culture-sensitive string comparison.
			return FileName.CompareTo( obj2.FileName );
		}

		/// ------------------------------------------------------------
		/// <summary>
		/// 文字列出力
		/// </summary>
		/// <returns>文字列</returns>
		/// ------------------------------------------------------------
		public override string ToString() {
			return FileName;
		}

		/// ------------------------------------------------------------
		/// <summary>
		/// 比較処理
		/// </summary>
		/// <param name="obj">比較対象</param>
		/// <returns>数値</returns>
		/// ------------------------------------------------------------
		public override bool Equals( object obj ) {
			// Equality stays reference identity, and GetHashCode below is kept consistent with it.
			return base.Equals( obj );
		}

		/// ------------------------------------------------------------
		/// <summary>
		/// 独自のハッシュ値生成
		/// </summary>
		/// <returns>ハッシュ値</returns>
		/// ------------------------------------------------------------
		public override int GetHashCode() {
			return base.GetHashCode();
		}

		/// ------------------------------------------------------------
		/// <summary>
		/// 削除
		/// </summary>
		/// <param name="recycle">ごみ箱に送るかどうか</param>
		/// <returns>結果</returns>
		/// ------------------------------------------------------------
		public bool Delete( bool recycle ) {
			try {
				if ( recycle ) {
					// Sends the file to the recycle bin and shows only error dialogs; an exception
					// thrown here is caught and turned into false.
					Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(
						FullName,
						Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
						Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin );
				} else {
					// File.Delete does not throw when the file is already missing, so that case
					// returns true.
					File.Delete( FullName );
				}
				return true;
			} catch {
				return false;
			}
		}

		/// ------------------------------------------------------------
		/// <summary>
		/// ファイル情報リストを取得する
		/// </summary>
		/// <param name="dir">スキャンするディレクトリ</param>
		/// <returns>ファイル情報リスト</returns>
		/// ------------------------------------------------------------
		public static List<ShortcutClass> GetDataList( string dir ) {
			List<ShortcutClass> files = new List<ShortcutClass>();
			// Only the top folder is scanned; subfolders are not searched.
			foreach ( string file in Directory.GetFiles( dir, "*.lnk", SearchOption.TopDirectoryOnly ) ) {
				try {
					// An exception from GetShortcut, such as the administrator-rights one, is
					// swallowed here, so that file is skipped and the scan continues.
					ShortcutClass item = GetShortcut( file );
					files.Add( item );
				} catch ( Exception ) {
				}
			}
			return files;
		}

		/// ------------------------------------------------------------
		/// <summary>
		/// ショートカットで次に使用可能なファイル名を返す
		/// </summary>
		/// <returns>ファイルのフルパス</returns>
		/// ------------------------------------------------------------
		public string GetFilePath() {
			// A FullName that is not in use is returned unchanged, with no number added.
			if ( !File.Exists( FullName ) ) return FullName;

			string dir = Path.GetDirectoryName( FullName );
			string name = Path.GetFileNameWithoutExtension( FullName );
			string ext = Path.GetExtension( FullName );

			// For example, if "C:\L\App.lnk" exists, this gives "C:\L\App (1).lnk", or the next
			// free number after it.
			return GetFilePath( dir, name, 1, ext );
		}

		/// ------------------------------------------------------------
		/// <summary>
		/// ショートカットで次に使用可能なファイル名を返す
		/// </summary>
		/// <param name="dir">ディレクトリ名</param>
		/// <param name="name">ファイル名</param>
		/// <param name="index">番号</param>
		/// <param name="ext">拡張子</param>
		/// <returns>ファイルのフルパス</returns>
		/// ------------------------------------------------------------
		public static string GetFilePath( string dir, string name, int index, string ext ) {
			// The pattern drops an optional leading "folder\" part, a trailing " (n)" counter and
			// the extension ext, so numbering restarts from the bare name. For example "App (3)"
			// yields "App", and the result becomes "dir\App (1).lnk" if that file is free.
			string show_name = Regex.Match( name, @"^(.*?\\)?(?<name>.+?)(\s*\(\d+\))?(" + Regex.Escape( ext ) + ")?$", RegexOptions.IgnoreCase ).Groups["name"].Value;
			// The arguments are out of order in the list: directory {1}, separator {0}, base name
			// {2}, counter {3}, extension {4}, which gives "dir\name (n)ext".
			string result = string.Format( "{1}{0}{2} ({3}){4}", Path.DirectorySeparatorChar, dir, show_name, index, ext );
			if ( !File.Exists( result ) ) return result;
			// Recursion passes the original name, so the regex strips it the same way each time.
			// Each occupied number adds one call, and the first free number is returned.
			return GetFilePath( dir, name, ++index, ext );
		}

		/// ------------------------------------------------------------
		/// <summary>
		/// ショートカットファイルを取得
		/// </summary>
		/// <param name="path">ファイルパス</param>
		/// <returns>取得できたショートカット</returns>
		/// ------------------------------------------------------------
		public static ShortcutClass GetShortcut( string path ) {
			object shell = null;
			object shellLink = null;
			try {
				// Each call creates its own COM instance, and no instance is shared between
				// methods.
				Type ShellObject = Type.GetTypeFromCLSID( new Guid( "72C24DD5-D70A-438B-8A42-98424B88AFB8" ) );
				shell = Activator.CreateInstance( ShellObject );
				// CreateShortcut returns a link object for the path. Its properties are read below
				// while shell and shellLink are still alive.
				shellLink = ShellObject.InvokeMember( "CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { path } );
				// Each property is read by a late-bound get. A non-string result becomes null
				// through "as string". WindowStyle is unboxed from the COM value, and IconLocation
				// passes through its setter, which fills IconPath and IconIndex.
				return new ShortcutClass() {
					FullName = path,
					TargetPath = ShellObject.InvokeMember( "TargetPath", BindingFlags.GetProperty, null, shellLink, null ) as string,
					Arguments = ShellObject.InvokeMember( "Arguments", BindingFlags.GetProperty, null, shellLink, null ) as string,
					WorkingDirectory = ShellObject.InvokeMember( "WorkingDirectory", BindingFlags.GetProperty, null, shellLink, null ) as string,
					Hotkey = ShellObject.InvokeMember( "Hotkey", BindingFlags.GetProperty, null, shellLink, null ) as string,
					WindowStyle = (WindowStyle)ShellObject.InvokeMember( "WindowStyle", BindingFlags.GetProperty, null, shellLink, null ),
					Description = ShellObject.InvokeMember( "Description", BindingFlags.GetProperty, null, shellLink, null ) as string,
					IconLocation = ShellObject.InvokeMember( "IconLocation", BindingFlags.GetProperty, null, shellLink, null ) as string,
				};
			} catch ( Exception e ) {
				// 管理者権限を要求されるショートカット
				if ( e.GetType().Equals( typeof( TargetInvocationException ) ) && e.InnerException != null && e.InnerException.GetType().Equals( typeof( UnauthorizedAccessException ) ) ) {
					// The replacement exception carries only the message and drops the original
					// exception.
					throw new Exception( "管理者権限で実行して下さい。" );
				}
				// Any other failure, including a bad path or a missing COM class, gives null
				// instead of throwing.
				return null;
			} finally {
				// This block runs after the return value has been built, and it releases both COM
				// objects whether the method succeeded, returned null or threw.
				if ( shellLink != null ) Marshal.FinalReleaseComObject( shellLink );
				if ( shell != null ) Marshal.FinalReleaseComObject( shell );
			}
		}

		/// ------------------------------------------------------------
		/// <summary>
		/// ショートカットファイル作成
		/// </summary>
		/// <param name="path">ファイルパス</param>
		/// <param name="link">リンク先</param>
		/// <param name="icon">アイコンパス</param>
		/// <returns>成功時はtrue</returns>
		/// ------------------------------------------------------------
		public static bool Create( string path, string link, string arg, string work, string key, string comment, WindowStyle style, string icon, int index ) {
			object shell = null;
			object shellLink = null;
			try {
				Type ShellObject = Type.GetTypeFromCLSID( new Guid( "72C24DD5-D70A-438B-8A42-98424B88AFB8" ) );
				shell = Activator.CreateInstance( ShellObject );
				shellLink = ShellObject.InvokeMember( "CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { path } );
				ShellObject.InvokeMember( "TargetPath", BindingFlags.SetProperty, null, shellLink, new object[] { link } );
				ShellObject.InvokeMember( "Arguments", BindingFlags.SetProperty, null, shellLink, new object[] { arg } );
				ShellObject.InvokeMember( "WorkingDirectory", BindingFlags.SetProperty, null, shellLink, new object[] { work } );
				ShellObject.InvokeMember( "Hotkey", BindingFlags.SetProperty, null, shellLink, new object[] { key } );
				// The enum is passed as its int value because the late-bound property is set with
				// a number.
				ShellObject.InvokeMember( "WindowStyle", BindingFlags.SetProperty, null, shellLink, new object[] { (int)style } );
				ShellObject.InvokeMember( "Description", BindingFlags.SetProperty, null, shellLink, new object[] { comment } );
				// Uses the same "path,index" form that the IconLocation property produces and
				// parses.
				ShellObject.InvokeMember( "IconLocation", BindingFlags.SetProperty, null, shellLink, new object[] { string.Format( "{0},{1}", icon, index ) } );
				// Nothing is written to disk until Save; any failure before this point leaves the
				// file unchanged.
				ShellObject.InvokeMember( "Save", BindingFlags.InvokeMethod, null, shellLink, null );
				return true;
			} catch ( Exception e ) {
				// 管理者権限を要求されるショートカットを作ろうとした場合
				if ( e.GetType().Equals( typeof( TargetInvocationException ) ) && e.InnerException != null && e.InnerException.GetType().Equals( typeof( UnauthorizedAccessException ) ) ) {
					throw new Exception( "管理者権限で実行して下さい。" );
				}
				// Failures that are not about access rights are reported only as false.
				return false;
			} finally {
				if ( shellLink != null ) Marshal.FinalReleaseComObject( shellLink );
				if ( shell != null ) Marshal.FinalReleaseComObject( shell );
			}
		}

		/// ------------------------------------------------------------
		/// <summary>
		/// リンク先変更
		/// </summary>
		/// <param name="path">ファイルパス</param>
		/// <param name="link">リンク先</param>
		/// <returns>成功時はtrue</returns>
		/// ------------------------------------------------------------
		public static bool ChangeTarget( string path, string link ) {
			object shell = null;
			object shellLink = null;
			try {
				Type ShellObject = Type.GetTypeFromCLSID( new Guid( "72C24DD5-D70A-438B-8A42-98424B88AFB8" ) );
				shell = Activator.CreateInstance( ShellObject );
				shellLink = ShellObject.InvokeMember( "CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { path } );
				// Only TargetPath is set. The other properties are not assigned, so Save writes
				// whatever the link object already holds for them.
				ShellObject.InvokeMember( "TargetPath", BindingFlags.SetProperty, null, shellLink, new object[] { link } );
				ShellObject.InvokeMember( "Save", BindingFlags.InvokeMethod, null, shellLink, null );
				return true;
			} catch ( Exception e ) {
				// 管理者権限を要求されるショートカットを変更しようとした場合
				if ( e.GetType().Equals( typeof( TargetInvocationException ) ) && e.InnerException != null && e.InnerException.GetType().Equals( typeof( UnauthorizedAccessException ) ) ) {
					throw new Exception( "管理者権限で実行して下さい。" );
				}
				return false;
			} finally {
				if ( shellLink != null ) Marshal.FinalReleaseComObject( shellLink );
				if ( shell != null ) Marshal.FinalReleaseComObject( shell );
			}
		}
	}
}
