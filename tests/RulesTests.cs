/*
 * Builds Core.ISOInfo objects straight from AreaInfo lists, with no extractor run. It pins down
 * the exclusive option setters, track toggling and its text, the rows GetTracklist returns, and
 * the header check used for the app path.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace sacd_extract_GUI.Tests {

	/// <summary>The rules that adding and running rest on: ISOInfo's options and tracks, and the executable check.</summary>
	public class RulesTests {
		//========================
		static AreaInfo Area( int in_SpeakerConfig, params string[] in_Titles ) {
			// The constructor takes the track count and the speaker configuration, and the titles
			// are set afterwards.
			AreaInfo area = new AreaInfo( in_Titles.Length, in_SpeakerConfig );
			area.Tracks = in_Titles.ToList();
			return area;
		}
		//========================
		static Core.ISOInfo Iso( params AreaInfo[] in_Areas ) {
			return new Core.ISOInfo( "x.iso", in_Areas.ToList() );
		}
		//========================
		[Fact]
		public void AreaChoiceIsExclusiveAndFallsBackWhenTheImageLacksIt() {
			Core.ISOInfo both = Iso( Area( 2, "a" ), Area( 6, "A" ) );
			List<string> events = new List<string>();
			both._2_Changed += ( o, e ) => events.Add( "2" );
			both._m_Changed += ( o, e ) => events.Add( "m" );
			// Turning on _m clears _2 first, so _2_Changed fires before _m_Changed.
			both._m = true;
			Assert.True( both._m );
			Assert.False( both._2 );
			Assert.Equal( new[] { "2", "m" }, events );

			Core.ISOInfo stereo = Iso( Area( 2, "a" ) );
			// With no multichannel area the request is refused and the stereo choice stays on.
			stereo._m = true;
			Assert.False( stereo._m );
			Assert.True( stereo._2 );

			Core.ISOInfo multi = Iso( Area( 6, "A" ) );
			multi._2 = false;
			// An image without a stereo area cannot take _2 back once it is off.
			multi._2 = true;
			Assert.False( multi._2 );
		}
		//========================
		[Fact]
		public void OutputFormatsAreOneOfGroup() {
			Core.ISOInfo iso = Iso( Area( 2, "a" ) );
			Assert.True( iso._p );
			// _e, _p and _s replace one another, and turning the current one off leaves none on.
			// Setting _c and _C turns none of them back on.
			iso._e = true;
			Assert.False( iso._p );
			iso._s = true;
			Assert.False( iso._e );
			iso._s = false;
			Assert.False( iso._e || iso._p || iso._s );
			iso._c = true;
			iso._C = true;
			Assert.False( iso._e || iso._p || iso._s );
		}
		//========================
		[Fact]
		public void SelectTrackTogglesAndNamesTheSelection() {
			Core.ISOInfo iso = Iso( Area( 2, "a", "b", "c" ) );
			// Toggling the same track a second time restores "All", while deselecting every track
			// gives an empty string rather than "All".
			iso.SelectTrack( 2 );
			Assert.Equal( "1,3", iso.SelectedTracksString );
			iso.SelectTrack( 2 );
			Assert.Equal( "All", iso.SelectedTracksString );
			iso.SelectTrack( 1 );
			iso.SelectTrack( 2 );
			iso.SelectTrack( 3 );
			Assert.Equal( "", iso.SelectedTracksString );
		}
		//========================
		[Fact]
		public void TracklistShowsTheChosenArea() {
			Core.ISOInfo iso = Iso( Area( 2, "a", "b" ), Area( 6, "A", "B", "C" ) );
			iso.SelectTrack( 2 );
			// Each row holds the selected flag, the 1-based track number and the title.
			Assert.Equal( new object[] { true, 1, "a" }, iso.GetTracklist()[ 0 ] );
			Assert.Equal( new object[] { false, 2, "b" }, iso.GetTracklist()[ 1 ] );
			iso._m = true;
			Assert.Equal( new[] { "A", "B", "C" }, iso.GetTracklist().Select( row => row[ 2 ] ) );
			// With only a six-channel area, the tracklist shows that area without _m being set.
			Assert.Equal( new[] { "A" }, Iso( Area( 6, "A" ) ).GetTracklist().Select( row => row[ 2 ] ) );
		}
		//========================
		[Fact]
		public void CheckFileMIMETypeComparesTheHeader() {
			string path = Path.GetTempFileName();
			File.WriteAllBytes( path, new byte[] { 0x4D, 0x5A, 0x90, 0x00 } );
			// The four bytes written match the executable header, while the text file and the
			// one-byte file do not.
			Assert.True( Core.CheckFileMIMEType( path, Core.MIMEType.EXE_DLL ) );
			File.WriteAllText( path, "MY text" );
			Assert.False( Core.CheckFileMIMEType( path, Core.MIMEType.EXE_DLL ) );
			File.WriteAllBytes( path, new byte[] { 0x4D } );
			Assert.False( Core.CheckFileMIMEType( path, Core.MIMEType.EXE_DLL ) );
		}
	}
}
