namespace TelneMex.Audio
{
    /// <summary>
    /// A soundtrack of a presentation: the library audio it plays (Uid, Name, Path of the file) and
    /// its place on the timeline, in seconds.
    /// </summary>
    public class AudioTrack
    {
        public string Uid { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public float BeginFrom { get; set; }

        public float Duration { get; set; }
    }
}
