// A stand-in for sacd_extract, the outside command-line extractor of SACD disc images, which is
// not to be had here. It lets the GUI's own code run: in place of a disc image it reads a plain
// text image, in which each non-empty line is one area, "<channels>: <title> | <title> | ...".
// -P lists the areas as sacd_extract prints them. Any other run is an extraction into the working
// directory: a file a track (.dsf for -s, .dff otherwise), or one .dff for the whole area with -e,
// and a .cue with -C or -e. A file holds the track's title: no audio is decoded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

static class Program {
	//========================
	static int Main( string[] args ) {
		string image = null;
		string tracks = null;
		List<string> flags = new List<string>();
		for( int i = 0; i < args.Length; i++ ) {
			if( args[ i ].StartsWith( "-i" ) ) {
				image = args[ i ].Substring( 2 );
			} else if( args[ i ] == "-t" && i + 1 < args.Length ) {
				tracks = args[ ++i ];
			} else {
				flags.Add( args[ i ] );
			}
		}

		if( image == null || !File.Exists( image ) ) {
			Console.Error.WriteLine( "cannot open image: " + image );
			return 1;
		}

		// One area a line: its channel count, then its titles
		List<KeyValuePair<int, string[]>> areas = new List<KeyValuePair<int, string[]>>();
		foreach( string line in File.ReadAllLines( image ) ) {
			int colon = line.IndexOf( ':' );
			int channels;
			if( colon > 0 && int.TryParse( line.Substring( 0, colon ), out channels ) ) {
				string[] titles = line.Substring( colon + 1 ).Split( '|' ).Select( t => t.Trim() ).ToArray();
				areas.Add( new KeyValuePair<int, string[]>( channels, titles ) );
			}
		}

		if( flags.Contains( "-P" ) ) {
			foreach( KeyValuePair<int, string[]> area in areas ) {
				Console.WriteLine( "\tTrack Count: " + area.Value.Length );
				Console.WriteLine( "\tSpeaker config: " + area.Key + " Channel" );
				for( int i = 0; i < area.Value.Length; i++ ) {
					Console.WriteLine( "\t\tTitle[" + i + "]: " + area.Value[ i ] );
				}
			}
			return 0;
		}

		bool multichannel = ( flags.Contains( "-m" ) && areas.Any( a => a.Key > 2 ) ) || !areas.Any( a => a.Key <= 2 );
		string[] area_titles = areas.Where( a => multichannel ? a.Key > 2 : a.Key <= 2 ).Select( a => a.Value ).FirstOrDefault();
		if( area_titles == null ) {
			Console.Error.WriteLine( "no area to extract" );
			return 1;
		}

		// 1-based track numbers: those of -t, else all of the area
		List<int> selected = tracks == null
			? Enumerable.Range( 1, area_titles.Length ).ToList()
			: tracks.Split( ',' ).Select( int.Parse ).Where( n => n >= 1 && n <= area_titles.Length ).ToList();
		bool edit_master = flags.Contains( "-e" );
		string extension = flags.Contains( "-s" ) && !edit_master ? ".dsf" : ".dff";
		string album = Path.GetFileNameWithoutExtension( image );
		string cue = string.Empty;

		// Total runs from 0 to 100 over about two seconds; each track's file is written once the
		// progress has passed it.
		int written = 0;
		for( int total = 0; total <= 100; total++ ) {
			int current = Math.Min( total * selected.Count / 100, selected.Count - 1 );
			for( ; written < current; written++ ) {
				cue += WriteTrack( selected[ written ], area_titles, album, extension, edit_master );
			}
			Console.Write( "\rCompleted: {0}% (track {1} of {2}), Total: {3}% (image {4})",
				Math.Min( 100, total * selected.Count - current * 100 ), current + 1, selected.Count, total, album );
			Console.Out.Flush();
			Thread.Sleep( 20 );
		}
		for( ; written < selected.Count; written++ ) {
			cue += WriteTrack( selected[ written ], area_titles, album, extension, edit_master );
		}
		Console.WriteLine();

		if( edit_master ) {
			File.WriteAllText( album + ".dff", string.Join( Environment.NewLine, selected.Select( n => area_titles[ n - 1 ] ) ) );
			cue = "FILE \"" + album + ".dff\" WAVE" + Environment.NewLine + cue;
		}
		if( edit_master || flags.Contains( "-C" ) ) {
			File.WriteAllText( album + ".cue", "TITLE \"" + album + "\"" + Environment.NewLine + cue );
		}
		return 0;
	} // static int Main( string[] args ) {
	//========================
	/// <summary>Writes one track's file, unless the whole area goes into one edit master, and returns its cue entry.</summary>
	static string WriteTrack( int in_Number, string[] in_Titles, string in_Album, string in_Extension, bool in_EditMaster ) {
		string title = in_Titles[ in_Number - 1 ];
		string cue = string.Empty;
		if( !in_EditMaster ) {
			string name = string.Format( "{0:00} - {1}{2}", in_Number, title, in_Extension );
			name = string.Concat( name.Select( c => Path.GetInvalidFileNameChars().Contains( c ) ? '_' : c ) );
			File.WriteAllText( name, title );
			cue = "FILE \"" + name + "\" WAVE" + Environment.NewLine;
		}
		return cue + string.Format( "  TRACK {0:00} AUDIO{1}    TITLE \"{2}\"{1}    INDEX 01 00:00:00{1}", in_Number, Environment.NewLine, title );
	} // static string WriteTrack( ...
}//static class Program {
