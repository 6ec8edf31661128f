// Stand-in for the speech SDK's SpeechToText together with the cloud service it calls
// (IBM.Watson.DeveloperCloud, a third-party SDK). The service's models are a small list; a clip is
// recognized from its samples: frames of 20 ms whose level reaches VoicedLevel are voiced, voiced
// frames less than 0.3 s apart form one stretch, and each stretch gives one final result naming its
// times. Answers come on a later frame, as the service's would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using IBM.Watson.DeveloperCloud.Utilities;
using ThirdParty;
using UnityEngine;

namespace IBM.Watson.DeveloperCloud.Services.SpeechToText.v1
{
    public class SpeechToText
    {
        public delegate void ErrorEvent(string error);

        public delegate void OnRecognize(SpeechRecognitionEvent results);

        public delegate void OnGetModels(ModelSet models, string customData);

        private const float FrameSeconds = 0.02f;
        private const int MaxGapFrames = 15;
        /// <summary>RMS level of a voiced frame relative to full scale (about -34 dBFS).</summary>
        private const float VoicedLevel = 0.02f;

        private readonly Credentials _credentials;
        private int _pending;
        private int _generation;

        public SpeechToText(Credentials credentials)
        {
            _credentials = credentials;
            RecognizeModel = "en-US_BroadbandModel";
            MaxAlternatives = 1;
        }

        public ErrorEvent OnError { get; set; }

        /// <summary>True while a recognition waits for its answer.</summary>
        public bool IsListening
        {
            get { return _pending > 0; }
        }

        public string RecognizeModel { get; set; }

        public bool EnableTimestamps { get; set; }

        /// <summary>When true, a clip with no voiced frame is not sent (Recognize reports an error).</summary>
        public bool DetectSilence { get; set; }

        /// <summary>Most alternatives per result; the stand-in finds one reading per stretch.</summary>
        public int MaxAlternatives { get; set; }

        /// <summary>Drops the answers of the recognitions still waiting.</summary>
        public void StopListening()
        {
            _pending = 0;
            _generation++;
        }

        /// <summary>False when the request cannot be sent; otherwise the callback gets the models later.</summary>
        public bool GetModels(OnGetModels callback, string customData = null)
        {
            if (!CanSend())
            {
                return false;
            }
            CoroutineHost.Run(AnswerModels(callback, customData));
            return true;
        }

        /// <summary>False when the request cannot be sent; otherwise the callback gets the results later.</summary>
        public bool Recognize(AudioClip clip, OnRecognize callback)
        {
            if (clip == null)
            {
                throw new ArgumentNullException("clip");
            }
            if (!CanSend())
            {
                return false;
            }
            if (Array.Find(CreateModels(), model => model.name == RecognizeModel) == null)
            {
                Error("Unknown model: " + RecognizeModel);
                return false;
            }

            var samples = new float[clip.samples * clip.channels];
            clip.GetData(samples, 0);
            List<SpeechRecognitionResult> results = FindStretches(samples, clip.channels, clip.frequency);
            if (DetectSilence && results.Count == 0)
            {
                Error("The clip holds no speech");
                return false;
            }

            _pending++;
            var answer = new SpeechRecognitionEvent { results = results.ToArray() };
            CoroutineHost.Run(AnswerRecognize(answer, callback, _generation));
            return true;
        }

        private IEnumerator AnswerRecognize(SpeechRecognitionEvent answer, OnRecognize callback, int generation)
        {
            yield return null;
            if (generation == _generation)
            {
                _pending--;
                callback(answer);
            }
        }

        private IEnumerator AnswerModels(OnGetModels callback, string customData)
        {
            yield return null;
            callback(new ModelSet { models = CreateModels() }, customData);
        }

        private List<SpeechRecognitionResult> FindStretches(float[] samples, int channels, int frequency)
        {
            var results = new List<SpeechRecognitionResult>();
            int totalFrames = samples.Length / channels;
            int frameLength = Math.Max(1, (int) (frequency * FrameSeconds));
            int frameCount = (totalFrames + frameLength - 1) / frameLength;
            int first = -1;
            int last = -1;
            int voiced = 0;
            for (int frame = 0; frame <= frameCount; frame++)
            {
                bool isVoiced = frame < frameCount
                                && Rms(samples, frame * frameLength * channels, frameLength * channels) >= VoicedLevel;
                if (first >= 0 && (frame == frameCount || (isVoiced && frame - last - 1 > MaxGapFrames)))
                {
                    double start = (double) first * frameLength / frequency;
                    double end = (double) Math.Min((last + 1) * frameLength, totalFrames) / frequency;
                    results.Add(CreateResult(start, end, Math.Round((double) voiced / (last - first + 1), 2)));
                    first = -1;
                    voiced = 0;
                }
                if (isVoiced)
                {
                    if (first < 0)
                    {
                        first = frame;
                    }
                    last = frame;
                    voiced++;
                }
            }
            return results;
        }

        private SpeechRecognitionResult CreateResult(double start, double end, double confidence)
        {
            var alternative = new SpeechRecognitionAlternative
            {
                transcript = string.Format(CultureInfo.InvariantCulture, "[speech {0:0.00}s-{1:0.00}s]", start, end),
                confidence = confidence
            };
            if (EnableTimestamps)
            {
                alternative.Timestamps = new[] { new TimeStamp { Word = "[speech]", Start = start, End = end } };
            }
            return new SpeechRecognitionResult { final = true, alternatives = new[] { alternative } };
        }

        private static float Rms(float[] samples, int offset, int count)
        {
            count = Math.Min(count, samples.Length - offset);
            double sum = 0;
            for (int i = offset; i < offset + count; i++)
            {
                sum += samples[i] * samples[i];
            }
            return (float) Math.Sqrt(sum / count);
        }

        private bool CanSend()
        {
            if (_credentials != null && _credentials.HasCredentials())
            {
                return true;
            }
            Error("No credentials to send the request with");
            return false;
        }

        private void Error(string message)
        {
            if (OnError != null)
            {
                OnError(message);
            }
        }

        private static Model[] CreateModels()
        {
            return new[]
            {
                CreateModel("en-US_BroadbandModel", 16000, "US English broadband model."),
                CreateModel("en-US_NarrowbandModel", 8000, "US English narrowband model."),
                CreateModel("en-GB_BroadbandModel", 16000, "GB English broadband model."),
                CreateModel("en-GB_NarrowbandModel", 8000, "GB English narrowband model."),
                CreateModel("de-DE_BroadbandModel", 16000, "German broadband model."),
                CreateModel("fr-FR_BroadbandModel", 16000, "French broadband model.")
            };
        }

        private static Model CreateModel(string name, long rate, string description)
        {
            return new Model { name = name, language = name.Substring(0, 5), rate = rate, description = description };
        }
    }
}
