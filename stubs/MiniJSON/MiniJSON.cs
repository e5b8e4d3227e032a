// Stands in for MiniJSON: jsonDecode to Hashtable / ArrayList / double / string / bool / null, jsonEncode back.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class MiniJSON
{
	static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	// Returns null when the text is not JSON.
	public static object jsonDecode(string json)
	{
		if (json == null)
		{
			return null;
		}
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				return Decode(doc.RootElement);
			}
		}
		catch (JsonException)
		{
			return null;
		}
	}

	static object Decode(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				Hashtable table = new Hashtable();
				foreach (JsonProperty p in e.EnumerateObject())
				{
					table[p.Name] = Decode(p.Value);
				}
				return table;
			case JsonValueKind.Array:
				ArrayList list = new ArrayList();
				foreach (JsonElement item in e.EnumerateArray())
				{
					list.Add(Decode(item));
				}
				return list;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				return e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}

	public static string jsonEncode(object json)
	{
		StringBuilder sb = new StringBuilder();
		Encode(json, sb);
		return sb.ToString();
	}

	static void Encode(object value, StringBuilder sb)
	{
		if (value == null)
		{
			sb.Append("null");
		}
		else if (value is string || value is char || value is Enum)
		{
			sb.Append(JsonSerializer.Serialize(value.ToString(), s_options));
		}
		else if (value is bool)
		{
			sb.Append((bool)value ? "true" : "false");
		}
		else if (value is IDictionary)
		{
			bool first = true;
			sb.Append('{');
			foreach (DictionaryEntry entry in (IDictionary)value)
			{
				if (!first)
				{
					sb.Append(',');
				}
				first = false;
				sb.Append(JsonSerializer.Serialize(entry.Key.ToString(), s_options)).Append(':');
				Encode(entry.Value, sb);
			}
			sb.Append('}');
		}
		else if (value is IEnumerable)
		{
			bool first = true;
			sb.Append('[');
			foreach (object item in (IEnumerable)value)
			{
				if (!first)
				{
					sb.Append(',');
				}
				first = false;
				Encode(item, sb);
			}
			sb.Append(']');
		}
		else if (value is float)
		{
			float f = (float)value;
			sb.Append(float.IsFinite(f) ? f.ToString("R", CultureInfo.InvariantCulture) : "null");
		}
		else if (value is double || value is decimal)
		{
			double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
			sb.Append(double.IsFinite(d) ? d.ToString("R", CultureInfo.InvariantCulture) : "null");
		}
		else if (value is int || value is long || value is short || value is byte || value is sbyte || value is uint || value is ulong || value is ushort)
		{
			sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
		}
		else
		{
			sb.Append(JsonSerializer.Serialize(value.ToString(), s_options));
		}
	}
}
