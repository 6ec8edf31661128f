using System;
using System.Collections;
using System.Collections.Generic;

namespace TelneMex.Audio
{
    /// <summary>
    /// The soundtracks of a presentation; in the presentation file they are a list of objects under
    /// "Items".
    /// </summary>
    public class AudioTracksData
    {
        private const string _ITEMS_PROPERTY_NAME = "Items";
        private const string _UID_PROPERTY_NAME = "Uid";
        private const string _NAME_PROPERTY_NAME = "Name";
        private const string _PATH_PROPERTY_NAME = "Path";
        private const string _BEGIN_FROM_PROPERTY_NAME = "BeginFrom";
        private const string _DURATION_PROPERTY_NAME = "Duration";

        public AudioTracksData()
        {
            Items = new List<AudioTrack>();
        }

        public List<AudioTrack> Items { get; private set; }

        /// <summary>
        /// Removes the first track with the uid; false when there is none.
        /// </summary>
        public bool RemoveTrackByUniqueIdentifier(string uid)
        {
            int index = Items.FindIndex(item => item.Uid == uid);
            if (index < 0)
            {
                return false;
            }

            Items.RemoveAt(index);
            return true;
        }

        public Hashtable ToJson()
        {
            List<Hashtable> items = new List<Hashtable>();
            foreach (AudioTrack track in Items)
            {
                items.Add(new Hashtable
                          {
                              { _UID_PROPERTY_NAME, track.Uid },
                              { _NAME_PROPERTY_NAME, track.Name },
                              { _PATH_PROPERTY_NAME, track.Path },
                              { _BEGIN_FROM_PROPERTY_NAME, track.BeginFrom },
                              { _DURATION_PROPERTY_NAME, track.Duration }
                          });
            }

            return new Hashtable { { _ITEMS_PROPERTY_NAME, items } };
        }

        /// <summary>
        /// Replaces the tracks with those read from the file, where each item is a dictionary and
        /// numbers are long or double.
        /// </summary>
        public void FromJson(Hashtable root)
        {
            Items.Clear();
            foreach (Dictionary<string, object> item in (List<object>)root[_ITEMS_PROPERTY_NAME])
            {
                Items.Add(new AudioTrack
                          {
                              Uid = item[_UID_PROPERTY_NAME] as string,
                              Name = item[_NAME_PROPERTY_NAME] as string,
                              Path = item[_PATH_PROPERTY_NAME] as string,
                              BeginFrom = Convert.ToSingle(item[_BEGIN_FROM_PROPERTY_NAME]),
                              Duration = Convert.ToSingle(item[_DURATION_PROPERTY_NAME])
                          });
            }
        }
    }
}
