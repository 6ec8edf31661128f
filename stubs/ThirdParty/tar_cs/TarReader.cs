// Stand-in for tar_cs's TarReader and its entry header (a third-party tar library); the archive is
// read by the BCL's System.Formats.Tar.
using System.IO;

namespace tar_cs
{
    public class TarReader
    {
        private readonly System.Formats.Tar.TarReader _reader;
        private System.Formats.Tar.TarEntry _entry;

        public TarReader(Stream tarredData)
        {
            _reader = new System.Formats.Tar.TarReader(tarredData, true);
        }

        /// <summary>Header of the entry MoveNext moved to.</summary>
        public TarHeader FileInfo { get; private set; }

        /// <summary>
        /// Moves to the next entry; false at the end of the archive. Data of the previous entry that
        /// was not read is skipped either way.
        /// </summary>
        public bool MoveNext(bool skipData)
        {
            _entry = _reader.GetNextEntry(false);
            FileInfo = _entry == null ? null : new TarHeader(_entry.Name, (EntryType) _entry.EntryType);
            return _entry != null;
        }

        /// <summary>Copies the current entry's data into the stream.</summary>
        public void Read(Stream dataDestination)
        {
            if (_entry.DataStream != null)
            {
                _entry.DataStream.CopyTo(dataDestination);
            }
        }
    }

    public class TarHeader
    {
        internal TarHeader(string fileName, EntryType entryType)
        {
            FileName = fileName;
            EntryType = entryType;
        }

        public string FileName { get; private set; }

        public EntryType EntryType { get; private set; }
    }
}
