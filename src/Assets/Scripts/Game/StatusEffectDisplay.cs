/*
 * Fills one status-effect row with an icon, an optional secondary icon and a description, for a
 * hero, a minion or minion stat data. Each overload picks an attack value and negates it for
 * friendly target types. It then asks the StatusEffectData for the icon names and text built from
 * that value. If the stat or the source is null, the row's GameObject is hidden instead.
 */
using UnityEngine;

public class StatusEffectDisplay : MonoBehaviour {
	
	public UILabel m_details;
	public UISprite m_icon;
	public UISprite m_secondary;
	
	/// <summary>
	/// Live data's m_damage takes precedence over the item's m_attack when data is given.
	/// </summary>
	public void SetData( StatusEffectData stat, CHeroItem hero, BridafenHero data )
	{
		if( hero != null && stat != null )
		{
			Fixed32 attack;
			
			if( data != null )
			{
				attack = data.m_damage;
			}
			else
			{
				attack = hero.m_attack;
			}
				
			// Friendly target types pass a negated value, e.g. attack 10 becomes -10 for the icon
			// and text lookups.
			if( hero.m_data.m_targetType == TargetType.kFriendArea ||
				 hero.m_data.m_targetType == TargetType.kFriends )
			{
				attack = -attack;
			}
			
			m_icon.spriteName = stat.UiIconString( attack );
			
			m_icon.MakePixelPerfect();
			
			string second = stat.UiSecondaryIcon( attack );
			
			// An empty secondary name hides the secondary sprite rather than showing a blank one.
			if( second.Length > 0 )
			{
				m_secondary.spriteName = second;
				
				m_secondary.MakePixelPerfect();
				
				m_secondary.gameObject.SetActive( true );
			}
			else
			{
				m_secondary.gameObject.SetActive( false );
			}
			
			m_details.text = stat.UiDescriptionString( attack );
			
			gameObject.SetActive(true);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Same flow as the hero overload, using the minion item and live minion data.
	/// </summary>
	public void SetData( StatusEffectData stat, CMinionItem minion, BridafenMinion data )
	{
		if( minion != null && stat != null )
		{
			Fixed32 attack;
			
			if( data != null )
			{
				attack = data.m_damage;
			}
			else
			{
				attack = minion.m_attack;
			}
				
			if( minion.m_data.m_targetType == TargetType.kFriendArea ||
				 minion.m_data.m_targetType == TargetType.kFriends )
			{
				attack = -attack;
			}
			
			m_icon.spriteName = stat.UiIconString( attack );
			
			m_icon.MakePixelPerfect();
			
			string second = stat.UiSecondaryIcon( attack );
			
			if( second.Length > 0 )
			{
				m_secondary.spriteName = second;
				
				m_secondary.MakePixelPerfect();
				
				m_secondary.gameObject.SetActive( true );
			}
			else
			{
				m_secondary.gameObject.SetActive( false );
			}
			
			m_details.text = stat.UiDescriptionString( attack );
			
			gameObject.SetActive(true);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Uses only the stat data's base attack, since there is no live object.
	/// </summary>
	public void SetData( StatusEffectData stat, MinionStatData minion )
	{
		if( minion != null && stat != null )
		{
			Fixed32 attack = minion.m_baseAttack;
			
			if( minion.m_targetType == TargetType.kFriendArea ||
				 minion.m_targetType == TargetType.kFriends )
			{
				attack = -attack;
			}
			
			m_icon.spriteName = stat.UiIconString( attack );
			
			m_icon.MakePixelPerfect();
			
			string second = stat.UiSecondaryIcon( attack );
			
			if( second.Length > 0 )
			{
				m_secondary.spriteName = second;
				
				m_secondary.MakePixelPerfect();
				
				m_secondary.gameObject.SetActive( true );
			}
			else
			{
				m_secondary.gameObject.SetActive( false );
			}
			
			m_details.text = stat.UiDescriptionString( attack );
			
			gameObject.SetActive(true);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
