namespace TelneMex.Audio
{
    public static class AudioManager
    {
        /// <summary>
        /// Extension of the audio files in the libraries: WAV, the format the engine loads.
        /// </summary>
        public const string DEFAULT_AUDIO_EXT = ".wav";
    }
}
