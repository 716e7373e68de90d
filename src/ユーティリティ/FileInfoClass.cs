/*
 * Wraps an executable and its version-resource strings. It also handles making numbered copies,
 * renaming and deleting. GetDataList builds one instance per *.exe found recursively, skipping
 * files whose version info cannot be read. CompareTo puts the running application's own executable
 * first and orders the rest by file name. Copy and GetFilePath share the static GetFilePath, which
 * yields the first free "name (n)ext" path in a folder.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic.FileIO;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace ユーティリティ
{
	public class FileInfoClass : IComparable
	{
		public string FileName
		{
			get
			{
				if( string.IsNullOrEmpty( this.FullName ) == false )
				{
					return Path.GetFileName( this.FullName );
				}
				return string.Empty;
			}
		}

		public string Title { get; set; } = string.Empty;
		public string Version { get; set; } = string.Empty;
		public string Company { get; set; } = string.Empty;
		public string Product { get; set; } = string.Empty;
		public string Copyright { get; set; } = string.Empty;
		public string Trademark { get; set; } = string.Empty;
		public string Description { get; set; } = string.Empty;

		public string FullName = string.Empty;

		/// <summary>
		/// Title is InternalName with its extension removed, not the file name on disk.
		/// </summary>
		public FileInfoClass( string file )
		{
			var info = FileVersionInfo.GetVersionInfo( this.FullName = file );

			this.Title = Path.GetFileNameWithoutExtension( info.InternalName );
			this.Version = info.FileVersion;
			this.Company = info.CompanyName;
			this.Product = info.ProductName;
			this.Copyright = info.LegalCopyright;
			this.Trademark = info.LegalTrademarks;
			this.Description = info.FileDescription;
		}

		public int CompareTo( object obj )
		{
			var f = obj as FileInfoClass;
			if( f == null )
				return -1;

			// This application's own executable always sorts first; against itself it is equal.
			if( string.Equals(
				Path.GetFileName( Application.ExecutablePath ),
				this.FileName ) == true )
				return string.Equals( this.FileName, f.FileName ) ? 0 : -1;
			// Mirror of the check above: when only the argument is this executable, this instance
			// sorts after it.
			if( string.Equals( Path.GetFileName( Application.ExecutablePath ), f.FileName ) == true )
				return 1;

			return this.FileName.CompareTo( f.FileName );
		}
		public override string ToString() => FileName;
		public override bool Equals( object obj ) => base.Equals( obj );
		public override int GetHashCode() => base.GetHashCode();

		/// <summary>
		/// Always uses ".exe" as the extension. For example, Tool.exe with Tool (1).exe already
		/// present copies to Tool (2).exe. A failed copy throws to the caller, and the returned
		/// instance re-reads version info from the new file.
		/// </summary>
		public FileInfoClass Copy()
		{
			var dir = Path.GetDirectoryName( this.FullName );
			var name = Path.GetFileName( this.FullName );
			var exe = GetFilePath( dir, name, 1, ".exe" );

			File.Copy( this.FullName, exe );

			return new FileInfoClass( exe );
		}
		/// <summary>
		/// name is a file name in the same folder. FullName changes only after File.Move succeeds,
		/// so an existing target or any other failure returns false and leaves the instance
		/// pointing at the old path.
		/// </summary>
		public bool Rename( string name )
		{
			try
			{
				var full = Path.Combine(
					Path.GetDirectoryName( this.FullName ),
					name );

				File.Move( this.FullName, full );
				this.FullName = full;

				return true;
			}
			catch
			{
				return false;
			}
		}
		public bool Delete( bool recycle )
		{
			try
			{
				if( recycle )
				{
					FileSystem.DeleteFile(
						FullName,
						UIOption.OnlyErrorDialogs,
						RecycleOption.SendToRecycleBin );
				}
				else
				{
					File.Delete( FullName );
				}

				return true;
			}
			catch
			{
				return false;
			}
		}

		public static List<FileInfoClass> GetDataList( string dir )
		{
			var list = new List<FileInfoClass>();

			var files = Directory.GetFiles(
				dir, "*.exe", System.IO.SearchOption.AllDirectories );

			foreach( var s in files )
			{
				try
				{
					var d = new FileInfoClass( s );
					list.Add( d );
				}
				catch( Exception )
				{

				}
			}

			return list;
		}
		/// <summary>
		/// Returns FullName unchanged when no file exists there; otherwise returns the first free
		/// numbered variant that keeps the same extension.
		/// </summary>
		public string GetFilePath()
		{
			if( File.Exists( this.FullName ) == false )
				return this.FullName;

			var dir = Path.GetDirectoryName( this.FullName );
			var title = Path.GetFileNameWithoutExtension( this.FullName );
			var ext = Path.GetExtension( this.FullName );
			return GetFilePath( dir, title, 1, ext );
		}
		public static string GetFilePath( string dir, string name, int index, string ext )
		{
			// Drops any directory part, a trailing " (n)" and the extension ext from name, so "Tool
			// (3).exe" yields "Tool"; other dots stay in the name.
			var m = Regex.Match( name, @"^(.*?\\)?(?<name>.+?)(\s*\(\d+\))?(" + Regex.Escape( ext ) + ")?$", RegexOptions.IgnoreCase );
			// Candidates start at index 1, so the bare name is never produced. Each taken
			// candidate recurses with the next index, giving C:\d\Tool (1).exe, then C:\d\Tool
			// (2).exe, and so on.
			var file = string.Format( @"{1}{0}{2} ({3}){4}",
									Path.DirectorySeparatorChar,
									dir,
									m.Groups["name"].Value,
									index,
									ext );

			if( File.Exists( file ) == false )
				return file;
			else
				return GetFilePath( dir, name, ++index, ext );
		}
	}
}
