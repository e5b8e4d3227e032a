// Stand-in for the game server's static data scripts: the table versions and the tables, from the data folder's StaticData/.
using System.IO;
using System.Linq;
using System.Text.Json;

public static class StaticData
{
	public static void Register()
	{
		Server.Route("GetStaticDataVersions.php", r => Server.Ok(Versions().Cast<object>().ToArray()));
		Server.Route("GetStaticData.php", GetTable);
	}

	static JsonElement[] Versions()
	{
		return Table("Versions");
	}

	// The rows of a static data table (Data/StaticData/NAME.json).
	public static JsonElement[] Table(string name)
	{
		using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(GameServerHost.DataPath, "StaticData", name + ".json"))))
		{
			return doc.RootElement.Clone().EnumerateArray().ToArray();
		}
	}

	// The first row of the table whose field reads value, else null.
	public static JsonElement? Row(string table, string field, object value)
	{
		foreach (JsonElement row in Table(table))
		{
			JsonElement v;
			if (row.TryGetProperty(field, out v) && v.ToString() == value.ToString())
			{
				return row;
			}
		}
		return null;
	}

	// A whole-number field of a row (a number, or a string holding one); 0 when missing.
	public static int Int(JsonElement row, string name)
	{
		JsonElement v;
		int n;
		if (!row.TryGetProperty(name, out v))
		{
			return 0;
		}
		return v.ValueKind == JsonValueKind.Number ? v.GetInt32() : int.TryParse(v.ToString(), out n) ? n : 0;
	}

	// A number of the GameSettings table.
	public static int Setting(string name)
	{
		return Int(Table("GameSettings")[0], name);
	}

	// table=NAME: {"table": NAME, "version": N, "rows": [...]}
	static object GetTable(Request r)
	{
		string name = r.Field("table");
		foreach (JsonElement v in Versions())
		{
			if (v.GetProperty("table").GetString() == name)
			{
				return Server.Ok(new { table = name, version = v.GetProperty("version").GetInt32(), rows = Table(name) });
			}
		}
		return Server.Fail(-1);
	}
}
