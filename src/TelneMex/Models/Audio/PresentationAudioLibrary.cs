using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace TelneMex.Models.Audio
{
    /// <summary>
    /// The audio files a presentation holds copies of.
    /// </summary>
    [Serializable]
    public class PresentationAudioLibrary : IUniqueModel<PresentationAudioLibrary>, IEnumerable<AudioFileReference>
    {
        [SerializeField]
        private List<AudioFileReference> _items = new List<AudioFileReference>();

        [SerializeField]
        private string _uniqueIdentifier;

        public IModelFactory<PresentationAudioLibrary> ModelFactory { get; set; }

        public string UniqueIdentifier
        {
            get { return _uniqueIdentifier; }
            set { _uniqueIdentifier = value; }
        }

        public void Add(AudioFileReference item)
        {
            _items.Add(item);
        }

        /// <summary>
        /// Removes the entry with the reference's identifier; the reference may come from another load.
        /// </summary>
        public void Remove(AudioFileReference item)
        {
            _items.RemoveAll(reference => reference.UniqueIdentifier == item.UniqueIdentifier);
        }

        public IEnumerator<AudioFileReference> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
