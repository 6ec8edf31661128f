/*
 * Stores one PresentationAudioLibrary per presentation, in a file named "LocalAudioLibrary" inside
 * that presentation's own folder.
 */
using JetBrains.Annotations;

using TelneMex.Models.Audio;

namespace TelneMex.Storages
{
    public class PresentationAudioLibraryFactory : PresentationRelatedModelFactory<PresentationAudioLibrary>
    {
        private const string _LOCAL_AUDIO_LIBRARY_FILE_NAME = "LocalAudioLibrary";

        public PresentationAudioLibraryFactory([NotNull] IPersistentStorage storage) : base(storage)
        {
        }

        protected override string DataPath
        {
            get { return _LOCAL_AUDIO_LIBRARY_FILE_NAME; }
        }
    }

    
}
