// Stand-in for the Unity engine (UnityEngine): JsonUtility over System.Text.Json with Unity's field rules, for running the project's code outside Unity.
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    /// <summary>
    /// Reads and writes the fields Unity serializes (public ones and [SerializeField] ones of
    /// [Serializable] types, arrays, lists, nested serializable classes and structs, Vector3/Color as
    /// {"x":..}); properties are not serialized, enums are numbers, fields missing from the JSON keep
    /// their values. Object references are left out.
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions compact = CreateOptions(false);
        private static readonly JsonSerializerOptions pretty = CreateOptions(true);

        public static string ToJson(object obj, bool prettyPrint)
        {
            return obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            try
            {
                return JsonSerializer.Deserialize(json, type, compact);
            }
            catch (JsonException exception)
            {
                throw new ArgumentException("JSON parse error: " + exception.Message, exception);
            }
        }

        private static JsonSerializerOptions CreateOptions(bool indented)
        {
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(UseSerializedFields);
            return new JsonSerializerOptions
            {
                WriteIndented = indented,
                IndentSize = 4,
                AllowTrailingCommas = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
                NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals,
                TypeInfoResolver = resolver,
            };
        }

        /// <summary>Replaces the contract's properties by the fields Unity would serialize.</summary>
        private static void UseSerializedFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
            {
                return;
            }
            Type type = info.Type;
            info.CreateObject = () => Serialization.CreateInstance(type);
            info.Properties.Clear();
            foreach (FieldInfo field in Serialization.SerializedFields(type))
            {
                Type element = Serialization.CollectionElement(field.FieldType);
                if (typeof(Object).IsAssignableFrom(element ?? field.FieldType))
                {
                    continue;
                }
                JsonPropertyInfo property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                property.Get = target => WithUnityDefault(field.GetValue(target), field.FieldType);
                property.Set = (target, value) => field.SetValue(target, value);
                info.Properties.Add(property);
            }
        }

        /// <summary>Unity writes null strings, arrays, lists and serializable classes as empty values.</summary>
        private static object WithUnityDefault(object value, Type type)
        {
            if (value != null || type.IsValueType)
            {
                return value;
            }
            if (type == typeof(string))
            {
                return "";
            }
            Type element = Serialization.CollectionElement(type);
            if (element != null)
            {
                return type.IsArray ? Array.CreateInstance(element, 0) : Activator.CreateInstance(type);
            }
            return Serialization.CreateInstance(type);
        }
    }
}
