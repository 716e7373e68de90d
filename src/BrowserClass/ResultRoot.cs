using System.Collections.Generic;
using System.Windows.Automation;

namespace BrowserClass {
	/// <summary>
	/// The tabs that one browser window gave for the page.
	/// </summary>
	public class ResultRoot : List<Result> {
		public AutomationElement Element { get; }

		public ResultRoot( AutomationElement element ) {
			Element = element;
		}
	}
}
