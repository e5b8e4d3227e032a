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
		return Read("Versions").EnumerateArray().ToArray();
	}

	static JsonElement Read(string name)
	{
		using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(GameServerHost.DataPath, "StaticData", name + ".json"))))
		{
			return doc.RootElement.Clone();
		}
	}

	// table=NAME: {"table": NAME, "version": N, "rows": [...]}
	static object GetTable(Request r)
	{
		string name = r.Field("table");
		foreach (JsonElement v in Versions())
		{
			if (v.GetProperty("table").GetString() == name)
			{
				return Server.Ok(new { table = name, version = v.GetProperty("version").GetInt32(), rows = Read(name) });
			}
		}
		return Server.Fail(-1);
	}
}
