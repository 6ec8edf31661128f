using System;

namespace TelneMex.Models.Audio
{
    /// <summary>
    /// A presentation's copy of a library audio file, counted by how many times it was added.
    /// </summary>
    [Serializable]
    public class AudioFileReference
    {
        public string UniqueIdentifier;

        public string Name;

        public long ReferenceCount;
    }
}
