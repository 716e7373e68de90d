/*
 * Builds the main window and finds its controls by name, checking that the browser combo box
 * offers four entries in a fixed order and that the file grid has a row for the running
 * executable.
 */
using System.Linq;
using System.Windows.Forms;
using BrowserClass;
using Xunit;
using Yahoo_MailChecker;
using ユーティリティ;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

public class MainFormTests {
	[Fact]
	public void TheWindowListsTheBrowsersAndTheProgramsOwnExe() {
		using( var form = new MainForm() ) {
			var browsers = (ComboBox)form.Controls.Find( "cmbBrowser", true )[0];
			Assert.Equal( new[] { "既定のブラウザ", "Edge", "Edge(Chromium)", "Firefox" }, browsers.Items.Cast<BrowserAbstract>().Select( b => b.Name ) );

			var grid = (DataGridView)form.Controls.Find( "grid", true )[0];
			// The running program's .exe: here the test host's
			var own = grid.Rows.Cast<DataGridViewRow>().Select( r => (UtilData)r.Cells[0].Value ).Single( d => d.Info.FullName == Application.ExecutablePath );
			// Index 3 of the row's cell values is the action column.
			Assert.Equal( "起動", own.GetObject()[3] );
		}
	}
}
