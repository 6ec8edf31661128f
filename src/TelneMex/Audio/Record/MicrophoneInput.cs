using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace TelneMex.Audio.Record
{
    /// <summary>
    /// Компонент, отвечающий за работу с микрофоном.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class MicrophoneInput : MonoBehaviour
    {
        #region Const Fields

        /// <summary>
        /// The Record repeat period in seconds and the step added to the record time. The looping
        /// microphone buffer holds two periods, so the microphone never laps the read position.
        /// </summary>
        private const int _AUDIO_LENGTH = 1;

        #endregion

        #region Serializable Fields

        /// <summary>
        /// Аудио.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("audioSource")]
        private AudioSource _audioSource;

        /// <summary>
        /// Микрофон.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("microphone")]
        private string _microphone;

        /// <summary>
        /// Время записи.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("recordTime")]
        private int _recordTime;

        /// <summary>
        /// Частота дискретизации (Частота семплирования) — величина, обратная интервалу времени между замерами непрерывного сигнала,
        /// измеряется в герцах и показывает, сколько раз в секунду проводятся измерения величины. В одном оцифрованном сигнале может использоваться различная частота дискретизации для каналов (например, музыка воспроизводится на частоте около 40 кГц, в то время как речь сэмплируется на аудиоплату со скоростью 22,05 кГц и ниже).
        /// </summary>
		[SerializeField]
		[FormerlySerializedAs("audioSampleRate")]
        private int _sampleRate = 44100;
        
        /// <summary>
        /// Компонент отображения аудиоресурса.
        /// </summary>
        [SerializeField]
        private MonoBehaviour _visualizer;

        #endregion

        #region Private Fields
        
        /// <summary>
        /// Массив записанных данных.
        /// </summary>
        private readonly List<float> _fullSource = new List<float>();

        /// <summary>
        /// Позиция в буфере микрофона, с которой читается следующая порция.
        /// </summary>
        private int _readPosition;

        #endregion

        #region Public Properties

        /// <summary>
        /// Состояние паузы.
        /// </summary>
        public bool IsPaused { get; private set; }
        
        /// <summary>
        /// Источник.
        /// </summary>
        public static MicrophoneInput Instance { get; private set; }

        /// <summary>
        /// Источник 2.
        /// </summary>
        public AudioSource AudioSource
        {
            get { return _audioSource; }
        }

        /// <summary>
        /// Время записи.
        /// </summary>
        public int RecordTime
        {
            get { return _recordTime; }
        }

        #endregion

        #region Private Methods
        
        /// <summary>
        /// Метод, вызываемый при пробуждении.
        /// </summary>
        private void Awake()
        {
            Instance = this;

            // With no devices the name stays as it was serialized.
            if (Microphone.devices.Length > 0)
            {
                _microphone = Microphone.devices[0];
            }
        }

        /// <summary>
        /// Метод для получения отформатированного временного значения.
        /// </summary>
        /// <param name="value">Значение времени.</param>
        /// <returns>Отформатированное значения времени.</returns>
        public static string GetFormattedTime(float value)
        {
            // Hours, minutes and seconds only, so days are dropped. For example, 3725 gives
            // "01h:02m:05s".
            TimeSpan timeSpan = TimeSpan.FromSeconds(value);
            return string.Format(
                "{0:D2}h:{1:D2}m:{2:D2}s",
                timeSpan.Hours,
                timeSpan.Minutes,
                timeSpan.Seconds);
        }

        /// <summary>
        /// Метод записи аудио.
        /// На базе основного - Invoke.
        /// </summary>
        private void Record()
        {
            if (_visualizer != null)
            {
                _visualizer.enabled = true;
            }

            if (IsPaused || !Microphone.IsRecording(_microphone))
            {
                return;
            }

            // Copies what the microphone wrote since the last call: from the read position up to
            // its write position, round the end of the looping buffer.
            int position = Microphone.GetPosition(_microphone);
            int count = (position - _readPosition + AudioSource.clip.samples) % AudioSource.clip.samples;
            float[] samples = new float[count * AudioSource.clip.channels];
            AudioSource.clip.GetData(samples, _readPosition);
            _readPosition = position;
            for (int i = 0; i < samples.Length; ++i)
            {
                _fullSource.Add(samples[i]);
            }

            // Counts seconds of recording, adding one for each Record call while not paused.
            _recordTime = RecordTime + _AUDIO_LENGTH;
        }

        /// <summary>
        /// Метод для остановки записи аудио.
        /// </summary>
        public void StopRecord()
        {
            if (_visualizer != null)
            {
                _visualizer.enabled = true;
            }

            // Gathers what the microphone wrote since the last Record, then ends the device, so no
            // more data arrives while the buffer is being turned into a clip.
            Record();
            Microphone.End(_microphone);
            AudioSource.Stop();
            CancelInvoke("Record");
            if (_fullSource.Count > 0)
            {
                string newClipName = string.Format("MICROPHONE{0}", DateTime.Now.ToBinary());
                // Created as mono, so the sample count equals the number of floats gathered. A
                // multi-channel buffer would play back at the wrong speed.
                AudioClip audioClip = AudioClip.Create(newClipName, _fullSource.Count, 1, _sampleRate, false);
                audioClip.SetData(_fullSource.ToArray(), 0);
                AudioSource.clip = audioClip;
                AudioSource.loop = false;
            }

            // Clears the buffer even when no clip was made, so the next session starts empty.
            _fullSource.Clear();
        }

        /// <summary>
        /// Метод для установки состояния паузы.
        /// </summary>
        public void PauseRecord(bool resumeIfPaused = true)
        {
            // Условие для возобновления записи.
            if (resumeIfPaused && IsPaused)
            {
                IsPaused = false;
                // Gathering goes on from what the microphone writes from now on.
                _readPosition = Microphone.GetPosition(_microphone);
            }
            // Условие постановки записи на паузу.
            else
            {
                IsPaused = true;
            }
        }
        
        /// <summary>
        /// Метод для обновления состояния записи звука с микрофона.
        /// </summary>
        public void UpdateMicrophone()
        {
            if (0 == Microphone.devices.Length)
            {
                return;
            }

            AudioSource.Stop();
            _fullSource.Clear();


            // Starts a looping two-second buffer that Record reads from once per second.
            AudioSource.clip = Microphone.Start(_microphone, true, _AUDIO_LENGTH * 2, _sampleRate);
            _recordTime = 0;
            _readPosition = 0;
            AudioSource.loop = true;
            if (Microphone.IsRecording(_microphone))
            {
                // Ожидание начала записи: пустой цикл выполняется,
                // пока позиция микрофона не станет больше нуля.
                do
                {
                }
                while (Microphone.GetPosition(_microphone) <= 0);

                Debug.Log("recording started with " + _microphone);
                AudioSource.Play();
                // Record is called by name, so renaming that method breaks this call without a
                // compile error. CancelInvoke in StopRecord uses the same string.
                // A restart (OpenPanel starts twice) keeps one timer, so each second is gathered once.
                CancelInvoke("Record");
                InvokeRepeating("Record", 0f, _AUDIO_LENGTH);
            }
            else
            {
                Debug.Log(_microphone + " doesn't work!");
            }
        }
        
        #endregion
    }
}
