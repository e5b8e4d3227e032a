/*
 * PvP menu screen that switches between the offensive (minion) and defensive (hero) team views,
 * and shows the energy cost and the player card. It loads the "PvPRules" project once into a
 * static field that all instances share until UnloadUIProject clears it. Setup replays whichever
 * tab was chosen last.
 */
using UnityEngine;

public class PvPMainScreenUI : MonoBehaviour
{
	public PlayerInfoUI m_playerInfo;
	public UILabel m_energyCost;
	public UILabel m_teamTitle;

	public PvPRules m_rules;

	public TeamSelection m_teamSelection;

	public UISprite m_heroButtonBG;
	public UISprite m_minionButtonBG;

	Texture2D m_picTexture;

	/// <summary>
	/// False means the minion tab; Awake starts on minions.
	/// </summary>
	bool m_currentlyHeroes;

	static DataEditor.ProjectObject m_project;
	public static DataEditor.ProjectObject UIProject{get{ return m_project; }}

	public void Awake()
	{
		m_currentlyHeroes = false;
	}

	public void Setup()
	{
		if ( m_currentlyHeroes )
		{
			HeroesClicked();
		}
		else
		{
			MinionsClicked();
		}

		m_energyCost.text = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_pvpCost.ToString();

		m_playerInfo.SetupPlayer();

		// Because the project is static, the load happens only once until an unload. Rules setup
		// waits for ProjectLoadedCallback.
		if ( m_project == null )
		{
			DataEditor.Ptr<DataEditor.ProjectObject> ptr = new DataEditor.Ptr<DataEditor.ProjectObject>();
			CAssetManager.Singleton.LoadProject( "PvPRules", ProjectLoadedCallback, ref ptr, transform, null );
		}
	}
	
	public void ProjectLoadedCallback(DataEditor.ProjectObject project, object param)
	{
		m_project = project;
		m_rules.Setup();
	}

	public void UnloadUIProject()
	{
		if ( m_project != null )
		{
			CAssetManager.Singleton.UnloadProject( "PvPRules", m_project );
			m_project = null;
		}
	}

	public void DataUpdated()
	{
		m_playerInfo.SetupPlayer();
	}

	public void MinionsClicked()
	{
		m_currentlyHeroes = false;
		m_teamSelection.SetupMinions();
		m_minionButtonBG.spriteName = "ffON";
		m_heroButtonBG.spriteName = "ButtonBlue";
		m_teamTitle.text = "Current Offensive Team";
	}

	public void HeroesClicked()
	{
		m_currentlyHeroes = true;
		m_teamSelection.SetupHeroes();
		m_minionButtonBG.spriteName = "ButtonBlue";
		m_heroButtonBG.spriteName = "ffON";
		m_teamTitle.text = "Current Defensive Team";
	}

	/// <summary>
	/// Opens the inventory that matches the current tab.
	/// </summary>
	public void OpenInventory()
	{
		if ( m_currentlyHeroes )
		{
			CWindowManager.Singleton.OpenWindow("InventoryWindow");
		}
		else
		{
			CWindowManager.Singleton.OpenWindow("MinionInventoryWindow");
		}
	}
}
