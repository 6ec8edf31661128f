using System;

namespace TelneMex.Models.Audio
{
    /// <summary>
    /// An audio file of the shared library, keyed by the hash of its content.
    /// </summary>
    [Serializable]
    public class AudioFileDescription
    {
        public string Name;

        public string UniqueIdentifier;
    }
}
