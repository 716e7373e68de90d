/*
 * Opens the target URL with the system's registered handler instead of driving a particular
 * browser through UI Automation. Run, and Activate through it, hand the URL to Process. Tab search
 * and address-bar reading are stubs that report nothing.
 */
using Yahoo_MailChecker;
using System;
using System.Diagnostics;
using System.Windows.Automation;

namespace BrowserClass {
	public class DefaultController : BrowserAbstract {
		public DefaultController( BrowserController parent ) : base( parent ) {
			Index = 10;
			Name = @"既定のブラウザ";
			FilePath = System.Windows.Forms.Application.ExecutablePath;
		}

		public override bool Run() {
			try {
				process = new Process();
				process.StartInfo.FileName = TargetUrl;
				// A running browser may take the URL over, so that no process is started.
				pID = process.Start() ? process.Id : 0;
				wHandle = pID != 0 ? process.MainWindowHandle : IntPtr.Zero;
				return true;
			}
			catch {
				pID = 0;
				wHandle = IntPtr.Zero;
				return false;
			}
		}

		public override bool Activate() {
			// There is no existing tab to find, so activating opens the URL again.
			return Run();
		}

		public override ResultRoot ActivateWork( object arg ) {
			return new ResultRoot( null );
		}

		public override bool InvokeWork( object arg ) {
			return false;
		}

		public override string GetAddressBar( object arg ) {
			return string.Empty;
		}
	}
}
