using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FENLEVIA.Util
{
	/// <summary>
	/// JSON of public fields through Newtonsoft.Json. Enums are written as names, 2-D arrays as
	/// nested arrays and DateTime as ISO text. Objects are built by their parameterless
	/// constructor, so fields missing from the text keep what that constructor left.
	/// </summary>
	public static class FastJson
	{
		private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			Converters = { new StringEnumConverter() },
			ObjectCreationHandling = ObjectCreationHandling.Replace,
		};

		public static string Serialize( object obj )
		{
			return JsonConvert.SerializeObject( obj, settings );
		}

		public static T Deserialize<T>( string json )
		{
			return JsonConvert.DeserializeObject<T>( json, settings );
		}
	}
}
