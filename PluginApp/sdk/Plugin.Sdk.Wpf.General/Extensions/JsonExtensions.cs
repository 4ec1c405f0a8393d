using Newtonsoft.Json;

namespace Plugin.Sdk.Extensions
{
    /// <summary>
    /// JSON
    /// </summary>
    public static class JsonExtensions
    {
        /// <summary>
        /// Объект в JSON
        /// </summary>
        public static string ToJson(this object value, Formatting formatting = Formatting.None)
        {
            return JsonConvert.SerializeObject(value, formatting);
        }

        /// <summary>
        /// Объект из JSON
        /// </summary>
        public static T GetObjectFromJson<T>(this string json)
        {
            // Malformed JSON throws a JsonException, which is not caught here; the JSON literal
            // null gives default(T).
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
