/*
 * Base for models identified by a string Id read from "id". It gives identity-based equality and
 * JSON output through JsonHelper.
 */
using System;
using Newtonsoft.Json;
using DipendenteAppCross.Core.Utility;

namespace DipendenteAppCross.Core.Models
{
    public class BaseModel
    {
        [JsonProperty("id")]
        public String Id { set; get; }

        public string ToJson()
        {
            return JsonHelper.ToJson(this);
        }

        public override bool Equals(object obj)
        {

            // Two models are equal when both Ids are non-empty and match case-sensitively,
            // whatever their subclass. Otherwise only the same instance is equal.
            if (obj is BaseModel && !String.IsNullOrEmpty((obj as BaseModel).Id) && !string.IsNullOrEmpty(Id))
                return (obj as BaseModel).Id.Equals(Id);
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return String.IsNullOrEmpty(Id) ? base.GetHashCode() : Id.GetHashCode();
        }
    }
}
