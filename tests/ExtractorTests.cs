/*
 * Drives Backend.MultipleFiles and Core directly, with no window, against the sacd_extract.exe
 * placed beside the test assembly. Each test writes text images to the temp folder and adds them
 * through AddISO's object-array calls. It then checks what the extractor writes into a fresh
 * folder and what the progress and completion handlers receive. The constructor first empties the
 * ISO list, which is reached through the type and so outlives each test object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace sacd_extract_GUI.Tests {

	/// <summary>Adding, running and stopping, through Core and Backend.MultipleFiles with the stand-in extractor.</summary>
	public class ExtractorTests {
		//========================
		public static readonly string StandIn = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "sacd_extract.exe" );
		/// <summary>
		/// Holds a two-channel area of three titles and a six-channel area of two, so each image
		/// gives the extractor both a stereo and a multichannel choice.
		/// </summary>
		public const string TwoAreas = "2: Intro | Theme | Coda\n6: Prelude | Fugue\n";
		//========================
		public static string Image( string in_Text ) {
			// A new GUID name on each call keeps images apart between tests, and the extractor
			// names its outputs after this file name without its extension.
			string path = Path.Combine( Path.GetTempPath(), Guid.NewGuid() + ".iso" );
			File.WriteAllText( path, in_Text );
			return path;
		}
		//========================
		public static string Folder() {
			return Directory.CreateDirectory( Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() ) ).FullName;
		}
		//========================
		static Core.ISOInfo Add( string in_Image ) {
			// The slots are app path, image, success flag and result. AddISO reports through slots
			// 2 and 3, and the helper returns null when slot 2 stays false.
			object[] args = { StandIn, in_Image, false, null };
			Backend.MultipleFiles.AddISO( args );
			return (bool)args[ 2 ] ? (Core.ISOInfo)args[ 3 ] : null;
		}
		//========================
		public static void RemoveAllISO() {
			// ToList copies the keys first, because removing entries while enumerating the live
			// key collection would throw.
			foreach( Guid id in Backend.MultipleFiles.ISOFiles.Keys.ToList() ) {
				Backend.MultipleFiles.RemoveISO( id );
			}
		}
		//========================
		public ExtractorTests() {
			RemoveAllISO();
		}
		//========================
		[Fact]
		public void AddingReadsTheAreasAndTitles() {
			Core.ISOInfo iso = Add( Image( TwoAreas ) );

			Assert.Same( iso, Backend.MultipleFiles.ISOFiles[ iso.Uniqueidentifier ] );
			Assert.Equal( new[] { "Intro", "Theme", "Coda" }, iso.Areas_2ch.Single().Tracks );
			Assert.Equal( new[] { "Prelude", "Fugue" }, iso.Areas_mch.Single().Tracks );
			Assert.Equal( 3, iso.TotalTracks );
			Assert.Equal( "All", iso.SelectedTracksString );

			// A line without a leading number and colon yields no area, so the add fails and the
			// list keeps only the first image.
			Assert.Null( Add( Image( "no area here\n" ) ) );
			Assert.Single( Backend.MultipleFiles.ISOFiles );
		}
		//========================
		[Fact]
		public void RunningExtractsTheActiveImagesSelectedTracks() {
			Add( Image( TwoAreas ) ).Active = false;
			Core.ISOInfo iso = Add( Image( TwoAreas ) );
			iso._s = true;
			// This toggles track 2 off and leaves tracks 1 and 3. With _s the files get the .dsf
			// extension, and the inactive first image writes nothing.
			iso.SelectTrack( 2 );
			string save = Folder();
			List<string> calls = new List<string>();

			Backend.MultipleFiles.ExtractTracks( new object[] { StandIn, save,
				new EventHandler( ( o, e ) => calls.Add( "progress" ) ),
				new EventHandler( ( o, e ) => calls.Add( "done " + o ) ) } );

			Assert.Equal( new[] { "01 - Intro.dsf", "03 - Coda.dsf" }, Directory.GetFiles( save ).Select( Path.GetFileName ).OrderBy( n => n ) );
			Assert.Contains( "progress", calls );
			Assert.Equal( "done True", calls.Last() );
		}
		//========================
		[Fact]
		public void ProgressCountsOnlyTheActiveImages() {
			Core.ISOInfo removed = Add( Image( TwoAreas ) );
			removed.Active = false;
			Backend.MultipleFiles.RemoveISO( removed.Uniqueidentifier );
			Add( Image( TwoAreas ) );
			Add( Image( TwoAreas ) );
			int steps = 0;

			Backend.MultipleFiles.ExtractTracks( new object[] { StandIn, Folder(),
				new EventHandler( ( o, e ) => steps++ ), new EventHandler( ( o, e ) => { } ) } );

			// Each image prints totals 0 to 100; the two together make one bar of 100 steps.
			Assert.InRange( steps, 90, 101 );
		}
		//========================
		[Fact]
		public void StopEndsTheExtractorAndReportsFalse() {
			Add( Image( TwoAreas ) );
			string save = Folder();
			ManualResetEvent started = new ManualResetEvent( false );
			object completed = null;
			// ExtractTracks has the ParameterizedThreadStart shape, so the same object array
			// starts it on its own thread while this thread calls Stop.
			Thread run = new Thread( Backend.MultipleFiles.ExtractTracks );
			run.Start( new object[] { StandIn, save,
				new EventHandler( ( o, e ) => started.Set() ),
				new EventHandler( ( o, e ) => completed = o ) } );
			// The first progress call shows the extractor is running before Stop is sent. The
			// extractor writes a track only once its progress has passed it, which the
			// empty-folder check below relies on.
			Assert.True( started.WaitOne( 10000 ) );
			Core.Stop();
			Assert.True( run.Join( 10000 ) );

			Assert.Equal( false, completed );
			Assert.Empty( Directory.GetFiles( save ) );
			// After the run, stop_flag must be clear again so that a later run is not ended at
			// once.
			Assert.False( Core.stop_flag );
		}
	}
}
