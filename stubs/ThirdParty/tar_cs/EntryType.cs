// Stand-in for tar_cs's EntryType (a third-party tar library): the type flag of a tar entry.
namespace tar_cs
{
    public enum EntryType : byte
    {
        File = 0x30,
        Directory = 0x35
    }
}
