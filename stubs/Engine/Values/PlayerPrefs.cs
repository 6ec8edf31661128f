// Stand-in for the engine's PlayerPrefs (UnityEngine): kept in PlayerPrefs.json under persistentDataPath,
// read on first use and written by Save.
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                    {
                        using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(FilePath)))
                        {
                            foreach (JsonProperty property in document.RootElement.EnumerateObject())
                            {
                                _values[property.Name] = property.Value.GetString();
                            }
                        }
                    }
                }
                return _values;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        /// <summary>
        /// Unity also writes its preferences to disk by itself when the application quits. This
        /// stub writes the file only when Save is called, so values set after the last Save are
        /// lost when the process ends.
        /// </summary>
        public static void Save()
        {
            using (FileStream stream = File.Create(FilePath))
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                writer.WriteStartObject();
                foreach (KeyValuePair<string, string> pair in Values)
                {
                    writer.WriteString(pair.Key, pair.Value);
                }
                writer.WriteEndObject();
            }
        }

        /// <summary>Drops the values held in memory; the next call reads the file again.</summary>
        internal static void ResetCache()
        {
            _values = null;
        }
    }
}
