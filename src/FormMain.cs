/*
 * Builds the main window in code and wires it to the settings and to the function tabs. A table of
 * four rows and three columns holds the app path, the tab control, and a progress bar beside Run
 * and Stop. Every page of the tab control is treated as a FuncTab. On Load the path box is filled
 * from AppSettings and each tab loads its own settings, each path edit is stored and passed on to
 * every tab, and on closing each tab saves before the settings are written. Run resets the bar and
 * Core.stop_flag and hands off to the selected tab, while OperationProgress and OperationComplete
 * have the EventHandler shape and advance and fill the bar.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace sacd_extract_GUI {

	/// <summary>
	/// The main window: the path of the sacd_extract app, the function tabs, and a progress bar
	/// with Run and Stop for the selected tab.
	/// </summary>
	public class FormMain : Form {
		//========================
		TableLayoutPanel	m_TableLayoutPanel;

		Label				m_Label_PathTo_sacd_extract_app;
		TextBox				m_TextBox_PathTo_sacd_extract_app;

		TabControl			m_TabControl;

		ProgressBar			m_ProgressBar;
		Button				m_Button_Run;
		Button				m_Button_Stop;
		//========================
		public FormMain() {
			Text = "sacd_extract GUI";
			Size = new Size( 900, 600 );

			m_TableLayoutPanel					= new TableLayoutPanel();
			m_TableLayoutPanel.Parent			= this;
			m_TableLayoutPanel.Dock				= DockStyle.Fill;

			// Column 0 takes all the width that the two auto-sized button columns leave, so the
			// progress bar stretches with the window.
			m_TableLayoutPanel.ColumnCount		= 3;
			m_TableLayoutPanel.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 100.0F ) );	// [0]
			m_TableLayoutPanel.ColumnStyles.Add( new ColumnStyle( SizeType.AutoSize ) );		// [1]
			m_TableLayoutPanel.ColumnStyles.Add( new ColumnStyle( SizeType.AutoSize ) );		// [2]

			m_TableLayoutPanel.RowCount			= 4;
			m_TableLayoutPanel.RowStyles.Add( new RowStyle( SizeType.AutoSize ) );				// [0] - label
			m_TableLayoutPanel.RowStyles.Add( new RowStyle( SizeType.AutoSize ) );				// [1] - app path
			// Only the tabs row is sized by percent, so it alone grows and shrinks as the window
			// is resized.
			m_TableLayoutPanel.RowStyles.Add( new RowStyle( SizeType.Percent, 100.0F ) );		// [2] - tabs
			m_TableLayoutPanel.RowStyles.Add( new RowStyle( SizeType.AutoSize ) );				// [3] - progress, run, stop
			//=============================
			// {path to sacd_extract}
			m_Label_PathTo_sacd_extract_app				= new Label();
			m_TableLayoutPanel.Controls.Add( m_Label_PathTo_sacd_extract_app, 0, 0 );
			// Spanning all three columns keeps the label and the path box as wide as the window
			// instead of confining them to column 0.
			m_TableLayoutPanel.SetColumnSpan( m_Label_PathTo_sacd_extract_app, 3 );
			m_Label_PathTo_sacd_extract_app.Text		= "Path to sacd_extract app:";
			m_Label_PathTo_sacd_extract_app.TextAlign	= ContentAlignment.BottomLeft;
			m_Label_PathTo_sacd_extract_app.AutoSize	= true;

			m_TextBox_PathTo_sacd_extract_app			= new TextBox();
			m_TableLayoutPanel.Controls.Add( m_TextBox_PathTo_sacd_extract_app, 0, 1 );
			m_TableLayoutPanel.SetColumnSpan( m_TextBox_PathTo_sacd_extract_app, 3 );
			m_TextBox_PathTo_sacd_extract_app.Dock		= DockStyle.Fill;
			//=============================
			// Tabs
			m_TabControl						= new TabControl();
			m_TableLayoutPanel.Controls.Add( m_TabControl, 0, 2 );
			m_TableLayoutPanel.SetColumnSpan( m_TabControl, 3 );
			m_TabControl.Dock					= DockStyle.Fill;
			// Every page added here must derive from FuncTab, because the Load, closing and path
			// handlers cast each page to it and would throw on any other page.
			m_TabControl.TabPages.Add( new TabMultipleFiles( this ) );
			//=============================
			// Progress, Run, Stop
			m_ProgressBar						= new ProgressBar();
			m_TableLayoutPanel.Controls.Add( m_ProgressBar, 0, 3 );
			m_ProgressBar.Dock					= DockStyle.Fill;
			// With Maximum 100 and Step 1, one hundred PerformStep calls fill the bar, and any
			// further calls leave it at the maximum.
			m_ProgressBar.Maximum				= 100;
			m_ProgressBar.Step					= 1;

			m_Button_Run						= new Button();
			m_TableLayoutPanel.Controls.Add( m_Button_Run, 1, 3 );
			m_Button_Run.Text					= "Run";

			m_Button_Stop						= new Button();
			m_TableLayoutPanel.Controls.Add( m_Button_Stop, 2, 3 );
			m_Button_Stop.Text					= "Stop";
			//=============================
			Load								+= new EventHandler( FormMain_Load );
			FormClosing							+= new FormClosingEventHandler( FormMain_FormClosing );
			m_TextBox_PathTo_sacd_extract_app.TextChanged += new EventHandler( m_TextBox_PathTo_sacd_extract_app_TextChanged );
			m_Button_Run.Click					+= new EventHandler( m_Button_Run_Click );
			m_Button_Stop.Click					+= new EventHandler( m_Button_Stop_Click );
		} // public FormMain() {
		//========================
		void FormMain_Load( object sender, EventArgs e ) {
			// Setting Text raises TextChanged when the value differs, so the tabs receive
			// AppCommandOrPathChanged before their LoadAppSettings runs.
			m_TextBox_PathTo_sacd_extract_app.Text = AppSettings.Default._FormMain_PathTo_sacd_extract_app;

			foreach( FuncTab tab in m_TabControl.TabPages ) {
				tab.LoadAppSettings();
			}
		} // void FormMain_Load( object sender, EventArgs e ) {
		//========================
		void FormMain_FormClosing( object sender, FormClosingEventArgs e ) {
			foreach( FuncTab tab in m_TabControl.TabPages ) {
				tab.SaveAppSettings();
			}

			// Settings reach disk only here, so a process that ends without this handler running
			// keeps none of the session's changes.
			AppSettings.Default.Save();
		} // void FormMain_FormClosing( object sender, FormClosingEventArgs e ) {
		//========================
		void m_TextBox_PathTo_sacd_extract_app_TextChanged( object sender, EventArgs e ) {
			// This runs on every keystroke, so partial paths are held in memory too, and only the
			// value present at closing is saved.
			AppSettings.Default._FormMain_PathTo_sacd_extract_app = m_TextBox_PathTo_sacd_extract_app.Text;

			foreach( FuncTab tab in m_TabControl.TabPages ) {
				tab.AppCommandOrPathChanged();
			}
		} // void m_TextBox_PathTo_sacd_extract_app_TextChanged( object sender, EventArgs e ) {
		//========================
		void m_Button_Run_Click( object sender, EventArgs e ) {
			m_ProgressBar.Value = 0;
			// A Stop pressed while nothing ran must not end this run before it starts.
			Core.stop_flag = false;
			( (FuncTab)m_TabControl.SelectedTab ).Run();
		} // void m_Button_Run_Click( object sender, EventArgs e ) {
		//========================
		void m_Button_Stop_Click( object sender, EventArgs e ) {
			// This handler only signals Core and leaves the progress bar where it stands.
			Core.Stop();
		} // void m_Button_Stop_Click( object sender, EventArgs e ) {
		//========================
		public string GetAppCommandOrPath() {
			return m_TextBox_PathTo_sacd_extract_app.Text;
		} // public string GetAppCommandOrPath() {
		//========================
		public bool IsAppExists() {
			// File.Exists is false for an empty or missing path, so the header check runs only on
			// a file that exists. A file that exists but fails Core's executable check also gives
			// false.
			string path = GetAppCommandOrPath();
			return File.Exists( path ) && Core.CheckFileMIMEType( path, Core.MIMEType.EXE_DLL );
		} // public bool IsAppExists() {
		//========================
		public void PathTo_sacd_extract_app_Warning() {
			MessageBox.Show(
				this,
				@"Incorrect specified path to sacd_extract app" + Environment.NewLine +
				@"Possible reasons:" + Environment.NewLine +
				@" - file not exists" + Environment.NewLine +
				@" - access denied" + Environment.NewLine +
				@" - not an executable file",
				@"",
				MessageBoxButtons.OK,
				MessageBoxIcon.Warning
			);
		} // public void PathTo_sacd_extract_app_Warning() {
		//========================
		public void OperationProgress( object sender, EventArgs e ) {
			m_ProgressBar.PerformStep();
		} // public void OperationProgress( object sender, EventArgs e ) {
		//========================
		public void OperationComplete( object sender, EventArgs e ) {
			// The bar jumps straight to Maximum, so it ends full even when fewer than 100 steps
			// arrived.
			m_ProgressBar.Value = m_ProgressBar.Maximum;
		} // public void OperationComplete( object sender, EventArgs e ) {
	}//public class FormMain : Form {
};//namespace sacd_extract_GUI {
