using System;
using System.Collections.Generic;
using MitaTix.Shared.Entities.Calculations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MitaTix.Shared.Entities.FileFormat
{
    /// <summary>
    /// Reads and writes calculation parameters as a JSON object keyed by parameter name. Keys may
    /// also be numbers (older files); keys this program does not know are skipped, so a record
    /// from a newer program still opens.
    /// </summary>
    public class CalculationParameterJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(Dictionary<CalculationParameter, string>);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var result = new Dictionary<CalculationParameter, string>();
            // Stored dates stay as their text; a date token would come back quoted from Text.
            var dateParseHandling = reader.DateParseHandling;
            reader.DateParseHandling = DateParseHandling.None;
            var stored = JObject.Load(reader);
            reader.DateParseHandling = dateParseHandling;
            foreach (var property in stored.Properties())
            {
                if (int.TryParse(property.Name, out var number))
                {
                    if (!Enum.IsDefined(typeof(CalculationParameter), number)) continue;
                    result[(CalculationParameter)number] = Text(property.Value);
                }
                else if (Enum.TryParse(property.Name, true, out CalculationParameter parameter))
                {
                    result[parameter] = Text(property.Value);
                }
            }
            return result;
        }

        private static string Text(JToken value) =>
            value.Type == JTokenType.Null ? null : value.Type == JTokenType.String ? (string)value : value.ToString(Formatting.None);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (var entry in (Dictionary<CalculationParameter, string>)value)
            {
                writer.WritePropertyName(entry.Key.ToString());
                writer.WriteValue(entry.Value);
            }
            writer.WriteEndObject();
        }
    }
}
