/*
 * Holds the identifiers of all presentations as a serialized list. When a change is made with save
 * set to true, it writes itself through its ModelFactory.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace TelneMex.Models.Presentations
{
    /// <summary>
    /// The identifiers of all presentations.
    /// </summary>
    [Serializable]
    public class PresentationLibrary : IModel<PresentationLibrary>
    {
        [SerializeField]
        private List<string> _identifierList = new List<string>();

        public IModelFactory<PresentationLibrary> ModelFactory { get; set; }

        public IList<string> IdentifierList
        {
            // Returns the live list, so changes made through it skip the save step of the methods
            // below.
            get { return _identifierList; }
        }

        public void AddUniqueIdentifier(string uid, bool save)
        {
            // Appended without checking for an existing entry, so the same uid can appear twice.
            // With save true, ModelFactory must already be set.
            _identifierList.Add(uid);
            if (save)
            {
                ModelFactory.Put(this);
            }
        }

        public void RemoveUniqueIdentifier(string uid, bool save)
        {
            // Only the first occurrence goes. The save still runs when nothing was removed.
            _identifierList.Remove(uid);
            if (save)
            {
                ModelFactory.Put(this);
            }
        }
    }
}
