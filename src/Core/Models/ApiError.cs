/*
 * Holds the text of the "message" key from a JSON error body.
 */
using Newtonsoft.Json;
using DipendenteAppCross.Core.Converters;

namespace DipendenteAppCross.Core.Models
{
    public class ApiError
    {
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
