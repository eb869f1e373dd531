// Stand-in for MiniJSON (not its code): `MiniJSON.JSON` and the global `JSON` class that the game
// decodes and encodes its JSON with. Decoding gives Hashtable (objects), ArrayList (arrays), double
// (every number), string, bool and null, as MiniJSON does; text that is not JSON gives null. The
// parsing and writing are handed on to Newtonsoft.Json.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class JSON
	{
		public static object JsonDecode(string json)
		{
			if (json == null)
				return null;
			try
			{
				using (var reader = new JsonTextReader(new StringReader(json)))
				{
					reader.DateParseHandling = DateParseHandling.None;
					reader.FloatParseHandling = FloatParseHandling.Double;
					JToken token = JToken.ReadFrom(reader);
					if (reader.Read())
						return null;
					return ToPlain(token);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string JsonEncode(object json)
		{
			var text = new StringWriter(CultureInfo.InvariantCulture);
			using (var writer = new JsonTextWriter(text))
				Write(writer, json);
			return text.ToString();
		}

		static object ToPlain(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					var table = new Hashtable();
					foreach (var p in (JObject)token)
						table[p.Key] = ToPlain(p.Value);
					return table;
				case JTokenType.Array:
					var list = new ArrayList();
					foreach (var item in token)
						list.Add(ToPlain(item));
					return list;
				case JTokenType.Integer:
				case JTokenType.Float:
					return (double)token;
				case JTokenType.Boolean:
					return (bool)token;
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return (string)token;
			}
		}

		static void Write(JsonWriter writer, object value)
		{
			if (value == null)
			{
				writer.WriteNull();
			}
			else if (value is string || value is char)
			{
				writer.WriteValue(value.ToString());
			}
			else if (value is bool)
			{
				writer.WriteValue((bool)value);
			}
			else if (value is IDictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry e in (IDictionary)value)
				{
					writer.WritePropertyName(e.Key.ToString());
					Write(writer, e.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is IEnumerable)
			{
				writer.WriteStartArray();
				foreach (object item in (IEnumerable)value)
					Write(writer, item);
				writer.WriteEndArray();
			}
			else if (value is double || value is float || value is decimal || value is int || value is long
				|| value is short || value is byte || value is sbyte || value is uint || value is ulong || value is ushort)
			{
				// Numbers are written as MiniJSON writes them: 1800.0 as 1800.
				writer.WriteRawValue(Convert.ToString(Convert.ToDouble(value), CultureInfo.InvariantCulture));
			}
			else
			{
				JToken.FromObject(value).WriteTo(writer);
			}
		}
	}
}

/// <summary>The global JSON class of the older MiniJSON, the same as MiniJSON.JSON.</summary>
public static class JSON
{
	public static object JsonDecode(string json)
	{
		return MiniJSON.JSON.JsonDecode(json);
	}

	public static string JsonEncode(object json)
	{
		return MiniJSON.JSON.JsonEncode(json);
	}
}
