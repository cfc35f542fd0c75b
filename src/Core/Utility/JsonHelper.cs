/*
 * Deserializes JSON with default Newtonsoft settings and serializes objects through
 * CustomDateTimeConverter.
 */
using Newtonsoft.Json;

namespace DipendenteAppCross.Core.Utility
{
	public static class JsonHelper
	{
		public static T FromJson<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json);
		}

		public static string ToJson(object obj)
		{
			return JsonConvert.SerializeObject(obj, converters: new JsonConverter[] { new CustomDateTimeConverter() });
		}
	}
}
