/*
 * Pairs an endpoint string with a tenant string, read from the JSON keys endpoint and tenant.
 */
using System;
using DipendenteAppCross.Core.Converters;
using Newtonsoft.Json;

namespace DipendenteAppCross.Core.Models
{
    public class EndpointInfo
    {
        [JsonProperty("endpoint")]
        public String Endpoint
        {
            get; set;
        }
        [JsonProperty("tenant")]
        public String Tenant
        {
            get; set;
        }

    }
}
