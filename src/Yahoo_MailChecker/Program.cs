/*
 * Program entry: records whether /debug was passed, then runs MainForm on an STA thread with
 * visual styles.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Yahoo_MailChecker {
	static class Program {
		/// <summary>/debug で起動された時 true</summary>
		public static bool IsDebug;

		[STAThread]
		static void Main( string[] args ) {
			IsDebug = args.Contains( "/debug" );
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault( false );
			Application.Run( new MainForm() );
		}
	}
}
