/*
 * A component for one board spot that places, sells, upgrades and removes a hero. Player actions
 * (SellHero, the upgrade methods, SelectSupportTarget, PlaceHero) send a message with IDs and do
 * not change board state. SetHero, SellHeroActual, BanishHero and RemoveHero do the state changes:
 * they spawn or despawn the hero, charge or refund money, adjust the item's cost, and keep the
 * board's hero lists in step. Two fields hold the shared state. m_placementSpot.m_occupied holds
 * the spawned hero and m_campHero holds the item it came from. SetHero sets both, and the removal
 * methods need both set before they are called.
 */
using UnityEngine;
using System.Collections.Generic;

public class Spot : MonoBehaviour 
{
    /// <summary>
    /// Placement data for this spot: m_playerIndex decides which player owns it, and m_occupied
    /// holds the spawned hero or null.
    /// </summary>
    public RalveZo.PlacementSpot m_placementSpot;
	
	[HideInInspector]
    public SpotLocation m_spotType;

    /// <summary>
    /// Item of the hero placed here; SetHero assigns it and Clear resets it to null.
    /// </summary>
    public CActiveHeroItem m_campHero = null;
	
	/// <summary>
	/// Identifies this spot in TowerAddedMessage.
	/// </summary>
	public int m_ID = 0;
	/// <summary>
	/// When false, OnPress ignores every press.
	/// </summary>
	public bool m_enabled = true;
	
	/// <summary>
	/// True when this spot's player index equals the local player's index.
	/// </summary>
	public bool m_isLocal
	{
		get
		{
			return m_placementSpot.m_playerIndex == BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex;
		}
	}

    /// <summary>
    /// Acts only on release (down is false). If a coin collection is in progress, that press is
    /// consumed without calling SpotClick.
    /// </summary>
    void OnPress(bool down)
    {
		if( !m_enabled || down )
		{
			return;
		}
		
		if( !BridafenGameBoard.s_gameBoard.m_collectingCoin )		
		{
			BridafenGameBoard.s_gameBoard.SpotClick(this);
		}
		
		// Reset on every release, so the coin flag blocks one click at most.
		BridafenGameBoard.s_gameBoard.m_collectingCoin = false;
    }
	
	/// <summary>
	/// Only sends TowerSoldMsg with the occupant's ID and clears the item's selection; money, cost
	/// and lists are changed in SellHeroActual.
	/// </summary>
	public void SellHero() 
	{
		if( m_placementSpot.m_occupied != null )
		{
			m_campHero.m_selected = false;
			
			TowerSoldMsg.Send( m_placementSpot.m_occupied.m_ID );
		}
		
		// Called whether or not the spot was occupied.
		CWindowManager.s_windowManager.ColliderClicked();
	}
	
	/// <summary>
	/// Reverses SetHero for the given side. It refunds money, lowers the cost, reactivates spots,
	/// updates the menu for the local player and unlinks the hero from the board lists.
	/// </summary>
	public void SellHeroActual( bool isLocal )
	{
		int index = BridafenGlobalVariables.s_globalVariables.GetPlayerIndex( isLocal );
		 
		// No refund in multiplayer mode; the cost is still decremented below.
		if( BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer )
		{
			BridafenGameBoard.s_gameBoard.m_players[index].AddMoney( m_campHero.GetSell( isLocal ), false );
		}
		
		m_campHero.DecrementCost( isLocal );
		m_campHero.m_placed = false;
		m_campHero.m_selected = false;
		
		BridafenGameBoard.s_gameBoard.m_mapData.ActivateSpots( index );
		
		if( isLocal )
		{
			BridafenGameBoard.s_gameBoard.m_charSelectMenu.HeroSold();
		}
		
		// The side-specific list is chosen by the hero's own m_isLocal, not by the isLocal
		// argument.
		BridafenGameBoard.s_gameBoard.m_activeHeroes.Remove(m_placementSpot.m_occupied);
		
		if( m_placementSpot.m_occupied.m_isLocal )
		{
			BridafenGameBoard.s_gameBoard.m_activePlayerHeroes.Remove(m_placementSpot.m_occupied);
		}
		else
		{
			BridafenGameBoard.s_gameBoard.m_activeOpponentHeroes.Remove(m_placementSpot.m_occupied);
		}
		
		// If the sold hero is the local player's social hero, the social display is cleared.
		if( BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero != null &&
			m_placementSpot.m_occupied.m_heroItem.m_id == BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero.m_id )
		{
			BridafenGameBoard.s_gameBoard.DisplaySocial( null );
		}
		
		// Despawn and RemoveFromBoard go through m_occupied, so they must run before it is set to
		// null.
		m_placementSpot.m_occupied.Despawn();
		m_placementSpot.m_occupied.RemoveFromBoard();
		m_placementSpot.m_occupied = null;
		
		m_placementSpot.m_spot.Clear();
	}
	
	/// <summary>
	/// Same as RemoveHero with isLocal true: no refund, no spot reactivation and no menu or social
	/// update.
	/// </summary>
	public void BanishHero()
	{
		m_campHero.DecrementCost( true );
		m_campHero.m_placed = false;
		m_campHero.m_selected = false;
		
		BridafenGameBoard.s_gameBoard.m_activeHeroes.Remove(m_placementSpot.m_occupied);
		
		if( m_placementSpot.m_occupied.m_isLocal )
		{
			BridafenGameBoard.s_gameBoard.m_activePlayerHeroes.Remove(m_placementSpot.m_occupied);
		}
		else
		{
			BridafenGameBoard.s_gameBoard.m_activeOpponentHeroes.Remove(m_placementSpot.m_occupied);
		}
		
		m_placementSpot.m_occupied.Despawn();
		m_placementSpot.m_occupied.RemoveFromBoard();
		m_placementSpot.m_occupied = null;
		
		m_placementSpot.m_spot.Clear();
	}
	
	/// <summary>
	/// Removes the hero like SellHeroActual, minus the refund, spot reactivation, menu and social
	/// handling.
	/// </summary>
	public void RemoveHero( bool isLocal )
	{
		m_campHero.DecrementCost( isLocal );
		m_campHero.m_placed = false;
		m_campHero.m_selected = false;
		
		BridafenGameBoard.s_gameBoard.m_activeHeroes.Remove(m_placementSpot.m_occupied);
		
		if( m_placementSpot.m_occupied.m_isLocal )
		{
			BridafenGameBoard.s_gameBoard.m_activePlayerHeroes.Remove(m_placementSpot.m_occupied);
		}
		else
		{
			BridafenGameBoard.s_gameBoard.m_activeOpponentHeroes.Remove(m_placementSpot.m_occupied);
		}
		
		m_placementSpot.m_occupied.Despawn();
		m_placementSpot.m_occupied.RemoveFromBoard();
		m_placementSpot.m_occupied = null;
		
		m_placementSpot.m_spot.Clear();
	}
	
	public void UpgradeHeroHealth()
	{
		if( m_placementSpot.m_occupied != null )
		{
			// The stat is sent as the enum name string, e.g. "kHealth".
			TowerUpgradedMsg.Send(
				m_placementSpot.m_occupied.m_ID,
				BridafenHero.UpgradeStatType.kHealth.ToString() );
		}

		CWindowManager.s_windowManager.ColliderClicked();
	}
	
	public void UpgradeHeroDPS()
	{
		if( m_placementSpot.m_occupied != null )
		{
			TowerUpgradedMsg.Send(
				m_placementSpot.m_occupied.m_ID,
				BridafenHero.UpgradeStatType.kDamage.ToString() );
		}

		CWindowManager.s_windowManager.ColliderClicked();
	}
	
	/// <summary>
	/// Sends the occupant's ID and the target's ID; nothing is sent when the spot is empty.
	/// </summary>
	public void SelectSupportTarget( BridafenHero selectedHero )
	{
		if( m_placementSpot.m_occupied != null )
		{
			SupportTargetSelectedMessage.Send(
				m_placementSpot.m_occupied.m_ID,
				selectedHero.m_ID );
		}
	}
	
	/// <summary>
	/// Only sends the item ID and this spot's m_ID; the spawn happens in SetHero.
	/// </summary>
	public void PlaceHero( CActiveHeroItem ahi )
	{
		TowerAddedMessage.Send(
			ahi.m_ID,
			m_ID);
	}
	
	/// <summary>
	/// Takes a pooled melee or ranged object, links it to the item and spawns it on this spot. It
	/// then charges the current cost, raises the cost and records the hero and item.
	/// </summary>
	public void SetHero( CActiveHeroItem ahi, bool isLocal)
	{
		BridafenHero hero = null;
		
		// charType 1 selects the melee pool; any other value spawns a ranged hero.
		if( ahi.Hero.m_data.m_charType == 1 )
		{
			// spawn melee
			hero = BridafenGameBoard.s_gameBoard.m_meleeManager.GetNextObject( BridafenGlobalVariables.s_globalVariables.m_meleePrefab.gameObject, true ).GetComponent<BridafenMelee>();
			hero.m_heroItem = ahi.Hero;
			
			BridafenGameBoard.s_gameBoard.SpawnMelee(
				hero,
				m_placementSpot,
				ahi);
			
			// The achievement is flagged only for the local player and only for this exact
			// definition ID.
			if( isLocal && hero.m_characterData.m_charDef.ID == "SOLDIER_000A" )
			{
				BridafenGlobalVariables.s_globalVariables.Player.FlagAchievement((int)AchievementTag.kFirst_Soldier);
			}
		}
		else
		{
			// spawn ranged
			hero = BridafenGameBoard.s_gameBoard.m_rangedManager.GetNextObject( BridafenGlobalVariables.s_globalVariables.m_rangedPrefab.gameObject, true ).GetComponent<BridafenRanged>();
			hero.m_heroItem = ahi.Hero;
			BridafenGameBoard.s_gameBoard.SpawnRanged(
				hero,
				m_placementSpot,
				ahi);
			
			if( isLocal && hero.m_characterData.m_charDef.ID == "ARCHER_000A" )
			{
				BridafenGlobalVariables.s_globalVariables.Player.FlagAchievement((int)AchievementTag.kFirst_Archer);
			}
		}
		
		ahi.m_placed = true;
		ahi.m_selected = true;
		
		if( isLocal )
		{
			BridafenGameBoard.s_gameBoard.m_charSelectMenu.HeroPlaced();
		}
		
		int index = BridafenGlobalVariables.s_globalVariables.GetPlayerIndex( isLocal );
		
		// Charged at the cost before IncreaseCost. If GetCost returns 100, 100 is deducted, and
		// the raised price applies to the next placement.
		BridafenGameBoard.s_gameBoard.m_players[index].AddMoney(-ahi.GetCost( isLocal ), true);
		
		ahi.IncreaseCost( isLocal );
		
		BridafenGameBoard.s_gameBoard.m_mapData.ActivateSpots( index );
		
		// Both links are recorded so the sell and remove methods can undo this placement.
		m_placementSpot.m_occupied = hero;
		
		m_campHero = ahi;
		
		if( isLocal )
		{
			// check for social
			
			CHeroItem social = BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero;
			
			if( social != null && ahi.Hero.m_id == social.m_id )
			{
				BridafenGameBoard.s_gameBoard.DisplaySocial( hero );
			}
			
			List<BridafenHero> heroes = BridafenGameBoard.s_gameBoard.m_activeHeroes;

			// Flags the achievement once for each active hero whose item is a CSocialItem, which
			// may be more than once per call.
			for( int i = 0; i < heroes.Count; ++i )
			{
				if( heroes[i].m_heroItem is CSocialItem )
				{
					BridafenGlobalVariables.s_globalVariables.Player.FlagAchievement((int)AchievementTag.kFirst_Bond);
				}
			}
		}
	}
	
	public void PlaceHeroGhost( CActiveHeroItem ahi )
	{
		m_placementSpot.DisplayGhost( ahi.m_characterData );
	}
	
	public void RemoveGhost()
	{
		m_placementSpot.HideGhost();
	}
	
	/// <summary>
	/// Clears only the item link and ghost; m_occupied is left as it is.
	/// </summary>
	public void Clear()
	{
		m_campHero = null;
		
		m_placementSpot.HideGhost();
	}
	
	public enum SpotLocation			
	{
		Melee,
		Ranged,
		Support
	}
}
