// Stand-in for the engine's JsonUtility (UnityEngine): maps the serialized fields of [Serializable] types
// (public or [SerializeField], not readonly or [NonSerialized]) to JSON objects. Supported field types:
// primitives, strings, enums (as numbers), nested serializable classes and structs, arrays and List<T> of these.
// Objects are made without calling their constructors, as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        // Nested objects deeper than this are not written (self-referencing types end here).
        private const int MaxDepth = 10;

        /// <summary>
        /// Unity also offers ToJson(obj, prettyPrint) for indented output, as well as
        /// FromJson(string, Type) and FromJsonOverwrite. This stub has only compact ToJson and
        /// generic FromJson.
        /// </summary>
        public static string ToJson(object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            JsonWriterOptions options = new JsonWriterOptions
            {
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
                {
                    WriteObject(writer, obj, 0);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>A new T filled from the JSON object; fields the JSON lacks keep their zero values.</summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            object target = RuntimeHelpers.GetUninitializedObject(typeof(T));
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    if (document.RootElement.ValueKind != JsonValueKind.Object)
                    {
                        throw new ArgumentException("JSON must represent an object type.");
                    }
                    ReadObject(document.RootElement, target);
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            return (T)target;
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            Stack<Type> chain = new Stack<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                chain.Push(t);
            }
            foreach (Type t in chain)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || !IsSerializable(field.FieldType)
                        || (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true)))
                    {
                        continue;
                    }
                    yield return field;
                }
            }
        }

        private static bool IsSerializable(Type type)
        {
            Type elementType;
            return IsElement(type) || (IsList(type, out elementType) && IsElement(elementType));
        }

        private static bool IsElement(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || IsRecord(type);
        }

        /// <summary>A [Serializable] class or struct of the program's own (the runtime's collections and such excluded).</summary>
        private static bool IsRecord(Type type)
        {
            return type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && !type.IsInterface
                && !type.IsPrimitive && !type.IsEnum && !typeof(Delegate).IsAssignableFrom(type)
                && (type.Namespace == null || !type.Namespace.StartsWith("System", StringComparison.Ordinal));
        }

        private static bool IsList(Type type, out Type elementType)
        {
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                elementType = type.GetElementType();
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                elementType = type.GetGenericArguments()[0];
                return true;
            }
            elementType = null;
            return false;
        }

        private static void WriteObject(Utf8JsonWriter writer, object obj, int depth)
        {
            writer.WriteStartObject();
            foreach (FieldInfo field in Fields(obj.GetType()))
            {
                Type elementType;
                bool nested = IsRecord(field.FieldType) || (IsList(field.FieldType, out elementType) && IsRecord(elementType));
                if (nested && depth >= MaxDepth)
                {
                    continue;
                }
                writer.WritePropertyName(field.Name);
                WriteValue(writer, field.GetValue(obj), field.FieldType, depth);
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, Type type, int depth)
        {
            Type elementType;
            if (type == typeof(string))
            {
                // The engine keeps no null strings: they are written empty.
                writer.WriteStringValue((string)value ?? string.Empty);
            }
            else if (type == typeof(bool))
            {
                writer.WriteBooleanValue((bool)value);
            }
            else if (type == typeof(float))
            {
                writer.WriteNumberValue((float)value);
            }
            else if (type == typeof(double))
            {
                writer.WriteNumberValue((double)value);
            }
            else if (type == typeof(ulong))
            {
                writer.WriteNumberValue((ulong)value);
            }
            else if (type.IsPrimitive || type.IsEnum)
            {
                writer.WriteNumberValue(Convert.ToInt64(value));
            }
            else if (IsList(type, out elementType))
            {
                // A null list is written empty.
                writer.WriteStartArray();
                if (value != null)
                {
                    foreach (object item in (IList)value)
                    {
                        WriteValue(writer, item, elementType, depth);
                    }
                }
                writer.WriteEndArray();
            }
            else
            {
                // A null object is written with its fields' zero values.
                WriteObject(writer, value ?? RuntimeHelpers.GetUninitializedObject(type), depth + 1);
            }
        }

        private static void ReadObject(JsonElement json, object target)
        {
            foreach (FieldInfo field in Fields(target.GetType()))
            {
                JsonElement value;
                if (json.TryGetProperty(field.Name, out value))
                {
                    field.SetValue(target, ReadValue(value, field.FieldType, field.GetValue(target)));
                }
            }
        }

        /// <summary>The value of the given type that the JSON holds; current when the JSON holds another kind.</summary>
        private static object ReadValue(JsonElement json, Type type, object current)
        {
            Type elementType;
            JsonValueKind kind = json.ValueKind;
            if (kind == JsonValueKind.Null)
            {
                return type.IsValueType ? current : null;
            }
            if (type == typeof(string))
            {
                return kind == JsonValueKind.String ? json.GetString() : current;
            }
            if (type == typeof(bool))
            {
                return kind == JsonValueKind.True || kind == JsonValueKind.False ? json.GetBoolean() : current;
            }
            if (type.IsPrimitive || type.IsEnum)
            {
                if (kind != JsonValueKind.Number)
                {
                    return current;
                }
                if (type == typeof(float) || type == typeof(double))
                {
                    return Convert.ChangeType(json.GetDouble(), type);
                }
                long number;
                if (!json.TryGetInt64(out number))
                {
                    number = (long)json.GetDouble();
                }
                return type.IsEnum ? Enum.ToObject(type, number) : Convert.ChangeType(number, type);
            }
            if (IsList(type, out elementType))
            {
                if (kind != JsonValueKind.Array)
                {
                    return current;
                }
                IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (JsonElement item in json.EnumerateArray())
                {
                    object zero = elementType.IsValueType ? Activator.CreateInstance(elementType) : null;
                    items.Add(ReadValue(item, elementType, zero));
                }
                if (!type.IsArray)
                {
                    return items;
                }
                Array array = Array.CreateInstance(elementType, items.Count);
                items.CopyTo(array, 0);
                return array;
            }
            if (kind != JsonValueKind.Object)
            {
                return current;
            }
            object target = current ?? RuntimeHelpers.GetUninitializedObject(type);
            ReadObject(json, target);
            return target;
        }
    }
}
