/*
 * Holds game state shared across screens: the hero and minion picked in the UI and their evolve
 * parents, evolution stat previews, the last score, event timing and info, the current camp and
 * character data, and leaderboard data. One instance is reached through a static property that
 * Awake fills. Setting eventActive to a new value turns the game board's event tower on or off
 * when a board exists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RalveZo;

public class BridafenState : MonoBehaviour
{
	public enum UIHeroState
	{
		Info,
		Evolve,
		Shred,
		Fuse,
		Select
	}
	public CHeroItem m_currentSelectedHero;
	public CHeroItem m_selectedEvolveHero;
	public CMinionItem m_currentSelectedMinion;
	public CMinionItem m_selectedEvolveMinion;
	public UIHeroState m_currentUIHeroState;
	
	public enum UIMinionState
	{
		Info,
		Evolve,
		Shred,
		Fuse,
		Select
	}
	public UIMinionState m_currentUIMinionState;
	public HeroPreview m_evolveParentA;
	public HeroPreview m_evolveParentB;
	public MinionPreview m_evolveMinionParentA;
	public MinionPreview m_evolveMinionParentB;
	public int m_attackStat;
	public float m_attackParentAStat;
	public float m_attackParentBStat;
	public int m_healthStat;
	public float m_healthParentAStat;
	public float m_healthParentBStat;
	public int m_speedStat;
	public float m_speedParentAStat;
	public float m_speedParentBStat;
	public List<CHeroItem> m_newHeroes;
	public int m_lastScore;
	public bool m_highScore;
	private bool m_eventActive = false;
	public bool eventRewardsWaiting = false;
	public DateTime m_eventEndTime;
	
	public RalveZo.CharacterData m_currentSelectedCharacterData;
	public Camp m_lastSelectedCamp;
	public EventInfo m_currentEventInfo;
	public string m_currentEventInfoWorldMapImageProjName;
	
	// leaderboard
	public LeaderboardData m_lbData;

	/**************************
	 * Singleton
	 * ***********************/
	private static BridafenState s_instance = null;
	/// <summary>
	/// Returns null until an instance has run Awake. Each Awake overwrites the static field, so if
	/// several instances exist, the one that woke last is returned.
	/// </summary>
	public static BridafenState Singleton
	{
		get
		{
			return s_instance;
		}
	}
	
	private void Awake()
	{
		s_instance = this;
	}
	
	public bool eventActive
	{
		get
		{
			return m_eventActive;
		}
		set
		{
			// Nothing happens when the value is unchanged, so the tower calls fire only on real
			// changes. Without a game board the flag is still stored, but the tower is not touched
			// here.
			if (m_eventActive != value)
			{
				m_eventActive = value;
				
				if (BridafenGameBoard.s_gameBoard != null)
				{
					if (m_eventActive)
					{
						BridafenGameBoard.s_gameBoard.ActivateEventTower();
					}
					else
					{
						BridafenGameBoard.s_gameBoard.DeactivateEventTower();
					}
				}
			}
		}
	}
}
