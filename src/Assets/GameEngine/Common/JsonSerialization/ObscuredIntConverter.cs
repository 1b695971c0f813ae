/*
 * Lets Json.NET write an ObscuredInt as a plain integer and read it back from a numeric token, so
 * saved JSON holds the number itself.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;

namespace Assets.GameEngine.Common.JsonSerialization
{
    /// <summary>
    /// Stores an ObscuredInt as the plain number it holds.
    /// </summary>
    internal class ObscuredIntConverter : JsonConverter<ObscuredInt>
    {
        public override void WriteJson(JsonWriter writer, ObscuredInt value, JsonSerializer serializer)
        {
            writer.WriteValue((int)value);
        }

        public override ObscuredInt ReadJson(JsonReader reader, Type objectType, ObscuredInt existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Json.NET reads integers as long, which Convert.ToInt32 narrows, throwing
            // OverflowException past the int range; a null token gives 0, and the implicit
            // conversion wraps the result again.
            return Convert.ToInt32(reader.Value);
        }
    }
}
