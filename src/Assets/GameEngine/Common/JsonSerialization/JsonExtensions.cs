using Newtonsoft.Json;

namespace Assets.GameEngine.Common.JsonSerialization
{
    internal static class JsonExtensions
    {
        /// <summary>
        /// Read values replace the defaults that a new object starts with, so a list such as the
        /// owned skins is not added to its default items.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string ToJson(this object value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }

        public static T FromJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }
    }
}
