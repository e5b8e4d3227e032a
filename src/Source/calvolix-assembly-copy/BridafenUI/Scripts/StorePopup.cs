/*
 * Walks the player through what a store purchase granted, one reward screen at a time. Reset picks
 * the first screen from the player's reward fields in a fixed priority. Sort shows the display
 * group for the current DisplayState and calls its Display method. Each Continue press hides the
 * top area and runs CR_MoveNext, which stops the current particles, waits a quarter second and
 * picks the next state. It then calls Sort again, or closes the window once the state reaches
 * kDone. The token, hero and minion indices carry over between presses and are zeroed only by
 * Reset.
 */
using UnityEngine;
using System.Collections;

public class StorePopup : RewardPopup
{
	public UILabel m_itemMessage;

	public override void Reset()
	{
		// Until the base popup marks itself initialized, Reset leaves every field and display
		// untouched.
		if(!m_initialized)
			return;

		m_top.SetActive(true);
		
		// The indices restart at zero so each reward list is shown from its first entry on every
		// reopen.
		m_gotchaIdx = 0;
		m_heroIdx = 0;
		m_minionIdx = 0;

		m_scrollPanel.ResetPosition();

		// The first matching flag wins, in this order: cubes, tokens, new heroes, new minions,
		// energy, PvP energy, inventory, vault, 4X subscription. Example: no cubes but a token
		// reward of 3 selects kGotcha, even if energy was refilled too. With none set the state is
		// kDone, and Sort closes the window at once.
		if(BridafenGlobalVariables.s_globalVariables.Player.m_cubeReward > 0) //if cubes, show cubes
			m_displayState = DisplayState.kCubes;
		else if(BridafenGlobalVariables.s_globalVariables.Player.m_tokenReward > 0) // if tokens, show tokens
			m_displayState = DisplayState.kGotcha;
		else if(BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count > 0)
			m_displayState = DisplayState.kNewHeroes;
		else if(BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 0)
			m_displayState = DisplayState.kNewMinions;
		else if(BridafenGlobalVariables.s_globalVariables.Player.m_energyRefill)
			m_displayState = DisplayState.kEnergy;
		else if(BridafenGlobalVariables.s_globalVariables.Player.m_pvpEnergyRefill)
			m_displayState = DisplayState.kPVPEnergy;
		else if(BridafenGlobalVariables.s_globalVariables.Player.m_inventoryUpgrade)
		{
			m_displayState = DisplayState.kSlots;
		}
		else if(BridafenGlobalVariables.s_globalVariables.Player.m_vaultUpgrade)
			m_displayState = DisplayState.kVault;
		else if(BridafenGlobalVariables.s_globalVariables.Player.m_4xSubscriptionUpdate)
			m_displayState = DisplayState.k4X;
		else
			m_displayState = DisplayState.kDone;
		Sort();
	}

	protected override void Sort()
	{
		DebugConsole.Log("Sort " + m_displayState.ToString());
		// Single-item states share m_itemDisplay, and hero or minion states share the hero list;
		// the remaining displays each belong to one state, so groups for other states are hidden.
		m_itemDisplay.SetActive(m_displayState == DisplayState.kCubes || m_displayState == DisplayState.kPVPEnergy || m_displayState == DisplayState.kGotcha || m_displayState == DisplayState.kEnergy || m_displayState == DisplayState.kSlots || m_displayState == DisplayState.kVault || m_displayState == DisplayState.k4X);
		m_heroList.SetActive(m_displayState == DisplayState.kHeroes || m_displayState == DisplayState.kNewHeroes || m_displayState == DisplayState.kMinions || m_displayState == DisplayState.kNewMinions);
		m_newHeroDisplay.gameObject.SetActive(m_displayState == DisplayState.kNewHeroes);
		m_newMinionDisplay.gameObject.SetActive(m_displayState == DisplayState.kNewMinions);
		m_XPDisplay.gameObject.SetActive(m_displayState == DisplayState.kXP);
		m_socialDisplay.gameObject.SetActive(m_displayState == DisplayState.kSocial);
		m_levelUpDisplay.gameObject.SetActive(m_displayState == DisplayState.kLevelUp);

		switch(m_displayState)
		{
		case DisplayState.kCubes:
			DisplayCubes();
			// kCubes takes its message from a localization key, while the item screens defined in
			// this class write m_itemMessage.text directly.
			m_itemMessage.textKey = "stp.ui.cubes";
			break;
		case DisplayState.kSummon:
			DisplaySummon();
			break;
		case DisplayState.kGotcha:
			DisplayGotcha();
			break;
		case DisplayState.kNewHeroes:
			DisplayNewHeroes();
			break;
		case DisplayState.kHeroes:
			DisplayHeroes();
			break;
		case DisplayState.kNewMinions:
			DisplayNewMinions();
			break;
		case DisplayState.kMinions:
			DisplayMinions();
			break;
		case DisplayState.kLevelUp:
			DisplayLevelUp();
			break;
		case DisplayState.kXP:
			DisplayXP();
			break;
		case DisplayState.kSocial:
			DisplaySocial();
			break;
		case DisplayState.kEnergy:
			DisplayEnergy();
			break;
		case DisplayState.kPVPEnergy:
			DisplayPVPEnergy();
			break;
		case DisplayState.kSlots:
			DisplaySlots();
			break;
		case DisplayState.kVault:
			DisplayVault();
			break;
		case DisplayState.k4X:
			Display4X();
			break;
		case DisplayState.kPvP:
			DebugConsole.LogError("Store Popup should never be in DisplayState PVP");
			break;
		case DisplayState.kDone:
			CloseWindow();
			break;
		}
	}

	/// <summary>
	/// Shows the new inventory count. Like the other single-item screens here, it stops the
	/// particle system held in m_activeSystemPointer before creating a new one one depth below the
	/// sprite, so effects from the previous screen do not pile up.
	/// </summary>
	protected void DisplaySlots()
	{
		m_numItems.text = string.Format ("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numHeroes);
		m_itemMessage.text = IdolLanguage.Get("sp.ih");//"Increased Inventory";
		m_itemSprite.atlas = CWindowManager.Singleton.m_atlases[1];
		m_itemSprite.spriteName = "increased_Deck";
		// MakePixelPerfect resizes the sprite to the native size of the sprite just chosen.
		m_itemSprite.MakePixelPerfect();
		
		if(m_activeSystemPointer.m_system != null)
			m_activeSystemPointer.m_system.StopAndKillParticles();
		
		ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_cubesEarnedParticleSystem, m_activeSystemPointer, m_itemSprite.transform, Vector3.zero, m_panel, m_itemSprite.depth - 1);
	}

	protected void DisplayVault()
	{
		// Shows m_numCurrency from the player's database record with group separators.
		m_numItems.text = string.Format ("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_numCurrency);
		m_itemMessage.text = IdolLanguage.Get("sp.iv");//"Increased Vault";
		m_itemSprite.atlas = CWindowManager.Singleton.m_atlases[1];
		m_itemSprite.spriteName = "increased_Vault";
		m_itemSprite.MakePixelPerfect();

		if(m_activeSystemPointer.m_system != null)
			m_activeSystemPointer.m_system.StopAndKillParticles();
		
		ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_cubesEarnedParticleSystem, m_activeSystemPointer, m_itemSprite.transform, Vector3.zero, m_panel, m_itemSprite.depth - 1);
	}

	protected void DisplayEnergy()
	{
		m_numItems.text = string.Format ("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.CurrentEnergy);
		// Unlike the inventory and vault screens, this message is a fixed English string rather
		// than a looked-up key.
		m_itemMessage.text = "Energy Refilled";
		m_itemSprite.atlas = CWindowManager.Singleton.m_atlases[1];
		m_itemSprite.spriteName = "increased_Energy";
		m_itemSprite.MakePixelPerfect();

		if(m_activeSystemPointer.m_system != null)
			m_activeSystemPointer.m_system.StopAndKillParticles();
		
		ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_cubesEarnedParticleSystem, m_activeSystemPointer, m_itemSprite.transform, Vector3.zero, m_panel, m_itemSprite.depth - 1);
	}

	protected void DisplayPVPEnergy()
	{
		m_numItems.text = string.Format ("{0:n0}", BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.CurrentPvPEnergy);
		m_itemMessage.text = "PVP Energy Refilled";
		// This screen draws from atlas 0, while the other item screens here use atlas 1.
		m_itemSprite.atlas = CWindowManager.Singleton.m_atlases[0];
		m_itemSprite.spriteName = "energy_PVP";
		m_itemSprite.MakePixelPerfect();

		if(m_activeSystemPointer.m_system != null)
			m_activeSystemPointer.m_system.StopAndKillParticles();

		ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_cubesEarnedParticleSystem, m_activeSystemPointer, m_itemSprite.transform, Vector3.zero, m_panel, m_itemSprite.depth - 1);
	}

	protected void Display4X()
	{
		// The number label carries the subscription date instead of a count: full month name, a
		// comma, a two-digit day and a four-digit year.
		m_numItems.text = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_4x.ToString("MMMM, dd yyyy");
		m_itemSprite.atlas = CWindowManager.Singleton.m_atlases[1];
		m_itemMessage.text = "4x Subscription increased";
		// The sprite name is cleared, so no icon is drawn here, and the sprite is not resized.
		m_itemSprite.spriteName = string.Empty;
		
		if(m_activeSystemPointer.m_system != null)
			m_activeSystemPointer.m_system.StopAndKillParticles();
		
		ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_cubesEarnedParticleSystem, m_activeSystemPointer, m_itemSprite.transform, Vector3.zero, m_panel, m_itemSprite.depth - 1);
	}

	public override void OnOpen()
	{
		// m_levelRewards is cleared before Reset, and Reset runs before the base OnOpen, so the
		// first screen is already chosen and drawn by the time the base open logic runs.
		m_levelRewards = false;
		Reset();
		base.OnOpen();
	}
	
	public override void ContinueClicked()
	{
		// The top area stays hidden during the quarter-second pause, and CR_MoveNext shows it
		// again.
		m_top.SetActive(false);
		StartCoroutine(CR_MoveNext());
	}
	
	protected override IEnumerator CR_MoveNext()
	{
        DebugConsole.Log("Move Next " + m_displayState.ToString());

		// Particles from the screen being left are stopped before the pause so they do not linger
		// into the next one.
		if(m_activeSystemPointer.m_system != null)
			m_activeSystemPointer.m_system.StopAndKillParticles();

		yield return new WaitForSeconds(0.25f);
		
		m_top.SetActive(true);

		switch(m_displayState)
		{
		// From kCubes the chain moves only through tokens, new heroes and new minions, then ends.
		case DisplayState.kCubes:
			if(BridafenGlobalVariables.s_globalVariables.Player.m_tokenReward > 0) // if tokens, show tokens
				m_displayState = DisplayState.kGotcha;
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count > 0)
				m_displayState = DisplayState.kNewHeroes;
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 0)
				m_displayState = DisplayState.kNewMinions;
			else
				m_displayState = DisplayState.kDone;
			break;
		case DisplayState.k4X:
			m_displayState = DisplayState.kDone;
			break;
		// Energy screens chain in a fixed order: PvP energy, inventory, vault, 4X subscription,
		// then done. Each later case starts from the step after its own.
		case DisplayState.kEnergy:	
			if(BridafenGlobalVariables.s_globalVariables.Player.m_pvpEnergyRefill)
				m_displayState = DisplayState.kPVPEnergy;
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_inventoryUpgrade)
			{
				m_displayState = DisplayState.kSlots;
			}
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_vaultUpgrade)
				m_displayState = DisplayState.kVault;
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_4xSubscriptionUpdate)
				m_displayState = DisplayState.k4X;
			else
				m_displayState = DisplayState.kDone;
			break;
		case DisplayState.kPVPEnergy:	
			if(BridafenGlobalVariables.s_globalVariables.Player.m_inventoryUpgrade)
				m_displayState = DisplayState.kSlots;
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_vaultUpgrade)
				m_displayState = DisplayState.kVault;
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_4xSubscriptionUpdate)
				m_displayState = DisplayState.k4X;
			else
				m_displayState = DisplayState.kDone;
			break;
		case DisplayState.kVault:
			if(BridafenGlobalVariables.s_globalVariables.Player.m_4xSubscriptionUpdate)
				m_displayState = DisplayState.k4X;
			else
				m_displayState = DisplayState.kDone;
			break;
		case DisplayState.kSlots:
			if(BridafenGlobalVariables.s_globalVariables.Player.m_vaultUpgrade)
				m_displayState = DisplayState.kVault;
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_4xSubscriptionUpdate)
				m_displayState = DisplayState.k4X;
			else
				m_displayState = DisplayState.kDone;
			break;
		case DisplayState.kGotcha:
			// The state stays kGotcha until the index reaches the token loot count. Example: with
			// 2 entries, the first press moves the index to 1 and stays on this state; the second
			// press reaches 2 and moves on to new heroes, new minions or done.
			m_gotchaIdx++;
			
			if(m_gotchaIdx >= BridafenGlobalVariables.s_globalVariables.Player.m_lootGotcha.Count)
			{
				if(BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count > 0)
					m_displayState = DisplayState.kNewHeroes;
				else if(BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 0)
					m_displayState = DisplayState.kNewMinions;
				else
					m_displayState = DisplayState.kDone;
			}
			break;
		case DisplayState.kNewHeroes:
			// Only the index advances and the state stays kNewHeroes, so Sort runs again with the
			// next index; kNewMinions does the same with its own index.
			m_heroIdx++;
			break;
		case DisplayState.kHeroes:
			m_displayState = DisplayState.kDone;
			break;
		case DisplayState.kNewMinions:
			m_minionIdx++;
			break;
		case DisplayState.kMinions:
			m_displayState = DisplayState.kDone;
			break;
		case DisplayState.kLevelUp:
			// The level-up, social and XP or PvP cases share one order: level up, social hero,
			// cubes, tokens, new heroes, new minions, then done. Each case checks only the steps
			// after its own.
			if(BridafenGlobalVariables.s_globalVariables.Player.m_socialHero != null && BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero != null)
				m_displayState = DisplayState.kSocial;
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_cubeReward > 0)
				m_displayState = DisplayState.kCubes;
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_tokenReward > 0)
				m_displayState = DisplayState.kGotcha;
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count > 0)
				m_displayState = DisplayState.kNewHeroes;
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 0)
				m_displayState = DisplayState.kNewMinions;
			else
				m_displayState = DisplayState.kDone;
			break;
		case DisplayState.kSocial:	
			if(BridafenGlobalVariables.s_globalVariables.Player.m_cubeReward > 0)
				m_displayState = DisplayState.kCubes;
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_tokenReward > 0)
				m_displayState = DisplayState.kGotcha;
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count > 0)
				m_displayState = DisplayState.kNewHeroes;
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 0)
				m_displayState = DisplayState.kNewMinions;
			else
				m_displayState = DisplayState.kDone;
			break;
		case DisplayState.kXP:	
		case DisplayState.kPvP:	
			if(BridafenGlobalVariables.s_globalVariables.Player.m_levelUp > 0)
				m_displayState = DisplayState.kLevelUp;
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_socialHero != null && BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero != null)
				m_displayState = DisplayState.kSocial;
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_cubeReward > 0)
				m_displayState = DisplayState.kCubes;
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_tokenReward > 0)
				m_displayState = DisplayState.kGotcha;
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootHeroes.Count > 0)
				m_displayState = DisplayState.kNewHeroes;
			else if(BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions != null && BridafenGlobalVariables.s_globalVariables.Player.m_lootMinions.Count > 0)
				m_displayState = DisplayState.kNewMinions;
			else
				m_displayState = DisplayState.kDone;
			break;
		}
		
		// States other than kDone are drawn through Sort; kDone closes here with
		// ReallyCloseWindow, whereas Sort handles kDone with CloseWindow.
		if(m_displayState != DisplayState.kDone)
			Sort();
		else
		{
            DebugConsole.Log("ReallyCose");
			ReallyCloseWindow();

			StoreWindow sw = CWindowManager.Singleton.GetWindow("StoreWindow") as StoreWindow;
		}
	}
}
