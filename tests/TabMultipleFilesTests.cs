/*
 * Runs the Multiple Files tab inside a shown FormMain and acts on it as a user would, without a
 * real mouse or drop. The constructor clears the shared ISO list and points the app path box at
 * the sacd_extract.exe beside the tests. It also fetches the tab's grids, remove button and save
 * box by their private field names. Drop raises the files grid's protected OnDragDrop by
 * reflection, and the add work finishes while Pump runs the message loop. Each test pumps until
 * its condition holds or twenty seconds pass, and its asserts then show any timeout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace sacd_extract_GUI.Tests {

	/// <summary>The Multiple Files tab in the real main window, under Xvfb, with the stand-in extractor.</summary>
	public class TabMultipleFilesTests : IDisposable {
		//========================
		FormMain		m_Form;
		DataGridView	m_Files;
		DataGridView	m_Tracks;
		Button			m_Remove;
		TextBox			m_Save;
		//========================
		public TabMultipleFilesTests() {
			ExtractorTests.RemoveAllISO();
			m_Form = new FormMain();
			m_Form.Show();
			// Setting Text raises the form's TextChanged, which also writes this path into the
			// shared in-memory settings.
			FormMainTests.Field<TextBox>( m_Form, "m_TextBox_PathTo_sacd_extract_app" ).Text = ExtractorTests.StandIn;
			TabMultipleFiles tab = (TabMultipleFiles)FormMainTests.Field<TabControl>( m_Form, "m_TabControl" ).TabPages[ 0 ];
			m_Files = FormMainTests.Field<DataGridView>( tab, "m_DataGridView_Files" );
			m_Tracks = FormMainTests.Field<DataGridView>( tab, "m_DataGridView_Tracks" );
			m_Remove = FormMainTests.Field<Button>( tab, "m_Button_DeleteISOFile" );
			m_Save = FormMainTests.Field<TextBox>( tab, "m_TextBox_PathTo_Save" );
		}
		//========================
		public void Dispose() {
			m_Form.Dispose();
		}
		//========================
		static void Call( Control in_Control, string in_Method, object in_Args ) {
			// Finds the protected method on Control and invokes it with its one argument, so the
			// grid's own handlers run as they would for real input.
			typeof( Control ).GetMethod( in_Method, BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( in_Control, new[] { in_Args } );
		}
		//========================
		/// <summary>Drops an image on the files grid, as a user adds one; its worker adds it while Pump runs the message loop.</summary>
		void Drop( string in_Image ) {
			Call( m_Files, "OnDragDrop", new DragEventArgs( new DataObject( DataFormats.FileDrop, new[] { in_Image } ), 0, 0, 0, DragDropEffects.All, DragDropEffects.Move ) );
		}
		//========================
		static void Pump( Func<bool> in_Until ) {
			DateTime end = DateTime.Now.AddSeconds( 20 );
			while( !in_Until() && DateTime.Now < end ) {
				Application.DoEvents();
				Thread.Sleep( 10 );
			}
			// One more pass handles any messages posted during the step that met the condition.
			Application.DoEvents();
		}
		//========================
		[Fact]
		public void AddingAnImageShowsItsTracksAllSelected() {
			Drop( ExtractorTests.Image( ExtractorTests.TwoAreas ) );
			Pump( () => m_Tracks.RowCount == 3 );

			Assert.Equal( new object[] { "Intro", "Theme", "Coda" }, m_Tracks.Rows.Cast<DataGridViewRow>().Select( row => row.Cells[ 2 ].Value ) );
			Assert.All( m_Tracks.Rows.Cast<DataGridViewRow>(), row => Assert.Equal( true, row.Cells[ 0 ].Value ) );
			Assert.Equal( "All", Backend.MultipleFiles.ISOFiles.Values.Single().SelectedTracksString );
		}
		//========================
		[Fact]
		public void RemovingTheMiddleImageLeavesTheOthersInTheirRows() {
			string[] images = { ExtractorTests.Image( ExtractorTests.TwoAreas ), ExtractorTests.Image( ExtractorTests.TwoAreas ), ExtractorTests.Image( ExtractorTests.TwoAreas ) };
			foreach( string image in images ) {
				Drop( image );
			}
			Pump( () => m_Files.RowCount == 3 );
			// Column 1 shows each image's path, and the rows are compared as sorted sets because
			// the adds can finish in any order.
			List<object> shown = Enumerable.Range( 0, 3 ).Select( i => m_Files[ 1, i ].Value ).ToList();
			Assert.Equal( images.OrderBy( p => p ), shown.OrderBy( p => p ) );

			m_Files.ClearSelection();
			m_Files.Rows[ 1 ].Selected = true;
			m_Remove.PerformClick();
			Application.DoEvents();

			// The rows on either side of the removed one keep their order, and the backing list
			// loses only that image.
			Assert.Equal( new[] { shown[ 0 ], shown[ 2 ] }, Enumerable.Range( 0, m_Files.RowCount ).Select( i => m_Files[ 1, i ].Value ) );
			Assert.Equal( new[] { shown[ 0 ], shown[ 2 ] }.OrderBy( p => p ), Backend.MultipleFiles.ISOFiles.Values.Select( iso => (object)iso.FilePathFull ).OrderBy( p => p ) );
		}
		//========================
		[Fact]
		public void ClickingATrackChangesTheSelectionAndItsRow() {
			Drop( ExtractorTests.Image( ExtractorTests.TwoAreas ) );
			Pump( () => m_Tracks.RowCount == 3 );
			List<Point> painted = new List<Point>();
			// Recording CellValueNeeded calls on the files grid shows which of its cells are read
			// again after a track click.
			m_Files.CellValueNeeded += ( o, e ) => painted.Add( new Point( e.ColumnIndex, e.RowIndex ) );

			Rectangle box = m_Tracks.GetCellDisplayRectangle( 0, 1, false );
			// This clicks the middle of the check cell in row 1, the second track, which turns
			// track 2 off and leaves "1,3".
			MouseEventArgs click = new MouseEventArgs( MouseButtons.Left, 1, box.X + box.Width / 2, box.Y + box.Height / 2, 0 );
			Call( m_Tracks, "OnMouseDown", click );
			Call( m_Tracks, "OnMouseClick", click );
			Call( m_Tracks, "OnMouseUp", click );
			// Waits until cell 9 of the first file row is asked for again, which shows that the
			// files grid redraws that row after the click.
			Pump( () => painted.Contains( new Point( 9, 0 ) ) );
			Assert.Equal( "1,3", Backend.MultipleFiles.ISOFiles.Values.Single().SelectedTracksString );
			Assert.Contains( new Point( 9, 0 ), painted );

			// A click on a title then ends any edit still open, which must not apply the click again.
			Rectangle title = m_Tracks.GetCellDisplayRectangle( 2, 0, false );
			Call( m_Tracks, "OnMouseDown", new MouseEventArgs( MouseButtons.Left, 1, title.X + 2, title.Y + 2, 0 ) );
			Application.DoEvents();
			Assert.Equal( "1,3", Backend.MultipleFiles.ISOFiles.Values.Single().SelectedTracksString );
		}
		//========================
		[Fact]
		public void RunAfterAStopWhileIdleExtractsAndFillsTheBar() {
			Drop( ExtractorTests.Image( ExtractorTests.TwoAreas ) );
			Pump( () => m_Files.RowCount == 1 );
			m_Save.Text = ExtractorTests.Folder();
			ProgressBar bar = FormMainTests.Field<ProgressBar>( m_Form, "m_ProgressBar" );

			// The Stop press sets the stop flag while nothing runs, so the following Run must
			// clear it for any files to appear.
			FormMainTests.Field<Button>( m_Form, "m_Button_Stop" ).PerformClick();
			FormMainTests.Field<Button>( m_Form, "m_Button_Run" ).PerformClick();
			// The tab is disabled while it runs.
			Pump( () => m_Remove.Enabled );

			// The image's stereo area has three tracks, all selected by default, and each becomes
			// one file.
			Assert.Equal( 3, Directory.GetFiles( m_Save.Text ).Length );
			// OperationComplete sets the bar to its maximum, whatever steps came before it.
			Assert.Equal( bar.Maximum, bar.Value );
		}
	}
}
