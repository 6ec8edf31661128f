// Stand-in for the engine's AudioClip and AudioDataLoadState (UnityEngine): interleaved float samples;
// WAV data is decoded with NAudio.
using System;
using System.IO;
using NAudio.Wave;

namespace UnityEngine
{
    public enum AudioDataLoadState
    {
        Unloaded,
        Loading,
        Loaded,
        Failed
    }

    public sealed class AudioClip : Object
    {
        /// <summary>
        /// Interleaved samples, samples * channels long; null until loaded.
        /// </summary>
        private float[] _data;

        /// <summary>
        /// WAV data still to decode (clips made by WWW).
        /// </summary>
        private byte[] _wav;

        /// <summary>
        /// Runs before the samples are read (the microphone writes what it has taken in so far).
        /// </summary>
        internal Action BeforeRead;

        private AudioClip()
        {
        }

        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }

        public AudioDataLoadState loadState { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            var clip = new AudioClip { samples = lengthSamples, channels = channels, frequency = frequency };
            clip.name = name;
            clip._data = new float[lengthSamples * channels];
            clip.loadState = AudioDataLoadState.Loaded;
            return clip;
        }

        /// <summary>
        /// A clip with the WAV header's format; data that is no WAV gives an empty clip that fails to load.
        /// </summary>
        internal static AudioClip FromWav(byte[] wav, string name)
        {
            var clip = new AudioClip { _wav = wav, loadState = AudioDataLoadState.Unloaded };
            clip.name = name;
            try
            {
                using (var reader = new WaveFileReader(new MemoryStream(wav)))
                {
                    clip.samples = (int)reader.SampleCount;
                    clip.channels = reader.WaveFormat.Channels;
                    clip.frequency = reader.WaveFormat.SampleRate;
                }
            }
            catch (Exception)
            {
                clip._wav = null;
            }
            return clip;
        }

        /// <summary>
        /// Decodes a WAV file's samples (-1..1, interleaved) and reads its format.
        /// </summary>
        internal static float[] DecodeWav(Stream stream, out int channels, out int frequency)
        {
            using (var reader = new WaveFileReader(stream))
            {
                channels = reader.WaveFormat.Channels;
                frequency = reader.WaveFormat.SampleRate;
                var data = new float[reader.SampleCount * channels];
                var provider = reader.ToSampleProvider();
                int read = 0;
                int count;
                while (read < data.Length && (count = provider.Read(new Span<float>(data, read, data.Length - read))) > 0)
                {
                    read += count;
                }
                return data;
            }
        }

        public bool LoadAudioData()
        {
            if (loadState == AudioDataLoadState.Loaded)
            {
                return true;
            }

            try
            {
                int wavChannels;
                int wavFrequency;
                _data = DecodeWav(new MemoryStream(_wav), out wavChannels, out wavFrequency);
                loadState = AudioDataLoadState.Loaded;
            }
            catch (Exception)
            {
                loadState = AudioDataLoadState.Failed;
            }
            _wav = null;
            return loadState == AudioDataLoadState.Loaded;
        }

        /// <summary>
        /// Fills data from sample offsetSamples on, wrapping round to the clip's start.
        /// </summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (!Prepare())
            {
                return false;
            }

            int start = offsetSamples * channels % _data.Length;
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = _data[(start + i) % _data.Length];
            }
            return true;
        }

        /// <summary>
        /// Writes data from sample offsetSamples on, wrapping round to the clip's start.
        /// </summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (!LoadAudioData() || _data.Length == 0)
            {
                return false;
            }

            int start = offsetSamples * channels % _data.Length;
            for (int i = 0; i < data.Length; i++)
            {
                _data[(start + i) % _data.Length] = data[i];
            }
            return true;
        }

        /// <summary>
        /// Brings the samples up to date for reading; false when there are none.
        /// </summary>
        internal bool Prepare()
        {
            if (BeforeRead != null)
            {
                BeforeRead();
            }
            return LoadAudioData() && _data.Length > 0;
        }

        /// <summary>
        /// One sample of a channel at a sample frame inside the clip (for AudioSource's spectrum).
        /// </summary>
        internal float Sample(int frame, int channel)
        {
            return _data[frame * channels + channel];
        }
    }
}
