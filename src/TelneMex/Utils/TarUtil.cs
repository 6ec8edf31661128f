/*
 * Writes a directory tree into a tar file whose entry names are relative to the source folder and
 * use forward slashes. ArchiveDirectory adds the root's own files at the top level. WriteDirectory
 * then recurses depth-first, writing each folder's entry, then its files, then its subfolders.
 */
using System.IO;
using tar_cs;

namespace TelneMex.Utils
{
    /// <summary>
    ///     Provides methods for working with tar archive format
    ///     Requires tar-cs-legacy library
    /// </summary>
    public static class TarUtil
    {
        /// <summary>
        ///     Archives a folder into a tar format
        /// </summary>
        /// <param name="sourceDirName">Path to the folder</param>
        /// <param name="archiveName">Path to the archive</param>
        public static void ArchiveDirectory(string sourceDirName, string archiveName)
        {
            var dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // File.Create replaces any existing archive at this path, and the nested using blocks
            // dispose the writer before the file stream.
            using (var archive = File.Create(archiveName))
            {
                using (var writer = new TarWriter(archive))
                {
                    // The root folder itself gets no entry, so its files are named without a
                    // prefix, for example "readme.txt".
                    WriteFiles(writer, dir.GetFiles(), string.Empty);
                    var rootDirs = dir.GetDirectories();
                    foreach (var subDir in rootDirs)
                    {
                        WriteDirectory(writer, subDir, string.Empty);
                    }
                }
            }
        }

        private static void WriteFiles(TarWriter writer, FileInfo[] files, string rootDirName)
        {
            foreach (var file in files)
            {
                using (var fileStream = file.OpenRead())
                {
                    var path = Path.Combine(rootDirName, file.Name);
                    // Tar names use '/', so on Windows "docs\a.txt" becomes "docs/a.txt".
                    path = path.Replace(Path.DirectorySeparatorChar, '/');
                    writer.Write(fileStream, file.Length, path);
                }
            }
        }

        private static void WriteDirectory(TarWriter writer, DirectoryInfo subDir, string rootDirName)
        {
            var currentDirName = Path.Combine(rootDirName, subDir.Name);
            // An empty subfolder still appears in the archive through this entry.
            writer.WriteDirectoryEntry(currentDirName.Replace(Path.DirectorySeparatorChar, '/'));

            WriteFiles(writer, subDir.GetFiles(), currentDirName);

            var childsDirs = subDir.GetDirectories();
            foreach (var childSubDir in childsDirs)
            {
                // Passing currentDirName builds nested names; for example, a folder img inside
                // docs is named "docs/img".
                WriteDirectory(writer, childSubDir, currentDirName);
            }
        }
    }
}
