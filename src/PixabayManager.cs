/*
 * Searches the Pixabay image API and keeps each raw JSON response in PlayerPrefs for one day.
 * searchImages builds a sorted query string and hashes the full URL with MD5 to get a cache key.
 * It then either parses a cached response that is still valid, or starts the readFromURL
 * coroutine, which downloads the response, stores it and parses it. parseJsonResponse turns each
 * hit into a PixabayData and reports the list through onSearchResult and totalHits through
 * onMaxResultsCount; failures go to onApiError. Start loads the saved cache into mCache, and
 * saveCache rewrites the whole PlayerPrefs entry after each addition or removal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using MiniJSON;
using UnityEngine;

[Serializable]
public class PixabayData
{
    /// <summary>
    /// These fields match the keys of one hit in the API's JSON; parseJsonResponse fills each one
    /// from the key of the same name, leaving 0 or an empty string when the key is absent.
    /// </summary>
    public int id = 0;
    public int previewHeight = 0;
    public int likes = 0;
    public int favorites = 0;
    public string tags = string.Empty;
    public int webformatHeight = 0;
    public int views = 0;
    public int webformatWidth = 0;
    public int previewWidth = 0;
    public int comments = 0;
    public int downloads = 0;
    public string pageURL = string.Empty;
    public string previewURL = string.Empty;    
    public string webformatURL = string.Empty;
    public int imageWidth = 0;
    public int user_id = 0;
    public string user = string.Empty;
    public string type = string.Empty;
    public string userImageURL = string.Empty;
    public int imageHeight = 0;
}

[Serializable]
public class PixabayResult : UnityEngine.Events.UnityEvent<List<PixabayData>> { }

[Serializable]
public class PixabayFailEvent : UnityEngine.Events.UnityEvent<string>  { }

[Serializable]
public class PixabayCacheData
{
    /// <summary>
    /// cacheKey is the MD5 hex of the request URL, response is the raw JSON body, and validTo is a
    /// Unix timestamp in seconds after which searchImages drops the entry.
    /// </summary>
    public string cacheKey;
    public string response;
    public long validTo;
    public PixabayCacheData(string key, string resp, long expire)
    {
        cacheKey = key;
        response = resp;
        validTo = expire;
    }

    public string toJson()
    {
        return JsonUtility.ToJson(this);
    }

    public static PixabayCacheData fromJson(string json)
    {
        return JsonUtility.FromJson<PixabayCacheData>(json);
    }

    public string toString()
    {
        return
          "cacheKey=" + cacheKey +
          "response=" + response
          ;
    }
}

/// <summary>
/// JsonUtility cannot serialize a Dictionary, so the cache is flattened into this array field;
/// Start reads the same shape back and rebuilds the dictionary.
/// </summary>
[Serializable]
public class PixabayCacheWrapper
{
    public PixabayCacheData[] cache;
    public PixabayCacheWrapper(Dictionary<string, PixabayCacheData> data)
    {
        // A null dictionary leaves cache unset.
        if(null != data) {
            cache = new PixabayCacheData[data.Count];
            int index = 0;
            foreach(KeyValuePair<string, PixabayCacheData> kvp in data) {
                cache[index++] = kvp.Value;
            }
        }
    }

    public string toJson()
    {
        return JsonUtility.ToJson(this);
    }
}

public class PixabayManager : MonoBehaviour
{
    #region API
    private const string API_URL = "https://pixabay.com/api/?";
    #endregion
    
    #region Cache
    private const string CACHE_KEY = "FVSL_PIXABAY_CACHE";
    /// <summary>
    /// This many seconds is added to the current Unix time when a response is stored; a response
    /// saved at 1,000,000 stays valid until 1,086,400.
    /// </summary>
    private const int VALID_PERIOD = 86400; // 24h
    
    /// <summary>
    /// Keyed by the MD5 hex of the request URL; Start replaces this dictionary with the saved
    /// contents.
    /// </summary>
    private Dictionary<string, PixabayCacheData> mCache = new Dictionary<string, PixabayCacheData>();
    #endregion

    #region criticals
    private int mItemsPerPage = 200;
    public int itemsPerPage
    {
        get
        {
            return mItemsPerPage;
        }
        set
        {
            // Out-of-range values are pulled into 3..200, so 500 becomes 200 and 1 becomes 3;
            // searchImages sends this value as per_page.
            mItemsPerPage = Mathf.Clamp(value, 3, 200);
        }
    }

    [HideInInspector]
    public UnityEngine.Events.UnityEvent onRequestTooLong = new UnityEngine.Events.UnityEvent();
    #endregion

    [HideInInspector]
    public PixabayRequestsResult onApiError = new PixabayRequestsResult();
    [HideInInspector]
    public PixabayRequestsResult onMaxResultsCount = new PixabayRequestsResult(); 

    public PixabayResult onSearchResult = new PixabayResult();
    

    [HideInInspector]
    public PixabayFailEvent onTestFail = new PixabayFailEvent();
    [HideInInspector]
    public UnityEngine.Events.UnityEvent onTestOK = new UnityEngine.Events.UnityEvent();
    /// <summary>
    /// The result arrives later, through onTestOK or onTestFail, once the coroutine finishes.
    /// </summary>
    public void testKey(string key)
    {
        StartCoroutine(doTestKey(key));
    }

    public void searchImages(string query, int page, string apiKey)
    {
        string encodedQuery = WWW.EscapeURL(query);
        // The limit is checked on the escaped text, so characters that get percent-encoded count
        // for more than one character each.
        if (encodedQuery.Length > 100){
            onRequestTooLong.Invoke();
            return;
        }
            
        // The query is already escaped here, and prepareRequest adds no escaping of its own.
        Dictionary<string, string> prms = new Dictionary<string, string>();
        prms.Add("key", apiKey);
        prms.Add("page", "" + page);
        prms.Add("per_page", "" + mItemsPerPage);
        prms.Add("min_width", "640");
        prms.Add("min_height", "640");
        prms.Add("q", encodedQuery);
        
        string url = API_URL + prepareRequest(prms);
        
        // The hash covers the whole URL, including key, page and per_page, so changing any of
        // these gives a separate cache entry.
        string cacheKey = CalcMD5(url);
        if(mCache.ContainsKey(cacheKey))
        {
            PixabayCacheData cacheData;
            if(mCache.TryGetValue(cacheKey, out cacheData))
            {
                // An expired entry is removed and saved before the refetch, so readFromURL's
                // ContainsKey check lets the fresh response be stored.
                if(TimeUtils.DateTimeToUnixTimestamp(DateTime.Now) < cacheData.validTo)
                {
                    // A cache hit is parsed synchronously, so onSearchResult fires before
                    // searchImages returns; the network path fires later, from inside the
                    // coroutine.
                    parseJsonResponse(cacheData.response);
                }
                else
                {
                    mCache.Remove(cacheKey);
                    saveCache();
                    StartCoroutine(readFromURL(url));
                }
            }
            else
            {
                StartCoroutine(readFromURL(url));
            }
        }
        else
        {
            StartCoroutine(readFromURL(url));
        }
    }

    /// <summary>
    /// The pairs are sorted so the same parameters always produce the same URL, and so the same MD5
    /// key, whatever order they were added in. For example, "min_height=640" sorts before
    /// "min_width=640", and "page=1" before "per_page=200". A null dictionary gives an empty
    /// string.
    /// </summary>
    private string prepareRequest(Dictionary<string, string> prms)
    {
        string[] all = null;
        if(null != prms) {
            all = new string[prms.Count];
            int index = 0;
            foreach(KeyValuePair<string, string> kvp in prms) {
                all[index++] = kvp.Key + "=" + kvp.Value;
            }
            Array.Sort(all);
        }
        return null != all ? string.Join("&", all) : string.Empty;
    }

    private void parseJsonResponse(string json)
    {
        // The cast expects a JSON object at the top level; totalHits is read without a presence
        // check.
        Dictionary<string, object> dict = (Dictionary<string, object>) Json.Deserialize(json);
        object totalHits;
        dict.TryGetValue("totalHits", out totalHits);
        
        object respArr;
        // A missing "hits" key, or a null value under it, is reported as "Bad response".
        if(dict.TryGetValue("hits", out respArr)) {
            List<object> items = (List<object>) respArr;
            if(null != items) {
                List<PixabayData> result = new List<PixabayData>();
                foreach(object item in items) {
                    Dictionary<string, object> hit = (Dictionary<string, object>) item;
                    PixabayData data = new PixabayData();
                    data.id = readIntKey(hit, "id", 0);
                    data.previewHeight = readIntKey(hit, "previewHeight", 0);
                    data.likes = readIntKey(hit, "likes", 0);
                    data.favorites = readIntKey(hit, "favorites", 0);
                    data.tags = readStringKey(hit, "tags", string.Empty);
                    data.webformatHeight = readIntKey(hit, "webformatHeight", 0);
                    data.views = readIntKey(hit, "views", 0);
                    data.webformatWidth = readIntKey(hit, "webformatWidth", 0);
                    data.previewWidth = readIntKey(hit, "previewWidth", 0);
                    data.comments = readIntKey(hit, "comments", 0);
                    data.downloads = readIntKey(hit, "downloads", 0);
                    data.pageURL = readStringKey(hit, "pageURL", string.Empty);
                    data.previewURL = readStringKey(hit, "previewURL", string.Empty);
                    data.webformatURL = readStringKey(hit, "webformatURL", string.Empty);
                    data.imageWidth = readIntKey(hit, "imageWidth", 0);
                    data.user_id = readIntKey(hit, "user_id", 0);
                    data.user = readStringKey(hit, "user", string.Empty);
                    data.type = readStringKey(hit, "type", string.Empty);
                    data.userImageURL = readStringKey(hit, "userImageURL", string.Empty);
                    data.imageHeight = readIntKey(hit, "imageHeight", 0);
                    result.Add(data);
                }
                onSearchResult.Invoke(result);
                // The count is sent as a string; PixabayPageController parses it back to an int.
                onMaxResultsCount.Invoke(totalHits.ToString());
            } else {
                onApiError.Invoke("Bad response");
            }
        } else {
            onApiError.Invoke("Bad response");
        }
    }
    
    IEnumerator readFromURL(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            string json = www.text;
            string cacheKey = CalcMD5(url);
            if(!mCache.ContainsKey(cacheKey))
            {
                mCache.Add(cacheKey, new PixabayCacheData(cacheKey, json, TimeUtils.DateTimeToUnixTimestamp(DateTime.Now) + VALID_PERIOD));
                saveCache();
            }
            parseJsonResponse(json);
        }
        else
        {
            onApiError.Invoke(www.error);
        }
    }
    
    /// <summary>
    /// Sends a five-result request with a random query. Only whether the request produced an error
    /// matters; the body is not parsed and the cache is not touched.
    /// </summary>
    IEnumerator doTestKey(string apiKey)
    {
        System.Random rnd = new System.Random();
        Dictionary<string, string> prms = new Dictionary<string, string>();
        prms.Add("key", apiKey);
        prms.Add("page", "1");
        prms.Add("per_page", "5");
        prms.Add("q", WWW.EscapeURL("user " + rnd.Next(int.MaxValue)));
        string url = API_URL + prepareRequest(prms);
        
        WWW www = new WWW(url);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            onTestOK.Invoke();            
        }
        else
        {
            // The response body, when there is one, is passed on instead of the transport error
            // text.
            string message = string.IsNullOrEmpty(www.text) ? www.error : www.text;
            onTestFail.Invoke(message);
        }
    }

    /// <summary>
    /// The JSON value is converted with ToString and then int.Parse, so a value with a fractional
    /// part or a non-numeric value throws a FormatException instead of falling back to defVal.
    /// </summary>
    private int readIntKey(Dictionary<string, object> dict, string key, int defVal)
    {
        int val = defVal;
        object obj;
        if(null != dict && dict.TryGetValue(key, out obj)) {
            val = int.Parse(obj.ToString());
        }
        return val;
    }

    private string readStringKey(Dictionary<string, object> dict, string key, string defVal)
    {
        string val = defVal;
        object obj;
        if(null != dict && dict.TryGetValue(key, out obj)) {
            val = obj.ToString();
        }
        return val;
    }

    #region Cache
    /// <summary>
    /// Returns 32 lowercase hex characters for the 16-byte MD5 hash; empty or null input returns an
    /// empty string.
    /// </summary>
    private string CalcMD5(string s)
    {
        string md5 = string.Empty;
        if(!string.IsNullOrEmpty(s)) {
            MD5 md5Hash = new MD5CryptoServiceProvider();
            byte[] data = System.Text.Encoding.UTF8.GetBytes(s);
            byte[] hash = md5Hash.ComputeHash(data);
            System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();
            for(int i = 0; i < hash.Length; i++) {
                sBuilder.Append(hash[i].ToString("x2"));
            }
            md5 = sBuilder.ToString();
        }

        return md5;
    }

    private void saveCache()
    {
        // The whole dictionary is serialized into one PlayerPrefs string on every change, and Save
        // flushes it to disk right away.
        PlayerPrefs.SetString(CACHE_KEY, new PixabayCacheWrapper(mCache).toJson());
        PlayerPrefs.Save();
    }
    #endregion

    void Start()
    {
        // The default of an empty cache array keeps cacheData.cache non-null on the first run,
        // before anything has been saved.
        PixabayCacheWrapper cacheData = JsonUtility.FromJson<PixabayCacheWrapper>(PlayerPrefs.GetString(CACHE_KEY, "{\"cache\":[]}"));
        mCache = new Dictionary<string, PixabayCacheData>();
        if(cacheData.cache.Length > 0) {
            foreach(PixabayCacheData data in cacheData.cache) {
                // If the saved data holds the same cacheKey twice, Add throws here.
                mCache.Add(data.cacheKey, data);
            }
        }
    }
}
