/*
 * Keeps a static registry of disc images, each keyed by a Guid assigned when it is added, and
 * extracts the selected tracks of every active image as one batch. AddISO reads an image's areas,
 * copies the saved options onto it and counts it as active. RemoveISO and Active changes keep that
 * count in step. ExtractTracks turns each active image's options and track selection into an
 * option string and passes it to Core.ExtractTracks. Its progress handler folds each image's
 * progress into one session progress, and Core.stop_flag is read between images and reset at the
 * end.
 */
using System;
using System.Collections.Generic;

namespace sacd_extract_GUI
{
    /// <summary>
    /// This is not a new typename for Backend.cs - It's a partial class
    /// </summary>
    public static partial class Backend
    {
        public static class MultipleFiles
        {
            #region Local Variables Set One
            /// <summary>
            /// Number of registered images that are active. ExtractTracksProgressChanged divides by
            /// it, so AddISO, RemoveISO and HandleActiveChanged must keep it equal to that count.
            /// </summary>
            private static int m_TotalFiles = 0;
            #endregion

            #region Local Variables Set Two - Update with auto-save in AddISO in_Args
            public static Dictionary<Guid, Core.ISOInfo> ISOFiles
            {
                get { return m_ISOFiles; }
            }
            private static Dictionary<Guid, Core.ISOInfo> m_ISOFiles = new Dictionary<Guid, Core.ISOInfo>();  //Users shouldn't add/remove til ExtractTracks is done

            #endregion

            #region AddISO
            /// <remarks>in_Args[2] and in_Args[3] are output parameters</remarks>
            public static void AddISO(object in_Args)
            {
                // Slot 0 is the reader path given to GetAreas and slot 1 is the image path. Slots
                // 2 and 3 are written back into this same array for the caller to read.
                object[] o = (object[])in_Args;
                string in_Path_SACDr  = (string)o[0];
                string in_Path_ISO  = (string)o[1];

                List<AreaInfo> _areas = Core.ISOInfo.GetAreas(in_Path_SACDr, in_Path_ISO);

                // An image with no areas is not registered: slot 2 becomes false and slot 3 is
                // left unchanged.
                if (_areas.Count < 1)
                {
                    o[2] = false;
                    return;
                }

                Core.ISOInfo newISOFile = new Core.ISOInfo(in_Path_ISO, _areas);
                newISOFile.Uniqueidentifier = Guid.NewGuid();
                // The options are copied from the current settings, so each image keeps the
                // choices that were in force when it was added, even if the settings change later.
                newISOFile._2 = AppSettings.Default._TabMultipleFile_2ch_tracks;
                newISOFile._m = AppSettings.Default._TabMultipleFile_mch_tracks;
                newISOFile._e = AppSettings.Default._TabMultipleFile_output_dsdiff_em;
                newISOFile._p = AppSettings.Default._TabMultipleFile_output_dsdiff;
                newISOFile._s = AppSettings.Default._TabMultipleFile_output_dsf;
                newISOFile._c = AppSettings.Default._TabMultipleFile_convert_dst;
                newISOFile._C = AppSettings.Default._TabMultipleFile_export_cue;
                AppSettings.Default._TabMultipleFile_LastPathTo_ISO = in_Path_ISO;
                AppSettings.Default.Save();

                // Subscribed before the image is stored, so later Active toggles adjust
                // m_TotalFiles.
                newISOFile.ActiveChanged += HandleActiveChanged;


                m_ISOFiles.Add(newISOFile.Uniqueidentifier, newISOFile);
                // A new image is counted as active, which matches the default that
                // HandleActiveChanged assumes.
                m_TotalFiles++;





                o[2] = true;
                o[3] = newISOFile;


            }
            #endregion

            #region RemoveISO
            /// <param name="in_Uniqueidentifier">The unique ID of the ISO to remove</param>
            public static void RemoveISO(Guid in_Uniqueidentifier)
            {
                // An inactive image was already taken off the total when it was made inactive.
                if (m_ISOFiles[in_Uniqueidentifier].Active)
                {
                    m_TotalFiles--;
                }
                m_ISOFiles.Remove(in_Uniqueidentifier);
            }
            #endregion

            #region SelectTrack
            public static void SelectTrack(Guid in_Uniqueidentifier, int in_TrackNumber)
            {
                // SelectedTracks works as a set keyed by track number, with null values. Adding a
                // track that is already selected throws ArgumentException, and an unknown Guid
                // throws KeyNotFoundException.
                m_ISOFiles[in_Uniqueidentifier].SelectedTracks.Add(in_TrackNumber, null);
            }
            #endregion

            #region DeSelectTrack
            public static void DeSelectTrack(Guid in_Uniqueidentifier, int in_TrackNumber)
            {
                m_ISOFiles[in_Uniqueidentifier].SelectedTracks.Remove(in_TrackNumber);
            }
            #endregion

            #region HandleActiveChanged
            /// <summary>
            /// Track whether "active" differs from the default True, in order to show an exact progress bar
            /// </summary>
            private static void HandleActiveChanged(object sender, EventArgs e)
            {
                // The sender must be the image's Guid, boxed; any other sender fails the cast.
                bool _active = m_ISOFiles[(Guid)sender].Active;

                if (_active)
                {
                    m_TotalFiles++;
                }
                else
                {
                    m_TotalFiles--;
                }
            }
            #endregion

            #region ExtractTracks
            public static void ExtractTracks(object in_Args)
            {
                object[] o = (object[])in_Args;
                string in_Path_SACDr = (string)o[0];
                string in_Output = (string)o[1];
                EventHandler in_CallbackProcessChanged = (EventHandler)o[2];
                EventHandler in_CallbackProcessDone = (EventHandler)o[3];
                // Every image's progress handler shares this value through the closure below, so
                // progress accumulates across the whole batch instead of restarting for each
                // image.
                float _sessionpercent = 0.0f;


                foreach (KeyValuePair<Guid, Core.ISOInfo> _kvp in m_ISOFiles)
                {
                    // Checked before each image, so a stop request ends the batch at the next
                    // image boundary.
                    if (Core.stop_flag) { break; }

                    Core.ISOInfo _isoInfo = _kvp.Value;
                    if (!_isoInfo.Active) { continue; }

                    string _optionString = string.Empty;
                    if (_isoInfo._2) { _optionString += "-2 "; }
                    if (_isoInfo._m) { _optionString += "-m "; }
                    if (_isoInfo._e) { _optionString += "-e "; }
                    if (_isoInfo._p) { _optionString += "-p "; }
                    if (_isoInfo._s) { _optionString += "-s "; }
                    if (_isoInfo._c) { _optionString += "-c "; }
                    if (_isoInfo._C) { _optionString += "-C "; }

                    // When every track is selected, no -t option is added. Otherwise the track
                    // numbers are joined with commas and the trailing comma is cut, so tracks 1
                    // and 3 give "-t 1,3".
                    if (_isoInfo.TotalTracks != _isoInfo.SelectedTracks.Count)
                    {
                        string _selectedString = "-t ";
                        foreach (KeyValuePair<int, object> kvpTrack in _isoInfo.SelectedTracks)
                        {
                            _selectedString += kvpTrack.Key + ",";  //Extremely unlikely to be affected by Culture languages, such as an Arab-Indic decimal seperator.
                        }
                        _selectedString = _selectedString.Remove(_selectedString.Length - 1);
                        _optionString += _selectedString;
                    }

                    // With -2 and -s set and tracks 1 and 3 selected, the result is -2 -s -t 1,3
                    // -i"path". The quotes keep a path that contains spaces as one argument.
                    _optionString += " -i\"" + _isoInfo.FilePathFull + "\"";

                    // A new argument array is built for each image. The per-image done handler is
                    // empty, so completion is reported only through in_CallbackProcessDone after
                    // the loop.
                    o = new object[] {
                                in_Path_SACDr,
                                _optionString,
                                in_Output,
                                new EventHandler(delegate
                                {
                                    ExtractTracksProgressChanged(ref _sessionpercent, in_CallbackProcessChanged);
                                }),
                                new EventHandler(delegate
                {
                })
                        };

                    Core.ExtractTracks(o);

                }

                // A stopped batch reports false. The flag is then reset so the next batch is not
                // stopped before it starts.
                bool _stopped = Core.stop_flag;
                Core.stop_flag = false;

                // The success flag is passed as the boxed sender, and the event args are null.
                in_CallbackProcessDone.Invoke(!_stopped, null);
            }
            #endregion

            #region ExtractTracksProgressChanged
            private static void ExtractTracksProgressChanged(ref float inout_SessionPercent, EventHandler in_CallbackProcessChanged)
            {
                // Each inner progress event adds 1/m_TotalFiles. With 4 active images the step is
                // 0.25, so the callback fires on every fourth event, when the running total
                // reaches the next whole number.
                float _step = (1.0f / m_TotalFiles);
                int _nextPercent = (int)inout_SessionPercent + 1;

                inout_SessionPercent = inout_SessionPercent + _step;

                if (inout_SessionPercent >= _nextPercent)
                {
                    in_CallbackProcessChanged(null, null);  //Update in visible progress bar
                }
            }
            #endregion
        }
    }
}
