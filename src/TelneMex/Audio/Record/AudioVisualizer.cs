using UnityEngine;
using UnityEngine.Serialization;

namespace TelneMex.Audio.Record
{
    /// <summary>
    /// Класс, наследованный от <see cref="MonoBehaviour"/>,
    /// отвечающий за отображения аудиоресурса.
    /// </summary>
    public class AudioVisualizer : MonoBehaviour
    {
        #region Serializable Fields

        /// <summary>
        /// Компонент для работы с микрофоном.
        /// </summary>
        [SerializeField]
        private MicrophoneInput _input;

        /// <summary>
        /// Массив из объектов UI, которые будут визуализировать аудиоресурс.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("audioSpectrumObjects")]
        private Transform[] _audioSpectrumObjects;

        /// <summary>
        /// Тип окна спектра.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("fftWindow")]
        private FFTWindow _spectrumWindowType;

        /// <summary>
        /// Масштаб.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("heightMultiplier")]
        [Range(1f, 100f)]
        private float _scale;

        /// <summary>
        /// Время затухания.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("lerpTime")]
        private float _interpolationTime = 1f;

        /// <summary>
        /// Количество выборки.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("numberOfSamples")]
        [Range(64f, 8192f)]
        private int _numberOfSamples = 1024;
        
        #endregion

        #region Private Methods

        /// <summary>
        /// Метод вызывается каждый кадр.
        /// </summary>
        private void Update()
        {
            // Nothing is drawn while there is no microphone component or recording is paused, and
            // the bars keep their last heights.
            if (_input == null || _input.IsPaused)
            {
                return;
            }

            // Создание выборки аудио.
            float[] spectrumData = new float[_numberOfSamples];
            // Reads channel 0 of the AudioSource on this same object, which is the microphone clip
            // while recording is live.
            GetComponent<AudioSource>().GetSpectrumData(spectrumData, 0, _spectrumWindowType);

            // Отображение звуковой волны.
            for (int i = 0; i < _audioSpectrumObjects.Length; i++)
            {
                // Шаблон просчета спектра.
                float targetScale = spectrumData[i] * _scale;

                // Lerp - интерполяция между текущим масштабом по y и целевым масштабом.
                float spectrumScale =
                    Mathf.Lerp(
                        _audioSpectrumObjects[i].localScale.y,
                        targetScale,
                        _interpolationTime);

                // Новый вектор для локального отображения осей.
                Vector3 localScale =
                    new Vector3(
                        _audioSpectrumObjects[i].localScale.x,
                        spectrumScale,
                        _audioSpectrumObjects[i].localScale.z);
                _audioSpectrumObjects[i].localScale = localScale;
            }
        }
        
        #endregion
    }
}
