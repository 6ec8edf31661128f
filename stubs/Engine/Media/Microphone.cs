// Stand-in for the engine's Microphone (UnityEngine): one device, "Microphone", present only while the
// setting UNITY_MICROPHONE_WAV names a readable WAV file. Recording writes that file's samples (mono,
// resampled) into the clip as game time (Time.time) passes, silence after its end.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Microphone
    {
        private const string _DEVICE = "Microphone";

        /// <summary>
        /// The device hands samples over in blocks of 1/50 s; the first is there as soon as recording starts.
        /// </summary>
        private const int _BLOCKS_PER_SECOND = 50;

        private static string _wavPath;
        private static float[] _wav;
        private static int _wavFrequency;

        private static AudioClip _clip;
        private static float[] _input;
        private static bool _recording;
        private static bool _loop;
        private static float _startTime;
        private static long _written;

        public static string[] devices
        {
            get { return LoadWav() ? new[] { _DEVICE } : new string[0]; }
        }

        /// <summary>
        /// A clip of lengthSec seconds at frequency that the recording fills (round and round when loop).
        /// </summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (!IsDevice(deviceName))
            {
                Debug.LogError("Starting Microphone failed. Unknown device " + deviceName);
                return null;
            }

            if (_clip != null)
            {
                _clip.BeforeRead = null;
            }
            _input = Resample(_wav, _wavFrequency, frequency);
            _clip = AudioClip.Create(_DEVICE, lengthSec * frequency, 1, frequency, false);
            _clip.BeforeRead = Pump;
            _loop = loop;
            _startTime = Time.time;
            _written = 0;
            _recording = true;
            Pump();
            return _clip;
        }

        public static void End(string deviceName)
        {
            if (IsDevice(deviceName))
            {
                Pump();
                _recording = false;
            }
        }

        public static bool IsRecording(string deviceName)
        {
            Pump();
            return _recording && IsDevice(deviceName);
        }

        /// <summary>
        /// The sample in the clip that recording writes next.
        /// </summary>
        public static int GetPosition(string deviceName)
        {
            if (!IsRecording(deviceName))
            {
                return 0;
            }
            return (int)(_written % _clip.samples);
        }

        private static bool IsDevice(string deviceName)
        {
            return (string.IsNullOrEmpty(deviceName) || deviceName == _DEVICE) && LoadWav();
        }

        /// <summary>
        /// Reads the WAV the setting names (again when the setting changes), mixed down to mono.
        /// </summary>
        private static bool LoadWav()
        {
            var path = Environment.GetEnvironmentVariable("UNITY_MICROPHONE_WAV");
            if (path != _wavPath)
            {
                _wavPath = path;
                _wav = null;
                try
                {
                    int channels;
                    float[] data;
                    using (var stream = File.OpenRead(path))
                    {
                        data = AudioClip.DecodeWav(stream, out channels, out _wavFrequency);
                    }
                    _wav = new float[data.Length / channels];
                    for (int i = 0; i < data.Length; i++)
                    {
                        _wav[i / channels] += data[i] / channels;
                    }
                }
                catch (Exception)
                {
                    _wav = null;
                }
            }
            return _wav != null;
        }

        private static float[] Resample(float[] source, int sourceFrequency, int frequency)
        {
            var result = new float[(long)source.Length * frequency / sourceFrequency];
            double step = (double)sourceFrequency / frequency;
            for (int i = 0; i < result.Length; i++)
            {
                double at = i * step;
                int index = (int)at;
                float next = index + 1 < source.Length ? source[index + 1] : source[index];
                result[i] = (float)(source[index] + (next - source[index]) * (at - index));
            }
            return result;
        }

        /// <summary>
        /// Writes the samples due by now (game time since Start, plus one block) into the clip.
        /// </summary>
        private static void Pump()
        {
            if (!_recording)
            {
                return;
            }

            int length = _clip.samples;
            int frequency = _clip.frequency;
            long due = (long)((Time.time - _startTime) * frequency) + frequency / _BLOCKS_PER_SECOND;
            if (!_loop)
            {
                due = Math.Min(due, length);
            }
            if (due <= _written)
            {
                return;
            }

            long from = Math.Max(_written, due - length);
            var block = new float[due - from];
            for (long i = from; i < due; i++)
            {
                block[i - from] = i < _input.Length ? _input[i] : 0f;
            }
            _clip.SetData(block, (int)(from % length));
            _written = due;
            if (!_loop && _written >= length)
            {
                _recording = false;
            }
        }
    }
}
