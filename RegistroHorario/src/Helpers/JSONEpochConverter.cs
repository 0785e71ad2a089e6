/*
 * Converts DateTime values to and from JSON as milliseconds since the Unix epoch in UTC, written
 * as a bare number rather than a quoted string.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RegistroHorario.Helpers
{
    // Usage: [JsonConverter(typeof(JSONEpochConverter))]
    public class JSONEpochConverter :DateTimeConverterBase
    {
        static readonly DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);


        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Local times are shifted to UTC before the subtraction, so a value one second after
            // the epoch writes 1000; the cast to long drops any fraction of a millisecond.
            long milliseconds = (long)(((DateTime)value).ToUniversalTime() - _epoch).TotalMilliseconds;
            writer.WriteRawValue(milliseconds.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.Value == null)
                return null;
            // The returned DateTime has Kind Utc, because the epoch it is added to does.
            return _epoch.AddMilliseconds((long)reader.Value);
        }
    }
}
