// Stand-in for Windows UI Automation (UIAutomationClient and UIAutomationTypes), which Mono
// lacks: the properties, conditions and control types that the browser controllers search by.
using System.Linq;

namespace System.Windows.Automation {
	public class AutomationProperty {
		internal Func<AutomationElement, object> GetValue { get; }

		internal AutomationProperty( Func<AutomationElement, object> getValue ) {
			GetValue = getValue;
		}
	}

	public abstract class Condition {
		internal abstract bool Matches( AutomationElement element );
	}

	public class PropertyCondition : Condition {
		private readonly AutomationProperty property;
		private readonly object value;

		public PropertyCondition( AutomationProperty property, object value ) {
			this.property = property;
			this.value = value;
		}

		internal override bool Matches( AutomationElement element ) => Equals( property.GetValue( element ), value );
	}

	public class AndCondition : Condition {
		private readonly Condition[] conditions;

		/// <summary>
		/// This stub accepts any number of conditions, and with none it matches every element. UI
		/// Automation's AndCondition throws ArgumentException for fewer than two.
		/// </summary>
		public AndCondition( params Condition[] conditions ) {
			this.conditions = conditions;
		}

		internal override bool Matches( AutomationElement element ) => conditions.All( c => c.Matches( element ) );
	}

	public class ControlType {
		public static readonly ControlType Window = new ControlType( "Window", "window" );
		public static readonly ControlType Pane = new ControlType( "Pane", "pane" );
		public static readonly ControlType Tab = new ControlType( "Tab", "tab" );
		public static readonly ControlType TabItem = new ControlType( "TabItem", "tab item" );
		public static readonly ControlType ListItem = new ControlType( "ListItem", "list item" );
		public static readonly ControlType ToolBar = new ControlType( "ToolBar", "tool bar" );
		public static readonly ControlType ComboBox = new ControlType( "ComboBox", "combo box" );
		public static readonly ControlType Edit = new ControlType( "Edit", "edit" );

		private static readonly ControlType[] all = { Window, Pane, Tab, TabItem, ListItem, ToolBar, ComboBox, Edit };

		public string ProgrammaticName { get; }
		/// <summary>
		/// Fixed English text in this stub, whereas UI Automation gives it in the system's display
		/// language.
		/// </summary>
		public string LocalizedControlType { get; }

		private ControlType( string name, string localized ) {
			ProgrammaticName = "ControlType." + name;
			LocalizedControlType = localized;
		}

		internal static ControlType Parse( string name ) => all.Single( t => t.ProgrammaticName == "ControlType." + name );
	}
}
