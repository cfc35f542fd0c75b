/*
 * Lets Json.NET read and write DateTime and nullable DateTime values as JSON numbers that count
 * milliseconds since the Unix epoch in UTC.
 */
using System;
using Newtonsoft.Json;

namespace DipendenteAppCross.Core.Converters
{
    public class MillisecondEpochConverter : JsonConverter
    {
        public static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
            }
            else
            {
                // DateTime subtraction ignores Kind, so the ticks are compared with the epoch as
                // they stand, and the cast drops fractions: 1.9 ms after the epoch is written as
                // 1.
                writer.WriteValue((long)((DateTime)value - EPOCH).TotalMilliseconds);
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.Value == null)
            {
                // A JSON null becomes DateTime.MinValue for a DateTime target and null for
                // DateTime?.
                return objectType == typeof(DateTime) ? (object)default(DateTime) : null;
            }
            if (reader.Value is DateTime)
            {
                // The reader may already have parsed a date string into a DateTime, and that value
                // is returned unchanged.
                return reader.Value;
            }
            // Numbers and numeric strings are taken as milliseconds from the epoch, so 1500
            // becomes 1.5 seconds past it, in UTC.
            return EPOCH.AddMilliseconds(Convert.ToDouble(reader.Value, System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
