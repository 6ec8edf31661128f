/*
 * Copies parsed JSON objects or string-keyed dictionaries into Hashtables and serializes
 * Hashtables back to JSON text through MiniJSON.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;

/// <summary>
///     Provides methods for working with JSON and Hashtables
/// </summary>
public class JSONUtils
{
    public static Hashtable FromString(string json)
    {
        var hash = new Hashtable();
        // The top-level JSON value must be an object, because the cast fails for arrays or
        // scalars.
        var dict = (Dictionary<string, object>) Json.Deserialize(json);
        foreach (var pair in dict)
        {
            hash.Add(pair.Key, pair.Value);
        }

        return hash;
    }

    public static Hashtable FromDictionary(Dictionary<string, object> dict)
    {
        var hash = new Hashtable();
        foreach (var pair in dict)
        {
            hash.Add(pair.Key, pair.Value);
        }

        return hash;
    }

    public static string ToString(Hashtable hash)
    {
        // Keys are taken with "as string", so a non-string key becomes null, which ToDictionary
        // rejects.
        var dict = hash.Cast<DictionaryEntry>().ToDictionary(entry => entry.Key as string, entry => entry.Value);
        return Json.Serialize(dict);
    }
}
