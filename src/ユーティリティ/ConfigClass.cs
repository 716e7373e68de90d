/*
 * Describes a .config file whose metadata comes only from the names of the folders above it. The
 * overload taking types and companies calls the per-company overload for each company. That
 * overload builds <parent of LocalApplicationData>\type\company folders and scans each existing
 * one recursively. Delete removes the file itself, and DeleteDirectory then prunes the folders it
 * sat in once they are empty.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic.FileIO;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ユーティリティ
{
	public class ConfigClass : IComparable
	{
		public string Title { get; set; } = string.Empty;
		public string Version { get; set; } = string.Empty;
		public string Company { get; set; } = string.Empty;
		public string Type { get; set; } = string.Empty;

		public string FullName = string.Empty;
		public string FileName = string.Empty;

		public ConfigClass( string file )
		{
			FullName = file;

			string dir = Path.GetDirectoryName( file );
			Version = Path.GetFileName( dir );

			dir = Path.GetDirectoryName( dir );
			FileName = Path.GetFileName( dir );
			var m = Regex.Match( FileName, @"^(?<name>.+?)_Url_(?<url>.+?)" );
			Title = m.Groups["name"].Value;

			dir = Path.GetDirectoryName( dir );
			Company = Path.GetFileName( dir );

			dir = Path.GetDirectoryName( dir );
			Type = Path.GetFileName( dir );
		}

		/// <summary>
		/// This instance sorts before any argument that is not a ConfigClass, null included;
		/// otherwise FileName decides, compared culture-sensitively.
		/// </summary>
		public int CompareTo( object obj )
		{
			var f = obj as ConfigClass;
			if( f == null )
				return -1;

			return this.FileName.CompareTo( f.FileName );
		}
		public override string ToString() => FileName;
		public override bool Equals( object obj ) => base.Equals( obj );
		public override int GetHashCode() => base.GetHashCode();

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
		/// <summary>
		/// Meant to run after Delete. It removes the file's folder and up to two further ancestors,
		/// each only when no file remains anywhere beneath it. Directory.Delete is non-recursive,
		/// so a leftover empty subfolder throws and the method returns false.
		/// </summary>
		public bool DeleteDirectory()
		{
			try
			{
				var so = System.IO.SearchOption.AllDirectories;

				var dd1 = Path.GetDirectoryName( this.FullName );
				if( Directory.GetFiles( dd1, "*", so ).Length == 0 )
				{
					Directory.Delete( dd1 );
				}

				// Pumps UI messages for about 250 ms (25 × 10 ms) before the next level is
				// checked.
				for( int i = 0 ; i < 25 ; i++ )
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep( 10 );
				}

				var dd2 = Path.GetDirectoryName( dd1 );
				if( Directory.GetFiles( dd2, "*", so ).Length == 0 )
				{
					Directory.Delete( dd2 );
				}

				var dd3 = Path.GetDirectoryName( dd2 );
				if( Directory.GetFiles( dd3, "*", so ).Length == 0 )
				{
					Directory.Delete( dd3 );
				}

				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// An exception from the scan itself reaches the caller; a file whose constructor throws is
		/// skipped.
		/// </summary>
		public static List<ConfigClass> GetDataList( string dir )
		{
			var list = new List<ConfigClass>();

			var files = Directory.GetFiles(
				dir, "*.config", System.IO.SearchOption.AllDirectories );

			foreach( var s in files )
			{
				try
				{
					var d = new ConfigClass( s );
					list.Add( d );
				}
				catch( Exception )
				{

				}
			}

			return list;
		}
		public static List<ConfigClass> GetDataList( string[] types, string[] companies )
		{
			var list = new List<ConfigClass>();
			try
			{
				foreach( var c in companies )
				{
					var dlist = GetDataList( types, c );
					list.AddRange( dlist );
				}
			}
			catch( Exception )
			{
			}
		
			return list;
		}
		/// <summary>
		/// Any exception ends the loop, and whatever was gathered so far is returned. Folders that
		/// do not exist are skipped silently.
		/// </summary>
		public static List<ConfigClass> GetDataList( string[] types, string company )
		{
			var list = new List<ConfigClass>();
			try
			{
				var dirb = Path.GetDirectoryName(
					Environment.GetFolderPath(
						Environment.SpecialFolder.LocalApplicationData ) );

				foreach( var s in types )
				{
					var dirt = Path.Combine( dirb, s );
					var dirc = Path.Combine( dirt, company );

					if( Directory.Exists( dirc ) )
					{
						list.AddRange( GetDataList( dirc ) );
					}
				}
			}
			catch( Exception )
			{
			}

			return list;
		}
	}
}
