using System.Diagnostics;
using System.IO;

static class Temp {
	public static string Dir() {
		string dir = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
		Directory.CreateDirectory( dir );
		return dir;
	}

	/// <summary>An executable that writes its first argument beside itself into arg.txt and exits with 0.</summary>
	public static string Script( string file ) {
		File.WriteAllText( file, "#!/bin/sh\necho \"$1\" > \"$(dirname \"$0\")/arg.txt\"\n" );
		Process.Start( "chmod", "+x \"" + file + "\"" ).WaitForExit();
		return file;
	}
}
