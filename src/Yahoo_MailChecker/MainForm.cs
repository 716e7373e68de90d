/*
 * A window that opens the mail page through the browser controller picked in the combo box and
 * lists the program folder's executables, with their Startup-folder shortcuts, in a grid. Each row
 * keeps its UtilData in the hidden first cell, and UpdateRow finds the row again by that cell. A
 * second list shows configuration entries that can be deleted. Ctrl+Alt+M cycles the saved closing
 * effect, which OnFormClosing plays. A WM_USER message restores the window and brings it to the
 * front.
 */
using BrowserClass;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Yahoo_MailChecker.Properties;
using ユーティリティ;

namespace Yahoo_MailChecker {
	public class MainForm : Form {
		// Yahoo!メール: 受信箱とログインページのタイトル
		private const string TargetUrl = @"https://mail.yahoo.co.jp/";
		private const string TargetTitle = @"Yahoo!メール";
		private const string LoginTitle = @"ログイン - Yahoo! JAPAN ID";

		/// <summary>
		/// Gets the page's URL and titles once, in the constructor. The two options are copied from
		/// the check boxes on each Open click.
		/// </summary>
		private readonly BrowserController controller = new BrowserController();
		// スタートアップフォルダ(Mono では空)
		private readonly string startup = Environment.GetFolderPath( Environment.SpecialFolder.Startup );

		private ComboBox cmbBrowser;
		private CheckBox chkAsync;
		private CheckBox chkNotMaximize;
		private Button btnOpen;
		private DataGridView grid;
		private DataGridViewTextBoxColumn colItem;
		private DataGridViewTextBoxColumn colFile;
		private DataGridViewTextBoxColumn colVersion;
		private DataGridViewButtonColumn colRun;
		private DataGridViewButtonColumn colStartup;
		private DataGridViewButtonColumn colDelete;
		private Button btnCopy;
		private ListBox lstConfig;
		private Button btnConfigDelete;
		private MosaicPanel mosaic;

		public MainForm() {
			InitializeComponent();

			controller.TargetUrl = TargetUrl;
			controller.TargetTitle = TargetTitle;
			controller.LoginTitle = LoginTitle;
			cmbBrowser.DisplayMember = "Name";
			cmbBrowser.DataSource = controller.Browsers;

			// The register/unregister column is shown only when the Startup folder path exists as
			// a directory.
			colStartup.Visible = Directory.Exists( startup );
			LoadFiles();
			LoadConfigs();
		}

		/// <summary>
		/// プログラムのフォルダの .exe と、それを指すスタートアップのショートカット
		/// </summary>
		private void LoadFiles() {
			string dir = Application.StartupPath;
			List<UtilData> list = FileInfoClass.GetDataList( dir ).Select( info => new UtilData( info ) ).ToList();
			if( Directory.Exists( startup ) ) {
				foreach( ShortcutClass s in ShortcutClass.GetDataList( startup ) ) {
					if( s == null ) continue;

					// A shortcut joins the row of the file whose full path equals its target,
					// ignoring case. If the target is a missing file inside the program folder,
					// the shortcut gets a row of its own. Appending the separator keeps a sibling
					// folder such as "App2" from matching the folder "App". Shortcuts to anything
					// else are dropped.
					UtilData data = list.FirstOrDefault( d => d.Info != null && string.Equals( d.Info.FullName, s.TargetPath, StringComparison.OrdinalIgnoreCase ) );
					if( data != null ) {
						data.StartupList.Add( s );
					}
					else if( s.TargetPath.StartsWith( dir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase ) && !File.Exists( s.TargetPath ) ) {
						list.Add( new UtilData( s ) );  // リンク切れ
					}
				}
			}
			// Sorted with UtilData's default comparer before any row is added, so the grid follows
			// that order.
			list.Sort();

			foreach( UtilData data in list ) {
				if( data.Info != null ) {
					// Keeps a window whose title matches the file and whose process runs exactly
					// this file. FirstOrDefault leaves the default value when no such window
					// exists.
					data.Handle = UtilData.FindWindow( data.Info.Title ).FirstOrDefault( h => string.Equals( UtilData.GetExecutablePath( h ), data.Info.FullName, StringComparison.OrdinalIgnoreCase ) );
				}
				AddRow( data );
			}
		}

		private void AddRow( UtilData data ) {
			// BeginInvoke posts the refresh to the form's thread, so it does not matter which
			// thread raises Exited.
			data.Exited += ( sender, e ) => BeginInvoke( (Action)( () => UpdateRow( data ) ) );
			grid.Rows.Add( data.GetObject() );
		}

		private void UpdateRow( UtilData data ) {
			// Cell 0 is compared by reference, so a copy never updates its source's row. If no row
			// holds the data, nothing changes.
			grid.Rows.Cast<DataGridViewRow>().FirstOrDefault( r => r.Cells[0].Value == data )?.SetValues( data.GetObject() );
		}

		private void LoadConfigs() {
			lstConfig.DataSource = ConfigClass.GetDataList( new[] { "Local", "Roaming" }, Application.CompanyName );
		}

		private void btnOpen_Click( object sender, EventArgs e ) {
			controller.DoAsync = chkAsync.Checked;
			controller.NotMaximize = chkNotMaximize.Checked;
			controller.Open( cmbBrowser.SelectedItem as BrowserAbstract );
		}

		private void grid_CellContentClick( object sender, DataGridViewCellEventArgs e ) {
			// Clicks on the header row come with RowIndex -1.
			if( e.RowIndex < 0 ) return;

			DataGridViewRow row = grid.Rows[e.RowIndex];
			UtilData data = row.Cells[0].Value as UtilData;
			if( e.ColumnIndex == colRun.Index ) {
				if( data.IsRun ) data.Show();
				else data.Run();
			}
			else if( e.ColumnIndex == colStartup.Index ) {
				if( data.IsStartup ) data.Unregister();
				else data.Register();
			}
			else if( e.ColumnIndex == colDelete.Index && data.Info != null ) {
				// Rows without Info ignore the delete button. After a successful delete the row is
				// removed, and the return skips refreshing a row that no longer exists.
				if( data.Info.Delete( true ) ) {
					grid.Rows.Remove( row );
					return;
				}
			}
			UpdateRow( data );
		}

		private void btnCopy_Click( object sender, EventArgs e ) {
			// With no current row, or when Copy gives null, nothing changes. Otherwise the source
			// row is refreshed as well, because Copy may change its data.
			UtilData data = grid.CurrentRow?.Cells[0].Value as UtilData;
			UtilData copy = data?.Copy();
			if( copy == null ) return;

			UpdateRow( data );
			AddRow( copy );
		}

		private void btnConfigDelete_Click( object sender, EventArgs e ) {
			ConfigClass config = lstConfig.SelectedItem as ConfigClass;
			if( config == null ) return;

			// Deletes the entry, then its directory, then rebuilds the list so the deleted entry
			// disappears.
			config.Delete( true );
			config.DeleteDirectory();
			LoadConfigs();
		}

		protected override bool ProcessCmdKey( ref Message msg, Keys keyData ) {
			if( keyData == ( Keys.Control | Keys.Alt | Keys.M ) ) {
				// Cycles through 0 to 4: from 4, (4 + 1) % 5 gives 0. The value is saved at once,
				// so it survives a restart.
				Settings.Default.PreviewMosaic = ( Settings.Default.PreviewMosaic + 1 ) % 5;
				Settings.Default.Save();
				mosaic.ShowInfo( this, "M", Settings.Default.PreviewMosaic );
				return true;
			}
			return base.ProcessCmdKey( ref msg, keyData );
		}

		protected override void OnFormClosing( FormClosingEventArgs e ) {
			if( Settings.Default.PreviewMosaic == 1 ) {
				// 半透明
				for( double opacity = 1.0 ; opacity > 0 ; opacity -= 0.1 ) {
					Opacity = opacity;
					Application.DoEvents();
					Thread.Sleep( 20 );
				}
			}
			else if( Settings.Default.PreviewMosaic >= 2 ) {
				// Values 2 to 4 play the mosaic: DoStart must come before the ten DoStep calls,
				// each followed by a repaint and a 30 ms pause.
				mosaic.DoStart( this );
				for( int i = 0 ; i < 10 ; i++ ) {
					mosaic.DoStep();
					Application.DoEvents();
					Thread.Sleep( 30 );
				}
			}
			base.OnFormClosing( e );
		}

		protected override void WndProc( ref Message m ) {
			// Restores a minimized window before activating it. base.WndProc still handles the
			// message.
			if( m.Msg == UtilData.WM_USER ) {
				if( WindowState == FormWindowState.Minimized ) WindowState = FormWindowState.Normal;
				Activate();
			}
			base.WndProc( ref m );
		}

		/// <summary>
		/// colItem must stay the first column, because the rest of the form reads each row's
		/// UtilData from Cells[0].
		/// </summary>
		private void InitializeComponent() {
			this.cmbBrowser = new System.Windows.Forms.ComboBox();
			this.chkAsync = new System.Windows.Forms.CheckBox();
			this.chkNotMaximize = new System.Windows.Forms.CheckBox();
			this.btnOpen = new System.Windows.Forms.Button();
			this.grid = new System.Windows.Forms.DataGridView();
			this.colItem = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colFile = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colVersion = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colRun = new System.Windows.Forms.DataGridViewButtonColumn();
			this.colStartup = new System.Windows.Forms.DataGridViewButtonColumn();
			this.colDelete = new System.Windows.Forms.DataGridViewButtonColumn();
			this.btnCopy = new System.Windows.Forms.Button();
			this.lstConfig = new System.Windows.Forms.ListBox();
			this.btnConfigDelete = new System.Windows.Forms.Button();
			this.mosaic = new Yahoo_MailChecker.MosaicPanel();
			((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
			this.SuspendLayout();
			// 
			// cmbBrowser
			// 
			this.cmbBrowser.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbBrowser.Location = new System.Drawing.Point( 12, 12 );
			this.cmbBrowser.Name = "cmbBrowser";
			this.cmbBrowser.Size = new System.Drawing.Size( 160, 20 );
			// 
			// chkAsync
			// 
			this.chkAsync.Location = new System.Drawing.Point( 184, 12 );
			this.chkAsync.Name = "chkAsync";
			this.chkAsync.Size = new System.Drawing.Size( 110, 20 );
			this.chkAsync.Text = "並列で検索";
			// 
			// chkNotMaximize
			// 
			this.chkNotMaximize.Location = new System.Drawing.Point( 300, 12 );
			this.chkNotMaximize.Name = "chkNotMaximize";
			this.chkNotMaximize.Size = new System.Drawing.Size( 110, 20 );
			this.chkNotMaximize.Text = "最大化しない";
			// 
			// btnOpen
			// 
			this.btnOpen.Location = new System.Drawing.Point( 420, 10 );
			this.btnOpen.Name = "btnOpen";
			this.btnOpen.Size = new System.Drawing.Size( 100, 24 );
			this.btnOpen.Text = "メールを開く";
			this.btnOpen.Click += new System.EventHandler( this.btnOpen_Click );
			// 
			// grid
			// 
			this.grid.AllowUserToAddRows = false;
			this.grid.AllowUserToDeleteRows = false;
			this.grid.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.grid.Columns.AddRange( new System.Windows.Forms.DataGridViewColumn[] { this.colItem, this.colFile, this.colVersion, this.colRun, this.colStartup, this.colDelete } );
			this.grid.Location = new System.Drawing.Point( 12, 44 );
			this.grid.MultiSelect = false;
			this.grid.Name = "grid";
			this.grid.ReadOnly = true;
			this.grid.RowHeadersVisible = false;
			this.grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.grid.Size = new System.Drawing.Size( 600, 240 );
			this.grid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler( this.grid_CellContentClick );
			// 
			// columns
			// 
			this.colItem.Visible = false;
			this.colFile.HeaderText = "ファイル名";
			this.colFile.Width = 220;
			this.colVersion.HeaderText = "バージョン";
			this.colRun.HeaderText = "起動/表示";
			this.colStartup.HeaderText = "登録/解除";
			this.colDelete.HeaderText = "削除";
			this.colRun.Width = this.colStartup.Width = this.colDelete.Width = 90;
			// 
			// btnCopy
			// 
			this.btnCopy.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			this.btnCopy.Location = new System.Drawing.Point( 12, 290 );
			this.btnCopy.Name = "btnCopy";
			this.btnCopy.Size = new System.Drawing.Size( 100, 24 );
			this.btnCopy.Text = "コピー";
			this.btnCopy.Click += new System.EventHandler( this.btnCopy_Click );
			// 
			// lstConfig
			// 
			this.lstConfig.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.lstConfig.Location = new System.Drawing.Point( 12, 324 );
			this.lstConfig.Name = "lstConfig";
			this.lstConfig.Size = new System.Drawing.Size( 470, 100 );
			// 
			// btnConfigDelete
			// 
			this.btnConfigDelete.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnConfigDelete.Location = new System.Drawing.Point( 492, 324 );
			this.btnConfigDelete.Name = "btnConfigDelete";
			this.btnConfigDelete.Size = new System.Drawing.Size( 120, 24 );
			this.btnConfigDelete.Text = "設定ファイル削除";
			this.btnConfigDelete.Click += new System.EventHandler( this.btnConfigDelete_Click );
			// 
			// mosaic
			// 
			this.mosaic.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mosaic.Name = "mosaic";
			// 
			// MainForm
			// 
			this.ClientSize = new System.Drawing.Size( 624, 436 );
			this.Controls.AddRange( new System.Windows.Forms.Control[] { this.cmbBrowser, this.chkAsync, this.chkNotMaximize, this.btnOpen, this.grid, this.btnCopy, this.lstConfig, this.btnConfigDelete, this.mosaic } );
			this.Name = "MainForm";
			this.Text = "Yahoo_MailChecker";
			((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
			this.ResumeLayout( false );
		}
	}
}
