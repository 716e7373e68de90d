using System.Windows.Automation;

namespace BrowserClass {
	/// <summary>
	/// A tab found in a window: the window's results, the tab and its title.
	/// </summary>
	public class Result {
		public ResultRoot Parent { get; }
		public AutomationElement Element { get; }
		public string Title { get; }

		public Result( ResultRoot parent, AutomationElement element, string title ) {
			Parent = parent;
			Element = element;
			Title = title;
		}
	}
}
