using UnityEngine;

namespace TelneMex.Audio.Record
{
    /// <summary>
    /// Window for recording from a microphone. Showing it starts a paused capture, and hiding it
    /// always stops and finalizes the recording.
    /// </summary>
    public class MicrophonePanel : UIWindow
    {
        #region Static Fields

        public static MicrophonePanel Instance;
        
        #endregion

        #region Serializable Fields

        [SerializeField]
        private GameObject buttonToStartRecord;
        [SerializeField]
        private GameObject informationText;
        [SerializeField]
        private GameObject microphoneVizualization;
        [SerializeField]
        private GameObject panel;
        
        #endregion

        #region Private Methods

        /// <summary>
        /// Метод, вызываемый при пробуждении.
        /// </summary>
        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Метод для проверки устройства микрофон.
        /// </summary>
        private void CheckMicrophone()
        {
            // Shows either the record controls or the information text, depending on whether any
            // device exists.
            buttonToStartRecord.SetActive(Microphone.devices.Length > 0);
            informationText.SetActive(Microphone.devices.Length <= 0);
            microphoneVizualization.SetActive(Microphone.devices.Length > 0);
            if (Microphone.devices.Length > 0)
            {
                // Restarts capture on each check, which discards any samples gathered so far.
                MicrophoneInput.Instance.UpdateMicrophone();
            }
        }
        
        #endregion
        
        #region Public Methods

        /// <summary>
        /// Метод для открытия окна записи аудио.
        /// </summary>
        public void OpenRecordAudioPanel()
        {
            // Stops and finalizes the recording into a clip before the start animation runs.
            // HideWindow then calls StopRecord again, and that second call finds an empty buffer.
            MicrophoneInput.Instance.StopRecord();
            StartCoroutine(StartRecordAnimation.Instance.AnimateText());
            HideWindow();
        }

        /// <summary>
        /// Метод для открытия окна.
        /// </summary>
        public void OpenPanel()
        {
            // ShowWindow already runs CheckMicrophone, so opening the panel this way restarts the
            // microphone twice.
            ShowWindow();
            CheckMicrophone();
        }

        /// <summary>
        /// Метод для закрытия окна.
        /// </summary>
        public void ClosePanel()
        {
            HideWindow();
        }
        
        /// <summary>
        /// Метод для задания действия при отображении окна.
        /// </summary>
        public override void ShowWindow()
        {
            base.ShowWindow();
            panel.SetActive(true);
            CheckMicrophone();
            // Passing false always pauses, so nothing is collected until PauseRecord is called
            // with resumeIfPaused left true.
            MicrophoneInput.Instance.PauseRecord(false);
        }

        /// <summary>
        /// Метод для задания действия при скрытии окна.
        /// </summary>
        public override void HideWindow()
        {
            base.HideWindow();
            panel.SetActive(false);
            MicrophoneInput.Instance.StopRecord();
        }

        /// <summary>
        /// Метод для реализации логики при нажатии на кнопку Esc.
        /// </summary>
        public override void OnEscKeyCode()
        {
            ClosePanel();
        }

        /// <summary>
        /// Метод для реализации логики при нажатии на кнопку Enter.
        /// </summary>
        public override void OnReturnKeyCode()
        {
            OpenRecordAudioPanel();
        }
        
        #endregion
    }
}
