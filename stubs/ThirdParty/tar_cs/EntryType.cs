// Stand-in for tar_cs's EntryType (a third-party tar library): the type flag of a tar entry.
namespace tar_cs
{
    public enum EntryType : byte
    {
        FileObsolete = 0,
        File = 0x30,
        HardLink = 0x31,
        SymLink = 0x32,
        CharDevice = 0x33,
        BlockDevice = 0x34,
        Directory = 0x35,
        Fifo = 0x36
    }
}
