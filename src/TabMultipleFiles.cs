/*
 * Builds a tab for queuing several disc image files, each with its own flags and track choices,
 * and for running one extraction over all of them on a worker thread. The files grid runs in
 * virtual mode and keeps no values itself. Each cell is read from an ISOInfo in the shared
 * MultipleFiles.ISOFiles store, and each check is written back to it. The ISOInfo is found through
 * a map from grid row index to its Guid, and adding or removing rows updates that map before
 * RowCount changes. Selecting a single file fills the tracks grid from its track list, and a
 * change in a track row passes that track's number to ISOInfo.SelectTrack. Images are added on
 * pool threads that lock the store and report back to the UI thread through Invoke, while Run
 * hands the save path and two callbacks to MultipleFiles.ExtractTracks and keeps the tab disabled
 * until the completion callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using static sacd_extract_GUI.Backend;
using static sacd_extract_GUI.Core;


namespace sacd_extract_GUI {

	/// <summary>
	/// A tab page whose whole layout is built in the constructor. Until LoadAppSettings runs, the
	/// two toggle buttons show their names without arrows and the save-path box is empty.
	/// </summary>
	public class TabMultipleFiles : FuncTab {
		//========================
		public FormMain Owner;
		//========================
		TableLayoutPanel	m_TableLayoutPanel;

		Label				m_Label_Files;
		Button				m_Button_ParamsShow;

		TableLayoutPanel	m_TableLayoutPanel_Params;
		Label				m_Label_Params;

		TableLayoutPanel	m_TableLayoutPanel_Grids;
		/// <summary>
		/// Virtual-mode grid of queued images, with one row for each entry in the row-to-Guid bind
		/// map.
		/// </summary>
		DataGridView		m_DataGridView_Files;
		/// <summary>
		/// Plain grid listing the tracks of the single selected file, with a check per track.
		/// </summary>
		DataGridView		m_DataGridView_Tracks;

		TableLayoutPanel	m_TableLayoutPanel_Buttons_Files;
		Button				m_Button_AddISOFile;
		Button				m_Button_DeleteISOFile;
		Button				m_Button_SelectTracks;

		Label				m_Label_PathTo_Save;
		TextBox				m_TextBox_PathTo_Save;
		Button				m_Button_Find_Save;
		//========================
		Dictionary<int, Guid> m_DataGridView_Files_Bind;
		//========================
		public TabMultipleFiles( FormMain in_Owner ) {
			// Owner supplies the sacd_extract app check and command, the parent window for message
			// boxes, and the progress and completion handlers used while Run works.
			Owner = in_Owner;
			Text = "Multiple Files";

			//=============================
			m_DataGridView_Files_Bind = new Dictionary<int, Guid>();
			//=============================
			// The root panel that will seat all other controls on the first tier tab.
			m_TableLayoutPanel					= new TableLayoutPanel();
			m_TableLayoutPanel.Parent			= this;
			m_TableLayoutPanel.Dock				= DockStyle.Fill;

			// Column 0 takes all spare width, and columns 1 and 2 fit the params button and the
			// "..." browse button placed in them.
			m_TableLayoutPanel.ColumnCount		= 3;
			m_TableLayoutPanel.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 100.0F ) );	// [0]
			m_TableLayoutPanel.ColumnStyles.Add( new ColumnStyle( SizeType.AutoSize ) );		// [1]
			m_TableLayoutPanel.ColumnStyles.Add( new ColumnStyle( SizeType.AutoSize ) );		// [2]

			// Rows hold, in order, the files label and params button, the params list, the grids,
			// the file buttons, the save-path label, and the save-path box with its browse button.
			// Only row 2 is percent-sized, so the grids get all the height the others leave.
			m_TableLayoutPanel.RowCount			= 6;
			m_TableLayoutPanel.RowStyles.Add( new RowStyle( SizeType.AutoSize ) );				// [0]
			m_TableLayoutPanel.RowStyles.Add( new RowStyle( SizeType.AutoSize ) );				// [1]
			m_TableLayoutPanel.RowStyles.Add( new RowStyle( SizeType.Percent, 100.0F ) );		// [2]
			m_TableLayoutPanel.RowStyles.Add( new RowStyle( SizeType.AutoSize ) );
			m_TableLayoutPanel.RowStyles.Add( new RowStyle( SizeType.AutoSize ) );
			m_TableLayoutPanel.RowStyles.Add( new RowStyle( SizeType.AutoSize ) );
			//=============================
			// Params List
			string strParamsList
				=	"-2	: Export two channel tracks (default)" + Environment.NewLine
				+	"-m	: Export multi-channel tracks" + Environment.NewLine
				+	"-e	: output as Philips DSDIFF (Edit Master) file" + Environment.NewLine
				+	"-p	: output as Philips DSDIFF file" + Environment.NewLine
				+	"-s	: output as Sony DSF file" + Environment.NewLine
				+	"-c	: convert DST to DSD" + Environment.NewLine
				+	"-C	: Export a CUE Sheet"
				;
			//=============================
			m_Label_Files					= new Label();
			m_TableLayoutPanel.Controls.Add( m_Label_Files, 0, 0 );
			// A doubled ampersand shows as one "&", because a single "&" in Label text marks a
			// mnemonic key and is not drawn.
			m_Label_Files.Text				= "DSD *.iso Files: (drag&&drop avail)";
			m_Label_Files.TextAlign			= ContentAlignment.BottomLeft;
			m_Label_Files.Dock				= DockStyle.Fill;

			m_Button_ParamsShow				= new Button();
			m_TableLayoutPanel.Controls.Add( m_Button_ParamsShow, 1, 0 );
			m_TableLayoutPanel.SetColumnSpan( m_Button_ParamsShow, 2 );
			// The Name is kept as the base caption, and the toggle handler writes Text as Name
			// plus an up or down arrow. The trailing space keeps the arrow apart from the name.
			m_Button_ParamsShow.Name		= "params list ";
			m_Button_ParamsShow.Text		= m_Button_ParamsShow.Name;
			m_Button_ParamsShow.AutoSize	= true;
			//=============================
			// Params List
			m_TableLayoutPanel_Params		= new TableLayoutPanel();
			// Setting Parent to the tab and later adding the panel to the root table's Controls
			// leaves it in the table, because a control belongs to one parent at a time.
			m_TableLayoutPanel_Params.Parent= this;
			m_TableLayoutPanel_Params.Dock	= DockStyle.Fill;

			m_TableLayoutPanel_Params.ColumnCount	= 3;
			// Two equal percent columns around an auto-sized middle column keep the params label
			// centred.
			m_TableLayoutPanel_Params.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 50.0F ) );	// [0]
			m_TableLayoutPanel_Params.ColumnStyles.Add( new ColumnStyle( SizeType.AutoSize ) );			// [1] - label
			m_TableLayoutPanel_Params.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 50.0F ) );	// [2]

			m_TableLayoutPanel_Params.RowCount		= 1;
			m_TableLayoutPanel_Params.RowStyles.Add( new RowStyle( SizeType.Percent, 100 ) );			// [0]
			// AutoSize lets the panel take the height of the multi-line params label inside its
			// auto-sized root row.
			m_TableLayoutPanel_Params.AutoSize		= true;

			m_TableLayoutPanel.Controls.Add( m_TableLayoutPanel_Params, 0, 1 );
			m_TableLayoutPanel.SetColumnSpan( m_TableLayoutPanel_Params, 3 );

			// place in the middle of my preffered layout table
			m_Label_Params						= new Label();
			m_TableLayoutPanel_Params.Controls.Add( m_Label_Params, 1, 0 );
			m_Label_Params.Text					= strParamsList;
			m_Label_Params.TextAlign			= ContentAlignment.MiddleLeft;
			m_Label_Params.AutoSize				= true;
			m_Label_Params.Dock					= DockStyle.Fill;
			//=============================
			// Files, Tracks
			m_TableLayoutPanel_Grids			= new TableLayoutPanel();
			m_TableLayoutPanel_Grids.Parent		= this;
			m_TableLayoutPanel_Grids.Dock		= DockStyle.Fill;

			m_TableLayoutPanel_Grids.ColumnCount	= 2;
			// Files take the spare width, and the tracks column sizes to fit its grid.
			m_TableLayoutPanel_Grids.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 100 ) );	// [0] - Files
			m_TableLayoutPanel_Grids.ColumnStyles.Add( new ColumnStyle( SizeType.AutoSize ) );		// [1] - Tracks

			m_TableLayoutPanel_Grids.RowCount		= 1;
			m_TableLayoutPanel_Grids.RowStyles.Add( new RowStyle( SizeType.Percent, 100 ) );		// [0]

			m_TableLayoutPanel.Controls.Add( m_TableLayoutPanel_Grids, 0, 2 );
			m_TableLayoutPanel.SetColumnSpan( m_TableLayoutPanel_Grids, 3 );
			m_TableLayoutPanel_Grids.Dock = DockStyle.Fill;

			//===================
			m_DataGridView_Files							= new DataGridView();
			m_TableLayoutPanel_Grids.Controls.Add( m_DataGridView_Files, 0, 0 );
			m_DataGridView_Files.Dock						= DockStyle.Fill;
			m_DataGridView_Files.AllowUserToAddRows			= false;
			m_DataGridView_Files.AllowUserToDeleteRows		= false;
			m_DataGridView_Files.AllowUserToResizeRows		= false;
			m_DataGridView_Files.RowHeadersVisible			= false;
			m_DataGridView_Files.GridColor					= System.Drawing.SystemColors.InactiveBorder;
			// In virtual mode the grid stores no cell values: each shown cell asks
			// CellValueNeeded, and the number of rows is set by hand through RowCount.
			m_DataGridView_Files.VirtualMode				= true;
			// Full-row selection makes SelectedRows list the highlighted files, which
			// SelectionChanged, Remove and the track handler all read.
			m_DataGridView_Files.SelectionMode				= DataGridViewSelectionMode.FullRowSelect;

			// Column 0 is the per-file active check. It has no header text, so it sizes to its
			// cells only.
			DataGridViewCheckBoxColumn check_active	= new DataGridViewCheckBoxColumn();
			check_active.SortMode		= System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			check_active.AutoSizeMode	= System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCellsExceptHeader;

			DataGridViewCheckBoxColumn check_e2	= new DataGridViewCheckBoxColumn();
			check_e2.HeaderText			= "-2";
			check_e2.SortMode			= System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			check_e2.AutoSizeMode		= System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;

			DataGridViewCheckBoxColumn check_e_m = new DataGridViewCheckBoxColumn();
			check_e_m.HeaderText		= "-m";
			check_e_m.SortMode			= System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			check_e_m.AutoSizeMode		= System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;

			DataGridViewCheckBoxColumn check_e_e = new DataGridViewCheckBoxColumn();
			check_e_e.HeaderText		= "-e";
			check_e_e.SortMode			= System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			check_e_e.AutoSizeMode		= System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;

			DataGridViewCheckBoxColumn check_e_p = new DataGridViewCheckBoxColumn();
			check_e_p.HeaderText		= "-p";
			check_e_p.SortMode			= System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			check_e_p.AutoSizeMode		= System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;

			DataGridViewCheckBoxColumn check_e_s = new DataGridViewCheckBoxColumn();
			check_e_s.HeaderText		= "-s";
			check_e_s.SortMode			= System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			check_e_s.AutoSizeMode		= System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;

			DataGridViewCheckBoxColumn check_e_c = new DataGridViewCheckBoxColumn();
			check_e_c.HeaderText		= "-c";
			check_e_c.SortMode			= System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			check_e_c.AutoSizeMode		= System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;

			DataGridViewCheckBoxColumn check_e_CUE = new DataGridViewCheckBoxColumn();
			check_e_CUE.HeaderText		= "-C";
			check_e_CUE.SortMode		= System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			check_e_CUE.AutoSizeMode	= System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;

			// The add order fixes the column indices used by the switches in CellValueNeeded and
			// CellValueChanged: 0 active, 1 path, 2 to 8 the flags in params-list order, and 9
			// selected tracks. Reordering these lines means changing both switches.
			m_DataGridView_Files.Columns.Add( check_active );
			m_DataGridView_Files.Columns.Add( "", "Path to DSD *.iso" );
			m_DataGridView_Files.Columns.Add( check_e2 );
			m_DataGridView_Files.Columns.Add( check_e_m );
			m_DataGridView_Files.Columns.Add( check_e_e );
			m_DataGridView_Files.Columns.Add( check_e_p );
			m_DataGridView_Files.Columns.Add( check_e_s );
			m_DataGridView_Files.Columns.Add( check_e_c );
			m_DataGridView_Files.Columns.Add( check_e_CUE );
			m_DataGridView_Files.Columns.Add( "", "Tracks" );

			m_DataGridView_Files.Columns[1].AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			m_DataGridView_Files.Columns[9].AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;

			m_DataGridView_Files.Columns[1].SortMode		= DataGridViewColumnSortMode.NotSortable;
			m_DataGridView_Files.Columns[9].SortMode		= DataGridViewColumnSortMode.NotSortable;

			// Path and tracks columns are read-only, so a click there never edits a value and only
			// the check columns can be changed.
			m_DataGridView_Files.Columns[1].ReadOnly		= true;
			m_DataGridView_Files.Columns[9].ReadOnly		= true;

			//===================
			m_DataGridView_Tracks						= new DataGridView();
			// This grid is not virtual. Its rows are copied in from GetTracklist each time the
			// files selection changes.
			m_TableLayoutPanel_Grids.Controls.Add( m_DataGridView_Tracks, 1, 0 );
			m_DataGridView_Tracks.Dock					= DockStyle.Fill;
			m_DataGridView_Tracks.AllowUserToAddRows	= false;
			m_DataGridView_Tracks.AllowUserToDeleteRows	= false;
			m_DataGridView_Tracks.AllowUserToResizeRows	= false;
			m_DataGridView_Tracks.RowHeadersVisible		= false;
			m_DataGridView_Tracks.GridColor				= System.Drawing.SystemColors.InactiveBorder;

			DataGridViewCheckBoxColumn check_track		= new DataGridViewCheckBoxColumn();
			check_track.SortMode						= System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			check_track.AutoSizeMode					= System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCellsExceptHeader;

			// Columns are 0 check, 1 track number, 2 title. The track handler reads column 1 and
			// casts it to int for SelectTrack, so each row must put an int number second.
			m_DataGridView_Tracks.Columns.Add( check_track );
			m_DataGridView_Tracks.Columns.Add( "", "n." );
			m_DataGridView_Tracks.Columns.Add( "", "Title" );
			m_DataGridView_Tracks.Columns[1].AutoSizeMode	= System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			m_DataGridView_Tracks.Columns[2].AutoSizeMode	= System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;

			m_DataGridView_Tracks.Columns[1].ReadOnly		= true;
			m_DataGridView_Tracks.Columns[2].ReadOnly		= true;
			//=============================
			// buttons for Files
			m_TableLayoutPanel_Buttons_Files			= new TableLayoutPanel();
			m_TableLayoutPanel_Buttons_Files.Parent		= this;
			m_TableLayoutPanel_Buttons_Files.Dock		= DockStyle.Fill;

			// Five 20% columns with buttons only in columns 1 to 3 leave the outer columns empty,
			// which centres the three buttons.
			m_TableLayoutPanel_Buttons_Files.ColumnCount	= 5;
			m_TableLayoutPanel_Buttons_Files.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 20 ) );	// [0]
			m_TableLayoutPanel_Buttons_Files.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 20 ) );	// [1]
			m_TableLayoutPanel_Buttons_Files.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 20 ) );	// [2]
			m_TableLayoutPanel_Buttons_Files.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 20 ) );	// [3]
			m_TableLayoutPanel_Buttons_Files.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 20 ) );	// [4]
			m_TableLayoutPanel_Buttons_Files.RowCount		= 1;
			m_TableLayoutPanel_Buttons_Files.RowStyles.Add( new RowStyle( SizeType.Percent, 100 ) );		// [0]
			m_TableLayoutPanel_Buttons_Files.AutoSize		= true;

			m_TableLayoutPanel.Controls.Add( m_TableLayoutPanel_Buttons_Files, 0, 3 );
			m_TableLayoutPanel.SetColumnSpan( m_TableLayoutPanel_Buttons_Files, 3 );
			m_TableLayoutPanel_Buttons_Files.Dock = DockStyle.Fill;

			// Add/Delete Files
			m_Button_AddISOFile						= new Button();
			m_TableLayoutPanel_Buttons_Files.Controls.Add( m_Button_AddISOFile, 1, 0 );
			m_Button_AddISOFile.Text				= "Add *.iso file";
			m_Button_AddISOFile.Dock				= DockStyle.Fill;

			m_Button_DeleteISOFile					= new Button();
			m_TableLayoutPanel_Buttons_Files.Controls.Add( m_Button_DeleteISOFile, 2, 0 );
			m_Button_DeleteISOFile.Text				= "Remove";
			// Remove starts disabled and is enabled by SelectionChanged only while at least one
			// file row is selected.
			m_Button_DeleteISOFile.Enabled			= false;
			m_Button_DeleteISOFile.Dock				= DockStyle.Fill;

			// Tracks
			m_Button_SelectTracks					= new Button();
			m_TableLayoutPanel_Buttons_Files.Controls.Add( m_Button_SelectTracks, 3, 0 );
			m_Button_SelectTracks.Name				= "Select Tracks";
			m_Button_SelectTracks.Text				= m_Button_SelectTracks.Name;
			m_Button_SelectTracks.Dock				= DockStyle.Fill;
			//=============================
			// {path to save}
			m_Label_PathTo_Save							= new Label();
			m_TableLayoutPanel.Controls.Add( m_Label_PathTo_Save, 0, 4 );
			m_TableLayoutPanel.SetColumnSpan( m_Label_PathTo_Save, 3 );
			m_Label_PathTo_Save.Text					= "Path to save: (drag&&drop avail)";
			m_Label_PathTo_Save.TextAlign				= ContentAlignment.BottomLeft;
			m_Label_PathTo_Save.AutoSize				= true;

			m_TextBox_PathTo_Save						= new TextBox();
			m_TableLayoutPanel.Controls.Add( m_TextBox_PathTo_Save, 0, 5 );
			// The box spans columns 0 and 1, and the browse button takes column 2, which
			// auto-sizes to it.
			m_TableLayoutPanel.SetColumnSpan( m_TextBox_PathTo_Save, 2 );
			m_TextBox_PathTo_Save.Dock					= DockStyle.Fill;

			m_Button_Find_Save							= new Button();
			m_TableLayoutPanel.Controls.Add( m_Button_Find_Save, 2, 5 );
			m_Button_Find_Save.Text						= @"...";
			m_Button_Find_Save.AutoSize					= true;
			m_Button_Find_Save.AutoSizeMode				= AutoSizeMode.GrowAndShrink;
			//=============================
			m_Button_ParamsShow.Click			+= new EventHandler( m_Button_ParamsShow_Click );

			m_Button_AddISOFile.Click			+= new EventHandler( m_Button_AddISOFile_Click );
			m_Button_DeleteISOFile.Click		+= new EventHandler( m_Button_DeleteISOFile_Click );
			// SelectionChanged drives the Remove button state and refills the tracks grid.
			m_DataGridView_Files.SelectionChanged+= new EventHandler( m_DataGridView_Files_SelectionChanged );
			m_Button_SelectTracks.Click			+= new EventHandler( m_Button_SelectTracks_Click );

			m_Button_Find_Save.Click			+= new EventHandler( m_Button_Find_Save_Click );

			// cell event handlers
			m_DataGridView_Files.CellValueNeeded			+= new DataGridViewCellValueEventHandler( m_DataGridView_Files_CellValueNeeded );
			// Committing as soon as the cell turns dirty makes a check click raise
			// CellValueChanged at once, not when the cell later loses focus.
			m_DataGridView_Files.CurrentCellDirtyStateChanged += new EventHandler( m_DataGridView_Files_CurrentCellDirtyStateChanged );
			m_DataGridView_Files.CellValueChanged			+= new DataGridViewCellEventHandler( m_DataGridView_Files_CellValueChanged );

			// The same commit-on-click pairing is used for the tracks grid.
			m_DataGridView_Tracks.CurrentCellDirtyStateChanged += new EventHandler( m_DataGridView_Tracks_CurrentCellDirtyStateChanged );
			m_DataGridView_Tracks.CellValueChanged			+= new DataGridViewCellEventHandler( m_DataGridView_Tracks_CellValueChanged );

			// Mono raises no CurrentCellDirtyStateChanged, so there a click on a box is committed
			// on CellContentClick, which comes after the box has toggled. The edit is ended there
			// too: Mono raises CellValueChanged on every commit, and leaving a cell still in edit
			// mode would commit the same click again.
			m_DataGridView_Files.CellContentClick			+= new DataGridViewCellEventHandler( DataGridView_CellContentClick );
			m_DataGridView_Tracks.CellContentClick			+= new DataGridViewCellEventHandler( DataGridView_CellContentClick );

			// pseudo Drag&Drop
			m_DataGridView_Files.AllowDrop = true;
			// Dropped files go through the same TryAddISO path as the Add button.
			m_DataGridView_Files.DragEnter						+= new DragEventHandler( m_DataGridView_Files_DragEnter );
			m_DataGridView_Files.DragDrop						+= new DragEventHandler( m_DataGridView_Files_DragDrop );

			m_TextBox_PathTo_Save.AllowDrop = true;
			m_TextBox_PathTo_Save.DragEnter						+= new DragEventHandler( m_TextBox_PathTo_Save_DragEnter );
			m_TextBox_PathTo_Save.DragDrop						+= new DragEventHandler( m_TextBox_PathTo_Save_DragDrop );
		} // public TabMultipleFiles( FormMain in_Owner ) {
		//========================
		public override void LoadAppSettings() {
			// Params List
			m_Label_Params.Visible = !AppSettings.Default._TabMultipleFile_Params_Visible;
			// The flag is set to the opposite of the saved value, and then the toggle handler
			// flips it back, so one path sets visibility, arrow text and the setting. For a saved
			// true: Visible becomes false, the toggle makes it true, and the button shows ▲.
			m_Button_ParamsShow_Click( this, new EventArgs() );

			// Tracks
			m_DataGridView_Tracks.Visible = !AppSettings.Default._TabMultipleFile_Tracks_Visible;
			// Same inverted-then-toggled pattern for the tracks grid, so a saved true ends visible
			// with ►.
			m_Button_SelectTracks_Click( this, new EventArgs() );

			// PathTo_Save
			m_TextBox_PathTo_Save.Text = AppSettings.Default._TabMultipleFile_PathTo_Save;
		} // public override void LoadAppSettings() {
		//========================
		public override void AppCommandOrPathChanged() {

		} // public override void AppCommandOrPathChanged() {
		//========================
		public override void SaveAppSettings() {
			// Only an existing directory is stored. Save is not called here, so writing the
			// settings file is left to the caller.
			if( Directory.Exists( m_TextBox_PathTo_Save.Text ) ) {
				AppSettings.Default._TabMultipleFile_PathTo_Save = m_TextBox_PathTo_Save.Text;
			}
		} // public override void SaveAppSettings() {
		//========================
		public override void Run() {
			// The whole tab is disabled for the run. Each early return below re-enables it before
			// warning; otherwise ExtractTracksDone re-enables it.
			m_TableLayoutPanel.Enabled = false;

			if( !Owner.IsAppExists() ) {
				m_TableLayoutPanel.Enabled = true;
				Owner.PathTo_sacd_extract_app_Warning();
				return;
			}

			if( !Directory.Exists( m_TextBox_PathTo_Save.Text ) ) {
				m_TableLayoutPanel.Enabled = true;
				PathTo_Save_Warning();
				return;
			}

			// No file list is passed: the worker gets only the app command, the save directory, a
			// progress callback and a completion callback.
			object[] args = { Owner.GetAppCommandOrPath(), m_TextBox_PathTo_Save.Text, new EventHandler( ExtractTracksProgressChanged ), new EventHandler( ExtractTracksDone ) };

			// The call returns at once and ExtractTracks runs on a pool thread, so both callbacks
			// marshal their UI work with Invoke.
			ThreadPool.QueueUserWorkItem( new WaitCallback( MultipleFiles.ExtractTracks ), args );
		} // public override void Run() {
		//========================
		void ExtractTracksProgressChanged( object o, EventArgs args ) {
			// new object[2] passes two nulls as sender and EventArgs to Owner.OperationProgress on
			// the UI thread. Invoke blocks the worker until it returns.
			this.Invoke( new EventHandler( Owner.OperationProgress ), new object[ 2 ] );
		} // void ExtractTracksProgressChanged( object o, EventArgs args ) {
		//========================
		void ExtractTracksDone( object o, EventArgs args ) {
			// The worker passes its success flag as the sender. On false the completion handler is
			// skipped, but the tab is still re-enabled below.
			bool done = (bool)o;
			if( done ) {
				this.Invoke( new EventHandler( Owner.OperationComplete ), new object[ 2 ] );
			}

			// Re-enabling happens on both outcomes, so a failed run does not leave the tab locked.
			this.Invoke( new ThreadStart( () => {
				m_TableLayoutPanel.Enabled = true;
			} ) );
		} // void ExtractTracksDone( object o, EventArgs args ) {
		//========================
		private void m_Button_ParamsShow_Click( object sender, EventArgs e ) {
			// Toggles the params list and writes the new state to settings, showing ▲ when shown
			// and ▼ when hidden. LoadAppSettings also calls it to apply the saved state.
			m_Label_Params.Visible = !m_Label_Params.Visible;
			AppSettings.Default._TabMultipleFile_Params_Visible = m_Label_Params.Visible;

			if( m_Label_Params.Visible ) {
				m_Button_ParamsShow.Text = m_Button_ParamsShow.Name + " ▲";
			} else {
				m_Button_ParamsShow.Text = m_Button_ParamsShow.Name + " ▼";
			}
		}//private void m_Button_ParamsShow_Click( object sender, EventArgs e ) {
		//========================
		void m_DataGridView_Files_CurrentCellDirtyStateChanged( object sender, EventArgs e ) {
			// The dirty check is needed because this event is also raised when the cell turns
			// clean again after the commit.
			if( m_DataGridView_Files.IsCurrentCellDirty ) {
                m_DataGridView_Files.CommitEdit( DataGridViewDataErrorContexts.Commit );
            }
		} // void m_DataGridView_Files_CurrentCellDirtyStateChanged( object sender, EventArgs e ) {
		//========================
		void DataGridView_CellContentClick( object sender, DataGridViewCellEventArgs e ) {
			( (DataGridView)sender ).EndEdit();
		} // void DataGridView_CellContentClick( object sender, DataGridViewCellEventArgs e ) {
		//========================
		private void m_DataGridView_Files_CellValueChanged( object sender, DataGridViewCellEventArgs e ) {
			// Find My ISO info
			Guid iso_uid = m_DataGridView_Files_Bind[ e.RowIndex ];
			// The row index is mapped to a Guid through the bind map, then the Guid to an ISOInfo
			// in the shared store. The map must already hold this row.
			ISOInfo iso = MultipleFiles.ISOFiles[ iso_uid ];

			// The stored flag is toggled rather than read from e.Value, so it stays in step with
			// the box only if each click raises one CellValueChanged. This is why the commit and
			// EndEdit handlers are attached.
			switch( e.ColumnIndex ) {
				case 0: // Active
					iso.Active = !iso.Active;
					break;
				case 2: // -2
					iso._2 = !iso._2;
					break;
				case 3: // -m
					iso._m = !iso._m;
					break;
				case 4: // -e
					iso._e = !iso._e;
					break;
				case 5: // -p
					iso._p = !iso._p;
					break;
				case 6: // -s
					iso._s = !iso._s;
					break;
				case 7: // -c
					iso._c = !iso._c;
					break;
				case 8: // -C
					iso._C = !iso._C;
					break;
				// Read-only columns 1 and 9, and any other index, leave the ISOInfo unchanged.
				default:
					break;
			} //switch( e.ColumnIndex ) {

			// Refresh only the edited row.
			m_DataGridView_Files.InvalidateRow( e.RowIndex );
		} // private void m_DataGridView_Files_CellValueChanged( object sender, DataGridViewCellEventArgs e ) {
		//========================
		void m_DataGridView_Files_SelectionChanged( object sender, EventArgs e ) {
			// Clean Tracks
			m_DataGridView_Tracks.Rows.Clear();

			// Add Button State
			if( m_DataGridView_Files.SelectedRows.Count > 0 ) {
				// Remove handles any number of selected rows, so one selected row is enough to
				// enable it.
				m_Button_DeleteISOFile.Enabled = true;
			} else {
				m_Button_DeleteISOFile.Enabled = false;
			}

			/// One File Selected
			if( m_DataGridView_Files.SelectedRows.Count != 1 ) {
				// With no file or several files selected, the tracks grid stays empty, since it
				// shows one file's tracks.
				return;
			}

			// Find My ISO info
			Guid iso_uid = m_DataGridView_Files_Bind[ m_DataGridView_Files.SelectedRows[0].Index ];
			// Rows.Add places each array's items into the tracks columns by position.
			List<object[]> TrackList = MultipleFiles.ISOFiles[ iso_uid ].GetTracklist();

			// Fill Tracks. Filling raises CellValueChanged for each cell, which is not a click on a
			// track, so the edit handler is detached meanwhile.
			m_DataGridView_Tracks.CellValueChanged -= m_DataGridView_Tracks_CellValueChanged;
			for( int i = 0; i < TrackList.Count; i++ ) {
				object[] row = TrackList[ i ];
				m_DataGridView_Tracks.Rows.Add( row );
			}
			m_DataGridView_Tracks.CellValueChanged += m_DataGridView_Tracks_CellValueChanged;
		} // void m_DataGridView_Files_SelectionChanged( object sender, EventArgs e ) {
		//========================
		private void m_DataGridView_Files_DragEnter( object sender, DragEventArgs e ) {
            // Any file drop is accepted here, and whether the path is a usable image is decided on
            // drop.
            if( e.Data.GetDataPresent( DataFormats.FileDrop ) ) {
                e.Effect = DragDropEffects.Move;
			}
		} // m_DataGridView_Files_DragEnter
		//========================
		private void m_DataGridView_Files_DragDrop( object sender, DragEventArgs e ) {
			// Only the first dropped path is tried and the rest are ignored. A false from
			// TryAddISO means the app or the file is missing; later failures are reported by
			// AddISODone.
			string[] filelist = (string[])e.Data.GetData( DataFormats.FileDrop );
            if( filelist.Length > 0 ) {
				if( !TryAddISO( filelist[ 0 ] ) ) {
					PathTo_ISO_Warning();
				}
			}
		} // private void m_DataGridView_Files_DragDrop( object sender, DragEventArgs e ) {
		//========================
		private void m_DataGridView_Files_CellValueNeeded( object sender, DataGridViewCellValueEventArgs e ) {
			// Find My ISO info
			Guid iso_uid = m_DataGridView_Files_Bind[ e.RowIndex ];
			// Raised for every shown cell, so the bind map must hold each row index below
			// RowCount.
			ISOInfo iso = MultipleFiles.ISOFiles[ iso_uid ];

			// Fill the table
			switch( e.ColumnIndex ) {
				case 0:
					e.Value = iso.Active;
					break;
				case 1:
					e.Value = iso.FilePathFull;
					break;
				case 2:
					e.Value = iso._2;
					break;
				case 3:
					e.Value = iso._m;
					break;
				case 4:
					e.Value = iso._e;
					break;
				case 5:
					e.Value = iso._p;
					break;
				case 6:
					e.Value = iso._s;
					break;
				case 7:
					e.Value = iso._c;
					break;
				case 8:
					e.Value = iso._C;
					break;
				case 9:
					// Column 9 shows the selected-track text. The track handler invalidates this
					// row after a change, so the text is read again here.
					e.Value = iso.SelectedTracksString;
					break;
				default:
					break;
			} //switch( e.ColumnIndex ) {
		} // private void m_DataGridView_Files_CellValueNeeded( object sender, DataGridViewCellValueEventArgs e ) {
		//========================
		private void m_DataGridView_Tracks_CurrentCellDirtyStateChanged( object sender, EventArgs e ) {
			if( m_DataGridView_Tracks.IsCurrentCellDirty ) {
                m_DataGridView_Tracks.CommitEdit( DataGridViewDataErrorContexts.Commit );
            }
		} // void m_DataGridView_Tracks_CurrentCellDirtyStateChanged( object sender, EventArgs e ) {
		//========================
		void m_DataGridView_Tracks_CellValueChanged( object sender, DataGridViewCellEventArgs e ) {
			// Uses the first selected file row. The tracks grid holds rows only when exactly one
			// file is selected, so this is the file whose tracks are listed.
			int iso_row_index		= m_DataGridView_Files.SelectedRows[ 0 ].Index;
			Guid iso_uid			= m_DataGridView_Files_Bind[ iso_row_index ];
			ISOInfo iso				= MultipleFiles.ISOFiles[ iso_uid ];

			// The number comes from column 1 whichever column changed. Only column 0 is editable,
			// so a check click is what reaches here.
			int track_index_bs_1	= (int)m_DataGridView_Tracks[ 1, e.RowIndex ].Value;
			iso.SelectTrack( track_index_bs_1 );

			// Refresh only the edited row.
			m_DataGridView_Files.InvalidateRow( iso_row_index );
		} // private void m_DataGridView_Tracks_CellValueChanged( object sender, DataGridViewCellEventArgs e ) {
		//========================
		private void m_Button_AddISOFile_Click( object sender, EventArgs e ) {
			// Each chosen file is checked and queued on its own, so several failing files give
			// several warning boxes.
			OpenFileDialog dlg	= new OpenFileDialog();
			dlg.Filter			= "ISO (*.iso)|*.iso|All Files (*.*)|*.*";
			dlg.Multiselect		= true;

			// The last image path from settings seeds the dialog only while that file still
			// exists.
			if( File.Exists( AppSettings.Default._TabMultipleFile_LastPathTo_ISO ) ) {
				dlg.FileName = AppSettings.Default._TabMultipleFile_LastPathTo_ISO;
			}

			if( dlg.ShowDialog() == DialogResult.OK ) {
				foreach( string filename in dlg.FileNames ) {
					if( File.Exists( filename ) ) {
						if( !TryAddISO( filename ) ) {
							PathTo_ISO_Warning();
						}
					} else {
						PathTo_ISO_Warning();
					}
				}
			}
			dlg.Dispose();
		}//private void m_Button_AddISOFile_Click( object sender, EventArgs e ) {
		//========================
		void PathTo_ISO_Warning() {
			MessageBox.Show(
				Owner,
				@"Incorrect specified path or *.iso file" + Environment.NewLine +
				@"Possible reasons:" + Environment.NewLine +
				@" - file not exists" + Environment.NewLine +
				@" - access denied" + Environment.NewLine +
				@" - incorrect sacd_extract app/path",
				@"",
				MessageBoxButtons.OK,
				MessageBoxIcon.Warning
			);
		} // void PathTo_ISO_Warning() {
		//========================
		private void m_Button_DeleteISOFile_Click( object sender, EventArgs e ) {
			// With nothing selected there is nothing to remove, so the map and rows are left as
			// they are.
			if( m_DataGridView_Files.SelectedRows.Count < 1 ) {
				return;
			}

			// The selected files are removed from the shared MultipleFiles store as well as from
			// the grid. The others are bound again, in their order, to the rows that remain.
			List<Guid> kept = new List<Guid>();
			// Walks every row by index, removing selected files from the store and keeping the
			// others in order. For rows A, B and C with B selected: B is removed, kept is A then
			// C, and the map becomes 0 to A and 1 to C.
			for( int i = 0; i < m_DataGridView_Files.RowCount; i++ ) {
				Guid iso_uid = m_DataGridView_Files_Bind[ i ];
				if( m_DataGridView_Files.Rows[ i ].Selected ) {
					MultipleFiles.RemoveISO( iso_uid );
				} else {
					kept.Add( iso_uid );
				}
			}

			// Selection is cleared before the map is rebuilt. With nothing selected,
			// SelectionChanged disables Remove, empties the tracks grid and returns before it
			// reads the map.
			m_DataGridView_Files.ClearSelection();
			m_DataGridView_Files_Bind.Clear();
			for( int i = 0; i < kept.Count; i++ ) {
				m_DataGridView_Files_Bind.Add( i, kept[ i ] );
			}
			// RowCount is set only after the map holds an entry for every remaining row, since
			// CellValueNeeded looks up each row.
			m_DataGridView_Files.RowCount = kept.Count;
		} // private void m_Button_DeleteISOFile_Click( object sender, EventArgs e ) {
		//========================
		private void m_Button_SelectTracks_Click( object sender, EventArgs e ) {
			// The arrow shows ► when the grid is shown and ◄ when hidden, and the new state is
			// written to settings.
			m_DataGridView_Tracks.Visible = !m_DataGridView_Tracks.Visible;
			AppSettings.Default._TabMultipleFile_Tracks_Visible = m_DataGridView_Tracks.Visible;

			if( !m_DataGridView_Tracks.Visible ) {
				m_Button_SelectTracks.Text = m_Button_SelectTracks.Name + " ◄";
			} else {
				m_Button_SelectTracks.Text = m_Button_SelectTracks.Name + " ►";
			}
		} // private void m_Button_SelectTracks_Click( object sender, EventArgs e ) {
		//========================
		private void m_TextBox_PathTo_Save_DragEnter( object sender, DragEventArgs e ) {
            if( e.Data.GetDataPresent( DataFormats.FileDrop ) ) {
                e.Effect = DragDropEffects.Move;
			}
		} // m_TextBox_PathTo_Save_DragEnter
		//========================
		private void m_TextBox_PathTo_Save_DragDrop( object sender, DragEventArgs e ) {
			// Only the first dropped path is used, and it must be a directory. It is saved to
			// settings at once, while a dropped file gives the save-path warning.
			string[] filelist = (string[])e.Data.GetData( DataFormats.FileDrop );
            if( filelist.Length > 0 ) {
                if( Directory.Exists( filelist[ 0 ] ) ) {
					m_TextBox_PathTo_Save.Text = filelist[ 0 ];
					AppSettings.Default._TabMultipleFile_PathTo_Save = filelist[ 0 ];
					AppSettings.Default.Save();
                } else {
					PathTo_Save_Warning();
				}
			}
		} // private void m_TextBox_PathTo_Save_DragDrop( object sender, DragEventArgs e ) {
		//========================
		private void m_Button_Find_Save_Click( object sender, EventArgs e ) {
			// The dialog starts at the box path if it exists, else at the saved path if that
			// exists, else at the MyComputer root.
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			dlg.RootFolder = Environment.SpecialFolder.MyComputer;
			dlg.ShowNewFolderButton = true;

			if( Directory.Exists( m_TextBox_PathTo_Save.Text ) ) {
				dlg.SelectedPath = m_TextBox_PathTo_Save.Text;
			} else if ( Directory.Exists( AppSettings.Default._TabMultipleFile_PathTo_Save ) ) {
				dlg.SelectedPath = AppSettings.Default._TabMultipleFile_PathTo_Save;
			}

			if( dlg.ShowDialog() == DialogResult.OK ) {
                // The chosen folder is checked again before it is used. On success it is saved to
                // settings at once, as a dropped folder is.
                if( Directory.Exists( dlg.SelectedPath ) ) {
					m_TextBox_PathTo_Save.Text = dlg.SelectedPath;

					AppSettings.Default._TabMultipleFile_PathTo_Save = dlg.SelectedPath;
					AppSettings.Default.Save();
                } else {
					PathTo_Save_Warning();
				}
			}
			dlg.Dispose();
		} // private void m_Button_Find_Save_Click( object sender, EventArgs e ) {
		//========================
		void PathTo_Save_Warning() {
			MessageBox.Show(
				Owner,
				@"Incorrect specified save path" + Environment.NewLine +
				@"Possible reasons:" + Environment.NewLine +
				@" - directory not exists" + Environment.NewLine +
				@" - access denied",
				@"",
				MessageBoxButtons.OK,
				MessageBoxIcon.Warning
			);
		} // void PathTo_Save_Warning() {
		//========================
		bool TryAddISO( string in_FilePath ) {
			// Returns true as soon as the work is queued. Whether the image could be read is known
			// only later in AddISODone, which warns on failure.
			if( !Owner.IsAppExists() ) {
				return false;
			}

			if( !File.Exists( in_FilePath ) ) {
				return false;
			}

			// Slots 2 and 3 start as not done and no ISOInfo, and MultipleFiles.AddISO fills them
			// in this same array.
			object[] args = { Owner.GetAppCommandOrPath(), in_FilePath, false/*done*/, null/*ISOInfo*/ };

            // Each call gets its own array and pool work item, so several files can be in progress
            // at once.
            ThreadPool.QueueUserWorkItem( new WaitCallback( AddISO ), args );

			return true;
		} // bool TryAddISO( string in_FilePath ) {
		//========================
		void AddISO( object in_Args ) {
			// Get Result
			object[] Args	= (object[])in_Args;

			// MultipleFiles.AddISO receives the same array and its results are read back from it.
			// Slot 2 holds the success flag and slot 3 holds the new ISOInfo. Each image has a
			// worker of its own, and their adds must not overlap: each writes the settings file
			// and the shared store.
			lock( MultipleFiles.ISOFiles ) {
				MultipleFiles.AddISO( Args );
			}
			// Read after the lock is released. The array belongs to this call alone, so no other
			// worker writes it.
			bool done		= (bool)Args[ 2 ];
			ISOInfo iso		= (ISOInfo)Args[ 3 ];

			// Return done
			this.Invoke( new ParameterizedThreadStart( AddISODone ), new object[] { new object[] { done, iso } } );
		} // void AddISO( object in_Args ) {
		//========================
		void AddISODone( object in_Args ) {
			// Get Result
			object[] Args = (object[])in_Args;
			// Runs on the UI thread through Invoke. The outer array built in AddISO was Invoke's
			// argument list, so in_Args is the inner pair of success flag and ISOInfo.
			bool done = (bool)Args[ 0 ];
			if( !done ) {
				PathTo_ISO_Warning();
				return;
			}

			// The new row's index equals the current RowCount, so the map entry is added under
			// that index before RowCount grows. For example, with rows 0 and 1 the entry is added
			// as 2 and RowCount becomes 3.
			ISOInfo iso = (ISOInfo)Args[ 1 ];

			// Bind Unique id with DataGridView Row
			m_DataGridView_Files_Bind.Add( m_DataGridView_Files.RowCount, iso.Uniqueidentifier );

			// Add the new row to the DataGridView
			m_DataGridView_Files.RowCount++;
			// This will cause the CellValueNeeded to fire.
		} // void AddISODone( object in_Args ) {
	}//public class TabMultipleFiles : FuncTab {
};//namespace sacd_extract_GUI {
