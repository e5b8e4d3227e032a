/*
 * A modal window of test actions wired to buttons. Most actions show a waiting dialog and start a
 * coroutine that sends a request to a server script under IMGameFace.m_gameServerURL. The
 * coroutine waits for the reply, then reloads the player through PlayerDatatableManager.
 * PlayerLoaded is that reload's callback: it closes the dialog, forwards the result to
 * SocialLoaded and sets the current map. The duplicate-user actions restart the game flow instead.
 * Other actions set global flags directly, such as shader quality, voxel resolution, level
 * unlocking and skipping the tutorial.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class OptionsWindow : CModalWindow
{

	public UIInput m_num;
	public UIInput m_testScaleNum;
	public UIInput m_voxelLevelNum;
	public UIInput m_userID;
	public UILabel m_versionNum;

	public void OnEnable()
	{
		// Refreshes the version label each time the window is shown.
		m_versionNum.text = BridafenGlobalVariables.s_globalVariables.m_version.ToString();
    }

	public void ClearHeroes()
	{
		// Resets two stored preferences before the account-clear request is sent.
		PlayerPrefs.SetInt("WorldMap", 0);
		PlayerPrefs.SetString("LastAnnID", string.Empty);
		CUIManager.Singleton.EnableWaitingDialog();
		StartCoroutine(CR_ClearHeroes());
	}

	public void SkipTutorial()
	{
		if (BridafenGlobalVariables.s_globalVariables.m_inTutorial)
		{
			// Acts only during the tutorial: it shuts the tutorial down and pauses the board's UI.
			TutorialManager.Singleton().Shutdown();
			BridafenGameBoard.s_gameBoard.UiPause = true;
		}
	}

	public void WinCamp()
	{
		BridafenGameBoard.s_gameBoard.DebugWinCamp();
	}

	public void UnlockAllTownCamps()
	{
		// Builds "0, 1, 2, …, 10", a list of 11 camp indices.
		string camps = "0";
		for (int i = 1; i <= 10; ++i)
		{
			camps = camps + ", " + i;
		}

		BridafenGlobalVariables.s_globalVariables.UnlockCampSpot(camps);
	}

	public void GiveOneofEach()
	{
		CUIManager.Singleton.EnableWaitingDialog();
		StartCoroutine(CR_GiveOneofEach());
	}

	public void GiveRandom()
	{
		CUIManager.Singleton.EnableWaitingDialog();
		StartCoroutine(CR_GiveRandom());
	}

	public void GiveCubes()
	{
		CUIManager.Singleton.EnableWaitingDialog();
		StartCoroutine(CR_GiveCubes());
    }

	public void SetTestScale()
	{
		float s = 1;
		// If parsing fails nothing changes; parsed values are truncated, so "2.7" sets level 2.
		if (float.TryParse(m_testScaleNum.value, out s))
		{
			EngineData.TextureAtlasData.s_shaderQualityLevel = (int)s;
		}
    }

	public void SetVoxelLevel()
	{
		float s = 1;
		if (float.TryParse(m_voxelLevelNum.value, out s))
		{
			// Any positive number, such as "0.5", turns medium-resolution voxels on; zero or less
			// turns them off.
			RalveZo.CharacterData.s_useMedResVoxels = s > 0;
		}
    }
	public void GiveGotcha()
	{
		CUIManager.Singleton.EnableWaitingDialog();
		// The text in m_num is sent unchanged as the id field.
		StartCoroutine(CR_GiveGotcha(m_num.value));
	}

	public void GiveHero()
	{
		CUIManager.Singleton.EnableWaitingDialog();
		StartCoroutine(CR_GiveHero(m_num.value));
	}

	public void GiveMinion()
	{
		CUIManager.Singleton.EnableWaitingDialog();
		StartCoroutine(CR_GiveMinion(m_num.value));
	}

	public void UpdateServerLoc()
	{
		// The location request runs while an info dialog shows; this method does not close the
		// dialog.
		StartCoroutine(BridafenGameFlow.Singleton.CR_GetServerLoc(null));
		CUIManager.Singleton.EnableDialog(IdolLanguage.Get("ow.update.title"), IdolLanguage.Get("ow.update.msg"));
	}

	public void Test()
	{
		// Copies the currency count into energy locally before starting the refill coroutine.
		BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_energy = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency;
		StartCoroutine(BridafenGameFlow.Singleton.CR_DBG_RefillEnergy());
	}

	public void UnlockLvls()
	{
		BridafenGlobalVariables.s_globalVariables.m_cheat_unlockLvls = true;
	}

	IEnumerator CR_ClearHeroes()
	{
		string URL = IMGameFace.m_gameServerURL + "DBG_ClearAccount.php";
		WWW www = IMGameFace.OpenURL(URL);
		// The reply is not inspected; local camps and the map spot are cleared either way before
		// the player reloads.
		yield return www;

		BridafenGameBoard.s_gameBoard.ClearCamps();
		BridafenGameBoard.s_gameBoard.m_currentMapSpot = null;

		StartCoroutine(PlayerDatatableManager.Singleton.LoadPlayer(PlayerLoaded));
	}

	public void TestLoad()
	{
	}

	public void TestLoad2()
	{
    }

	public void TestClear()
	{
		BridafenGameBoard.s_gameBoard.LoadNewBoard(string.Empty);
    }

	public void ClearWebImages()
	{
		// Deletes every file directly in the web image cache folder; subfolders are left alone.
		string[] filePaths = System.IO.Directory.GetFiles(Application.persistentDataPath + WebImageManager.WEBIMAGE_DIR);
		foreach (string filePath in filePaths)
		{
			System.IO.File.Delete(filePath);
		}
	}

	IEnumerator CR_GiveOneofEach()
	{
		string URL = IMGameFace.m_gameServerURL + "DBG_Inventory_Give_All.php";
		WWW www = IMGameFace.OpenURL(URL);
		yield return www;

		StartCoroutine(PlayerDatatableManager.Singleton.LoadPlayer(PlayerLoaded));
    }

	IEnumerator CR_GiveCubes()
	{
		string URL = IMGameFace.m_gameServerURL + "DBG_Inventory_Give_Cubes.php";
		WWW www = IMGameFace.OpenURL(URL);
		yield return www;

		StartCoroutine(PlayerDatatableManager.Singleton.LoadPlayer(PlayerLoaded));
    }


	IEnumerator CR_GiveGotcha(string id)
	{
		string URL = IMGameFace.m_gameServerURL + "DBG_Inventory_Give_Gotcha.php";
		WWWForm form = new WWWForm();
		form.AddField("gid", id);
		WWW www = IMGameFace.OpenURL(URL, form);

		// After the reply, the player reload starts at once and the raw JSON is logged.
		yield return www;

		string json = www.text;
		StartCoroutine(PlayerDatatableManager.Singleton.LoadPlayer(PlayerLoaded));
		Debug.Log(json);
		Hashtable decodedHash = null;

		decodedHash = MiniJSON.jsonDecode(json) as Hashtable;
		Hashtable results = decodedHash["data"] as Hashtable;
    }

	IEnumerator CR_GiveHero(string id)
	{
		string URL = IMGameFace.m_gameServerURL + "DBG_Inventory_Give_Hero.php";
		WWWForm form = new WWWForm();
		form.AddField("hid", id);
		WWW www = IMGameFace.OpenURL(URL, form);

		yield return www;

		string json = www.text;
		StartCoroutine(PlayerDatatableManager.Singleton.LoadPlayer(PlayerLoaded));
		Debug.Log(json);
		Hashtable decodedHash = null;

		decodedHash = MiniJSON.jsonDecode(json) as Hashtable;
		Hashtable results = decodedHash["data"] as Hashtable;
    }


	IEnumerator CR_GiveMinion(string id)
	{
		string URL = IMGameFace.m_gameServerURL + "DBG_Inventory_Give_Minion.php";
		WWWForm form = new WWWForm();
		form.AddField("mid", id);
		WWW www = IMGameFace.OpenURL(URL, form);

		yield return www;

		string json = www.text;
		StartCoroutine(PlayerDatatableManager.Singleton.LoadPlayer(PlayerLoaded));
		Debug.Log(json);
		Hashtable decodedHash = null;

		decodedHash = MiniJSON.jsonDecode(json) as Hashtable;
		Hashtable results = decodedHash["data"] as Hashtable;
    }

	public void DupUser()
	{
		CUIManager.Singleton.EnableWaitingDialog();
		StartCoroutine(CR_DupUser(m_userID.value));
	}

	IEnumerator CR_DupUser(string id)
	{
		string URL = IMGameFace.m_gameServerURL + "DBG_DupUser.php";

		WWWForm form = new WWWForm();
		form.AddField("id", id);
		

		WWW www = IMGameFace.OpenURL(URL, form);
		yield return www;
		// Restarts the game flow after the reply; unlike CR_DupHeroes, this coroutine does not
		// close the waiting dialog first.
		BridafenGameFlow.Singleton.Restart();
    }

	
	public void DupHeroes()
	{
		CUIManager.Singleton.EnableWaitingDialog();
		StartCoroutine(CR_DupHeroes(m_userID.value));
	}

	IEnumerator CR_DupHeroes(string id)
	{
		string URL = IMGameFace.m_gameServerURL + "DBG_DupHeroes.php";

		WWWForm form = new WWWForm();
		form.AddField("id", id);
		

		WWW www = IMGameFace.OpenURL(URL, form);
		yield return www;
		CUIManager.Singleton.DisableDialog();
		BridafenGameFlow.Singleton.Restart();
    }

	void PlayerLoaded(bool success)
	{
		CUIManager.Singleton.DisableDialog();
		BridafenGameFlow.Singleton.SocialLoaded(success);
		// The current map is set to "WorldMap" only after SocialLoaded has run.
		BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_currentMap = "WorldMap";
    }

	public IEnumerator CR_GiveRandom()
	{
		// Same request-then-reload pattern as the others, with no form fields sent.
		string URL = IMGameFace.m_gameServerURL + "DBG_AwardHero.php";
		WWW www = IMGameFace.OpenURL(URL);
		yield return www;
		StartCoroutine(PlayerDatatableManager.Singleton.LoadPlayer(PlayerLoaded));
	}

}
