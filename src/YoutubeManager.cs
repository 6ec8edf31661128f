/*
 * Talks to the YouTube Data API and Google's OAuth endpoints with WWW requests run as coroutines.
 * ReadCategories fills videoCategories with the categories a video may be given. StartLogin runs
 * the device sign-in flow and keeps the access token with its expiry in memory only. UploadVideo
 * sends one multipart request signed with that token, so sign-in has to come first. Category and
 * upload results arrive through the UnityEvent fields, and sign-in results through the callbacks
 * passed in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Speaks to the video site: reads the video categories with the API key, signs in by the OAuth
/// device flow and uploads a video with its snippet and status in one multipart request.
/// </summary>
public class YoutubeManager : MonoBehaviour
{
    private const string _API_KEY = "editor-api-key";
    private const string _CLIENT_ID = "editor-desktop.apps.googleusercontent.com";
    private const string _CLIENT_SECRET = "editor-client-secret";
    private const string _SCOPE = "https://www.googleapis.com/auth/youtube";

    /// <summary>
    /// The region is fixed, so the categories listed are those offered for that region.
    /// </summary>
    private const string _CATEGORIES_URL = "https://www.googleapis.com/youtube/v3/videoCategories?part=snippet&regionCode=US&key=";
    private const string _DEVICE_CODE_URL = "https://oauth2.googleapis.com/device/code";
    private const string _TOKEN_URL = "https://oauth2.googleapis.com/token";
    private const string _UPLOAD_URL = "https://www.googleapis.com/upload/youtube/v3/videos?part=snippet,status&uploadType=multipart";
    private const string _DEVICE_GRANT = "urn:ietf:params:oauth:grant-type:device_code";

    public UnityEvent successRetrievingGroups = new UnityEvent();
    public YoutubeApiError failRetrievingGroups = new YoutubeApiError();
    public YoutubeUploadSuccess successUploadVideo = new YoutubeUploadSuccess();
    public YoutubeApiError failUploadVideo = new YoutubeApiError();

    private string _accessToken;
    /// <summary>
    /// Local time, set together with the token. Nothing is saved, so a restart needs a new sign-in.
    /// </summary>
    private DateTime _tokenExpiry;

    /// <summary>
    /// The categories a video can be given, read by ReadCategories.
    /// </summary>
    public YoutubeGroupBrief[] videoCategories { get; private set; }

    public bool isAuthenificated
    {
        // Both checks are needed: Logout clears only the token, and a kept token still counts as
        // missing once its expiry passes.
        get { return !string.IsNullOrEmpty(_accessToken) && DateTime.Now < _tokenExpiry; }
    }

    public void ReadCategories()
    {
        StartCoroutine(DoReadCategories());
    }

    public void StartLogin(UnityAction onSuccess, UnityAction<string> onFail)
    {
        StartCoroutine(DoLogin(onSuccess, onFail));
    }

    public void Logout()
    {
        // Only forgets the token locally. Nothing is sent to the server.
        _accessToken = null;
    }

    /// <summary>
    /// The category goes as its id and the status as private, public or unlisted.
    /// </summary>
    public void UploadVideo(string path, string title, string description, int categoryId, string status)
    {
        StartCoroutine(DoUploadVideo(path, title, description, categoryId, status));
    }

    private IEnumerator DoReadCategories()
    {
        var request = new WWW(_CATEGORIES_URL + WWW.EscapeURL(_API_KEY));
        yield return request;
        if (!string.IsNullOrEmpty(request.error))
        {
            failRetrievingGroups.Invoke(GetApiError(request));
            yield break;
        }

        var result = JsonUtility.FromJson<YoutubeGroupResult>(request.text);
        // Only assignable categories are kept, since the others cannot be set on an upload.
        videoCategories = result.items
            .Where(item => item.snippet.assignable)
            .Select(item => new YoutubeGroupBrief(item.id, item.snippet.title))
            .ToArray();
        successRetrievingGroups.Invoke();
    }

    /// <summary>
    /// Asks for a device code, opens the page where the user enters it, then polls the token
    /// endpoint at the interval given until the sign-in is granted or refused.
    /// </summary>
    private IEnumerator DoLogin(UnityAction onSuccess, UnityAction<string> onFail)
    {
        // The first argument of PostForm is the address, and the name and value pairs follow.
        var request = PostForm(_DEVICE_CODE_URL, "client_id", _CLIENT_ID, "scope", _SCOPE);
        yield return request;
        if (!string.IsNullOrEmpty(request.error))
        {
            onFail.Invoke(GetOAuthError(request));
            yield break;
        }

        var deviceCode = JsonUtility.FromJson<DeviceCodeResult>(request.text);
        // The user enters the shown user_code on the opened page. Meanwhile this coroutine keeps
        // polling with device_code, which never leaves the app.
        Application.OpenURL(deviceCode.verification_url);
        MessageController.Instance.ShowWarningMessage(
            LocalizationManager.sharedInstance.Localize("To sign in, enter this code on the page opened in your browser:")
            + " " + deviceCode.user_code);

        var interval = deviceCode.interval;
        while (true)
        {
            yield return new WaitForSeconds(interval);
            request = PostForm(_TOKEN_URL, "client_id", _CLIENT_ID, "client_secret", _CLIENT_SECRET,
                "device_code", deviceCode.device_code, "grant_type", _DEVICE_GRANT);
            yield return request;
            // WWW sets error on a failing HTTP status, and a sign-in still awaited comes back as
            // one. So the error branch reads the body to tell waiting apart from failure.
            if (string.IsNullOrEmpty(request.error))
            {
                var token = JsonUtility.FromJson<TokenResult>(request.text);
                _accessToken = token.access_token;
                // expires_in is in seconds: 3599 puts the expiry just under an hour from now.
                _tokenExpiry = DateTime.Now.AddSeconds(token.expires_in);
                onSuccess.Invoke();
                yield break;
            }

            var error = ParseJson<OAuthErrorResult>(request.text);
            var code = error == null ? string.Empty : error.error;
            // Each slow_down adds 5 seconds to the wait, so 5 becomes 10, then 15.
            // authorization_pending keeps the pace. Any other code, or a body that is not JSON,
            // ends the flow through onFail. The loop ends only on one of these answers.
            if (code == "slow_down")
            {
                interval += 5;
            }
            else if (code != "authorization_pending")
            {
                onFail.Invoke(GetOAuthError(request));
                yield break;
            }
        }
    }

    private IEnumerator DoUploadVideo(string path, string title, string description, int categoryId, string status)
    {
        // The category is sent as a string, while the status text is passed on unchecked.
        var metadata = new VideoResource
        {
            snippet = new VideoSnippet { title = title, description = description, categoryId = categoryId.ToString() },
            status = new VideoStatus { privacyStatus = status }
        };
        // A random hex GUID, so the boundary line is not expected to occur inside the metadata or
        // the video bytes.
        var boundary = Guid.NewGuid().ToString("N");
        // Part one is the JSON metadata, part two the raw file. Every boundary line is preceded by
        // "--" and separated by CRLF, and the closing boundary is followed by "--".
        var head = Encoding.UTF8.GetBytes(
            "--" + boundary + "\r\nContent-Type: application/json; charset=UTF-8\r\n\r\n" + JsonUtility.ToJson(metadata)
            + "\r\n--" + boundary + "\r\nContent-Type: video/*\r\n\r\n");
        var tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
        // The whole file is read into memory and copied once more into the body, so a large video
        // needs roughly twice its size in memory.
        var body = head.Concat(File.ReadAllBytes(path)).Concat(tail).ToArray();
        var headers = new Dictionary<string, string>
        {
            { "Authorization", "Bearer " + _accessToken },
            { "Content-Type", "multipart/related; boundary=" + boundary }
        };

        var request = new WWW(_UPLOAD_URL, body, headers);
        yield return request;
        if (string.IsNullOrEmpty(request.error))
        {
            // The id in the response is the new video's id.
            successUploadVideo.Invoke(JsonUtility.FromJson<UploadResult>(request.text).id);
        }
        else
        {
            failUploadVideo.Invoke(GetApiError(request));
        }
    }

    /// <summary>
    /// Posts name and value pairs as an URL-encoded form.
    /// </summary>
    private static WWW PostForm(params string[] urlAndPairs)
    {
        var form = new StringBuilder();
        // Pairs start after the address: ("url", "a", "1", "b", "2") gives "a=1&b=2". An odd
        // number of pair entries makes index + 1 run past the end.
        for (var index = 1; index < urlAndPairs.Length; index += 2)
        {
            form.Append(index > 1 ? "&" : string.Empty)
                .Append(WWW.EscapeURL(urlAndPairs[index])).Append('=').Append(WWW.EscapeURL(urlAndPairs[index + 1]));
        }
        var headers = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
        return new WWW(urlAndPairs[0], Encoding.UTF8.GetBytes(form.ToString()), headers);
    }

    /// <summary>
    /// The API's message from an error body ({"error": {"code", "message", "errors"}}), else the
    /// transport error.
    /// </summary>
    private static string GetApiError(WWW request)
    {
        var container = ParseJson<YoutubeErrorContainer>(request.text);
        // A body without an error object parses to null fields, so the transport text such as the
        // HTTP status line is used instead.
        return container != null && container.error != null && !string.IsNullOrEmpty(container.error.message)
            ? container.error.message
            : request.error;
    }

    /// <summary>
    /// The sign-in's description from an error body ({"error", "error_description"}), else its
    /// code, else the transport error.
    /// </summary>
    private static string GetOAuthError(WWW request)
    {
        var error = ParseJson<OAuthErrorResult>(request.text);
        if (error == null || string.IsNullOrEmpty(error.error))
        {
            return request.error;
        }
        // The description is preferred over the code: "access_denied" is shown only when no
        // description came with it.
        return string.IsNullOrEmpty(error.error_description) ? error.error : error.error_description;
    }

    /// <summary>
    /// Null for a body that is no JSON object.
    /// </summary>
    private static T ParseJson<T>(string text) where T : class
    {
        try
        {
            // An empty body gives null without parsing. Malformed JSON makes JsonUtility throw
            // ArgumentException, which is caught below.
            return string.IsNullOrEmpty(text) ? null : JsonUtility.FromJson<T>(text);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    /// <summary>
    /// JsonUtility matches by field name, so these names follow the JSON keys exactly. Keys missing
    /// from a response leave their fields at the default, 0 or null.
    /// </summary>
    [Serializable]
    private class DeviceCodeResult
    {
        public string device_code;
        public string user_code;
        public string verification_url;
        public int interval;
    }

    [Serializable]
    private class TokenResult
    {
        public string access_token;
        public int expires_in;
    }

    [Serializable]
    private class OAuthErrorResult
    {
        public string error;
        public string error_description;
    }

    [Serializable]
    private class VideoSnippet
    {
        public string title;
        public string description;
        public string categoryId;
    }

    [Serializable]
    private class VideoStatus
    {
        public string privacyStatus;
    }

    /// <summary>
    /// Serialized as {"snippet": {...}, "status": {"privacyStatus": ...}}, the shape of the
    /// upload's metadata part.
    /// </summary>
    [Serializable]
    private class VideoResource
    {
        public VideoSnippet snippet;
        public VideoStatus status;
    }

    [Serializable]
    private class UploadResult
    {
        public string id;
    }
}
