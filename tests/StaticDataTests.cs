using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

// The start, continued: the static tables, the strings and the login window.
public class StaticDataTests
{
	static ArrayList ServerJson(string name)
	{
		return (ArrayList)MiniJSON.jsonDecode(File.ReadAllText(Path.Combine(Host.DataPath, "StaticData", name + ".json")));
	}

	[Fact]
	public void StartLoadsTheTablesThenOpensTheLoginWindow()
	{
		TestGame.Boot();
		TestGame.WaitFor("\"Checking Data...\"");
		Assert.True(Host.RunUntil(() => BridafenGameFlow.Singleton.m_staticDataLoaded, 10f));
		foreach (Hashtable v in ServerJson("Versions"))
		{
			string table = (string)v["table"];
			Assert.Equal(ServerJson(table).Count, StaticDatatableManager.Singleton.GetTable(table).Count);
		}
		HeroData frostMage = (HeroData)StaticDatatableManager.Singleton.GeTableObjPtr("HeroDefs", "105");
		Assert.Equal(2, frostMage.m_collectionIndex);   // collection 3, the third row
		TestGame.WaitFor("LoginWindow/m_legalText  \"By playing you agree to the [808080]Terms of Use[-]");
	}

	// A table the server has newer is downloaded, one on the device at the server's version is kept as it is.
	[Fact]
	public void OnlyNewerTablesAreDownloaded()
	{
		TestGame.Boot();
		Assert.True(Host.RunUntil(() => BridafenGameFlow.Singleton.m_staticDataLoaded, 10f));
		ArrayList versions = (ArrayList)MiniJSON.jsonDecode(CFileWriter.LoadText("StaticData/Versions.json"));
		foreach (Hashtable v in versions)
		{
			if ((string)v["table"] == "Tips") v["version"] = 0;
		}
		CFileWriter.SaveText("StaticData/Versions.json", MiniJSON.jsonEncode(versions));
		CFileWriter.SaveText("StaticData/Tips.json", "[]");
		CFileWriter.SaveText("StaticData/HeroDefs.json", "[{\"ID\":\"101\",\"key\":101,\"m_name\":\"Squire\",\"m_collectionID\":9}]");

		Game.Boot();   // the same device and server
		Assert.True(Host.RunUntil(() => BridafenGameFlow.Singleton.m_staticDataLoaded, 10f));
		Assert.StartsWith("Static data: downloaded Tips ", Assert.Single(Host.Log, l => l.StartsWith("Static data: downloaded")));
		Assert.Equal(ServerJson("Tips").Count, StaticDatatableManager.Singleton.GetTable("Tips").Count);
		Assert.Single(StaticDatatableManager.Singleton.GetTable("HeroDefs"));
		Assert.Contains(Host.Log, l => l.Contains("Missing Collection 9 used by hero: Squire"));
	}
}
