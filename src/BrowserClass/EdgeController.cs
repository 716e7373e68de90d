/*
 * Finds and brings forward a browser tab by title through Windows UI Automation, in frame windows
 * of class ApplicationFrameWindow whose CoreWindow child holds list items named "<title> タブ". Run
 * launches the packaged app through the COM ApplicationActivationManager and keeps the returned
 * process id in pID. Activate returns at once while IsBusy. Otherwise, depending on DoAsync, it
 * either selects the first matching tab itself or gathers the frame windows for the list-based
 * ActivateAsync. ActivateWork takes one frame window, records its matching tabs in a ResultRoot
 * and selects an exact title match through InvokeWork. InvokeWork releases sem2 on every exit.
 */
using Yahoo_MailChecker;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows.Automation;

namespace BrowserClass {
	public class EdgeController : BrowserAbstract {
		/// <summary>
		/// Option flags for ActivateApplication; Start passes only AO_NONE.
		/// </summary>
		private enum ACTIVATEOPTIONS : uint {
			AO_NONE = 0,
			AO_DESIGNMODE = 0x1,
			AO_NOERRORUI = 0x2,
			AO_NOSPLASHSCREEN = 0x4
		}

		/// <summary>
		/// COM interop for an IUnknown-based interface calls by vtable slot, so these three methods
		/// must keep this exact order to reach the right native entries.
		/// </summary>
		[ComImport, Guid( "2e941141-7f97-4756-ba1d-9decde894a3d" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
		private interface IApplicationActivationManager {
			IntPtr ActivateApplication( [In] string appUserModelId, [In] string arguments, [In] ACTIVATEOPTIONS options, out UInt32 processId );
			IntPtr ActivateForFile( [In] string appUserModelId, [In] IntPtr itemArray, [In] string verb, out UInt32 processId );
			IntPtr ActivateForProtocol( [In] string appUserModelId, [In] IntPtr itemArray, [Out] out UInt32 processId );
		}
		/// <summary>
		/// Creating this class with new instantiates the COM object by this CLSID. Its extern
		/// members are bound by the runtime to the interface methods.
		/// </summary>
		[ComImport, Guid( "45BA127D-10A8-46EA-8AB7-56EA9078943C" )]
		private class ApplicationActivationManager : IApplicationActivationManager {
			[MethodImpl( MethodImplOptions.InternalCall )]
#pragma warning disable 0108
			public extern IntPtr ActivateApplication( [In] string appUserModelId, [In] string arguments, [In] ACTIVATEOPTIONS options, out UInt32 processId );
			[MethodImpl( MethodImplOptions.InternalCall )]
			public extern IntPtr ActivateForFile( [In] string appUserModelId, [In] IntPtr itemArray, [In] string verb, out UInt32 processId );
			[MethodImpl( MethodImplOptions.InternalCall )]
			public extern IntPtr ActivateForProtocol( [In] string appUserModelId, [In] IntPtr itemArray, [Out] out UInt32 processId );
#pragma warning restore 0108
		}

		/// <summary>
		/// For example, with Windows in C:\Windows this yields C:\Windows\SystemApps, and
		/// EdgeFolder appends the package folder to it.
		/// </summary>
		public string AppFolder {
			get { return Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.Windows ), @"SystemApps" ); }
		}
		public string EdgeFolder {
			get { return Path.Combine( AppFolder, @"Microsoft.MicrosoftEdge_8wekyb3d8bbwe" ); }
		}

		public EdgeController( BrowserController parent ) : base( parent ) {
			Index = 20;
			Name = @"Edge";
			FilePath = Path.Combine( EdgeFolder, @"MicrosoftEdge.exe" );
		}

		public override bool Run() {
			// pID is 0 when no process id came back, and Run reports that as failure. Run has no
			// try block, so an exception from Start reaches the caller.
			pID = (int)Start( TargetUrl );
			return pID != 0;
		}

		public override bool Activate() {
			// While earlier work is still running, the call counts as success and starts no new
			// search.
			if( IsBusy ) return true;
			if( !DoAsync ) return ActivateSync();
			return ActivateAsync();
		}

		public bool ActivateSync() {
			try {
				// Only top-level windows, the direct children of the desktop root, are checked.
				AutomationElementCollection roots = AutomationElement.RootElement.FindAll( TreeScope.Children, new PropertyCondition( AutomationElement.ClassNameProperty, @"ApplicationFrameWindow" ) );
				foreach( AutomationElement root in roots ) {
					// A frame window with no CoreWindow child is not searched.
					AutomationElement coreWindow = root.FindFirst( TreeScope.Children, new PropertyCondition( AutomationElement.ClassNameProperty, @"Windows.UI.Core.CoreWindow" ) );
					if( coreWindow == null ) continue;
					// LocalizedControlType is the UI-language text of the control type, so this
					// English "list item" match depends on the display language.
					AutomationElementCollection list = coreWindow.FindAll( TreeScope.Children, new PropertyCondition( AutomationElement.LocalizedControlTypeProperty, @"list item" ) );
					foreach( AutomationElement element in list ) {
						var current = element.Current;
						// The tab name carries a " タブ" suffix. With TargetTitle "Inbox", "Mail -
						// Inbox タブ" passes through EndsWith, while the login tab must match
						// "<LoginTitle> タブ" exactly.
						if( !( current.Name.EndsWith( $"{TargetTitle} タブ" ) || string.Equals( current.Name, $"{LoginTitle} タブ" ) ) ) continue;

						// A matching tab without SelectionItemPattern is skipped, and the search
						// goes on.
						if( element.TryGetCurrentPattern( SelectionItemPattern.Pattern, out object obj ) ) {
							// 最小化されているウィンドウを探す
							MaximizeWindow( root, NotMaximize );

							var item = obj as SelectionItemPattern;
							// The first tab that can be selected ends the whole search.
							item.Select();
							return true;
						}
					}
				}
				return false;
			}
			catch( Exception ) {
				// Any automation failure, such as a window closing mid-search, gives false.
				return false;
			}
		}

		public bool ActivateAsync() {
			try {
				AutomationElementCollection roots = AutomationElement.RootElement.FindAll( TreeScope.Children, new PropertyCondition( AutomationElement.ClassNameProperty, @"ApplicationFrameWindow" ) );
				// Every frame window is included unfiltered. For a window with no CoreWindow
				// child, ActivateWork's FindAll on null throws, and its catch returns an empty
				// ResultRoot.
				List<AutomationElement> list = new List<AutomationElement>();
				foreach( AutomationElement element in roots ) {
					list.Add( element );
				}

				return ActivateAsync( list );
			}
			catch {
				return false;
			}
		}

		public override ResultRoot ActivateWork( object arg ) {
			try {
				AutomationElement root = arg as AutomationElement;
				ResultRoot rootResult = new ResultRoot( root );

				AutomationElement coreWindow = root.FindFirst( TreeScope.Children, new PropertyCondition( AutomationElement.ClassNameProperty, @"Windows.UI.Core.CoreWindow" ) );
				AutomationElementCollection list = coreWindow.FindAll( TreeScope.Children, new PropertyCondition( AutomationElement.LocalizedControlTypeProperty, @"list item" ) );
				foreach( AutomationElement element in list ) {
					// Cancellation is checked once per tab, and the results gathered so far are
					// still returned.
					if( cts.IsCancellationRequested ) break;

					// The lazy group drops the trailing " タブ": "Inbox タブ" gives "Inbox". A name
					// without that suffix does not match and gives an empty title.
					string title = Regex.Match( element.Current.Name, @"^(?<title>.+?) タブ$" ).Groups["title"].Value;
					if( !( title.EndsWith( TargetTitle ) || string.Equals( title, LoginTitle ) ) ) continue;

					Result result = new Result( rootResult, element, title );
					rootResult.Add( result );

					// Only an exact TargetTitle match is selected. Login tabs are recorded but not
					// selected, and a successful select stops the scan, so later tabs go
					// unrecorded.
					if( string.Equals( title, TargetTitle ) ) {
						if( InvokeWork( result ) ) break;
					}
				}
				return rootResult;
			}
			catch {
				// On failure the window is still returned, with no results.
				return new ResultRoot( arg as AutomationElement );
			}
		}

		public override bool InvokeWork( object arg ) {
			try {
				// The root argument is not used here; the tab is selected through its
				// SelectionItemPattern.
				Func<AutomationElement, AutomationElement, bool> work = ( root, item ) => {
					if( item.TryGetCurrentPattern( SelectionItemPattern.Pattern, out object obj ) ) {
						var pattern = obj as SelectionItemPattern;
						pattern.Select();
						return true;
					}
					return false;
				};

				Result result = arg as Result;
				return InvokeBase( result, work );
			}
			catch {
				return false;
			}
			finally {
				// Runs on every path, including a thrown exception or an arg that is not a Result,
				// so sem2 is released exactly once per call.
				sem2.Release();
			}
		}

		/// <summary>
		/// arg is a frame window. The address is the value of the first Edit directly under its
		/// CoreWindow, and a missing element throws and gives an empty string.
		/// </summary>
		public override string GetAddressBar( object arg ) {
			try {
				AutomationElement element = arg as AutomationElement;

				AutomationElement window = element.FindFirst( TreeScope.Children, new PropertyCondition( AutomationElement.ClassNameProperty, @"Windows.UI.Core.CoreWindow" ) );
				AutomationElement edit = window.FindFirst( TreeScope.Children, new PropertyCondition( AutomationElement.ControlTypeProperty, ControlType.Edit ) );
				if( edit.TryGetCurrentPattern( ValuePattern.Pattern, out object pattern ) ) {
					return ( pattern as ValuePattern ).Current.Value;
				}
				return string.Empty;
			}
			catch {
				return string.Empty;
			}
		}

		/// <summary>
		/// Activates the app by its package app user model id, with the URL as the argument string.
		/// The returned HRESULT value is discarded, and the caller uses only pid.
		/// </summary>
		public static uint Start( string url ) {
			ApplicationActivationManager mgr = new ApplicationActivationManager();
			uint pid;
			mgr.ActivateApplication( "Microsoft.MicrosoftEdge_8wekyb3d8bbwe!MicrosoftEdge", url, ACTIVATEOPTIONS.AO_NONE, out pid );
			return pid;
		}
	}
}
