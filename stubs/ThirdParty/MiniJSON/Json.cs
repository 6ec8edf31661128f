// Stand-in for MiniJSON's Json (a third-party script): reads JSON text into dictionaries, lists and
// plain values, and writes such values back as JSON text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>
        /// Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, whole numbers long,
        /// other numbers double. Null text, or text that is not JSON, gives null.
        /// </summary>
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }

            var parser = new Parser(json);
            try
            {
                object value = parser.ParseValue();
                parser.SkipWhite();
                // Real MiniJSON returns the first value and ignores any text after it. This stub
                // returns null when anything but white space follows.
                return parser.AtEnd ? value : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes dictionaries as objects, lists as arrays, strings, numbers (invariant culture),
        /// bools and null; any other value is written as the string of its ToString().
        /// </summary>
        public static string Serialize(object obj)
        {
            var builder = new StringBuilder();
            WriteValue(builder, obj);
            return builder.ToString();
        }

        private static void WriteValue(StringBuilder builder, object value)
        {
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string)
            {
                WriteString(builder, (string) value);
            }
            else if (value is bool)
            {
                builder.Append((bool) value ? "true" : "false");
            }
            else if (value is IDictionary)
            {
                builder.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in (IDictionary) value)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    first = false;
                    WriteString(builder, entry.Key.ToString());
                    builder.Append(':');
                    WriteValue(builder, entry.Value);
                }
                builder.Append('}');
            }
            else if (value is IList)
            {
                builder.Append('[');
                bool first = true;
                foreach (object item in (IList) value)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }
                    first = false;
                    WriteValue(builder, item);
                }
                builder.Append(']');
            }
            else if (!(value is char) && (value.GetType().IsPrimitive || value is decimal))
            {
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                WriteString(builder, value.ToString());
            }
        }

        private static void WriteString(StringBuilder builder, string text)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                int escape = "\"\\\b\f\n\r\t".IndexOf(c);
                if (escape >= 0)
                {
                    builder.Append('\\').Append("\"\\bfnrt"[escape]);
                }
                else if (c < ' ')
                {
                    builder.Append("\\u").Append(((int) c).ToString("x4"));
                }
                else
                {
                    builder.Append(c);
                }
            }
            builder.Append('"');
        }

        private sealed class Parser
        {
            private readonly string _text;
            private int _pos;

            internal Parser(string text)
            {
                _text = text;
            }

            internal bool AtEnd
            {
                get { return _pos >= _text.Length; }
            }

            internal void SkipWhite()
            {
                while (!AtEnd && char.IsWhiteSpace(_text[_pos]))
                {
                    _pos++;
                }
            }

            internal object ParseValue()
            {
                SkipWhite();
                switch (AtEnd ? '\0' : _text[_pos])
                {
                    case '{': return ParseContainer(new Dictionary<string, object>(), null);
                    case '[': return ParseContainer(null, new List<object>());
                    case '"': return ParseString();
                    case 't': Expect("true"); return true;
                    case 'f': Expect("false"); return false;
                    case 'n': Expect("null"); return null;
                    default: return ParseNumber();
                }
            }

            private char Next()
            {
                if (AtEnd)
                {
                    throw new FormatException("Unexpected end of JSON text");
                }
                return _text[_pos++];
            }

            private void Expect(string word)
            {
                if (string.CompareOrdinal(_text, _pos, word, 0, word.Length) != 0)
                {
                    throw new FormatException("Unexpected JSON at " + _pos);
                }
                _pos += word.Length;
            }

            /// <summary>An object (into a Dictionary) or, with no dictionary, an array (into a List).</summary>
            private object ParseContainer(Dictionary<string, object> members, List<object> items)
            {
                char close = members != null ? '}' : ']';
                _pos++;
                SkipWhite();
                if (!AtEnd && _text[_pos] == close)
                {
                    _pos++;
                    return (object) members ?? items;
                }
                while (true)
                {
                    if (members != null)
                    {
                        SkipWhite();
                        if (AtEnd || _text[_pos] != '"')
                        {
                            throw new FormatException("Expected a key at " + _pos);
                        }
                        string key = ParseString();
                        SkipWhite();
                        Expect(":");
                        members[key] = ParseValue();
                    }
                    else
                    {
                        items.Add(ParseValue());
                    }
                    SkipWhite();
                    char c = Next();
                    if (c == close)
                    {
                        return (object) members ?? items;
                    }
                    if (c != ',')
                    {
                        throw new FormatException("Expected ',' or '" + close + "' at " + _pos);
                    }
                }
            }

            private string ParseString()
            {
                var builder = new StringBuilder();
                _pos++;
                while (true)
                {
                    char c = Next();
                    if (c == '"')
                    {
                        return builder.ToString();
                    }
                    if (c != '\\')
                    {
                        builder.Append(c);
                        continue;
                    }
                    c = Next();
                    int escape = "\"\\/bfnrt".IndexOf(c);
                    ushort code;
                    if (escape >= 0)
                    {
                        builder.Append("\"\\/\b\f\n\r\t"[escape]);
                    }
                    else if (c == 'u' && _pos + 4 <= _text.Length && ushort.TryParse(_text.Substring(_pos, 4),
                                 NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                    {
                        builder.Append((char) code);
                        _pos += 4;
                    }
                    else
                    {
                        throw new FormatException("Bad escape at " + _pos);
                    }
                }
            }

        private object ParseNumber()
            {
                int start = _pos;
                while (!AtEnd && "+-0123456789.eE".IndexOf(_text[_pos]) >= 0)
                {
                    _pos++;
                }
                string number = _text.Substring(start, _pos - start);
                long whole;
                // Real MiniJSON picks long only by the absence of '.', and a word that fails to
                // parse gives 0 there. This stub falls back to double, so "1e3" or an overflowing
                // whole number becomes a double, and it throws for text that is no number.
                if (number.IndexOfAny(new[] { '.', 'e', 'E' }) < 0
                    && long.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole))
                {
                    return whole;
                }
                double real;
                if (number.Length > 0
                    && double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
                {
                    return real;
                }
                throw new FormatException("Unexpected JSON at " + start);
            }
        }
    }
}
