/*
 * Keeps the shared audio library, whose entries are keyed by an MD5 hash of file content, along
 * with the audio files stored under PresentationRootPath as Name plus the default extension. The
 * library is loaded through the factory when the singleton is built, and each change is saved back
 * with Put. Import either copies a file already in the default format or converts it with FFMPEG,
 * then registers the result by hash, so identical content reuses one entry.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using System.Security.Cryptography;
using TelneMex.Models.Audio;
using TelneMex.Storages;
using System.Collections.Generic;

namespace TelneMex.Audio
{    
    public class GlobalAudioManager
    {
        private readonly AudioLibraryFactory _factory;

        private AudioLibrary _library;
        private static GlobalAudioManager _instance;

        private GlobalAudioManager()
        {
            _factory = new AudioLibraryFactory(Configuration.DefaultStorage);

            // Failed is null and _library is set only in succeed, so until that callback runs
            // _library is null and the FirstOrDefault lookups throw.
            _factory.Get(succeed:
                (library) =>
                {
                    _library = library;
                },
                failed: null);
        }

        public static GlobalAudioManager Instance { get { return _instance ?? (_instance = new GlobalAudioManager()); } }

        public void Import(string path, UnityAction<bool, AudioFileDescription> callback)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Incorrect file path", path);
            }

            string audioDir = Configuration.DefaultStorage.PresentationRootPath;
            if (!Directory.Exists(audioDir))
            {
                Directory.CreateDirectory(audioDir);
            }

            // Contains matches the extension anywhere in the path, not only at its end. These
            // files skip conversion: the entry is found or added by the source's hash, and the
            // file is copied only if its target is missing.
            if (path.Contains(AudioManager.DEFAULT_AUDIO_EXT))
            {
                var pair = AddAudioDescriptionToLibrary(path);
                var finalAudioPath = GetAudioFilePath(pair.Value.Name);

				if (!File.Exists(finalAudioPath))
				{
					File.Copy(path, finalAudioPath);
				}

				callback.Invoke(pair.Key, pair.Value);
            } else
            {
                var audioName = Path.GetFileNameWithoutExtension(path);
                var finalAudioPath = GetAudioFilePath(audioName);

                // A file already at the target is hashed. If the library knows that hash, the
                // existing entry is returned with false and no conversion runs; otherwise the file
                // is deleted so the converter can write there.
                if (File.Exists(finalAudioPath))
                {
                    var hash = ComputeHash(finalAudioPath);
                    var description = GetByUniqueIdentifier(hash);

                    if (description != null)
                    {
                        callback.Invoke(false, description);
                        return;
                    }
					else
					{
						File.Delete(finalAudioPath);
					}
                }

                // Here the callback fires only from the converter's completion handler: (isNew,
                // entry) on success, (false, null) on failure.
                FFMPEG.AudioConverter.Instance.Convert(path, finalAudioPath, (bool ok, string value) =>
                {
                    if (ok)
                    {
                        var pair = AddAudioDescriptionToLibrary(finalAudioPath);
                        callback.Invoke(pair.Key, pair.Value);
                    }
                    else
                    {
                        callback.Invoke(false, null);
                    }
                });
            }
          
            
        }

        /// <summary>
        /// Null input, as from RemoveByUniqueIdentifier with an unknown uid, does nothing. The
        /// library is saved before the file is deleted.
        /// </summary>
        public void Remove(AudioFileDescription item)
        {
            if (item == null)
                return;

            _library.Remove(item);
            _factory.Put(_library);

            var path = GetAudioFilePath(item.Name);

            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public void RemoveByUniqueIdentifier(string uid)
        {
            Remove(GetByUniqueIdentifier(uid));
        }

        public AudioLibrary GetAudioLibrary()
        {
            return _library;
        }

        public AudioFileDescription GetByName(string name)
        {
            return _library.FirstOrDefault((item) => { return item.Name.Equals(name); });
        }

        public AudioFileDescription GetByUniqueIdentifier(string uid)
        {
            return _library.FirstOrDefault((item) => { return item.UniqueIdentifier.Equals(uid); });
        }

        public static string GetAudioFilePath(string name)
        {
            return Path.Combine(Configuration.DefaultStorage.PresentationRootPath, name + AudioManager.DEFAULT_AUDIO_EXT);
        }

        /// <summary>
        /// Returns (isNew, entry). An entry with the same content hash is returned unchanged and
        /// nothing is saved. Otherwise a new entry named after the file is added and saved.
        /// </summary>
        private KeyValuePair<bool, AudioFileDescription> AddAudioDescriptionToLibrary(string audioPath)
        {
            AudioFileDescription description = null;

            var audioName = Path.GetFileNameWithoutExtension(audioPath);
            var hash = ComputeHash(audioPath);
            var existingAudio = GetByUniqueIdentifier(hash);

            var isNew = existingAudio == null;

            if (isNew)
            {
                // A name another entry holds gets the hash added, so each entry keeps its own file.
                description = new AudioFileDescription() { Name = GetByName(audioName) == null ? audioName : audioName + "_" + hash };
                // Example: adding "song" while another entry already holds that name gives "song_"
                // followed by the 32-character hash.
                description.UniqueIdentifier = hash;

                _library.Add(description);
                _factory.Put(_library);
            } else
            {
                description = existingAudio;
            }

            return new KeyValuePair<bool, AudioFileDescription>(isNew, description);
        }

        /// <summary>
        /// Returns the digest as lowercase hex without dashes, for example bytes 0A FF become
        /// "0aff". A null path or missing file is logged and yields an empty string; other I/O
        /// exceptions propagate.
        /// </summary>
        private static string ComputeHash(string path)
        {
            try
            {
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(path))
                    {
                        var hash = md5.ComputeHash(stream);
                        return BitConverter.ToString(hash).Replace("-", String.Empty).ToLowerInvariant();
                    }
                }
            }
            catch (ArgumentNullException ex)
            {
                Debug.LogException(ex);
                return string.Empty;
            }
            catch (FileNotFoundException ex)
            {
                Debug.LogException(ex);
                return string.Empty;
            }
        }
    }
}
