/*
 * Extension methods convert IJsonSerializable objects to and from JSON with Newtonsoft.Json.
 * Serializing omits null members and writes a "$type" only where a runtime type differs from the
 * declared one. Deserializing reads those "$type" names, but each one goes through the nested
 * binder, which accepts only IJsonSerializable types and arrays or List<T> of them. Any failure is
 * rethrown as a plain Exception naming the target type. Every call builds its own settings, so
 * calls share no state.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Evvavo.Data
{
    public static class JsonSerializer
    {
        public static string ToJson(this IJsonSerializable self)
        {
            var jsonSettings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Auto
            };
            return JsonConvert.SerializeObject(self, jsonSettings);
        }

        public static T JsonDeserialize<T>(this string json) where T : IJsonSerializable
        {
            try
            {
                var jsonSettings = new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.Auto,
                    SerializationBinder = new DataTypesBinder()
                };
                // A "$type" naming a type outside the data types makes the binder throw, which
                // lands in the catch below like any other parse error.
                return JsonConvert.DeserializeObject<T>(json, jsonSettings);
            }
            catch (System.Exception ex)
            {
                // The new exception does not keep ex as its inner exception, so callers get only
                // this text, and it embeds the whole input JSON.
                throw new System.Exception(
                    $"Can't deserialize {typeof(T)} json. Message: {ex.Message} Data: {json}");
            }
        }

        /// <summary>
        /// Same as JsonDeserialize but for a top-level JSON array; the binder also admits
        /// List&lt;T&gt; names, so a "$type" on the list itself still binds.
        /// </summary>
        public static List<T> JsonDeserializeList<T>(this string json) where T : IJsonSerializable
        {
            try
            {
                var jsonSettings = new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.Auto,
                    SerializationBinder = new DataTypesBinder()
                };
                return JsonConvert.DeserializeObject<List<T>>(json, jsonSettings);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(
                    $"Can't deserialize {typeof(T)} json. Message: {ex.Message} Data: {json}");
            }
        }

        /// <summary>
        /// Lets "$type" in the JSON name only the data types, and arrays or lists of them.
        /// </summary>
        private class DataTypesBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The base binder resolves the name through the named assembly before any check
                // happens here.
                var type = base.BindToType(assemblyName, typeName);
                // The element type is checked, not the container: License[] and List<License> both
                // check License. Only List<> is unwrapped, so another generic is checked as
                // itself, and a nested License[][] checks License[], which fails.
                var dataType = type.IsArray ? type.GetElementType()
                    : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0]
                    : type;
                // The resolved type is returned unchanged, so an array or list name binds to the
                // container type.
                if (typeof(IJsonSerializable).IsAssignableFrom(dataType)) return type;
                throw new JsonSerializationException($"{typeName} is not a data type.");
            }
        }
    }
}
