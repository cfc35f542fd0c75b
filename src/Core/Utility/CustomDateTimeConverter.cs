/*
 * Serializes dates through Json.NET's ISO converter using a fixed second-precision pattern ending
 * in a literal Z.
 */
using Newtonsoft.Json.Converters;

namespace DipendenteAppCross.Core.Utility
{
    internal class CustomDateTimeConverter : IsoDateTimeConverter
    {
        public CustomDateTimeConverter()
        {
            base.DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss'Z'";

        }
    }
}
