// Stand-in for the Unity engine, written for this game (AlneLin lunar base): JsonUtility over serialized fields (System.Text.Json, enums as numbers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private const int MaxDepth = 10;
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                WriteObject(writer, obj, 0);
            }
            return System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException(nameof(type));
            // Any type with a constructor is built here, MonoBehaviour and ScriptableObject
            // included. Unity's FromJson throws an ArgumentException for those types and requires
            // FromJsonOverwrite instead.
            object target = Create(type);
            FromJsonOverwrite(json, target);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            JsonDocument document;
            try
            {
                document = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true });
            }
            catch (JsonException failure)
            {
                throw new ArgumentException("JSON parse error: " + failure.Message, failure);
            }
            using (document)
            {
                if (document.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                ReadObject(document.RootElement, objectToOverwrite);
            }
        }

        private static object Create(Type type)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        private static FieldInfo[] FieldsOf(Type type)
        {
            if (s_Fields.TryGetValue(type, out FieldInfo[] cached)) return cached;
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            var list = new List<FieldInfo>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!IsSupported(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            var fields = list.ToArray();
            s_Fields[type] = fields;
            return fields;
        }

        private static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);

        private static Type ElementOf(Type type) => type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];

        private static bool IsSupported(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string)) return type != typeof(IntPtr) && type != typeof(UIntPtr);
            // Fields holding UnityEngine.Object references are dropped entirely. Unity's
            // JsonUtility writes them as an object carrying the instance ID.
            if (typeof(Delegate).IsAssignableFrom(type) || typeof(Object).IsAssignableFrom(type)) return false;
            if ((type.IsArray && type.GetArrayRank() == 1) || IsList(type))
            {
                Type element = ElementOf(type);
                return !element.IsArray && !IsList(element) && IsSupported(element);
            }
            if (type.IsAbstract || type.IsInterface || type.IsGenericTypeDefinition) return false;
            return type.IsDefined(typeof(SerializableAttribute), false) || (type.IsValueType && type.Assembly == typeof(Object).Assembly);
        }

        private static void WriteObject(Utf8JsonWriter writer, object obj, int depth)
        {
            writer.WriteStartObject();
            // Fields are taken from the value's runtime type, so a derived instance stored in a
            // base-typed field also writes its extra fields; Unity writes nested objects by the
            // field's declared type.
            foreach (FieldInfo f in FieldsOf(obj.GetType()))
            {
                Type type = f.FieldType;
                if (depth >= MaxDepth && !type.IsPrimitive && !type.IsEnum && type != typeof(string)) continue;
                writer.WritePropertyName(f.Name);
                WriteValue(writer, f.GetValue(obj), type, depth + 1);
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, Type type, int depth)
        {
            if (type == typeof(string)) writer.WriteStringValue((string)value ?? "");
            else if (type == typeof(bool)) writer.WriteBooleanValue((bool)value);
            else if (type == typeof(float)) writer.WriteNumberValue(Finite((float)value));
            else if (type == typeof(double)) writer.WriteNumberValue(Finite((double)value));
            else if (type == typeof(char)) writer.WriteNumberValue((char)value);
            else if (type.IsEnum) writer.WriteNumberValue(Convert.ToInt64(value));
            else if (type == typeof(ulong)) writer.WriteNumberValue((ulong)value);
            else if (type.IsPrimitive) writer.WriteNumberValue(Convert.ToInt64(value));
            else if (type.IsArray || IsList(type))
            {
                writer.WriteStartArray();
                Type element = ElementOf(type);
                if (value != null)
                {
                    foreach (object item in (IEnumerable)value) WriteValue(writer, item, element, depth);
                }
                writer.WriteEndArray();
            }
            else WriteObject(writer, value ?? Create(type), depth);
        }

        private static float Finite(float v) => float.IsNaN(v) ? 0f : float.IsPositiveInfinity(v) ? float.MaxValue : float.IsNegativeInfinity(v) ? float.MinValue : v;

        private static double Finite(double v) => double.IsNaN(v) ? 0d : double.IsPositiveInfinity(v) ? double.MaxValue : double.IsNegativeInfinity(v) ? double.MinValue : v;

        private static void ReadObject(JsonElement element, object target)
        {
            var byName = new Dictionary<string, JsonElement>();
            foreach (JsonProperty property in element.EnumerateObject()) byName[property.Name] = property.Value;
            foreach (FieldInfo f in FieldsOf(target.GetType()))
            {
                if (!byName.TryGetValue(f.Name, out JsonElement value)) continue;
                if (ReadValue(value, f.FieldType, f.GetValue(target), out object result)) f.SetValue(target, result);
            }
        }

        private static bool ReadValue(JsonElement element, Type type, object existing, out object result)
        {
            result = null;
            try
            {
                if (type == typeof(string))
                {
                    if (element.ValueKind != JsonValueKind.String) return false;
                    result = element.GetString();
                    return true;
                }
                if (type == typeof(bool))
                {
                    if (element.ValueKind == JsonValueKind.True || element.ValueKind == JsonValueKind.False) result = element.GetBoolean();
                    else if (element.ValueKind == JsonValueKind.Number) result = element.GetDouble() != 0d;
                    else return false;
                    return true;
                }
                if (type.IsPrimitive || type.IsEnum)
                {
                    if (element.ValueKind != JsonValueKind.Number) return false;
                    if (type == typeof(float)) result = (float)element.GetDouble();
                    else if (type == typeof(double)) result = element.GetDouble();
                    else
                    {
                        long whole = element.TryGetInt64(out long l) ? l : (long)element.GetDouble();
                        result = type.IsEnum ? Enum.ToObject(type, whole) : Convert.ChangeType(whole, type);
                    }
                    return true;
                }
                if (type.IsArray || IsList(type))
                {
                    if (element.ValueKind != JsonValueKind.Array) return false;
                    Type itemType = ElementOf(type);
                    var items = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        items.Add(ReadValue(item, itemType, null, out object value) ? value : Default(itemType));
                    }
                    if (type.IsArray)
                    {
                        var array = Array.CreateInstance(itemType, items.Count);
                        for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                        result = array;
                    }
                    else
                    {
                        var list = (IList)Activator.CreateInstance(type);
                        foreach (object item in items) list.Add(item);
                        result = list;
                    }
                    return true;
                }
                if (element.ValueKind != JsonValueKind.Object) return false;
                object target = existing ?? Create(type);
                ReadObject(element, target);
                result = target;
                return true;
            }
            catch (Exception failure) when (failure is FormatException || failure is OverflowException || failure is InvalidOperationException || failure is InvalidCastException)
            {
                return false;
            }
        }

        private static object Default(Type type) => type.IsValueType || type == typeof(string) || IsSupported(type) ? Create(type) : null;
    }
}
