/*
 * Runs an external extraction program, either to list the areas, track counts and titles of a disc
 * image or to extract tracks while reporting progress. Core keeps the running extraction process
 * in a static field guarded by a lock, so ExtractTracks (run with its arguments packed into one
 * object array) and Stop, called from elsewhere, can hand it between them. ISOInfo describes one
 * image: GetAreas parses the program's listing into AreaInfo objects, and the constructor sorts
 * them into stereo and multichannel lists and selects every track. Its option setters raise change
 * events with the image's Uniqueidentifier as sender and keep mutually exclusive options in step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

namespace sacd_extract_GUI
{
    public static class Core
    {
        #region Variables
        /// <summary>
        /// The process started by ExtractTracks, or null. It is read and written only under
        /// sacd_extract_lock, and Stop setting it to null is how ExtractTracks learns that the run
        /// was stopped.
        /// </summary>
        public static Process sacd_extract;
        public static Object sacd_extract_lock = new Object();
        /// <summary>
        /// Lets a Stop that arrives before ExtractTracks has published its process still take
        /// effect, because ExtractTracks checks this flag right after publishing.
        /// </summary>
        public static bool stop_flag = false;

        static public class MIMEType
        {
            /// <summary>
            /// Header bytes meant to be passed as in_MIMEHeader to CheckFileMIMEType.
            /// </summary>
            public static byte[] EXE_DLL = new byte[] { 0x4D, 0x5A };
        }
        #endregion

        #region Functions
        /// <summary>
        /// Returns true when the file begins with the given bytes. A file shorter than the header
        /// returns false without being opened. Otherwise the first characters are read through a
        /// StreamReader and compared, one by one, with the header bytes as numbers.
        /// </summary>
        public static bool CheckFileMIMEType(string in_Path, byte[] in_MIMEHeader)
        {
            FileInfo f = new FileInfo(in_Path);
            
            if (f.Length < in_MIMEHeader.Length)
            {
                return false;
            }

            // Each decoded char is compared with a byte value, so a position matches only when the
            // char's code equals that byte.
            char[] fmime = new char[in_MIMEHeader.Length];
            StreamReader fr = new StreamReader(in_Path);
            fr.Read(fmime, 0, fmime.Length);
            fr.Close();

            for (int i = 0; i < in_MIMEHeader.Length; i++)
            {
                if (fmime[i] != in_MIMEHeader[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Marks a stop, then, under the lock, kills the current process if there is one and clears
        /// the field. Exceptions from Kill are swallowed, so the field is cleared even if the kill
        /// fails.
        /// </summary>
        public static void Stop()
        {
            // Set before taking the lock, so an ExtractTracks that has not yet published its
            // process still sees the stop afterwards.
            stop_flag = true;

            lock (sacd_extract_lock)
            {
                if (sacd_extract != null)
                {
                    try
                    {
                        sacd_extract.Kill();
                    }
                    catch
                    {
                    }

                    sacd_extract = null;
                }
            }
        }

        /// <summary>
        /// Thread entry whose argument is an object array: [0] program path, [1] arguments, [2]
        /// working directory, [3] progress callback, [4] completion callback. The completion
        /// callback's sender is a bool: false when Stop cleared the process during the run, true
        /// otherwise.
        /// </summary>
        public static void ExtractTracks(Object in_Args)
        {
            Object[] in_TaskArgs = (Object[])in_Args;
            string in_sacd_applicationName = (string)in_TaskArgs[0];
            string in_sacd_arguments = (string)in_TaskArgs[1];
            string WorkingDirectory = (string)in_TaskArgs[2];
            EventHandler in_UpdateWorkingLabelWithTrackLabel = (EventHandler)in_TaskArgs[3];
            EventHandler in_ExtractionThreadCompleted = (EventHandler)in_TaskArgs[4];

            ProcessStartInfo StartInfo = new ProcessStartInfo(in_sacd_applicationName, in_sacd_arguments);
            StartInfo.WorkingDirectory = WorkingDirectory;

            Process LocalProcessObject = new Process();
            LocalProcessObject.StartInfo = StartInfo;
            // Standard output is redirected so progress lines can be read below; redirection needs
            // UseShellExecute to be false.
            LocalProcessObject.StartInfo.RedirectStandardOutput = true;
            LocalProcessObject.StartInfo.UseShellExecute = false;
            LocalProcessObject.StartInfo.CreateNoWindow = true;
            LocalProcessObject.Start();

            lock (sacd_extract_lock)
            {
                // Published under the lock so Stop sees either null or this fully started process.
                sacd_extract = LocalProcessObject;
            }
            // A Stop that came before the process was published found nothing to kill, so it is
            // carried out now.
            if (stop_flag)
            {
                Stop();
            }

            string ln;
            string lastValue = string.Empty;
            // The loop ends when the output stream closes, which happens when the process exits or
            // is killed.
            while ((ln = LocalProcessObject.StandardOutput.ReadLine()) != null)
            {
                // Only lines containing the marker count as progress. The 12 characters taken are
                // the 9-character marker plus the three that follow, so repeated lines with the
                // same value raise the callback only once. For example, three identical lines
                // followed by a different one give two calls.
                int markerIndex = ln.IndexOf(", Total: ", 0);
                if (markerIndex > -1)
                {
                    string newValue = ln.Substring(markerIndex, 12);
                    if (!newValue.Equals(lastValue))
                    {
                        // The callback receives no data; it only signals that the value after the
                        // marker changed.
                        in_UpdateWorkingLabelWithTrackLabel(null, null);

                        lastValue = newValue;
                    }
                }
            }

            LocalProcessObject.WaitForExit();
            LocalProcessObject.Close();

            // A null field here means Stop ran during the extraction, so completion is reported
            // with false. Otherwise the field is cleared here and completion is reported with
            // true.
            lock (sacd_extract_lock)
            {
                if (sacd_extract == null)
                {
                    in_ExtractionThreadCompleted(false, null);
                    return;
                }
                else
                {
                    sacd_extract = null;
                }
            }

            in_ExtractionThreadCompleted(true, null);
        }
        #endregion

        #region Classes
        public class ISOInfo
        {
            #region Properties

            /// <summary>
            /// Used as the sender of the change events raised below, so handlers can tell which
            /// image changed.
            /// </summary>
            public Guid Uniqueidentifier;

            private bool _Active = false;
            /// <summary>
            /// The setter raises ActiveChanged only when the value actually changes; FilePathFull
            /// follows the same pattern.
            /// </summary>
            public bool Active
            {
                get { return _Active; }
                set
                {
                    if (_Active == value)
                        return;

                    _Active = value;
                    ActiveChanged(Uniqueidentifier, null);
                }
            }
            public event EventHandler ActiveChanged = delegate { };

            private string _FilePathFull = string.Empty;
            public string FilePathFull
            {
                get { return _FilePathFull; }
                set
                {
                    if (_FilePathFull == value)
                        return;

                    _FilePathFull = value;
                    FilePathFullChanged(Uniqueidentifier, null);
                }
            }
            public event EventHandler FilePathFullChanged = delegate { };

            /// <summary>
            /// The largest track count among the areas given to the constructor; it sizes the
            /// initial selection and decides when the selection string becomes "All".
            /// </summary>
            public int TotalTracks = 0;

            /// <summary>
            /// An area with speaker config 1 or 2 goes to the stereo list, above 2 to the
            /// multichannel list, and 0 or below to neither.
            /// </summary>
            public List<AreaInfo> Areas_2ch = new List<AreaInfo>();
            public List<AreaInfo> Areas_mch = new List<AreaInfo>();

            /// <summary>
            /// Keys are 1-based track numbers and the values are unused; only the presence of a key
            /// marks a track as selected.
            /// </summary>
            private Dictionary<int, object> m_SelectedTracks = new Dictionary<int, object>();
            public Dictionary<int, object> SelectedTracks
            {
                get { return m_SelectedTracks; }
            }
            /// <summary>
            /// The selected track numbers joined by commas in enumeration order, or "All" when
            /// every track is selected. It is set by the constructor and by SelectTrack.
            /// </summary>
            private string m_SelectedTracksString;
            public string SelectedTracksString
            {
                get { return m_SelectedTracksString; }
            }
            public event EventHandler SelectedTracksChanged = delegate { };

            /// <summary>
            /// Record whether the constructor found stereo or multichannel areas; they decide
            /// whether _2 and _m can be turned on.
            /// </summary>
            private bool _2ch = false;
            private bool _mch = false;

            private bool __2 = false;
            /// <summary>
            /// Setting true sticks only when a stereo area exists, and then it turns _m off and
            /// raises _m's event. Without a stereo area, the field is forced back to false but
            /// _2_Changed still fires. For example, setting true with no stereo area leaves the
            /// getter returning false after one event.
            /// </summary>
            public bool _2
            {
                get { return __2; }
                set
                {
                    if (__2 == value)
                    {
                        return;
                    }
                    __2 = value;

                    if (value == true && _2ch)
                    {
                        if (__m == true)
                        {
                            __m = false;
                            _m_Changed(Uniqueidentifier, null);
                        }
                    }
                    else
                    {
                        __2 = false;
                    }

                    _2_Changed(Uniqueidentifier, null);
                }
            }

            private bool __m = false;
            /// <summary>
            /// Mirror of _2 for multichannel: it needs a multichannel area, and turning it on
            /// clears _2.
            /// </summary>
            public bool _m
            {
                get { return __m; }
                set
                {
                    if (__m == value)
                    {
                        return;
                    }
                    __m = value;

                    if (value == true && _mch)
                    {
                        if (__2 == true)
                        {
                            __2 = false;
                            _2_Changed(Uniqueidentifier, null);
                        }
                    }
                    else
                    {
                        __m = false;
                    }

                    _m_Changed(Uniqueidentifier, null);
                }
            }

            private bool __e = false;
            /// <summary>
            /// _e, _p and _s form a group: turning one on turns the other two off, each with its
            /// own event. Turning one off leaves the others as they are, so all three can be off.
            /// </summary>
            public bool _e
            {
                get { return __e; }
                set
                {
                    if (__e == value)
                    {
                        return;
                    }
                    __e = value;

                    if (value == true)
                    {
                        if (__p == true)
                        {
                            __p = false;
                            _p_Changed(Uniqueidentifier, null);
                        }
                        if (__s == true)
                        {
                            __s = false;
                            _s_Changed(Uniqueidentifier, null);
                        }
                    }

                    _e_Changed(Uniqueidentifier, null);
                }
            }

            private bool __p = false;
            public bool _p
            {
                get { return __p; }
                set
                {
                    if (__p == value)
                    {
                        return;
                    }
                    __p = value;

                    if (value == true)
                    {
                        if (__e == true)
                        {
                            __e = false;
                            _e_Changed(Uniqueidentifier, null);
                        }
                        if (__s == true)
                        {
                            __s = false;
                            _s_Changed(Uniqueidentifier, null);
                        }
                    }

                    _p_Changed(Uniqueidentifier, null);
                }
            }

            private bool __s = false;
            public bool _s
            {
                get { return __s; }
                set
                {
                    if (__s == value)
                    {
                        return;
                    }
                    __s = value;

                    if (value == true)
                    {
                        if (__e == true)
                        {
                            __e = false;
                            _e_Changed(Uniqueidentifier, null);
                        }
                        if (__p == true)
                        {
                            __p = false;
                            _p_Changed(Uniqueidentifier, null);
                        }
                    }

                    _s_Changed(Uniqueidentifier, null);
                }
            }

            private bool __c = false;
            /// <summary>
            /// _c and _C are independent flags that only raise their change events.
            /// </summary>
            public bool _c
            {
                get { return __c; }
                set
                {
                    if (__c == value)
                    {
                        return;
                    }
                    __c = value;

                    _c_Changed(Uniqueidentifier, null);
                }
            }

            private bool __C = false;
            public bool _C
            {
                get { return __C; }
                set
                {
                    if (__C == value)
                    {
                        return;
                    }
                    __C = value;

                    _C_Changed(Uniqueidentifier, null);
                }
            }

            /// <summary>
            /// Every event starts with an empty delegate, so raising it never meets a null
            /// invocation list even with no subscribers.
            /// </summary>
            public event EventHandler _2_Changed = delegate { };
            public event EventHandler _m_Changed = delegate { };

            public event EventHandler _e_Changed = delegate { };
            public event EventHandler _p_Changed = delegate { };
            public event EventHandler _s_Changed = delegate { };

            public event EventHandler _c_Changed = delegate { };
            public event EventHandler _C_Changed = delegate { };
            #endregion

            #region Constructors
            /// <summary>
            /// Gives an inactive image with no path, no areas and no tracks.
            /// </summary>
            public ISOInfo()
            {                
                Init();
            }

            public ISOInfo(string in_FilePathFull, List<AreaInfo> in_Areas)
            {
                Init();

                // With an empty area list the object stays as Init left it: inactive, with no
                // path.
                if (in_Areas.Count < 1)
                {
                    return;
                }

                _FilePathFull = in_FilePathFull;

                foreach (AreaInfo ao in in_Areas)
                {
                    if (ao.TrackCount > TotalTracks)
                    {
                        TotalTracks = ao.TrackCount;
                    }

                    if (ao.SpeakerConfig <= 2 && ao.SpeakerConfig > 0)
                    {
                        Areas_2ch.Add(ao);
                        _2ch = true;
                    }
                    if (ao.SpeakerConfig > 2)
                    {
                        Areas_mch.Add(ao);
                        _mch = true;
                    }
                }

                // The defaults are set on the backing fields, so no change events are raised
                // during construction. Stereo, when the image has a stereo area, and _p start
                // selected.
                _Active = true;
                __2 = _2ch;
                __p = true;

                // Every track from 1 to TotalTracks starts selected, for example keys 1, 2 and 3
                // when TotalTracks is 3, which is why the string starts as "All".
                for (int i = 1; i <= TotalTracks; i++)
                {
                    SelectedTracks.Add(i, null);
                }
                m_SelectedTracksString = "All";
            }
            #endregion

            #region Methods
            /// <summary>
            /// Builds rows of [selected, 1-based track number, title]. It uses the first stereo
            /// area when _2 is on and one exists, otherwise the first multichannel area, and if
            /// neither exists, the local AreaInfo(0,0).
            /// </summary>
            public List<Object[]> GetTracklist()
            {
                List<Object[]> tmp_tracklist = new List<object[]>(TotalTracks);
                AreaInfo tmp_ao = new AreaInfo(0,0);

                if (__2 == true && Areas_2ch.Count > 0)
                {
                    tmp_ao = Areas_2ch[0];
                }
                else if (Areas_mch.Count > 0)
                {
                    tmp_ao = Areas_mch[0];
                }

                // The row count follows the chosen area's Tracks rather than TotalTracks, so an
                // area with fewer tracks gives fewer rows.
                for (int i = 0; i < tmp_ao.Tracks.Count; i++)
                {
                    int TrackNum = i + 1;
                    tmp_tracklist.Add(new Object[]{
                        SelectedTracks.ContainsKey(TrackNum), 
                        TrackNum,
                        tmp_ao.Tracks[i]
                    });
                }

                return tmp_tracklist;
            }
            #endregion

            #region Static Methods
            /// <summary>
            /// Runs the program with -P on the quoted image path. It reads all output before
            /// WaitForExit, so the process is not left blocked on a full output pipe. It then
            /// parses the text in two passes and returns one AreaInfo per track-count marker found.
            /// </summary>
            public static List<AreaInfo> GetAreas(string in_sacd_extract_app_FilePath, string in_ISO_FilePath)
            {
                string sacd_arguments = "-P -i\"" + in_ISO_FilePath + "\"";

                ProcessStartInfo StartInfo = new ProcessStartInfo(in_sacd_extract_app_FilePath, sacd_arguments);

                Process LocalProcessObject = new Process();
                LocalProcessObject.StartInfo = StartInfo;
                LocalProcessObject.StartInfo.RedirectStandardOutput = true;
                LocalProcessObject.StartInfo.UseShellExecute = false;
                LocalProcessObject.StartInfo.CreateNoWindow = true;
                LocalProcessObject.Start();

                string o = LocalProcessObject.StandardOutput.ReadToEnd();
                LocalProcessObject.WaitForExit();
                LocalProcessObject.Close();
                
                string track_count = "\tTrack Count: ";
                string speaker_config = "\tSpeaker config: ";

                int i = 0;

                List<AreaInfo> tmp_Areas = new List<AreaInfo>();
                List<Range> ranges = new List<Range>();

                // First pass: each track-count marker starts an area. The count runs to the end of
                // the line, and the speaker config runs to the next space. For example, a count of
                // 5 and a config of 2 give AreaInfo(5,2) with five empty titles. Each area's text
                // range ends where the next marker starts, or at the end of the output.
                i = o.IndexOf(track_count, i);
                if (i >= 0)
                {
                    ranges.Add(new Range());
                    Range current_range = ranges[0];
                    current_range.Start = i;
                    
                    i += track_count.Length;

                    while(true)
                    {
                        int x = o.IndexOf(Environment.NewLine, i);
                        if (x < 0)
                        {
                            break;
                        }

                        string Area_C_val = o.Substring(i, x - i);
                        i = x;

                        // Convert.ToInt32 throws if the text between the marker and the line end
                        // is not a number.
                        int Area_C_num = Convert.ToInt32(Area_C_val);

                        i = o.IndexOf(speaker_config, i);
                        if (i < 0)
                        {
                            break;
                        }

                        i += speaker_config.Length;
                        x = o.IndexOf(" ", i);
                        if (x < 0)
                        {
                            break;
                        }

                        string Area_SpkrConfig_val = o.Substring(i, x - i);
                        i = x;

                        int Area_SpkrConfig_num = Convert.ToInt32(Area_SpkrConfig_val);

                        AreaInfo ao = new AreaInfo(Area_C_num,Area_SpkrConfig_num);
                        // Titles are pre-filled with empty strings so the second pass can assign
                        // them by index without growing the list.
                        List<string> tracklist = new List<string>(Area_C_num);
                        for (int k = 0; k < Area_C_num; k++)
                        {
                            tracklist.Add(string.Empty);
                        }
                        ao.Tracks = tracklist;
                        tmp_Areas.Add(ao);

                        i = o.IndexOf(track_count, i);
                        if (i < 0)
                        {
                            break;
                        }
                        else
                        {
                            // Range is a class, so setting End and Start through current_range
                            // updates the entries stored in ranges.
                            current_range = ranges[ranges.Count - 1];
                            current_range.End = i;

                            ranges.Add(new Range());
                            current_range = ranges[ranges.Count - 1];
                            current_range.Start = i;

                            i += track_count.Length;
                        }
                    }

                    if (ranges.Count > 0)
                    {
                        current_range = ranges[ranges.Count - 1];
                        current_range.End = o.Length;
                    }
                }

                // Second pass: within each area's range, each title marker gives a bracketed
                // number and the name up to the end of the line. A marker at or beyond the range's
                // End belongs to the next area and stops the search.
                string title = "\tTitle[";
                string title_end = "]: ";
                string title_end2 = Environment.NewLine;

                for (int j = 0; j < ranges.Count; j++)
                {
                    i = ranges[j].Start;

                    while (true)
                    {
                        i = o.IndexOf(title, i);
                        if (i < 0 || i >= ranges[j].End)
                        {
                            break;
                        }

                        i += title.Length;

                        int x = o.IndexOf(title_end, i);
                        string title_track_num = o.Substring(i, x - i);

                        int title_track_num_nbr = Convert.ToInt32(title_track_num);

                        i = x;
                        i += title_end.Length;

                        x = o.IndexOf(title_end2, i);
                        string title_name = o.Substring(i, x - i);

                        // The bracketed number is used as the index unchanged, so it must lie
                        // between 0 and the area's track count minus one.
                        tmp_Areas[j].Tracks[title_track_num_nbr] = title_name;

                        i = x;
                    }
                }                
                
                return tmp_Areas;
                
            }
            #endregion

            #region Private Methods
            /// <summary>
            /// Resets every field through the backing fields, so no change events fire. Both
            /// constructors start with it.
            /// </summary>
            private void Init()
            {
                _Active = false;
                _FilePathFull = string.Empty;

                TotalTracks = 0;
                Areas_2ch = new List<AreaInfo>();
                Areas_mch = new List<AreaInfo>();
                m_SelectedTracks = new Dictionary<int, object>();
                _2ch = false;
                _mch = false;
                __2 = false;
                __m = false;
                __e = false;
                __p = false;
                __s = false;
                __c = false;
                __C = false;
            }
            #endregion

            #region Methods
            /// <summary>
            /// Toggles the track's membership in the selection, then rebuilds SelectedTracksString.
            /// </summary>
            public void SelectTrack(int in_TrackNum)
            {
                if (!m_SelectedTracks.ContainsKey(in_TrackNum))
                {
                    m_SelectedTracks.Add(
                        in_TrackNum,
                        null);
                }
                else
                {
                    m_SelectedTracks.Remove(in_TrackNum);
                }

                SetSelectedTracksString();
            }

            /// <summary>
            /// For example, with TotalTracks 4, keys 1 and 3 give "1,3", and all four keys give
            /// "All". An empty selection gives an empty string unless TotalTracks is 0, in which
            /// case it gives "All".
            /// </summary>
            private void SetSelectedTracksString()
            {
                string tracks = string.Empty;
                int i = 0;
                foreach (KeyValuePair<int, object> track in m_SelectedTracks)
                {
                    tracks += track.Key.ToString() + ",";
                    i++;
                }
                if (tracks.Length > 0)
                {
                    tracks = tracks.Substring(0, tracks.Length - 1);
                }
                if (i == TotalTracks)
                {
                    tracks = "All";
                }
                m_SelectedTracksString = tracks;
            }
            #endregion            

            #region Class
            /// <summary>
            /// Character offsets into the program output marking one area's text, from its
            /// track-count marker up to the next marker or the end of the output.
            /// </summary>
            private class Range
            {
                public int Start;
                public int End;
            }
            #endregion
        }
        #endregion
    }
}
