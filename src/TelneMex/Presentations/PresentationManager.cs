/*
 * Static operations on presentations stored as one folder per GUID under the storage's
 * presentation root. Each operation that changes the library first loads the PresentationLibrary
 * through LoadPresentationLibrary and does its work in the callback, registering or removing the
 * uid there. Import unpacks a tar package into a new folder and refuses entries that would resolve
 * outside it. Export hands the folder to TarUtil.ArchiveDirectory.
 */
using System;
using System.IO;
using System.IO.Compression;
using TelneMex.Models.Presentations;
using TelneMex.Storages;
using JetBrains.Annotations;
using TelneMex.Utils;
using UnityEngine;
using TelneMex.Presentations;
using tar_cs;

namespace TelneMex.Presentations
{
    /// <summary>
    /// Manager for operatiog with presentations including import/export.
    /// </summary>
    public class PresentationManager
    {
        public const string FAST_VIDEO_SALES_PACKAGE_EXTENSION = "pfvsl";
        private const string _THUMBNAIL_FILENAME = "thumb.png";
        private const string _CLONE_PREFIX = "Clone of ";
        
        private static readonly PresentationManager _singletonInstance = new PresentationManager();

        [NotNull]
        public static PresentationManager Singleton
        {
            get { return _singletonInstance; }
        }

        private PresentationManager()
        {
        }        

        public static void ImportPresentation(
            [NotNull] string packFilePath, 
            [NotNull] Action<string> successCallback, 
            [NotNull] Action<string> failCallback)
        {
            // Binary FastVideoSales pack file will be converted using TAR library.
            LoadPresentationLibrary(presentationLibrary =>
             {
                 // Create a presentation in FVSL Library.
                 string uid = Guid.NewGuid().ToString();

                 FileInfo packFile = new FileInfo(packFilePath);
                 // On an extraction error the import is logged, failCallback is called, and the
                 // uid is never added to the library.
                 try
                 {
                     using (FileStream stream = packFile.OpenRead())
                     {
                         TarReader reader = new TarReader(stream);
                         ExtractPackage(reader, GetPresentationRootPath(uid));
                     }
                 }
                 catch (Exception exception)
                 {
                     Debug.LogException(exception);
                     failCallback("Failed to import presentation.");
                     return;
                 }
                 presentationLibrary.AddUniqueIdentifier(uid, true);
                 successCallback(uid);
             });
        }
        
        public static void CreateEmptyPresentation([NotNull] string presentationName, [NotNull] Action<PresentationBrief> completionCallback)
        {
            LoadPresentationLibrary(presentationLibrary =>
            {
                // Create a presentation in FVSL Library.
                string uid = Guid.NewGuid().ToString();
                // The uid is registered before the brief is saved. If the save fails, the callback
                // receives null and the library itself is not saved.
                presentationLibrary.AddUniqueIdentifier(uid, false);

                PresentationBriefFactory presentationBriefFactory = 
                    new PresentationBriefFactory(Configuration.DefaultStorage);

                var presentationBrief = presentationBriefFactory.Create(uid);
                presentationBrief.Name = presentationName;
                presentationBrief.CreationDateTime = DateTime.Now;

                presentationBriefFactory.Put(presentationBrief, result =>
                {
                    if (result)
                    {
                        presentationLibrary.ModelFactory.Put(presentationLibrary, null);
                        completionCallback(presentationBrief);
                    }
                    else
                    {
                        completionCallback(null);
                    }
                });
            });
        }

        public static void DuplicatePresentation([NotNull] PresentationBrief presentation, [NotNull] Action<string> completionCallback)
        {
            LoadPresentationLibrary(presentationLibrary =>
            {
                string uid = Guid.NewGuid().ToString();
                // A new GUID is drawn for as long as it matches an id already in the library.
                while(presentationLibrary.IdentifierList.Contains(uid)){
                    uid = Guid.NewGuid().ToString();
                    Debug.LogWarning("accidentally we get the same guid");
                }
                PresentationBrief duplicate = presentation.Clone(uid);
                DirectoryUtil.Copy(GetPresentationRootPath(presentation.UniqueIdentifier), GetPresentationRootPath(uid), true);

                duplicate.Name = _CLONE_PREFIX + presentation.Name;
                duplicate.ModelFactory.Put(duplicate, null);
                // The callback runs before the new uid is added to the library.
                completionCallback(uid);
                
                presentationLibrary.AddUniqueIdentifier(uid, true);
            });
        }

        public static void DeletePresentation([NotNull] string uid, [NotNull] Action completionCallback)
        {
            LoadPresentationLibrary(presentationLibrary =>
            {
                // The uid is removed from the library first. A folder deletion error is only
                // logged, and completionCallback still runs.
                presentationLibrary.RemoveUniqueIdentifier(uid, true);
                
                try
                {
                    Directory.Delete(GetPresentationRootPath(uid), true);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }

                completionCallback();
            });
        }
        
        [NotNull]
        public static string GetPresentationRootPath([NotNull] string uid)
        {
            return Path.Combine(Configuration.DefaultStorage.PresentationRootPath, uid);
        }

        [NotNull]
        public static string GetPresentationThumbnailFilename([NotNull] string uid)
        {
            return Path.Combine(GetPresentationRootPath(uid), _THUMBNAIL_FILENAME);
        }

        private static void ExtractPackage(TarReader reader, string destDirectory)
        {
            // Both sides of the check are normalized to full paths without a trailing separator.
            // With a root of /data/p, the entry "../q/a" resolves to /data/q/a, which lacks the
            // /data/p/ prefix and throws, ending the import. The trailing separator in rootPrefix
            // also rejects /data/pother. The comparison is ordinal, so it is case-sensitive.
            string rootPath = Path.GetFullPath(destDirectory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string rootPrefix = rootPath + Path.DirectorySeparatorChar;
            while (reader.MoveNext(false))
            {
                string entryName = reader.FileInfo.FileName;
                string fullPath = Path.GetFullPath(Path.Combine(rootPath, entryName))
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                bool isDirectory = entryName.EndsWith("/") || entryName.EndsWith("\\")
                    || reader.FileInfo.EntryType == EntryType.Directory;
                bool isRoot = string.Equals(fullPath, rootPath, StringComparison.Ordinal);
                // The root path itself is accepted only as a directory entry.
                if (!fullPath.StartsWith(rootPrefix, StringComparison.Ordinal) && !(isDirectory && isRoot))
                {
                    throw new IOException("Package entry is outside of the presentation folder: " + entryName);
                }

                if (isDirectory)
                {
                    Directory.CreateDirectory(fullPath);
                    continue;
                }

                string directory = Path.GetDirectoryName(fullPath);
                if (!string.IsNullOrEmpty(directory))
                {
                    // Parent folders are created for each file, so the files may arrive in any
                    // order.
                    Directory.CreateDirectory(directory);
                }
                // File.Create replaces an existing file with the same name; Read writes the
                // current entry's content into it.
                using (FileStream file = File.Create(fullPath))
                {
                    reader.Read(file);
                }
            }
        }

        private static void LoadPresentationLibrary(Action<PresentationLibrary> loadAction)
        {
            PresentationLibraryFactory modelFactory = new PresentationLibraryFactory(Configuration.DefaultStorage);
            // The library is passed to loadAction through the factory's callback.
            modelFactory.Get(loadAction.Invoke, null);
        }

        public static void ExportPresentation([NotNull] string path, [NotNull]string uid)
        {
            TarUtil.ArchiveDirectory(PresentationManager.GetPresentationRootPath(uid), path);
        }
    }
}
