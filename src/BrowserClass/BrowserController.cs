/*
 * Holds the page's URL, its titles and the search options, which every browser controller reads
 * through its parent, and lists the browser controllers ordered by their Index. Open first tries
 * to select an open tab and starts the browser only when that fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BrowserClass {
	public class BrowserController {
		public string TargetUrl { get; set; } = string.Empty;
		public string TargetTitle { get; set; } = string.Empty;
		public string LoginTitle { get; set; } = string.Empty;
		public bool DoAsync { get; set; }
		public bool NotMaximize { get; set; }

		public List<BrowserAbstract> Browsers { get; }

		public BrowserController() {
			string x86 = Environment.GetFolderPath( Environment.SpecialFolder.ProgramFilesX86 );
			string programs = Environment.GetFolderPath( Environment.SpecialFolder.ProgramFiles );
			Browsers = new List<BrowserAbstract> {
				new DefaultController( this ),
				new EdgeController( this ),
				new EdgeCrController( this, Path.Combine( x86, @"Microsoft", @"Edge", @"Application", @"msedge.exe" ) ),
				new FirefoxController( this, Path.Combine( programs, @"Mozilla Firefox", @"firefox.exe" ) ),
			}.OrderBy( b => b.Index ).ToList();
		}

		/// <summary>
		/// Selects the page's open tab, else starts the browser on TargetUrl.
		/// </summary>
		public bool Open( BrowserAbstract browser ) {
			// The || short-circuits, so Run is called only when Activate returns false, and an
			// already open tab never leads to a second browser.
			return browser.Activate() || browser.Run();
		}
	}
}
