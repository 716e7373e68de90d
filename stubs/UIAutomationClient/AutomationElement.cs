// Stand-in for Windows UI Automation (UIAutomationClient), which Mono lacks: the desktop's
// windows and the browsers' tabs are a tree of elements built here.
//
// The desktop is read at first use from the text file that the environment variable
// AUTOMATION_DESKTOP names, one element a line, indented by one tab per level of nesting:
//   Type|Name|ClassName|Value
// Type is a ControlType's name (Window, Pane, Tab, TabItem, ListItem, ToolBar, ComboBox, Edit);
// the fields after it may be left out. An Edit's Value is its text; a Window's is its
// WindowVisualState (Normal, Maximized or Minimized).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace System.Windows.Automation {
	public enum TreeScope {
		Element = 1,
		Children = 2,
		Descendants = 4,
		Subtree = Element | Children | Descendants,
	}

	public class AutomationElementCollection : ReadOnlyCollection<AutomationElement> {
		internal AutomationElementCollection( IList<AutomationElement> list ) : base( list ) {
		}
	}

	public sealed class AutomationElement {
		public static readonly AutomationProperty NameProperty = new AutomationProperty( e => e.Name );
		public static readonly AutomationProperty ClassNameProperty = new AutomationProperty( e => e.ClassName );
		public static readonly AutomationProperty ControlTypeProperty = new AutomationProperty( e => e.ControlType );
		public static readonly AutomationProperty LocalizedControlTypeProperty = new AutomationProperty( e => e.ControlType.LocalizedControlType );

		private static AutomationElement root;

		/// <summary>The desktop: read from AUTOMATION_DESKTOP at first use, or set by the host.</summary>
		public static AutomationElement RootElement {
			get {
				if( root == null ) {
					string file = Environment.GetEnvironmentVariable( "AUTOMATION_DESKTOP" );
					root = Parse( string.IsNullOrEmpty( file ) ? string.Empty : File.ReadAllText( file ) );
				}
				return root;
			}
			set { root = value; }
		}

		public ControlType ControlType { get; }
		public string Name { get; }
		public string ClassName { get; }
		public string Value { get; }
		public List<AutomationElement> Children { get; } = new List<AutomationElement>();

		// What was done to the element
		public WindowVisualState VisualState { get; internal set; }
		public bool Invoked { get; internal set; }
		public bool Selected { get; internal set; }

		public AutomationElement( ControlType type, string name, string className, string value ) {
			ControlType = type;
			Name = name;
			ClassName = className;
			Value = value;
			if( type == ControlType.Window && !string.IsNullOrEmpty( value ) ) {
				VisualState = (WindowVisualState)Enum.Parse( typeof( WindowVisualState ), value );
			}
		}

		/// <summary>
		/// A desktop (a Pane) whose children are the text's top-level elements.
		/// </summary>
		public static AutomationElement Parse( string text ) {
			var desktop = new AutomationElement( ControlType.Pane, "Desktop", "#32769", string.Empty );
			var parents = new List<AutomationElement> { desktop };
			foreach( string line in text.Split( '\n' ).Select( l => l.TrimEnd( '\r' ) ).Where( l => l.Trim().Length > 0 ) ) {
				int depth = line.Length - line.TrimStart( '\t' ).Length;
				string[] f = ( line.Trim( '\t' ) + "|||" ).Split( '|' );
				var element = new AutomationElement( ControlType.Parse( f[0] ), f[1], f[2], f[3] );
				parents[depth].Children.Add( element );
				parents.RemoveRange( depth + 1, parents.Count - depth - 1 );
				parents.Add( element );
			}
			return desktop;
		}

		public AutomationElementInformation Current => new AutomationElementInformation( this );

		public AutomationElement FindFirst( TreeScope scope, Condition condition ) {
			return Scope( scope ).FirstOrDefault( condition.Matches );
		}

		public AutomationElementCollection FindAll( TreeScope scope, Condition condition ) {
			return new AutomationElementCollection( Scope( scope ).Where( condition.Matches ).ToList() );
		}

		private IEnumerable<AutomationElement> Scope( TreeScope scope ) {
			if( scope.HasFlag( TreeScope.Element ) ) yield return this;
			if( !scope.HasFlag( TreeScope.Children ) && !scope.HasFlag( TreeScope.Descendants ) ) yield break;

			foreach( var child in Children ) {
				foreach( var element in child.Scope( scope.HasFlag( TreeScope.Descendants ) ? TreeScope.Subtree : TreeScope.Element ) ) {
					yield return element;
				}
			}
		}

		public bool TryGetCurrentPattern( AutomationPattern pattern, out object patternObject ) {
			patternObject = pattern.Create( this );
			return patternObject != null;
		}

		public struct AutomationElementInformation {
			private readonly AutomationElement element;

			internal AutomationElementInformation( AutomationElement element ) {
				this.element = element;
			}

			public string Name => element.Name;
			public string ClassName => element.ClassName;
			public ControlType ControlType => element.ControlType;
			public string LocalizedControlType => element.ControlType.LocalizedControlType;
		}
	}
}
