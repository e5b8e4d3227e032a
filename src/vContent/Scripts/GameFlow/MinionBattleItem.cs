/*
 * Drives one minion button in battle. A radial timer shows how far the player's shared minion
 * timer still has to go before this minion can be released. Once the timer reaches m_totalTime and
 * creeps have started, a click sends a release message and raises the threshold to the minion's
 * regular m_time. Setup fills the sprite, affinity and cost, centres the animated sprite against
 * its padding, and picks a team background from the local player index.
 */
using UnityEngine;

public class MinionBattleItem : MonoBehaviour 
{
	public UISprite m_timer;
	public IMAnimatedSprite m_minionSprite;
	public UISprite m_affinity;
	public UILabel m_cost;
	public UISprite m_background;

	public CActiveMinionItem m_minion;
	public FixedPoint m_totalTime = 5;

	public void Setup( CActiveMinionItem minion )
	{
		m_minion = minion;
		m_totalTime = minion.MinionItem.m_startTime;

		FixedPoint time = BridafenGlobalVariables.s_globalVariables.Player.m_minionTimer;
		m_timer.gameObject.SetActive( time < m_totalTime );
		m_timer.fillAmount = Mathf.Min( (time / m_totalTime).ToFloat(), 1 );

		CUtilFunctions.SetSprite( m_affinity, m_minion.MinionItem.m_data.GetSmallAffinitySpriteName(), true );

		m_cost.text = m_minion.MinionItem.m_startTime.ToString();

		// A diagonal facing of (0.707, -0.707) for the walk animation.
		Fixed2 facing = new Fixed2( FixedPoint.FromThousandths( 707 ), FixedPoint.FromThousandths( -707 ) );
		m_minionSprite.PlayAnimWithFacing( ((RalveZo.MinionCharacterData)minion.m_characterData).m_walkAnim, facing, FixedPoint.Zero );

		// Shifts the sprite by half the padding difference. For example, paddingRight 10 and
		// paddingLeft 4 give x = 3.
		int offsetX = (m_minionSprite.SpriteData.paddingRight - m_minionSprite.SpriteData.paddingLeft)/2;
		int offsetY = (m_minionSprite.SpriteData.paddingTop - m_minionSprite.SpriteData.paddingBottom)/2;
		Vector3 pos = m_minionSprite.transform.localPosition;
		pos.x = offsetX;
		pos.y = offsetY;
		m_minionSprite.transform.localPosition = pos;

		if ( BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex == 0 )
		{
			m_background.spriteName = "CharacterSel_Red";
		}
		else
		{
			m_background.spriteName = "CharacterSel_Blue";
		}
	}

	public void Update()
	{
		// time is what remains. The fill is remaining over total, so total 5 and timer 2 give 0.6,
		// clamped to 0..1. Before creeps start the dial stays full.
		FixedPoint time = m_totalTime - BridafenGlobalVariables.s_globalVariables.Player.m_minionTimer;

		if ( time <= 0 )
		{
			m_timer.gameObject.SetActive( false );
		}
		else
		{
			if ( BridafenGameBoard.s_gameBoard.m_creepsStarted )
			{
				m_timer.fillAmount = Mathf.Max( 0, Mathf.Min( (time / m_totalTime).ToFloat(), 1 ) );
			}
			else
			{
				m_timer.fillAmount = 1;
			}
			m_timer.gameObject.SetActive( true );
		}
	}

	public void OnClick()
	{
		FixedPoint time = BridafenGlobalVariables.s_globalVariables.Player.m_minionTimer - m_totalTime;
		
		// Release needs the shared timer to be at least m_totalTime and creeps to have started.
		// After release the threshold becomes m_time and the cost label shows it.
		if ( time >= 0 && BridafenGameBoard.s_gameBoard.m_creepsStarted )
		{	
			MinionReleasedMessage.Send( m_minion.m_ID, false );
			m_totalTime = m_minion.MinionItem.m_time;

			m_cost.text = m_minion.MinionItem.m_time.ToString();
			m_timer.gameObject.SetActive( true );
		}
	}
}
