// Stand-in for the engine's AudioSource and FFTWindow (UnityEngine): plays a clip silently, its play
// position following game time (Time.time); the spectrum is computed from the clip at that position.
using System;

namespace UnityEngine
{
    public enum FFTWindow
    {
        Rectangular,
        Triangle,
        Hamming,
        Hanning,
        Blackman,
        BlackmanHarris
    }

    public class AudioSource : Behaviour
    {
        private AudioClip _clip;
        private bool _playing;
        private float _startTime;

        public AudioClip clip
        {
            get { return _clip; }
            set
            {
                Stop();
                _clip = value;
            }
        }

        public bool loop { get; set; }

        /// <summary>
        /// Always 1 and read-only in this stub, unlike Unity, where volume can be set from 0 to 1.
        /// </summary>
        public float volume { get; } = 1f;

        public bool isPlaying
        {
            get
            {
                Position();
                return _playing;
            }
        }

        /// <summary>
        /// Plays from the start; a playing source starts again from the beginning.
        /// </summary>
        public void Play()
        {
            if (_clip == null)
            {
                return;
            }
            _playing = true;
            _startTime = Time.time;
        }

        public void Stop()
        {
            _playing = false;
        }

        /// <summary>
        /// Fills samples (a power of two long) with the amplitude of each band from 0 Hz to half the
        /// clip's frequency, from the last 2 * samples.Length samples of the channel before the play position.
        /// </summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            Array.Clear(samples, 0, samples.Length);
            if (!isPlaying || !_clip.Prepare())
            {
                return;
            }

            int size = samples.Length * 2;
            var real = new double[size];
            var imaginary = new double[size];
            double windowSum = 0;
            int position = Position();
            int length = _clip.samples;
            for (int i = 0; i < size; i++)
            {
                int frame = position - size + i;
                frame = loop ? ((frame % length) + length) % length : frame;
                double weight = Window(window, i, size);
                windowSum += weight;
                real[i] = frame < 0 ? 0 : _clip.Sample(frame, channel) * volume * weight;
            }

            Fft(real, imaginary);
            for (int k = 0; k < samples.Length; k++)
            {
                samples[k] = (float)(2 * Math.Sqrt(real[k] * real[k] + imaginary[k] * imaginary[k]) / windowSum);
            }
        }

        /// <summary>
        /// The play position: the game time since playing began; a clip that is not looped stops at its end.
        /// </summary>
        private int Position()
        {
            if (!_playing)
            {
                return 0;
            }

            long position = (long)((Time.time - _startTime) * _clip.frequency);
            if (position >= _clip.samples)
            {
                if (!loop || _clip.samples == 0)
                {
                    Stop();
                    return 0;
                }
                position %= _clip.samples;
            }
            return (int)position;
        }

        private static double Window(FFTWindow window, int i, int size)
        {
            double phase = 2 * Math.PI * i / (size - 1);
            switch (window)
            {
                case FFTWindow.Triangle:
                    return 1 - Math.Abs(2.0 * i / (size - 1) - 1);
                case FFTWindow.Hamming:
                    return 0.54 - 0.46 * Math.Cos(phase);
                case FFTWindow.Hanning:
                    return 0.5 * (1 - Math.Cos(phase));
                case FFTWindow.Blackman:
                    return 0.42 - 0.5 * Math.Cos(phase) + 0.08 * Math.Cos(2 * phase);
                case FFTWindow.BlackmanHarris:
                    return 0.35875 - 0.48829 * Math.Cos(phase) + 0.14128 * Math.Cos(2 * phase) - 0.01168 * Math.Cos(3 * phase);
                default:
                    return 1;
            }
        }

        /// <summary>
        /// In-place radix-2 FFT.
        /// </summary>
        private static void Fft(double[] real, double[] imaginary)
        {
            int n = real.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j ^= bit;
                if (i < j)
                {
                    double t = real[i];
                    real[i] = real[j];
                    real[j] = t;
                    t = imaginary[i];
                    imaginary[i] = imaginary[j];
                    imaginary[j] = t;
                }
            }

            for (int span = 2; span <= n; span <<= 1)
            {
                double angle = -2 * Math.PI / span;
                for (int start = 0; start < n; start += span)
                {
                    for (int k = 0; k < span / 2; k++)
                    {
                        double wr = Math.Cos(angle * k);
                        double wi = Math.Sin(angle * k);
                        int a = start + k;
                        int b = a + span / 2;
                        double br = real[b] * wr - imaginary[b] * wi;
                        double bi = real[b] * wi + imaginary[b] * wr;
                        real[b] = real[a] - br;
                        imaginary[b] = imaginary[a] - bi;
                        real[a] += br;
                        imaginary[a] += bi;
                    }
                }
            }
        }
    }
}
