/*
 * Shows a countdown bar and direction arrow at a creep path's start, and lets the player start the
 * next wave early. Update shrinks the timer sprite with the time left and hides itself once no
 * time remains. ReleaseClicked sends a wave-start message in multiplayer, or in other modes pays a
 * coin bonus and releases the wave at once. s_instance refers to the most recently awakened
 * instance.
 */
using UnityEngine;

public class EarlyRelease : MonoBehaviour
{
	public static EarlyRelease s_instance;
	
	public FixedPoint m_startTime;
	
	public UISprite m_timer;
	public UISprite m_direction;
	
	private int m_height;
	private bool m_enabled = true;
	
	private RalveZo.CreepPath m_locator;
	public RalveZo.CreepPath Locator
	{
		get{return m_locator;}
		set
		{
			m_locator = value;
			// The path start is scaled by the board's x scale to match board-local units.
			transform.localPosition = m_locator.m_startPos.ToVector3() * BridafenGameBoard.s_gameBoard.transform.localScale.x;


			// Angle in degrees (57.29578 converts from radians) of the reversed path direction.
			float angle_vel = 57.29578f * Mathf.Atan2(-m_locator.m_direction.y.ToFloat(), -m_locator.m_direction.x.ToFloat());
						
			m_direction.transform.localEulerAngles = Vector3.forward * angle_vel;
			
			Vector3 scale = Vector3.one;
			// For angles strictly between 90 and 270, the arrow is flipped vertically so it stays
			// upright.
			if( m_direction.transform.localEulerAngles.z > 90 )
			{
				if( m_direction.transform.localEulerAngles.z < 270 )
				{
					scale.y = -1;
				}
			}
			
			m_direction.transform.localScale = scale;
		}
	}

	void Awake()
	{
		s_instance = this;
		
		// The full bar height is captured once, so Update can scale from it.
		m_height = m_timer.height;
		m_enabled = true;
	}
	
	void Update ()
	{
		// Reset every frame; only the multiplayer case with no active heroes turns it off.
		m_enabled = true;
		FixedPoint elapsedTime = BridafenGameBoard.s_gameBoard.m_waves.TimeUntilNextWave(BridafenGameBoard.s_gameBoard.GameClock);
		if(elapsedTime > 0)
		{
			if(BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer && BridafenGameBoard.s_gameBoard.NumPlayerActiveHeroes == 0)
			{
				m_enabled = false;
			}
			else
			{
				// Height is the full height times remaining time over m_startTime. For example, 10
				// of 20 seconds left on a 100-pixel bar gives 50.
				m_timer.height = FixedPoint.RoundToInt((elapsedTime / m_startTime) * m_height);
			}
		}
		else
		{
			gameObject.SetActive(false);
			BridafenGameboardUi.Singleton().TurnOffEarlyRelease();
		}
	}
	
	public void ReleaseClicked()
	{
		// A disabled click can only show a tutorial hint.
		if(!m_enabled)
		{
			if(BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer && !BridafenGameBoard.s_gameBoard.m_waveStartSent && BridafenGameBoard.s_gameBoard.inPvPTutorial)
			{
				TutorialManager.ShowTutorial(1033);
			}
			return;
		}
		
		if(BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer)
		{
			if(!BridafenGameBoard.s_gameBoard.m_waveStartSent)
			{
				// In the PvP tutorial the wave can't start until the active heroes reach the
				// smaller of the hero limit and the deck size.
				if(BridafenGameBoard.s_gameBoard.inPvPTutorial && BridafenGameBoard.s_gameBoard.NumPlayerActiveHeroes < Mathf.Min(BridafenGameBoard.s_gameBoard.m_mpHeroLimit, BridafenGameBoard.s_gameBoard.m_heroDeck.Count))
				{
					TutorialManager.ShowTutorial(1033);
					return;
				}
				WaveStartMessage.Send(0, (FixedPoint.zero));
				// Marked so later clicks skip sending the start message again.
				BridafenGameBoard.s_gameBoard.m_waveStartSent = true;
			}
			if(BridafenGameBoard.s_gameBoard.m_minionWaveNumber > 0)
			{
				MinionWaveSelection mws = (CWindowManager.Singleton.GetWindow("MinionWaveSelection") as MinionWaveSelection);
				if(mws != null)
				{
					if(BridafenGameBoard.s_gameBoard.inPvPTutorial && !mws.AllMinionsSet())
					{
						TutorialManager.ShowTutorial(1031);
						return;
					}
					else
					{
						mws.ReadyClicked();
					}
				}
			}
			
			BridafenGameboardUi.Singleton().TurnOffEarlyRelease();
		}
		else
		{
			BridafenGameBoard.s_gameBoard.m_waves.Unpause();
			if(BridafenGameBoard.s_gameBoard.m_waves.WaitingForNextWave(BridafenGameBoard.s_gameBoard.GameClock))
			{
				// Gold is the remaining time times m_earlyFactor, rounded, plus 10. For example, 8
				// seconds at factor 2 gives 26.
				FixedPoint goldAmount = BridafenGameBoard.s_gameBoard.m_waves.TimeUntilNextWave(BridafenGameBoard.s_gameBoard.GameClock);
				goldAmount *= BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_earlyFactor;
				Coin coin = BridafenGameBoard.s_gameBoard.m_coinManager.GetNextObject(BridafenGlobalVariables.s_globalVariables.m_coinPrefab.gameObject, true).GetComponent<Coin>();
				int goldFinal = FixedPoint.RoundToInt(goldAmount);
				goldFinal += 10;
				coin.SpawnCoin(transform.localPosition, goldFinal, 0);
				BridafenGameBoard.s_gameBoard.m_activeCoins.Add(coin);
				
				BridafenGameBoard.s_gameBoard.m_waves.ReleaseNow(BridafenGameBoard.s_gameBoard.GameClock);
			}
			BridafenGameboardUi.Singleton().TurnOffEarlyRelease();
		}
	}
}
