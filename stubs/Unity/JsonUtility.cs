// Part of the stand-in of the Unity engine (stubs/Unity): JsonUtility, over the fields Unity serializes
// (public or [SerializeField], not static, not [NonSerialized]), with Unity's rules for absent and null
// values; Newtonsoft.Json does the parsing and writing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type type = obj.GetType();
            if (type.IsPrimitive || type == typeof(string) || type.IsArray || Serialization.IsList(type)) return "{}";
            StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
            using (JsonTextWriter writer = new JsonTextWriter(text))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                Serialization.WriteObject(writer, obj, 0);
            }
            return text.ToString();
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type.IsPrimitive || type == typeof(string) || type.IsArray || Serialization.IsList(type))
                throw new ArgumentException("JSON must represent an object type.");
            // A type derived from UnityEngine.Object is built and filled here, whereas Unity's
            // FromJson throws an ArgumentException for such types and accepts them only through
            // FromJsonOverwrite.
            return Serialization.ReadObject(Parse(json), Serialization.Create(type), 0);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            Serialization.ReadObject(Parse(json), objectToOverwrite, 0);
        }

        static JObject Parse(string json)
        {
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    JToken token = JToken.ReadFrom(reader);
                    return token as JObject ?? throw new ArgumentException("JSON must represent an object type.");
                }
            }
            catch (JsonReaderException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
        }
    }

    internal static class Serialization
    {
        const int MaxDepth = 10;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        static bool IsPlain(Type type) { return type.IsPrimitive || type.IsEnum || type == typeof(string); }

        // A [Serializable] class or struct of the project (not a System collection such as Dictionary).
        static bool IsRecord(Type type)
        {
            return !typeof(Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false)
                && !type.IsAbstract && !type.IsArray && !IsPlain(type) && !type.ContainsGenericParameters
                && (type.Namespace == null || !type.Namespace.StartsWith("System"));
        }

        static Type ElementType(Type type)
        {
            if (type.IsArray) return type.GetArrayRank() == 1 ? type.GetElementType() : null;
            return IsList(type) ? type.GetGenericArguments()[0] : null;
        }

        static bool IsSerializable(Type type)
        {
            Type element = ElementType(type);
            if (element != null) return ElementType(element) == null && IsSerializable(element);
            return IsPlain(type) || typeof(Object).IsAssignableFrom(type) || IsRecord(type);
        }

        internal static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
                List<Type> chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
                List<FieldInfo> fields = new List<FieldInfo>();
                foreach (Type t in chain)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly
                            && IsSerializable(f.FieldType))
                            fields.Add(f);
                return fieldCache[type] = fields.ToArray();
            }
        }

        internal static object Create(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        internal static void WriteObject(JsonWriter writer, object obj, int depth)
        {
            writer.WriteStartObject();
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                writer.WritePropertyName(f.Name);
                WriteValue(writer, f.GetValue(obj), f.FieldType, depth + 1);
            }
            writer.WriteEndObject();
        }

        static void WriteValue(JsonWriter writer, object value, Type type, int depth)
        {
            if (type == typeof(string)) writer.WriteValue((string)value ?? "");
            else if (type.IsEnum) writer.WriteValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            else if (type.IsPrimitive) writer.WriteValue(value);
            else if (typeof(Object).IsAssignableFrom(type))
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }
            else if (ElementType(type) != null)
            {
                writer.WriteStartArray();
                if (value != null)
                    foreach (object item in (IEnumerable)value) WriteValue(writer, item, ElementType(type), depth);
                writer.WriteEndArray();
            }
            else if (depth > MaxDepth)
            {
                writer.WriteStartObject();
                writer.WriteEndObject();
            }
            else WriteObject(writer, value ?? Create(type), depth);
        }

        internal static object ReadObject(JObject json, object target, int depth)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
                if (json.TryGetValue(f.Name, out JToken token) && !typeof(Object).IsAssignableFrom(f.FieldType))
                    f.SetValue(target, ReadValue(token, f.FieldType, f.GetValue(target), depth + 1));
            return Normalize(target, depth);
        }

        static object ReadValue(JToken token, Type type, object existing, int depth)
        {
            if (token.Type == JTokenType.Null) return Default(type, depth);
            if (type == typeof(string))
            {
                if (token.Type == JTokenType.Object || token.Type == JTokenType.Array) return "";
                if (token.Type == JTokenType.Boolean) return (bool)token ? "true" : "false";
                return Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
            }
            if (type.IsEnum && token.Type == JTokenType.String)
                return Enum.TryParse(type, (string)token, true, out object parsed) ? parsed : Activator.CreateInstance(type);
            if (type.IsPrimitive || type.IsEnum)
            {
                try
                {
                    if (type == typeof(bool) && token.Type == JTokenType.Integer) return (long)token != 0;
                    return type.IsEnum ? Enum.ToObject(type, token.ToObject<long>()) : token.ToObject(type);
                }
                catch (Exception)
                {
                    return Activator.CreateInstance(type);
                }
            }
            Type element = ElementType(type);
            if (element != null)
            {
                IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                if (token is JArray array)
                    foreach (JToken item in array) items.Add(ReadValue(item, element, null, depth));
                if (!type.IsArray) return items;
                Array result = Array.CreateInstance(element, items.Count);
                items.CopyTo(result, 0);
                return result;
            }
            if (depth > MaxDepth || !(token is JObject obj)) return Default(type, depth);
            return ReadObject(obj, existing ?? Create(type), depth);
        }

        static object Default(Type type, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (IsList(type) || (IsRecord(type) && depth <= MaxDepth)) return Normalize(Create(type), depth);
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        // Unity leaves no null string, array, list or nested serializable object behind.
        static object Normalize(object target, int depth)
        {
            if (IsList(target.GetType())) return target;
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                object value = f.GetValue(target);
                if (value == null) f.SetValue(target, Default(f.FieldType, depth + 1));
                else if (IsRecord(f.FieldType) && !f.FieldType.IsValueType && depth < MaxDepth) Normalize(value, depth + 1);
            }
            return target;
        }

        // Instantiate's copy of a component: serializable fields only, objects of the copied tree remapped.
        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(source.GetType()))
                f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type type = value.GetType();
            if (IsPlain(type) || type.IsValueType) return value;
            if (ElementType(type) != null)
            {
                IList source = (IList)value;
                IList copy = type.IsArray ? Array.CreateInstance(type.GetElementType(), source.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < source.Count; i++)
                {
                    if (type.IsArray) copy[i] = CopyValue(source[i], map, depth);
                    else copy.Add(CopyValue(source[i], map, depth));
                }
                return copy;
            }
            if (!IsRecord(type) || depth > MaxDepth) return value;
            object record = Create(type);
            foreach (FieldInfo f in Fields(type))
                f.SetValue(record, CopyValue(f.GetValue(value), map, depth + 1));
            return record;
        }
    }
}
