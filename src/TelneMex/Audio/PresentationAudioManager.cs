/*
 * Tracks which shared audio files each presentation uses, as a per-presentation library of
 * references, each with a use count, saved through PresentationAudioLibraryFactory. Adding creates
 * a reference or raises its count, and copies the shared file into the presentation's root folder.
 * Removing lowers the count and, at zero, drops the reference and its copy. Each add or remove
 * reloads the library from storage and saves it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using TelneMex.Models.Audio;
using TelneMex.Presentations;
using TelneMex.Storages;

namespace TelneMex.Audio
{
    public class PresentationAudioManager
    {
        private readonly PresentationAudioLibraryFactory _audioFactory;

        private static PresentationAudioManager _instance;

        private PresentationAudioManager()
        {
            _audioFactory = new PresentationAudioLibraryFactory(Configuration.DefaultStorage);         
        }

        public static PresentationAudioManager Instance { get { return _instance ?? (_instance = new PresentationAudioManager()); } }

        /// <summary>
        /// library is set only inside the success callback, so the result is non-null only when the
        /// factory calls it before Get returns.
        /// </summary>
        public PresentationAudioLibrary GetPresentationAudioLibrary(string presentationUid)
        {
            PresentationAudioLibrary library = null;

            _audioFactory.Get(presentationUid, (ret) =>
                {
                    library = ret;
                }, 
                null);

            return library;
        }

        public AudioFileReference GetAudioFileReference(string presentationUid, string audioUid)
        {
            AudioFileReference reference = null;
            var library = GetPresentationAudioLibrary(presentationUid);

            if (library != null)
            {
                reference = GetAudioFileReference(library, audioUid);
            }

            return reference;
        }

        public AudioFileReference GetAudioFileReference(PresentationAudioLibrary library, string audioUid)
        {
            return library.FirstOrDefault((item) => { return item.UniqueIdentifier.Equals(audioUid); });
        }

        /// <summary>
        /// Does nothing without a loaded library. The copy is named after the reference's stored
        /// name, while the source is found by the description's name.
        /// </summary>
        public void AddAudio(string presentationUid, AudioFileDescription description)
        {
            var library = GetPresentationAudioLibrary(presentationUid);

            if (library != null)
            {
                var existingReference = GetAudioFileReference(library, description.UniqueIdentifier);

                if (existingReference == null)
                {
                    existingReference = new AudioFileReference()
                    {
                        UniqueIdentifier = description.UniqueIdentifier,
                        Name = description.Name,
                        ReferenceCount = 1L
                    };

                    library.Add(existingReference);
                }
                else
                {
                    existingReference.ReferenceCount++;
                }

                // The count is saved before the file copy, so a missing source file still leaves
                // the count raised.
                _audioFactory.Put(library);

                var finalAudioPath = GetAudioFilePath(presentationUid, existingReference.Name);
                if (!File.Exists(finalAudioPath))
                {
                    var sourceFilePath = GlobalAudioManager.GetAudioFilePath(description.Name);
                    if (File.Exists(sourceFilePath))
                    {
                        File.Copy(sourceFilePath, finalAudioPath, false);
                    }                    
                }
            }
        }

        public bool RemoveAudio(string presentationUid, AudioFileReference reference)
        {
            var library = GetPresentationAudioLibrary(presentationUid);

            if (library != null)
            {
                // The decrement applies to this library's entry for the reference's uid, and the
                // library is saved with it. The entry is removed and its file deleted only when the
                // count reaches zero or below.
                reference = GetAudioFileReference(library, reference.UniqueIdentifier);
                // Example: count 2 becomes 1, the library is saved and false is returned; count 1
                // becomes 0, the entry and its copy are removed and true is returned.
                if (--reference.ReferenceCount <= 0)
                {
                    library.Remove(reference);

                    var path = GetAudioFilePath(presentationUid, reference.Name);

                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }

                    _audioFactory.Put(library);
                    return true;
                }               
                _audioFactory.Put(library);
            }

            return false;
        }

        /// <summary>
        /// The library is loaded once here to find the reference and again inside RemoveAudio; an
        /// unknown uid returns false.
        /// </summary>
        public bool RemoveAudioByUniqueIdentifier(string presentationUid, string audioUid)
        {
            var reference = GetAudioFileReference(presentationUid, audioUid);

            if (reference != null)
            {
                return RemoveAudio(presentationUid, reference);
            }

            return false;
        }

        /// <summary>
        /// Uses the shared store's naming, Name plus DEFAULT_AUDIO_EXT, but under the
        /// presentation's root folder.
        /// </summary>
        string GetAudioFilePath(string presentationUid, string name)
        {
            return Path.Combine(PresentationManager.GetPresentationRootPath(presentationUid), name + AudioManager.DEFAULT_AUDIO_EXT);
        }
    }
}
