// Stand-in for Unity's serialization (JsonUtility, PlayerPrefs, the field rules Instantiate also follows).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

#pragma warning disable SYSLIB0050
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }

    internal static class Serial
    {
        private static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type type)
        {
            if (fields.TryGetValue(type, out var result))
                return result;
            var list = new List<FieldInfo>();
            for (var t = type; t != null; t = t.BaseType)
                list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))));
            return fields[type] = list.ToArray();
        }

        internal static Type Element(Type t) =>
            !t.IsArray ? null : t.GetArrayRank() == 1 ? t.GetElementType() : typeof(void);

        /// <summary>
        /// The System namespace rule also rejects List&lt;T&gt;, so list fields are skipped by
        /// JsonUtility and Instantiate here, while Unity serializes List&lt;T&gt; of serializable
        /// elements.
        /// </summary>
        internal static bool IsSerializable(Type t, bool json) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || (!json && typeof(Object).IsAssignableFrom(t))
            || (Element(t) is Type e ? IsSerializable(e, json) && Element(e) == null
                : (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsInterface && !t.IsAbstract
                    && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System"));

        internal static object New(Type t) =>
            t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                ? RuntimeHelpers.GetUninitializedObject(t) : Activator.CreateInstance(t, true);

        internal static object Clone(object value, Type t, Dictionary<Object, Object> map)
        {
            if (value is null || t.IsPrimitive || t.IsEnum || value is string)
                return value;
            if (value is Object o)
                return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (Element(t) is Type e)
            {
                var source = (Array)value;
                var list = Array.CreateInstance(e, source.Length);
                for (int i = 0; i < source.Length; i++)
                    list.SetValue(Clone(source.GetValue(i), e, map), i);
                return list;
            }
            var copy = New(t);
            foreach (var f in Fields(t))
                if (IsSerializable(f.FieldType, false))
                    f.SetValue(copy, Clone(f.GetValue(value), f.FieldType, map));
            return copy;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            if (obj is null)
                return "";
            var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                Write(writer, obj, obj.GetType());
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return default;
            using (var document = JsonDocument.Parse(json))
                return (T)Read(document.RootElement, typeof(T), null);
        }

        private static void Write(Utf8JsonWriter w, object value, Type t)
        {
            if (t == typeof(string))
                w.WriteStringValue((string)value ?? "");
            else if (value is bool b)
                w.WriteBooleanValue(b);
            else if (value is float f)
                w.WriteNumberValue(f);
            else if (value is double d)
                w.WriteNumberValue(d);
            else if (t.IsPrimitive || t.IsEnum)
                w.WriteNumberValue(Convert.ToDecimal(value, CultureInfo.InvariantCulture));
            else if (Serial.Element(t) is Type e)
            {
                w.WriteStartArray();
                if (value != null)
                    foreach (var item in (Array)value)
                        Write(w, item, e);
                w.WriteEndArray();
            }
            else
            {
                (value as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                w.WriteStartObject();
                if (value != null)
                    foreach (var field in Serial.Fields(t))
                        if (Serial.IsSerializable(field.FieldType, true))
                        {
                            w.WritePropertyName(field.Name);
                            Write(w, field.GetValue(value), field.FieldType);
                        }
                w.WriteEndObject();
            }
        }

        private static object Read(JsonElement e, Type t, object current)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.String:
                    return t == typeof(string) ? e.GetString() : current;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return t == typeof(bool) ? e.GetBoolean() : current;
                case JsonValueKind.Number:
                    if (t.IsEnum)
                        return Enum.ToObject(t, e.GetInt64());
                    return t.IsPrimitive && t != typeof(bool) ? Convert.ChangeType(e.GetDecimal(), t, CultureInfo.InvariantCulture) : current;
                case JsonValueKind.Array:
                    if (!(Serial.Element(t) is Type element))
                        return current;
                    var list = Array.CreateInstance(element, e.GetArrayLength());
                    int i = 0;
                    foreach (var x in e.EnumerateArray())
                        list.SetValue(Read(x, element, null), i++);
                    return list;
                case JsonValueKind.Object:
                    if (t.IsPrimitive || t == typeof(string) || Serial.Element(t) != null)
                        return current;
                    var obj = current ?? Serial.New(t);
                    foreach (var field in Serial.Fields(t))
                        if (Serial.IsSerializable(field.FieldType, true) && e.TryGetProperty(field.Name, out var property))
                            field.SetValue(obj, Read(property, field.FieldType, field.GetValue(obj)));
                    (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                    return obj;
                default:
                    return current;
            }
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live in a JSON file, by default playerprefs.json relative to the current
        /// directory, instead of Unity's per-platform store such as the registry or a plist.
        /// </summary>
        private static string filePath = "playerprefs.json";
        private static Dictionary<string, string> data;

        public static string FilePath
        {
            get => filePath;
            set
            {
                filePath = value;
                data = null;
            }
        }

        private static Dictionary<string, string> Data =>
            data ?? (data = File.Exists(filePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(filePath)) : new Dictionary<string, string>());

        private static string Get(string key, char type) => Data.TryGetValue(key, out var v) && v[0] == type ? v.Substring(2) : null;

        /// <summary>
        /// Every Set rewrites the whole file at once; Unity keeps changes in memory until Save is
        /// called or the application quits.
        /// </summary>
        private static void Set(string key, char type, string value)
        {
            Data[key] = type + ":" + value;
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0) => Get(key, 'i') is string v ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0) => Get(key, 'f') is string v ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;

        public static void SetInt(string key, int value) => Set(key, 'i', value.ToString(CultureInfo.InvariantCulture));

        public static void SetFloat(string key, float value) => Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture));

        public static void SetString(string key, string value) => Set(key, 's', value);

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            File.WriteAllText(filePath, JsonSerializer.Serialize(Data));
        }
    }
}
