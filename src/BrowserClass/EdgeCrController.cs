/*
 * Finds and brings forward a browser tab by title through Windows UI Automation, in top-level
 * windows of class Chrome_WidgetWin_1 whose title ends with a suffix containing a zero-width space
 * (U+200B). Tabs are the TabItem elements under the TabStripRegionView. A trailing " - 休止中" marker
 * is removed from tab names before comparing, and a matching tab is brought forward through
 * InvokePattern. Activate returns at once while IsBusy. Otherwise it either invokes the first
 * match itself or passes the filtered windows to the list-based ActivateAsync. ActivateWork
 * records one window's matching tabs in a ResultRoot and invokes an exact title match. Run starts
 * the app through the COM ApplicationActivationManager.
 */
using Yahoo_MailChecker;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows.Automation;

namespace BrowserClass {
	public class EdgeCrController : BrowserAbstract {
		private enum ACTIVATEOPTIONS : uint {
			AO_NONE = 0,
			AO_DESIGNMODE = 0x1,
			AO_NOERRORUI = 0x2,
			AO_NOSPLASHSCREEN = 0x4
		}

		/// <summary>
		/// An IUnknown COM interface is called by vtable slot, so the method order here must stay
		/// as declared.
		/// </summary>
		[ComImport, Guid( "2e941141-7f97-4756-ba1d-9decde894a3d" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
		private interface IApplicationActivationManager {
			IntPtr ActivateApplication( [In] string appUserModelId, [In] string arguments, [In] ACTIVATEOPTIONS options, out UInt32 processId );
			IntPtr ActivateForFile( [In] string appUserModelId, [In] IntPtr itemArray, [In] string verb, out UInt32 processId );
			IntPtr ActivateForProtocol( [In] string appUserModelId, [In] IntPtr itemArray, [Out] out UInt32 processId );
		}
		/// <summary>
		/// new on this class creates the COM object for this CLSID; the runtime binds its extern
		/// members.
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

		public string AppFolder {
			get { return Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.Windows ), @"SystemApps" ); }
		}
		public string EdgeFolder {
			get { return Path.Combine( AppFolder, @"Microsoft.MicrosoftEdge_8wekyb3d8bbwe" ); }
		}

		/// <summary>
		/// The executable path comes from the file argument handled by the base constructor;
		/// nothing here sets FilePath.
		/// </summary>
		public EdgeCrController( BrowserController parent, string file ) : base( parent, file ) {
			Index = 25;
			Name = @"Edge(Chromium)";
		}

		public override bool Run() {
			// A pID of 0 means no process id was returned. An exception from Start is not caught
			// here.
			pID = (int)Start( TargetUrl );
			return pID != 0;
		}

		public override bool Activate() {
			// Pending work counts as success, and no new search starts.
			if( IsBusy ) return true;
			if( !DoAsync ) return ActivateSync();
			return ActivateAsync();
		}

		public bool ActivateSync() {
			try {
				AutomationElementCollection roots = AutomationElement.RootElement.FindAll( TreeScope.Children, new PropertyCondition( AutomationElement.ClassNameProperty, @"Chrome_WidgetWin_1" ) );
				foreach( AutomationElement root in roots ) {
					// The suffix contains U+200B, so a title typed with a plain space does not
					// match.
					if( root.Current.Name.EndsWith( " - Microsoft\u200B Edge" ) ) {
						// 最小化されているウィンドウを探す
						MaximizeWindow( root, NotMaximize );

						// Subtree searches walk the whole window tree. A window without a
						// TabStripRegionView makes regionView null, FindAll throws, and the method
						// returns false.
						AutomationElement regionView = root.FindFirst( TreeScope.Subtree, new PropertyCondition( AutomationElement.ClassNameProperty, @"TabStripRegionView" ) );
						AutomationElementCollection tabitems = regionView.FindAll( TreeScope.Subtree, new PropertyCondition( AutomationElement.ControlTypeProperty, ControlType.TabItem ) );
						foreach( AutomationElement element in tabitems ) {
							string title = element.Current.Name;
							// A sleeping tab's name has " - 休止中" appended; "Inbox - 休止中" becomes
							// "Inbox" before the title test.
							title = Regex.Replace( title, @" - 休止中$", string.Empty );
							if( title.EndsWith( TargetTitle ) || string.Equals( title, LoginTitle ) ) {
								// A matching tab without InvokePattern is skipped, and the next
								// tab is tried.
								if( element.TryGetCurrentPattern( InvokePattern.Pattern, out object obj ) ) {
									var item = obj as InvokePattern;
									item.Invoke();
									return true;
								}
							}
						}
					}
				}
				return false;
			}
			catch( Exception ) {
				return false;
			}
		}

		public bool ActivateAsync() {
			try {
				AutomationElementCollection roots = AutomationElement.RootElement.FindAll( TreeScope.Children, new PropertyCondition( AutomationElement.ClassNameProperty, @"Chrome_WidgetWin_1" ) );
				List<AutomationElement> list = new List<AutomationElement>();
				foreach( AutomationElement element in roots ) {
					// Only windows with the browser's title suffix go to the list-based
					// activation.
					if( element.Current.Name.EndsWith( " - Microsoft\u200B Edge" ) ) {
						list.Add( element );
					}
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

				AutomationElement regionView = root.FindFirst( TreeScope.Subtree, new PropertyCondition( AutomationElement.ClassNameProperty, @"TabStripRegionView" ) );
				AutomationElementCollection tabitems = regionView.FindAll( TreeScope.Subtree, new PropertyCondition( AutomationElement.ControlTypeProperty, ControlType.TabItem ) );
				foreach( AutomationElement element in tabitems ) {
					// Checked per tab; on cancellation the tabs recorded so far are returned.
					if( cts.IsCancellationRequested ) break;

					// The lazy group stops before the optional marker, so "Inbox - 休止中" and
					// "Inbox" both give "Inbox".
					string title = Regex.Match( element.Current.Name, @"^(?<title>.+?)( - 休止中)?$" ).Groups["title"].Value;
					if( title.EndsWith( TargetTitle ) || string.Equals( title, LoginTitle ) ) {
						Result result = new Result( rootResult, element, title );
						rootResult.Add( result );

						// Login tabs are recorded only. An exact target match is invoked, and
						// success ends the scan.
						if( string.Equals( title, TargetTitle ) ) {
							if( InvokeWork( result ) ) break;
						}
					}
				}
				return rootResult;
			}
			catch {
				return new ResultRoot( arg as AutomationElement );
			}
		}

		public override bool InvokeWork( object arg ) {
			try {
				// The root argument is unused; the tab is activated with InvokePattern.Invoke.
				Func<AutomationElement, AutomationElement, bool> work = ( root, item ) => {
					if( item.TryGetCurrentPattern( InvokePattern.Pattern, out object obj ) ) {
						var pattern = obj as InvokePattern;
						pattern.Invoke();
						return true;
					}
					return false;
				};

				Result result = arg as Result;
				// An arg that is not a Result is passed on as null, and any exception gives false.
				return InvokeBase( result, work );
			}
			catch {
				return false;
			}
		}

		public override string GetAddressBar( object arg ) {
			try {
				AutomationElement element = arg as AutomationElement;

				// Takes the first ToolBar anywhere in the window and the first Edit inside it. A
				// missing element throws and gives an empty string.
				AutomationElement tool = element.FindFirst( TreeScope.Subtree, new PropertyCondition( AutomationElement.ControlTypeProperty, ControlType.ToolBar ) );
				AutomationElement edit = tool.FindFirst( TreeScope.Subtree, new PropertyCondition( AutomationElement.ControlTypeProperty, ControlType.Edit ) );
				if( edit.TryGetCurrentPattern( ValuePattern.Pattern, out object pattern ) ) {
					return ( pattern as ValuePattern ).Current.Value;
				}
				return string.Empty;
			}
			catch {
				return string.Empty;
			}
		}

		public static uint Start( string url ) {
			ApplicationActivationManager mgr = new ApplicationActivationManager();
			uint pid;
			// Activates the package app id with the URL as arguments; only the out process id is
			// used.
			mgr.ActivateApplication( "Microsoft.MicrosoftEdge_8wekyb3d8bbwe!MicrosoftEdge", url, ACTIVATEOPTIONS.AO_NONE, out pid );
			return pid;
		}
	}
}
