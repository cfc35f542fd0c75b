/*
 * Reads only "id", typed Object so any JSON value, string or number, fits.
 */
using System;
using Newtonsoft.Json;

namespace DipendenteAppCross.Core.Models
{
    public class JsonResult
    {
        [JsonProperty("id")]
        public Object Id { set; get; }
    }
}
