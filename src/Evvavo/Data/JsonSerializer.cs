using System.Collections.Generic;
using Newtonsoft.Json;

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
                    TypeNameHandling = TypeNameHandling.Auto
                };
                return JsonConvert.DeserializeObject<T>(json, jsonSettings);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(
                    $"Can't deserialize {typeof(T)} json. Message: {ex.Message} Data: {json}");
            }
        }

        public static List<T> JsonDeserializeList<T>(this string json) where T : IJsonSerializable
        {
            try
            {
                var jsonSettings = new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.Auto
                };
                return JsonConvert.DeserializeObject<List<T>>(json, jsonSettings);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(
                    $"Can't deserialize {typeof(T)} json. Message: {ex.Message} Data: {json}");
            }
        }
    }
}
