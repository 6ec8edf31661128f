// Stand-in for tar_cs's TarWriter (a third-party tar library); the archive is written by the BCL's
// System.Formats.Tar. Dispose ends the archive and leaves the stream open.
using System;
using System.Formats.Tar;
using System.IO;

namespace tar_cs
{
    public class TarWriter : IDisposable
    {
        private readonly System.Formats.Tar.TarWriter _writer;

        public TarWriter(Stream writeStream)
        {
            _writer = new System.Formats.Tar.TarWriter(writeStream, true);
        }

        /// <summary>Adds a file entry named name holding the next dataSizeInBytes bytes of data.</summary>
        public void Write(Stream data, long dataSizeInBytes, string name)
        {
            Stream content = data;
            if (!data.CanSeek || data.Length - data.Position != dataSizeInBytes)
            {
                var buffer = new byte[dataSizeInBytes];
                int read = 0;
                int count;
                while (read < buffer.Length && (count = data.Read(buffer, read, buffer.Length - read)) > 0)
                {
                    read += count;
                }
                content = new MemoryStream(buffer, 0, read);
            }
            _writer.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, name) { DataStream = content });
        }

        /// <summary>Adds a directory entry; its name gets '/' separators and a trailing '/'.</summary>
        public void WriteDirectoryEntry(string path)
        {
            string name = path.Replace('\\', '/');
            if (!name.EndsWith("/"))
            {
                name += "/";
            }
            _writer.WriteEntry(new PaxTarEntry(TarEntryType.Directory, name));
        }

        public void Dispose()
        {
            _writer.Dispose();
        }
    }
}
