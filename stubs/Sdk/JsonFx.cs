// Stand-in for JsonFx (Pathfinding.Serialization.JsonFx): hands on to Newtonsoft.Json; thread-safe.
using Newtonsoft.Json;

namespace Pathfinding.Serialization.JsonFx
{
	public class JsonReader
	{
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings();

		public static T Deserialize<T>(string value)
		{
			return JsonConvert.DeserializeObject<T>(value, settings);
		}
	}

	public class JsonWriter
	{
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings();

		public static string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value, settings);
		}
	}
}
