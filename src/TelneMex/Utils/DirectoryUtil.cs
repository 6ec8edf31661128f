using System;
using System.IO;

namespace TelneMex.Utils
{
    /// <summary>
    ///     Provides methods for working with directories
    /// </summary>
    public static class DirectoryUtil
    {
        /// <summary>
        ///     Copies a folder with all nested files and directories
        /// </summary>
        /// <param name="sourceDirName">Source folder</param>
        /// <param name="destDirName">Destination folder</param>
        /// <param name="copySubDirs">TRUE if we need to include nested folders, FALSE otherwise</param>
        public static void Copy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Throws before anything is created when the source is missing, so a bad path leaves
            // no empty destination folder behind.
            var dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // Subfolders are listed before the destination is created, so a destination inside the
            // source is not copied into itself.
            var dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            var files = dir.GetFiles();
            foreach (var file in files)
            {
                var temppath = Path.Combine(destDirName, file.Name);
                // Overwrite is off, so an existing file of the same name throws IOException and
                // leaves the copy half done.
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (var subdir in dirs)
                {
                    var temppath = Path.Combine(destDirName, subdir.Name);
                    // Recursion always passes true, so the flag only matters at the top level.
                    Copy(subdir.FullName, temppath, true);
                }
            }
        }
    }
}
