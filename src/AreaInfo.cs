/*
 * Holds one disc area's track count and speaker configuration value, plus a list of track strings
 * that is empty when the object is constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sacd_extract_GUI
{
    public class AreaInfo
    {
        public int TrackCount;
        public int SpeakerConfig;
        public List<string> Tracks;

        public AreaInfo(int in_TrackCount, int in_SpeakerConfig)
        {
            TrackCount = in_TrackCount;
            SpeakerConfig = in_SpeakerConfig;
            Tracks = new List<string>(Math.Min(0, in_TrackCount));
        }

    }
}
