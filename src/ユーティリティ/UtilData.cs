/*
 * Pairs an executable (Info) with the startup-folder shortcuts that point to it, plus the main
 * window handle of a process started from it. An instance built from a shortcut alone has Info
 * null and stands for a broken link. Run launches the program and records its window, and Show
 * reuses that window by sending it WM_USER, falling back to Run when the window is gone.
 * Process_Exited clears the handle again. Register and Unregister add and remove startup
 * shortcuts, and Copy keeps those shortcuts pointing at the renamed original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ユーティリティ
{
	public class UtilData : IComparable
	{
		public FileInfoClass Info { get; set; }
		public ShortcutClass Startup
		{
			get
			{
				if( IsStartup )
				{
					return StartupList[0];
				}
				return null;
			}
		}

		/// <summary>
		/// Only an entry without Info can be unlinked: it is false when any shortcut target file is
		/// missing. With Info set it is always true.
		/// </summary>
		public bool IsLinked
		{
			get
			{
				if( Info == null )
				{
					foreach( var s in StartupList )
					{
						if( !File.Exists( s.TargetPath ) )
							return false;
					}
				}
				return true;
			}
		}
		public bool IsRun => Handle != IntPtr.Zero;
		public bool IsStartup => ( StartupList != null && StartupList.Count > 0 );

		public string FileInfoText
		{
			get
			{
				if( Info == null )
				{
					if( IsStartup == false )
						return string.Empty;

					return Startup.TargetPath;
				}
				return Info.FullName;
			}
		}
		public string StartupText
		{
			get
			{
				var li = new List<string>();
				foreach( var s in StartupList )
				{
					li.Add( s.FileName );
				}
				return string.Join( "\n", li.ToArray() );
			}
		}

		public List<ShortcutClass> StartupList { get; set; } = new List<ShortcutClass>();
		public IntPtr Handle { get; set; } = IntPtr.Zero;

		public event EventHandler Exited;

		public UtilData( FileInfoClass info )
		{
			Info = info;
		}
		public UtilData( ShortcutClass startup )
		{
			StartupList.Add( startup );
		}
		/// <summary>
		/// One display row: the item, the file name (or the first shortcut target's name), the
		/// version or a broken-link label, a launch or show label chosen by IsRun, a register or
		/// unregister label that adds the count when there are several shortcuts (three give
		/// "解除(3)"), and a delete label. The run and delete cells read "-" when Info is null.
		/// </summary>
		public object[] GetObject()
		{
			return new object[] {
				this,
				this.Info != null ? Info.FileName : this.IsStartup ?
					Path.GetFileName( this.Startup.TargetPath ) : string.Empty,
				this.Info == null ? "リンク切れ" : Info.Version,
				this.Info == null ? "-" : this.IsRun != true ? "起動":"表示",
				!this.IsStartup ? "登録" : ( this.StartupList.Count > 1 ? string.Format( "解除({0})", this.StartupList.Count ) : "解除" ),
				this.Info == null ? "-" : "削除" };
		}
		public int CompareTo( object obj )
		{
			var f = obj as UtilData;
			if( f == null )
				return -1;

			if( this.Info == null && f.Info == null )
				return 0;
			if( this.Info == null )
				return -1;
			if( f.Info == null )
				return 1;
				
			// Negated so higher versions sort first, "10.0" before "9.0"; a version that does not
			// parse sorts last.
			Version.TryParse( this.Info.Version, out Version v1 );
			Version.TryParse( f.Info.Version, out Version v2 );
			int d = -Comparer<Version>.Default.Compare( v1, v2 );
			if( d != 0 )
			{
				return d;
			}

			// With equal versions, the shallower path sorts first: C:\a\x.exe has 3 segments and
			// goes before C:\a\b\x.exe with 4. Plain string order decides after that.
			int n1 = this.Info.FullName.Split( new char[] { '\\' } ).Length;
			int n2 = f.Info.FullName.Split( new char[] { '\\' } ).Length;
			d = ( n1 - n2 );
			if( d != 0 )
			{
				return d;
			}

			d = string.Compare( this.Info.FullName, f.Info.FullName );
			return d;
		}
		public override string ToString()
		{
			return base.ToString();
		}
		public override bool Equals( object obj )
		{
			return base.Equals( obj );
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		/// <summary>
		/// Example: Tool.exe is first renamed to Tool (1).exe and its shortcuts are retargeted;
		/// then Info.Copy writes Tool (2).exe. A name already ending in exactly one whitespace
		/// character plus "(n).exe" is left as it is and only copied. Any failure returns null.
		/// </summary>
		public UtilData Copy()
		{
			try
			{
				var dir = Path.GetDirectoryName( Info.FullName );
				var name = Info.FileName;

				var d = Regex.Match( name, @"^(?<name>.+?)(?<sep>\s*)\(\d+\).exe$" );
				if( d.Success )
				{
					name = d.Groups["name"].Value;
				}
				name = FileInfoClass.GetFilePath( dir, name, 1, ".exe" );

				if( d.Success && d.Groups["sep"].Value.Length == 1 )
				{
					//なにもしない
				}
				else if( !this.Info.Rename( name ) )
				{
					return null;
				}
				else if( !this.Rename() )
				{
					return null;
				}
				return new UtilData( this.Info.Copy() );
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Retargets every startup shortcut to the current Info path. It returns true when there
		/// are no shortcuts or Info is null.
		/// </summary>
		public bool Rename()
		{
			try
			{
				if( this.StartupList != null & this.Info != null )
				{
					foreach( var s in this.StartupList )
					{
						ShortcutClass.ChangeTarget( s.FullName, this.Info.FullName );
					}
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// EnableRaisingEvents must be set before Start for Exited to fire. Refresh is needed
		/// because Process caches MainWindowHandle. The loop polls up to 50 × 20 ms (about 1 s),
		/// storing each reading in Handle, so the result reports whether a window appeared in that
		/// time.
		/// </summary>
		public bool Run()
		{
			try
			{
				var p = new Process();
				p.StartInfo.FileName = this.Info.FullName;
				p.EnableRaisingEvents = true;
				p.Exited += this.Process_Exited;
				p.Start();
				p.WaitForInputIdle();

				for( int i = 0 ; i < 50 && p.HasExited == false && ( Handle = p.MainWindowHandle ) == IntPtr.Zero ; i++ )
				{
					System.Threading.Thread.Sleep( 20 );
					System.Windows.Forms.Application.DoEvents();
					p.Refresh();
				}

				return Handle != IntPtr.Zero;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// An empty executable path means Handle no longer maps to a live process, so the program
		/// is started again. Otherwise the window is sent WM_USER with zero arguments, and true is
		/// returned whatever it replies.
		/// </summary>
		public bool Show()
		{
			try
			{
				var s = UtilData.GetExecutablePath( Handle );
				if( string.IsNullOrEmpty( s ) )
				{
					return Run();
				}
				
				UtilData.SendMessage( (int)Handle, WM_USER, 0, 0 );

				return true;
			}
			catch
			{
				Handle = IntPtr.Zero;
				return false;
			}
		}

		public const int WM_USER = 0x400;
		[DllImport( "User32.dll", EntryPoint = "SendMessage", SetLastError = true )]
		public static extern int SendMessage( int hWnd, int Msg, int wParam, int lParam );
		/// <summary>
		/// Only exit code 0 raises Exited and clears Handle; any other code leaves Handle set. With
		/// no SynchronizingObject, Process raises this event off the UI thread.
		/// </summary>
		private void Process_Exited( object sender, EventArgs e )
		{
			try
			{
				var p = sender as Process;
				if( p != null )
				{
					if( p.ExitCode == 0 )
					{
						if( this.Exited != null )
						{
							this.Exited( this, e );
						}
						Handle = IntPtr.Zero;
					}
				}
			}
			catch
			{

			}
		}
		/// <summary>
		/// Creates a shortcut in the user's Startup folder, named from Info.Title, with the
		/// executable's folder as working directory. It then records the shortcut with its FullName
		/// set to the created path. Info must be set; otherwise the catch returns false.
		/// </summary>
		public bool Register()
		{
			try
			{
				var folder = Environment.GetFolderPath( Environment.SpecialFolder.Startup );

				var title = Info.Title;
				var shortcutPath = ShortcutClass.GetFilePath( folder, title, 1, ".lnk" );

				var exe = Info.FullName;
				var dir = Path.GetDirectoryName( Info.FullName );

				ShortcutClass.Create( shortcutPath, exe, string.Empty, dir,
									  string.Empty, string.Empty, WindowStyle.通常のウィンドウ, string.Empty, 0 );

				var d = new ShortcutClass( this.Info, folder );
				d.FullName = shortcutPath;
				this.StartupList.Add( d );

				return true;
			}
			catch
			{
				return false;
			}
		}
		public bool Unregister()
		{
			try
			{
				// Stops at the first failed delete; the shortcuts already removed leave the list.
				foreach( var s in this.StartupList.ToList() )
				{
					if( s.Delete( false ) == false )
						return false;
					this.StartupList.Remove( s );
				}
				this.StartupList.Clear();

				return true;
			}
			catch
			{
				return false;
			}
		}
		// Open Process
		[Flags]
		private enum ProcessAccessFlags : uint
		{
			All = 0x001F0FFF,
			Terminate = 0x00000001,
			CreateThread = 0x00000002,
			VMOperation = 0x00000008,
			PROCESS_VM_READ = 0x00000010,
			VMWrite = 0x00000020,
			DupHandle = 0x00000040,
			SetInformation = 0x00000200,
			QueryInformation = 0x00000400,
			Synchronize = 0x00100000
		}
		/// <summary>
		/// Maps the window to its process id and returns that process's main module path. Any
		/// exception yields an empty string, which Show treats as a dead window.
		/// </summary>
		public static string GetExecutablePath( IntPtr hWnd )
		{
			try
			{
				int pid;
				GetWindowThreadProcessId( hWnd, out pid );
				using( var proc = Process.GetProcessById(pid) )
					return proc.MainModule.FileName;
			}
			catch
			{
				return string.Empty;
			}
		}
		[DllImport( "user32.dll", EntryPoint = "GetWindow", SetLastError = true )]
		private static extern IntPtr GetWindow( IntPtr hWnd, uint uCmd );
		[DllImport( "user32.dll", EntryPoint = "GetForegroundWindow", SetLastError = true )]
		private static extern IntPtr GetForegroundWindow();
		[DllImport( "user32.dll", EntryPoint = "GetWindowText", SetLastError = true )]
		private static extern int GetWindowText( IntPtr hWnd, StringBuilder lpStr, int nMaxCount );
		[DllImport( "user32.dll", EntryPoint = "GetWindowThreadProcessId", SetLastError = true )]
		private static extern int GetWindowThreadProcessId( IntPtr hWnd, out int lpdwProcessId );
		[DllImport( "kernel32.dll", EntryPoint = "OpenProcess", SetLastError = true )]
		private static extern IntPtr OpenProcess( ProcessAccessFlags dwDesiredAccess, [MarshalAs( UnmanagedType.Bool )] bool bInheritHandle, int dwProcessId );
		/// <summary>
		/// Walks windows from the first sibling of the foreground window (GetWindow 0) through each
		/// next one (GetWindow 2). It collects those whose text contains title, case-sensitively;
		/// only the first 99 characters of each title are read. On an exception it returns the
		/// windows found so far.
		/// </summary>
		public static List<IntPtr> FindWindow( string title )
		{
			var li = new List<IntPtr>();
			try
			{
				var sb = new StringBuilder( 100 );
				IntPtr h = GetForegroundWindow();
				h = GetWindow( h, 0 );
				while( h != IntPtr.Zero )
				{
					GetWindowText( h, sb, sb.Capacity );
					if( sb.ToString().IndexOf( title ) != -1 )
					{
						li.Add( h );
					}
					h = GetWindow( h, 2 );
				}

				return li;
			}
			catch
			{
				return li;
			}
		}
	}
}
