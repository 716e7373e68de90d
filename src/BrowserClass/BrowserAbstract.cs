using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Automation;

namespace BrowserClass {
	public abstract class BrowserAbstract {
		protected BrowserController parent;

		// The browser last started
		protected Process process;
		protected int pID;
		protected IntPtr wHandle;

		// A new one for each parallel search, cancelled once a tab is selected
		protected CancellationTokenSource cts = new CancellationTokenSource();
		// No maximum count: EdgeController.InvokeWork releases it once more
		protected SemaphoreSlim sem2 = new SemaphoreSlim( 1 );

		public int Index { get; protected set; }
		public string Name { get; protected set; }
		public string FilePath { get; protected set; }
		public bool IsBusy { get; private set; }

		public string TargetUrl => parent.TargetUrl;
		public string TargetTitle => parent.TargetTitle;
		public string LoginTitle => parent.LoginTitle;
		public bool DoAsync => parent.DoAsync;
		public bool NotMaximize => parent.NotMaximize;

		public BrowserAbstract( BrowserController parent ) {
			this.parent = parent;
		}

		public BrowserAbstract( BrowserController parent, string file ) : this( parent ) {
			FilePath = file;
		}

		public abstract bool Run();
		public abstract bool Activate();
		public abstract ResultRoot ActivateWork( object arg );
		public abstract bool InvokeWork( object arg );
		public abstract string GetAddressBar( object arg );

		/// <summary>
		/// Starts FilePath on TargetUrl.
		/// </summary>
		protected bool RunBase() {
			try {
				process = new Process();
				process.StartInfo.FileName = FilePath;
				process.StartInfo.Arguments = TargetUrl;
				process.Start();
				pID = process.Id;
				wHandle = process.MainWindowHandle;
				return true;
			}
			catch {
				pID = 0;
				wHandle = IntPtr.Zero;
				return false;
			}
		}

		/// <summary>
		/// A minimized window is restored: to Normal when notMaximize, else Maximized.
		/// </summary>
		protected void MaximizeWindow( AutomationElement root, bool notMaximize ) {
			if( !root.TryGetCurrentPattern( WindowPattern.Pattern, out object obj ) ) return;

			var window = obj as WindowPattern;
			if( window.Current.WindowVisualState == WindowVisualState.Minimized ) {
				window.SetWindowVisualState( notMaximize ? WindowVisualState.Normal : WindowVisualState.Maximized );
			}
		}

		/// <summary>
		/// Searches every window on its own task; an exact title selected there wins, else the
		/// tabs the windows collected are tried in order.
		/// </summary>
		protected bool ActivateAsync( List<AutomationElement> list ) {
			IsBusy = true;
			try {
				cts = new CancellationTokenSource();
				Task<ResultRoot>[] tasks = list.Select( root => Task.Run( () => ActivateWork( root ) ) ).ToArray();
				Task.WaitAll( tasks );
				if( cts.IsCancellationRequested ) return true;

				return tasks.SelectMany( task => task.Result ).Any( result => InvokeWork( result ) );
			}
			finally {
				IsBusy = false;
			}
		}

		/// <summary>
		/// Selects the result's tab with work( window, tab ), one window at a time.
		/// </summary>
		protected bool InvokeBase( Result result, Func<AutomationElement, AutomationElement, bool> work ) {
			sem2.Wait();
			try {
				if( cts.IsCancellationRequested ) return false;

				// 最小化されているウィンドウを探す
				MaximizeWindow( result.Parent.Element, NotMaximize );
				if( !work( result.Parent.Element, result.Element ) ) return false;

				cts.Cancel();
				return true;
			}
			finally {
				sem2.Release();
			}
		}
	}
}
