/*
 * A serializable list of audio file descriptions that can be added to, removed from and
 * enumerated. JsonUtility writes only the _items field, not the ModelFactory property. None of
 * these methods saves through the factory, so callers persist changes themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace TelneMex.Models.Audio
{
    /// <summary>
    /// The shared audio library.
    /// </summary>
    [Serializable]
    public class AudioLibrary : IModel<AudioLibrary>, IEnumerable<AudioFileDescription>
    {
        [SerializeField]
        private List<AudioFileDescription> _items = new List<AudioFileDescription>();

        public IModelFactory<AudioLibrary> ModelFactory { get; set; }

        public void Add(AudioFileDescription item)
        {
            // Duplicates are not checked, so the same description can be listed twice.
            _items.Add(item);
        }

        public void Remove(AudioFileDescription item)
        {
            // Removes only the first equal entry. An item not in the list is ignored.
            _items.Remove(item);
        }

        public IEnumerator<AudioFileDescription> GetEnumerator()
        {
            // Hands out the list's own enumerator, so Add or Remove during a foreach makes the
            // next step throw InvalidOperationException.
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
