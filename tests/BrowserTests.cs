/*
 * Drives BrowserController.Open over desktops that the automation stub builds, either read from
 * the sample file through AUTOMATION_DESKTOP or parsed from inline lines. Afterwards the tests
 * check which tab was invoked or selected and each window's visual state. Other tests start
 * Firefox from a script, read the address bar and check the debug output. The tests change shared
 * static state (RootElement, the environment variable, Program.IsDebug, CurrentDirectory), so each
 * one sets what it needs first.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Automation;
using BrowserClass;
using Xunit;
using Yahoo_MailChecker;

public class BrowserTests {
	/// <summary>
	/// Resolved when the class is first used, before any test changes CurrentDirectory.
	/// </summary>
	private static readonly string SampleDesktop = Path.GetFullPath( "../../../../stubs/UIAutomationClient/desktop.txt" );

	/// <summary>
	/// xUnit creates a new instance for each test, so every test starts with a fresh controller and
	/// the default options.
	/// </summary>
	private readonly BrowserController controller = new BrowserController { TargetUrl = "https://mail.yahoo.co.jp/", TargetTitle = "Yahoo!メール", LoginTitle = "ログイン - Yahoo! JAPAN ID" };

	/// <summary>
	/// Single throws if no browser has this name or more than one does.
	/// </summary>
	private BrowserAbstract Browser( string name ) => controller.Browsers.Single( b => b.Name == name );

	private static AutomationElement Find( AutomationElement root, string name ) => root.FindFirst( TreeScope.Descendants, new PropertyCondition( AutomationElement.NameProperty, name ) );

	private static AutomationElement Sample() {
		Environment.SetEnvironmentVariable( "AUTOMATION_DESKTOP", SampleDesktop );
		// Clearing the cached root makes the getter read the file again.
		AutomationElement.RootElement = null;
		return AutomationElement.RootElement;
	}

	[Theory]
	[InlineData( "Firefox", false, "MozillaWindowClass", "受信箱 - Yahoo!メール", "Yahoo! JAPAN" )]
	[InlineData( "Firefox", true, "MozillaWindowClass", "受信箱 - Yahoo!メール", "Yahoo! JAPAN" )]
	[InlineData( "Edge(Chromium)", false, "Chrome_WidgetWin_1", "Yahoo!メール - 休止中", "Yahoo! JAPAN" )]
	[InlineData( "Edge(Chromium)", true, "Chrome_WidgetWin_1", "Yahoo!メール - 休止中", "Yahoo! JAPAN" )]
	[InlineData( "Edge", false, "ApplicationFrameWindow", "Yahoo!メール タブ", "Yahoo! JAPAN タブ" )]
	[InlineData( "Edge", true, "ApplicationFrameWindow", "Yahoo!メール タブ", "Yahoo! JAPAN タブ" )]
	public void OpenSelectsTheMailTabAndMaximizesItsMinimizedWindow( string name, bool doAsync, string windowClass, string tab, string otherTab ) {
		// Takes the first top-level window with this class in the sample.
		AutomationElement window = Sample().FindFirst( TreeScope.Children, new PropertyCondition( AutomationElement.ClassNameProperty, windowClass ) );
		controller.DoAsync = doAsync;

		Assert.True( controller.Open( Browser( name ) ) );

		AutomationElement page = Find( window, tab ), other = Find( window, otherTab );
		// Either flag counts, because the stub records Invoke on tab items and Select on list
		// items.
		Assert.True( page.Invoked || page.Selected );
		Assert.False( other.Invoked || other.Selected );
		// NotMaximize is false here, so a minimized window must end up maximized.
		Assert.Equal( WindowVisualState.Maximized, window.VisualState );
	}

	[Fact]
	public void ParallelSearchSelectsOneExactTitleOverALoginTabAndRestoresItsWindowToNormal() {
		// One Normal window has only the login tab. Two Minimized windows each hold a tab whose
		// title is exactly the mail title.
		AutomationElement desktop = AutomationElement.RootElement = AutomationElement.Parse( string.Join( "\n",
			"Window|ログイン - Microsoft\u200b Edge|Chrome_WidgetWin_1|Normal", "\tPane||TabStripRegionView", "\t\tTabItem|ログイン - Yahoo! JAPAN ID",
			"Window|A - Microsoft\u200b Edge|Chrome_WidgetWin_1|Minimized", "\tPane||TabStripRegionView", "\t\tTabItem|Yahoo!メール",
			"Window|B - Microsoft\u200b Edge|Chrome_WidgetWin_1|Minimized", "\tPane||TabStripRegionView", "\t\tTabItem|Yahoo!メール" ) );
		controller.DoAsync = controller.NotMaximize = true;

		Assert.True( controller.Open( Browser( "Edge(Chromium)" ) ) );

		Assert.False( Find( desktop, "ログイン - Yahoo! JAPAN ID" ).Invoked );
		// Only one exact tab may be invoked: the first selection cancels the search, and a later
		// InvokeBase then returns false.
		Assert.Single( desktop.FindAll( TreeScope.Descendants, new PropertyCondition( AutomationElement.NameProperty, "Yahoo!メール" ) ), tab => tab.Invoked );
		// The window left untouched stays minimized. The chosen one is restored to Normal because
		// NotMaximize is set, and the login window was Normal already, so two windows are Normal.
		Assert.Single( desktop.Children, window => window.VisualState == WindowVisualState.Minimized );
		Assert.Equal( 2, desktop.Children.Count( window => window.VisualState == WindowVisualState.Normal ) );
		// The finally in ActivateAsync clears IsBusy even after the search was cancelled.
		Assert.False( Browser( "Edge(Chromium)" ).IsBusy );
	}

	[Fact]
	public void SyncSearchTakesTheLoginTabOfAnEdgeWindowAndSkipsOtherChromiumWindows() {
		// A Chrome window with the exact title must be skipped, while the login tab of the Edge
		// window, with its "- 休止中" suffix, is accepted.
		AutomationElement desktop = AutomationElement.RootElement = AutomationElement.Parse( string.Join( "\n",
			"Window|Yahoo!メール - Google Chrome|Chrome_WidgetWin_1|Normal", "\tPane||TabStripRegionView", "\t\tTabItem|Yahoo!メール",
			"Window|ログイン - Microsoft\u200b Edge|Chrome_WidgetWin_1|Normal", "\tPane||TabStripRegionView", "\t\tTabItem|ニュース", "\t\tTabItem|ログイン - Yahoo! JAPAN ID - 休止中" ) );

		Assert.True( controller.Open( Browser( "Edge(Chromium)" ) ) );

		Assert.False( Find( desktop, "Yahoo!メール" ).Invoked );
		Assert.True( Find( desktop, "ログイン - Yahoo! JAPAN ID - 休止中" ).Invoked );
	}

	[Fact]
	public void SyncEdgeSearchPassesOverAStoreAppFrameWithoutTabs() {
		// A tabless store-app frame comes first, and the search has to move past it to the Edge
		// frame.
		AutomationElement desktop = AutomationElement.RootElement = AutomationElement.Parse( string.Join( "\n",
			"Window|電卓|ApplicationFrameWindow|Minimized",
			"Window|Yahoo!メール - Microsoft Edge|ApplicationFrameWindow|Minimized", "\tPane||Windows.UI.Core.CoreWindow", "\t\tListItem|Yahoo!メール タブ" ) );

		Assert.True( controller.Open( Browser( "Edge" ) ) );

		Assert.True( Find( desktop, "Yahoo!メール タブ" ).Selected );
	}

	[Fact]
	public void WithNoTabFoundFirefoxIsStartedOnTheUrl() {
		// An empty text gives a desktop with no windows, so Activate finds nothing and Run starts
		// the file.
		AutomationElement.RootElement = AutomationElement.Parse( string.Empty );
		string dir = Temp.Dir();
		var firefox = new FirefoxController( controller, Temp.Script( Path.Combine( dir, "firefox" ) ) );

		Assert.True( controller.Open( firefox ) );

		string arg = Path.Combine( dir, "arg.txt" );
		// Polls for up to 100 × 50 ms, about 5 s, for the started script to write its argument.
		for( int i = 0 ; i < 100 && !File.Exists( arg ) ; i++ ) Thread.Sleep( 50 );
		Assert.Equal( "https://mail.yahoo.co.jp/\n", File.ReadAllText( arg ) );
	}

	[Theory]
	[InlineData( "Firefox", "MozillaWindowClass", "https://mail.yahoo.co.jp/" )]
	[InlineData( "Edge(Chromium)", "Chrome_WidgetWin_1", "https://www.yahoo.co.jp/" )]
	[InlineData( "Edge", "ApplicationFrameWindow", "https://mail.yahoo.co.jp/" )]
	public void GetAddressBarReadsTheWindowsAddressField( string name, string windowClass, string url ) {
		AutomationElement window = Sample().FindFirst( TreeScope.Children, new PropertyCondition( AutomationElement.ClassNameProperty, windowClass ) );

		Assert.Equal( url, Browser( name ).GetAddressBar( window ) );
		// A lone window with no children yields an empty string.
		Assert.Equal( string.Empty, Browser( name ).GetAddressBar( AutomationElement.Parse( "Window|empty" ) ) );
	}

	[Fact]
	public void InDebugFirefoxWritesEveryTabTitleItSearches() {
		Sample();
		string cwd = Environment.CurrentDirectory;
		// debug.txt is written to the current directory, so a temporary one is used. The finally
		// restores it and IsDebug for the other tests.
		Environment.CurrentDirectory = Temp.Dir();
		Program.IsDebug = true;
		try {
			controller.Open( Browser( "Firefox" ) );
			// Lists the sample window's tab titles in the order they were searched, each line
			// ending in \r\n.
			Assert.Equal( "Title:Yahoo! JAPAN\r\nTitle:受信箱 - Yahoo!メール\r\n", File.ReadAllText( "debug.txt" ) );
		}
		finally {
			Program.IsDebug = false;
			Environment.CurrentDirectory = cwd;
		}
	}
}
