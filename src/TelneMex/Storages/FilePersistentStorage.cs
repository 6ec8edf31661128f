/*
 * Stores models as JSON text files under Application.persistentDataPath, resolving every path
 * given against that root. Put serializes with JsonUtility and Get deserializes. Both answer
 * synchronously by calling exactly one of their two callbacks. Presentations sit in the relative
 * "Presentations" folder, which callers join into the paths they pass.
 */
using System;
using System.IO;

using UnityEngine;

namespace TelneMex.Storages
{
    /// <summary>
    /// Keeps each model as a JSON file under the application's persistent data folder.
    /// </summary>
    public class FilePersistentStorage : IPersistentStorage
    {
        private const string _PRESENTATIONS_FOLDER = "Presentations";

        public string RootPath
        {
            get { return Application.persistentDataPath; }
        }

        public string PresentationPath
        {
            // Relative on purpose: this is the piece callers put into the path of Put and Get,
            // while PresentationRootPath is the absolute folder.
            get { return _PRESENTATIONS_FOLDER; }
        }

        public string PresentationRootPath
        {
            get { return Path.Combine(RootPath, PresentationPath); }
        }

        public void Put<T>(T data, string path, Action success, Action<string, Exception> fail)
        {
            // An absolute path makes Path.Combine return that path unchanged, so it is not kept
            // under the root.
            string fullPath = Path.Combine(RootPath, path);
            try
            {
                // Creates any missing folders in the path first, so a model can be written to a
                // new subfolder directly.
                Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                File.WriteAllText(fullPath, JsonUtility.ToJson(data));
            }
            catch (Exception exception)
            {
                fail("Failed to write " + fullPath, exception);
                return;
            }

            // Called outside the try, so an exception thrown by the success callback is not
            // reported as a failed write.
            success();
        }

        public void Get<T>(string path, Action<T> success, Action<string, Exception> fail)
        {
            string fullPath = Path.Combine(RootPath, path);
            if (!File.Exists(fullPath))
            {
                // A missing file reports a null exception, so fail handlers must accept null.
                fail("Nothing is stored at " + fullPath, null);
                return;
            }

            T data;
            try
            {
                // Read and parse errors are caught together and both go to fail with the full
                // path.
                data = JsonUtility.FromJson<T>(File.ReadAllText(fullPath));
            }
            catch (Exception exception)
            {
                fail("Failed to read " + fullPath, exception);
                return;
            }

            success(data);
        }
    }
}
