/*
 * Finds and brings forward a browser tab by title through Windows UI Automation, in top-level
 * windows of class MozillaWindowClass whose title ends with " — Mozilla Firefox". Run starts the
 * browser through RunBase with the file given to the constructor. Activate returns at once while
 * IsBusy. Otherwise it either invokes the first matching tab itself or passes the filtered windows
 * to the list-based ActivateAsync. ActivateWork gathers one window's matching tabs into a
 * ResultRoot and invokes an exact title match through InvokeWork. Tab names are compared as they
 * are, with no suffix removed.
 */
using Yahoo_MailChecker;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Automation;

namespace BrowserClass {
	public class FirefoxController : BrowserAbstract {
		public FirefoxController( BrowserController parent, string file ) : base( parent, file ) {
			Index = 40;
			Name = @"Firefox";
		}

		/// <summary>
		/// Firefox is started through the shared base logic, with the file given to the constructor.
		/// </summary>
		public override bool Run() {
			return RunBase();
		}

		public override bool Activate() {
			// Pending work counts as success, and no new search starts.
			if( IsBusy ) return true;
			if( !DoAsync ) return ActivateSync();
			return ActivateAsync();
		}

		public bool ActivateSync() {
			try {
				AutomationElementCollection roots = AutomationElement.RootElement.FindAll( TreeScope.Children, new PropertyCondition( AutomationElement.ClassNameProperty, @"MozillaWindowClass" ) );
				foreach( AutomationElement root in roots ) {
					// The separator is an em dash (—), not a hyphen, and must be matched exactly.
					if( root.Current.Name.EndsWith( @" — Mozilla Firefox" ) ) {
						// 最小化されているウィンドウを探す
						MaximizeWindow( root, NotMaximize );

						// Takes the first Tab control in the window, then every TabItem below it.
						// A window without one throws and gives false.
						AutomationElement tabs = root.FindFirst( TreeScope.Subtree, new PropertyCondition( AutomationElement.ControlTypeProperty, ControlType.Tab ) );
						AutomationElementCollection tabitems = tabs.FindAll( TreeScope.Subtree, new PropertyCondition( AutomationElement.ControlTypeProperty, ControlType.TabItem ) );
						foreach( AutomationElement element in tabitems ) {
							string title = element.Current.Name;
							// In debug mode each tab title is appended to debug.txt, resolved
							// against the current directory, one per line.
							if( Program.IsDebug ) File.AppendAllText( "debug.txt", $"Title:{title}\r\n" );
							// With TargetTitle "Inbox", "Mail - Inbox" passes through EndsWith;
							// the login tab must equal LoginTitle exactly.
							if( title.EndsWith( TargetTitle ) || string.Equals( title, LoginTitle ) ) {
								if( element.TryGetCurrentPattern( InvokePattern.Pattern, out object obj ) ) {
									var item = obj as InvokePattern;
									item.Invoke();
									return true;
								}
							}
						}
					}
				}
				// No window had a tab that matched and supported InvokePattern.
				return false;
			}
			catch( Exception ) {
				return false;
			}
		}

		public bool ActivateAsync() {
			try {
				AutomationElementCollection roots = AutomationElement.RootElement.FindAll( TreeScope.Children, new PropertyCondition( AutomationElement.ClassNameProperty, @"MozillaWindowClass" ) );
				List<AutomationElement> list = new List<AutomationElement>();
				foreach( AutomationElement element in roots ) {
					// Only windows with the browser title suffix are handed on.
					if( element.Current.Name.EndsWith( @" — Mozilla Firefox" ) ) {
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

				AutomationElement tabs = root.FindFirst( TreeScope.Subtree, new PropertyCondition( AutomationElement.ControlTypeProperty, ControlType.Tab ) );
				AutomationElementCollection tabitems = tabs.FindAll( TreeScope.Subtree, new PropertyCondition( AutomationElement.ControlTypeProperty, ControlType.TabItem ) );
				foreach( AutomationElement element in tabitems ) {
					// Checked per tab; on cancellation the tabs recorded so far are returned.
					if( cts.IsCancellationRequested ) break;

					string title = element.Current.Name;
					if( title.EndsWith( TargetTitle ) || string.Equals( title, LoginTitle ) ) {
						Result result = new Result( rootResult, element, title );
						rootResult.Add( result );

						// Login tabs are recorded only. An exact target match is invoked, and
						// success ends the scan, so later tabs go unrecorded.
						if( string.Equals( title, TargetTitle ) ) {
							if( InvokeWork( result ) ) break;
						}
					}
				}
				return rootResult;
			}
			catch {
				// On failure the window is returned with no results.
				return new ResultRoot( arg as AutomationElement );
			}
		}

		public override bool InvokeWork( object arg ) {
			try {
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

				// Only direct children are searched, and the toolbar is matched by the Japanese
				// name ナビゲーション ("navigation"). Under another UI language it is not found, tool is
				// null, and the method returns an empty string.
				AutomationElement tool = element.FindFirst( TreeScope.Children,
					new AndCondition(
						new PropertyCondition( AutomationElement.ControlTypeProperty, ControlType.ToolBar ),
						new PropertyCondition( AutomationElement.NameProperty, @"ナビゲーション" )
						) );
				// The address is read from the Edit inside the toolbar's first ComboBox.
				AutomationElement cmbNav = tool.FindFirst( TreeScope.Children, new PropertyCondition( AutomationElement.ControlTypeProperty, ControlType.ComboBox ) );
				AutomationElement edit = cmbNav.FindFirst( TreeScope.Children, new PropertyCondition( AutomationElement.ControlTypeProperty, ControlType.Edit ) );
				if( edit.TryGetCurrentPattern( ValuePattern.Pattern, out object pattern ) ) {
					return ( pattern as ValuePattern ).Current.Value;
				}

				return string.Empty;
			}
			catch {
				return string.Empty;
			}
		}
	}
}
