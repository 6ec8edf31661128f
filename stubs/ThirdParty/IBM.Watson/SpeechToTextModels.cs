// Stand-in for the speech SDK's speech-to-text data models (IBM.Watson.DeveloperCloud, a
// third-party SDK): the model list and the recognition results the service answers.
namespace IBM.Watson.DeveloperCloud.Services.SpeechToText.v1
{
    public class ModelSet
    {
        public Model[] models { get; set; }
    }

    public class Model
    {
        public string name { get; set; }

        public string language { get; set; }

        /// <summary>Sampling rate in Hz the model is made for.</summary>
        public long rate { get; set; }

        public string description { get; set; }
    }

    public class SpeechRecognitionEvent
    {
        public SpeechRecognitionResult[] results { get; set; }
    }

    public class SpeechRecognitionResult
    {
        public bool final { get; set; }

        public SpeechRecognitionAlternative[] alternatives { get; set; }
    }

    public class SpeechRecognitionAlternative
    {
        public string transcript { get; set; }

        public double confidence { get; set; }

        /// <summary>Set when timestamps were asked for.</summary>
        public TimeStamp[] Timestamps { get; set; }
    }

    public class TimeStamp
    {
        public string Word { get; set; }

        /// <summary>Seconds from the clip's start.</summary>
        public double Start { get; set; }

        public double End { get; set; }
    }
}
