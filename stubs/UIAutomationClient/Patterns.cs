// Stand-in for Windows UI Automation (UIAutomationClient), which Mono lacks: the control patterns
// that the browser controllers use. Invoke and Select print a line naming the element.
namespace System.Windows.Automation {
	public enum WindowVisualState {
		Normal = 0,
		Maximized = 1,
		Minimized = 2,
	}

	public class AutomationPattern {
		internal Func<AutomationElement, object> Create { get; }

		internal AutomationPattern( Func<AutomationElement, object> create ) {
			Create = create;
		}
	}

	public abstract class BasePattern {
		protected readonly AutomationElement element;

		internal BasePattern( AutomationElement element ) {
			this.element = element;
		}
	}

	public class InvokePattern : BasePattern {
		/// <summary>
		/// In this stub only TabItem elements offer InvokePattern, and Invoke only sets Invoked and
		/// prints. In UI Automation, which elements support the pattern depends on their provider,
		/// and Invoke activates the control.
		/// </summary>
		public static readonly AutomationPattern Pattern = new AutomationPattern( e => e.ControlType == ControlType.TabItem ? new InvokePattern( e ) : null );

		private InvokePattern( AutomationElement element ) : base( element ) {
		}

		public void Invoke() {
			element.Invoked = true;
			Console.WriteLine( "Invoke: " + element.Name );
		}
	}

	public class SelectionItemPattern : BasePattern {
		public static readonly AutomationPattern Pattern = new AutomationPattern( e => e.ControlType == ControlType.ListItem ? new SelectionItemPattern( e ) : null );

		private SelectionItemPattern( AutomationElement element ) : base( element ) {
		}

		public void Select() {
			element.Selected = true;
			Console.WriteLine( "Select: " + element.Name );
		}
	}

	public class ValuePattern : BasePattern {
		public static readonly AutomationPattern Pattern = new AutomationPattern( e => e.ControlType == ControlType.Edit ? new ValuePattern( e ) : null );

		private ValuePattern( AutomationElement element ) : base( element ) {
		}

		public ValuePatternInformation Current => new ValuePatternInformation { Value = element.Value };

		public struct ValuePatternInformation {
			public string Value { get; internal set; }
		}
	}

	public class WindowPattern : BasePattern {
		public static readonly AutomationPattern Pattern = new AutomationPattern( e => e.ControlType == ControlType.Window ? new WindowPattern( e ) : null );

		private WindowPattern( AutomationElement element ) : base( element ) {
		}

		public WindowPatternInformation Current => new WindowPatternInformation { WindowVisualState = element.VisualState };

		public void SetWindowVisualState( WindowVisualState state ) {
			// Only records the state, which Current then reports. UI Automation changes the actual
			// window.
			element.VisualState = state;
		}

		public struct WindowPatternInformation {
			public WindowVisualState WindowVisualState { get; internal set; }
		}
	}
}
