/*
 * Shows one friend or social entry as an inventory card. RefreshItem sets which widgets are
 * visible from the owning SocialInventoryWindow's state, the entry's friend ID and whether a
 * friend request was already sent. Each frame RefreshTime updates the countdown. When the
 * countdown reaches zero, it marks the entry available and refreshes the card and window. Clicks
 * and button presses are passed back to the window's ItemDelete, ItemAccept and UseSocial methods.
 */
using UnityEngine;

public class SocialItem : InventoryItem
{
	public UIButton m_delete;
	public UIButton m_accept;
	public UILabel m_acceptText;
	public UILabel m_sentText;
	public UILabel m_sendReqText;
	public UILabel m_friendName;
	public UILabel m_userLevel;
	public UILabel m_userOnline;
	public UILabel m_gotchaValue;
	public GameObject m_available;
	public GameObject m_availableIn;
	public UILabel m_availableTime;
	public GameObject m_suggested;
	public UILabel m_suggestedText;
	public UIWidget m_cardWidth;
	
	/// <summary>
	/// Null when m_item is not a CSocialItem.
	/// </summary>
	public CSocialItem socialItem 
	{ 
		get 
		{
			return m_item as CSocialItem;
		}
	}
		
	protected override void Start()
	{
		base.Start(); 
		
		// Shredding is turned off here and again after each base.RefreshItem.
		m_allowShredding = false;
	}
	
	public void Update()
	{
		base.Update();
		
		RefreshTime();
	}
	
	/// <summary>
	/// Updates the countdown text only while the label is active.
	/// </summary>
	public void RefreshTime()
	{
		if( socialItem != null && !socialItem.m_available && m_availableTime != null && m_availableTime.gameObject.activeSelf )
		{
			m_availableTime.text = socialItem.NextAvailable;
		}
		
		// Once the time left is zero or negative, m_available is set locally, so this branch runs
		// once per cooldown.
		if( socialItem != null && !socialItem.m_available && socialItem.NextAvailableTS <= System.TimeSpan.Zero )
		{
			socialItem.m_available = true;
			
			RefreshItem();
			
			m_inventoryWindow.Reset();
		}
	}
	
	public override void RefreshItem()
	{
		base.RefreshItem();
		
		m_allowShredding = false;
		
		CSocialItem social = m_item as CSocialItem;
		
		m_friendName.text = social.m_displayName;
		
		SocialInventoryWindow iw = m_inventoryWindow as SocialInventoryWindow;
		
		// Defaults to kSelect when the owning window is not a SocialInventoryWindow.
		SocialInventoryWindow.SocialWindowState state = SocialInventoryWindow.SocialWindowState.kSelect;
		
		if( iw != null )
		{
			state = iw.m_socialState;
		}
		
		if( m_shred != null )
		{
			m_shred.gameObject.SetActive( false );
		}
	
		if( m_userLevel != null )
		{
			m_userLevel.text = BridafenGlobalVariables.s_globalVariables.CalcPlayerLevel( social.m_playerxp );
		}
		
		// The online label is hidden in kUse and filled in every other state.
		m_userOnline.gameObject.SetActive( state != SocialInventoryWindow.SocialWindowState.kUse );
		
		if( state != SocialInventoryWindow.SocialWindowState.kUse )
		{
			// Friend ID -2 shows a fixed string instead of the time since last login.
			if( social.m_friendID != -2 )
			{
				System.TimeSpan difference = System.DateTime.UtcNow.Subtract( social.m_login );
				
				int days = difference.Days;
				
				// Uses whole days since login in UTC. 1 day 20 hours gives "1 day", 3 days gives
				// "3 days", and under a day uses a separate string.
				if( days > 0 )
				{
					m_userOnline.text = string.Format( IdolLanguage.Get("si.code.lo"), days, "day" + ( days != 1 ? "s" : string.Empty ) );
				}
				else
				{
					m_userOnline.text = IdolLanguage.Get("si.code.lot");
				}
			}
			else
			{
				m_userOnline.text = IdolLanguage.Get("si.code.soc");
			}
		}

		if( m_available != null )
		{
			// Availability widgets appear only in kUse and only for positive friend IDs.
			m_available.SetActive( state == SocialInventoryWindow.SocialWindowState.kUse && social.m_available && social.m_friendID > 0 );
		}
		
		if( m_availableIn != null )
		{
			m_availableIn.SetActive( state == SocialInventoryWindow.SocialWindowState.kUse && !social.m_available && social.m_friendID > 0 );
		}
		
		if( m_suggested != null )
		{
			m_suggested.SetActive( false );
		}
		
		switch ( state )
		{
			case SocialInventoryWindow.SocialWindowState.kUse:
			{
				if( m_delete != null ) m_delete.gameObject.SetActive( false );
				if( m_gotchaValue != null ) m_gotchaValue.gameObject.SetActive( true );
				
				// Negative IDs get a reduced bonus, truncated to int. With m_SocialBonus 75, ID -1
				// shows 37 and ID -2 shows 18, while a positive ID shows 75.
				if( social.m_friendID < 0 )
				{
					if( m_suggested != null ) m_suggested.SetActive( true );
					
					if( social.m_friendID == -1 )
					{
						m_gotchaValue.text = ((int)( BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_SocialBonus * 0.5f )).ToString();
						m_suggestedText.text = IdolLanguage.Get( "si.code.sug" );
					}
					else if( social.m_friendID == -2 )
					{
						m_gotchaValue.text = ((int)( BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_SocialBonus * 0.25f )).ToString();
						m_suggestedText.text = IdolLanguage.Get( "si.code.merc" );
					}
				}
				else
				{
					m_gotchaValue.text = ((int)BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_SocialBonus).ToString();
				}
			}
			break;
			
			case SocialInventoryWindow.SocialWindowState.kSelect:
			{
				if( m_delete != null ) m_delete.gameObject.SetActive( true );
				if( m_accept != null ) m_accept.gameObject.SetActive( false );
				if( !social.m_available && m_availableTime != null )
				{
					m_availableTime.text = social.NextAvailable;
				}
				if( m_gotchaValue != null ) m_gotchaValue.gameObject.SetActive( false );
				
				// Suggested entries swap delete for an accept or send-request button.
				if( social.m_suggested )
				{
					if( m_available != null ) m_available.SetActive( false );
					if( m_availableIn != null ) m_availableIn.SetActive( false );
					if( m_suggested != null ) m_suggested.SetActive( true );
					if( m_delete != null ) m_delete.gameObject.SetActive( false );
					
					if( m_accept != null )
					{
						m_accept.gameObject.SetActive( true );
						m_accept.isEnabled = true;
					}
					
					// If a request was already sent, accept is disabled and the sent label
					// replaces the send-request label.
					if( BridafenGlobalVariables.s_globalVariables.Player.RequestSent( social.m_playerid ) )
					{
						if( m_accept != null )
						{
							m_accept.isEnabled = false;
							m_acceptText.gameObject.SetActive( false );
						}
						if( m_sendReqText != null ) m_sendReqText.gameObject.SetActive( false );
						if( m_sentText != null ) m_sentText.gameObject.SetActive( true );
					}
					else
					{
						if( m_acceptText != null ) m_acceptText.gameObject.SetActive( false );
						if( m_sendReqText != null ) m_sendReqText.gameObject.SetActive( true );
						if( m_sentText != null ) m_sentText.gameObject.SetActive( false );
					}
				}
			}
			break;
			
			case SocialInventoryWindow.SocialWindowState.kInvitation:
			{
				if( m_delete != null ) m_delete.gameObject.SetActive( true );
				if( m_accept != null )
				{
					m_accept.gameObject.SetActive( true );
					m_accept.isEnabled = true;
					m_acceptText.gameObject.SetActive( true );
				}
				if( m_sendReqText != null ) m_sendReqText.gameObject.SetActive( false );
				if( m_gotchaValue != null ) m_gotchaValue.gameObject.SetActive( false );
			}
			break;
			
			case SocialInventoryWindow.SocialWindowState.kSearch:
			{
				if( m_gotchaValue != null ) m_gotchaValue.gameObject.SetActive( false );
				
				// Existing friends get delete and an ally tag; everyone else gets accept.
				if( BridafenGlobalVariables.s_globalVariables.Player.IsFriend( social.m_playerid ) )
				{
					if( m_delete != null ) m_delete.gameObject.SetActive( true );
					if( m_accept != null ) m_accept.gameObject.SetActive( false );
					if( m_suggested != null ) m_suggested.SetActive( true );
					if( m_suggestedText != null ) m_suggestedText.text = IdolLanguage.Get( "si.code.ally" );
				}
				else
				{
					if( m_delete != null ) m_delete.gameObject.SetActive( false );
					
					if( m_accept != null )
					{
						m_accept.gameObject.SetActive( true );
						m_accept.isEnabled = true;
					}
					
					if( BridafenGlobalVariables.s_globalVariables.Player.RequestSent( social.m_playerid ) )
					{
						if( m_accept != null )
						{
							m_accept.isEnabled = false;
							m_acceptText.gameObject.SetActive( false );
						}
						if( m_sendReqText != null ) m_sendReqText.gameObject.SetActive( false );
						if( m_sentText != null ) m_sentText.gameObject.SetActive( true );
						
						// The suggested tag stands in for the sent state only when no m_sentText
						// label exists.
						if( m_suggested != null ) m_suggested.SetActive( m_sentText == null );
						if( m_suggestedText != null && m_sentText == null ) m_suggestedText.text = IdolLanguage.Get( "si.code.sent" );
					}
					else
					{
						if( m_acceptText != null ) m_acceptText.gameObject.SetActive( false );
						if( m_sendReqText != null ) m_sendReqText.gameObject.SetActive( true );
						if( m_sentText != null ) m_sentText.gameObject.SetActive( false );
						
						if( m_suggested != null ) m_suggested.SetActive( false );
					}
				}
			}
			break;
		}
	}
	
	protected override void UpdateIcons()
	{
		base.UpdateIcons();
		
		if( m_cardInset != null )
		{
			// Maps charType 1 and up to index 0 and up, clamped at 3; charType 6 uses index 3.
			m_cardInset.spriteName = HeroDisplay.s_socialCardInsets[Mathf.Min( m_item.m_data.m_charType - 1, 3 )];
			m_cardInset.color = HeroDisplay.s_heroColors[Mathf.Min( m_item.m_data.m_charType - 1, 3 )];
		}
	}
	
	public void DeleteClicked()
	{
		SocialInventoryWindow iw = m_inventoryWindow as SocialInventoryWindow;
		
		iw.ItemDelete( m_item as CSocialItem );
	}
	
	public void AcceptClicked()
	{
		SocialInventoryWindow iw = m_inventoryWindow as SocialInventoryWindow;
		
		iw.ItemAccept( m_item as CSocialItem, this );
	}
	
	/// <summary>
	/// kSelect does nothing. kUse uses the entry if available and otherwise shows a dialog. kSearch
	/// and kInvitation both accept.
	/// </summary>
	public override void Clicked()
	{
		DebugConsole.Log("Clicked " + m_item.m_data.m_name);
		
		SocialInventoryWindow iw = m_inventoryWindow as SocialInventoryWindow;
		
		if( iw == null )
		{
			return;
		}
		
		switch ( iw.m_socialState )
		{
			case SocialInventoryWindow.SocialWindowState.kSelect:
			{
				
			}
			break;
			
			case SocialInventoryWindow.SocialWindowState.kUse:
			{
				if( socialItem.m_available )
				{
					iw.UseSocial( m_item );
				}
				else 
				{
					CUIManager.Singleton.EnableDialog( IdolLanguage.Get( "si.click.title" ), IdolLanguage.Get( "si.click.msg" ), IdolLanguage.Get( "si.click.ok" ) );
				}
			}
			break;
			
			case SocialInventoryWindow.SocialWindowState.kSearch:
			{
				AcceptClicked();
			}
			break;
			
			case SocialInventoryWindow.SocialWindowState.kInvitation:
			{
				AcceptClicked();
			}
			break;
		}
	}
	
	/// <summary>
	/// Card width comes from the m_cardWidth widget.
	/// </summary>
	public override int GetSpriteWidth()
	{
		return m_cardWidth.width;
	}
}
