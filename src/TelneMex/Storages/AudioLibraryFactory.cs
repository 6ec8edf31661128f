/*
 * Loads and saves the single AudioLibrary model under the fixed storage path "AudioLibrary",
 * creating a new one when nothing is stored yet.
 */
using JetBrains.Annotations;

using TelneMex.Models.Audio;

namespace TelneMex.Storages
{
    public class AudioLibraryFactory : SingletonModelFactory<AudioLibrary>
    {
        private const string _AUDIO_LIBRARY_FILE_NAME = "AudioLibrary";

        public AudioLibraryFactory([NotNull] IPersistentStorage storage) : base(storage)
        {
        }

        protected override string PersistentPath
        {
            get { return _AUDIO_LIBRARY_FILE_NAME; }
        }
    }
}
