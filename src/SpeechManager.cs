/*
 * Wraps the Watson speech-to-text service so a caller can fetch the available recognition models,
 * start recognition of an audio clip with a chosen model, and receive the outcome through two
 * events. CreateSpeechToTextInstance must run first, because every other member except
 * StopRecognize reads the service instance. GetLanguageList must then succeed before Recognize,
 * which looks up model names in the dictionary that call builds. Each recognition response fires
 * either the ready or the fail event and then clears the listeners of both events, so subscribers
 * hear one result only.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

using IBM.Watson.DeveloperCloud.Services.SpeechToText.v1;
using IBM.Watson.DeveloperCloud.Utilities;


/// <summary>
/// Event fired when speech-to-text translation completes without 
/// error
/// </summary>
public class SpeechTextReady: UnityEvent<SpeechRecognitionEvent>{}

/// <summary>
/// Event fired when speech-to-text translation encounters an error 
/// </summary>
public class SpeechTextFail: UnityEvent<string>{}

public class SpeechManager
{
	#region Constants

    /// <summary>
    /// Models whose language equals this code are placed at the head of the list that
    /// GetLanguageList returns.
    /// </summary>
    private const string DEFAULT_LANGUAGE = "en-US";
	
	#endregion

    #region Private members

    /// <summary>
    /// Maps each model description to its model. It stays null until GetLanguageList's callback
    /// receives a non-empty model set, and it is replaced wholesale on each later success.
    /// </summary>
    private Dictionary<string, Model> languages = null;

    /// <summary>
    /// Stays null until CreateSpeechToTextInstance runs, and is replaced each time that method
    /// runs.
    /// </summary>
    SpeechToText speechToTextInstance = null;

	#endregion

    #region Public members

	/// <summary>
	/// IBM's cloud credentials
	/// </summary>
	/// <value>The credentials.</value>
    internal Credentials Credentials { get; private set; }

	/// <summary>
	/// Event fired when speech-to-text translation encounters an error
	/// </summary>
	internal SpeechTextFail onSpeechTextFail = new SpeechTextFail();
	
	/// <summary>
	/// Event fired when speech-to-text translation completes without 
	/// error
	/// </summary>
	internal SpeechTextReady onSpeechTextReady = new SpeechTextReady();

	/// <summary>
	/// Reads the service instance directly, so it is valid only after CreateSpeechToTextInstance.
	/// </summary>
	internal bool isRecognize { get { return speechToTextInstance.IsListening; } }

	#endregion

	#region Public functions

    /// <summary>
    /// Configures speechToTextInstance instance from the given credentials
    /// </summary>
    public void CreateSpeechToTextInstance(string user, string password, string authenticationToken, string url)
    {
        // Stops any listening on the instance that is about to be replaced.
        StopRecognize();

        Credentials credentials = new Credentials(user, password);

        // The URL and token are set on the credentials before the service is built from them.
        credentials.Url = url;
        credentials.AuthenticationToken = authenticationToken;  
        Credentials = credentials;

        speechToTextInstance = new SpeechToText(Credentials);
        // Service errors are only logged here and are not forwarded to onSpeechTextFail.
        speechToTextInstance.OnError = OnSpeechToTextError;

    }

    public void StopRecognize()
    {
        // The null check lets this method run before any instance exists.
        if (speechToTextInstance != null)
        {
            if (speechToTextInstance.IsListening)
            {
                speechToTextInstance.StopListening();
            }
        }
    }

    /// <summary>
    /// Recognize.
    /// </summary>
    /// <param name="audioClip">Audio clip.</param>
    /// <param name="languageModelDescription">language model description</param>
    /// <returns>true if recognize started</returns>
    public bool Recognize(AudioClip audioClip, string languageModelDescription)
    {
        // The description must be one of the keys that GetLanguageList loaded. This lookup sits
        // outside the try, so a missing key or an unloaded list throws to the caller instead of
        // returning false.
        speechToTextInstance.RecognizeModel = languages[languageModelDescription].name;
        
        // Turns on word timestamps, turns off silence detection and keeps only the best
        // alternative for each result.
        speechToTextInstance.EnableTimestamps = true;
        speechToTextInstance.DetectSilence = false;
        speechToTextInstance.MaxAlternatives = 1;

        try
        {
            // The service's return value becomes the result, and HandleOnRecognize receives the
            // response later.
            return speechToTextInstance.Recognize(audioClip, HandleOnRecognize);
        }
        catch(Exception e)
        {
            // Any exception raised while starting is written out and reported as false.
            Console.WriteLine(e);
            return false;
        }
    }
    #endregion

    #region Private functions

    /// <summary>
    /// Recognize callback.
    /// </summary>
    /// <param name="resultEvent">Result event.</param>
    private void HandleOnRecognize(SpeechRecognitionEvent resultEvent)
    {
        // A null event or an event with zero results counts as a failure.
        if (resultEvent != null && resultEvent.results.Length > 0)
        {
            onSpeechTextReady.Invoke(resultEvent);
        }
        else
        {
            onSpeechTextFail.Invoke("Recognition response empty for some unknown reason");
        }

        // Listeners are cleared after either outcome, so handlers added before Recognize receive
        // exactly one result.
        RemoveAllListeners();
    }

    /// <summary>
    /// Gets languages list.
    /// </summary>
    /// <param name="callback">Callback.</param>
    internal void GetLanguageList(UnityAction<IList<string>> callback)
    {
        // Runs when the model list arrives; it rebuilds the languages dictionary and hands back
        // the model descriptions.
        SpeechToText.OnGetModels onGetModels = (ModelSet models, string data) =>
        {
            // When no models arrive, the languages dictionary keeps its previous contents.
            if (models == null || models.models.Length == 0)
            {
                callback(null);
                return;
            }
            IList<string> result = new List<string>();
            languages = new Dictionary<string, Model>();
            foreach (Model model in models.models)
            {
                // Dictionary.Add throws on a repeated description, so model descriptions must be
                // unique.
                languages.Add(model.description, model);
                // Example: models described A (fr-FR), B (en-US) and C (de-DE) produce the list B,
                // A, C. Several en-US models all go to the front, in reverse order, because each
                // is inserted at index 0.
                if (model.language.Equals(DEFAULT_LANGUAGE))
                    result.Insert(0, model.description);
                else
                    result.Add(model.description);
            }

            if(callback != null)
                callback(result);

        };
        // If the request starts, the result arrives through onGetModels. Otherwise a warning is
        // shown and the callback is never invoked.
        if (speechToTextInstance.GetModels(onGetModels))
            return;
        MessageController.Instance.ShowWarningMessage("Failed to get list of languages");
    }


    /// <summary>
    /// Remove all listeners
    /// </summary>
    internal void RemoveAllListeners()
    {
        // Clears every listener on both events, including listeners that other code added.
        onSpeechTextReady.RemoveAllListeners();
        onSpeechTextFail.RemoveAllListeners();
    }

    #endregion

    #region Event handling

    /// <summary>
    /// Registered on the service in CreateSpeechToTextInstance; it only logs the error.
    /// </summary>
    private void OnSpeechToTextError(string error)
    {
        Debug.LogError("OnSpeechToTextError message: " + error);
    }

    #endregion
}
