/*
 * Renders one row of a social friend list. Three properties each store the FBFriend and set the
 * row up for a mode: invite, installed (ally request) or referral. Every setup starts loading the
 * friend's large profile picture. ButtonClicked acts according to the mode, and the callbacks
 * close the waiting dialog the action opened.
 */
using UnityEngine;
using System.Collections;

public class FBFriendUI : MonoBehaviour 
{
	public UILabel m_name;
	public UITexture m_profilePic;
	public UILabel m_buttonLabel;
	
	public UILabel m_allyText;

	public GameObject m_ally;
	public GameObject m_notAlly;
	public GameObject m_loading;
	public GameObject m_allySprite;
	
	private Texture2D m_texture;

	private eFBFriendUIMode m_mode;

	private FBFriend m_friend;	
	public FBFriend Friend 
	{
		get{ return m_friend; }
		set
		{
			m_friend = value;
			SetupFriend();
		}
	}

	public FBFriend FriendInvite 
	{
		get{ return m_friend; }
		set
		{
			m_friend = value;
			SetupInvite();
		}
	}

	public FBFriend Referral
	{
		get{ return m_friend; }
		set
		{
			m_friend = value;
			SetupReferral();
		}
	}

	public void SetupInvite()
	{
		m_mode = eFBFriendUIMode.kInvite;

		m_name.text = m_friend.m_name;
		m_ally.SetActive( false );
		m_notAlly.SetActive( true );
		m_buttonLabel.textKey = "siw.fb.invite";
		
		gameObject.SetActive( true );
		gameObject.name = m_friend.m_name;
		
		
		StartCoroutine( LoadProfilePic() );
	}


	public void SetupFriend()
	{
		m_mode = eFBFriendUIMode.kInstalled;

		m_name.text = m_friend.m_name;
		// The ally panel shows for an existing ally or a pending request, but the ally sprite
		// shows only for an actual ally. The request-sent text takes precedence over the ally
		// text.
		m_ally.SetActive( m_friend.Ally || BridafenGlobalVariables.s_globalVariables.Player.RequestSent(m_friend.m_id) );
		m_allySprite.gameObject.SetActive(m_friend.Ally);
		m_notAlly.SetActive( !m_ally.activeSelf );
		if (BridafenGlobalVariables.s_globalVariables.Player.RequestSent(m_friend.m_id))
		{
			m_allyText.textKey = "siw.fb.reqSent";
		}
		else
		{
			m_allyText.textKey = "siw.fb.ally";
		}
		m_buttonLabel.textKey = "siw.fb.allyReq";

		gameObject.SetActive( true );
		gameObject.name = m_friend.m_name;
		
		
		StartCoroutine( LoadProfilePic() );

		// With m_mobageDev set, a friend whose id is 0 is relabelled and switched to invite mode.
		if (BridafenGameFlow.Singleton.m_mobageDev && m_friend.m_id == 0)
		{
			m_buttonLabel.text = "Wrong Server";
			m_mode = eFBFriendUIMode.kInvite;
		}
	}

	public void SetupReferral()
	{
		DebugConsole.Log("SetupReferral : " + m_friend.m_name + " " + m_friend.m_fbid + " " + m_friend.m_id);

		m_mode = eFBFriendUIMode.kInstalled;

		m_name.text = m_friend.m_name;
		m_ally.SetActive( false );
		m_notAlly.SetActive( true );
		m_buttonLabel.textKey = "siw.fb.referral";
		
		gameObject.SetActive( true );
		gameObject.name = m_friend.m_name;
		
		
		StartCoroutine( LoadProfilePic() );

		// The final mode is referral; the earlier kInstalled assignment is overwritten.
		m_mode = eFBFriendUIMode.kReferral;
	}

	public IEnumerator LoadProfilePic()
	{
		// The path is captured before the wait. If the row's friend changes during the download,
		// the result is discarded rather than shown on the reused row.
		string picPath = m_friend.m_largePicPath;

		if ( m_texture == null )
		{
			// The texture is created once per row and reused; LoadImageIntoTexture replaces its
			// size and contents.
			m_texture = new Texture2D( 4, 4, TextureFormat.PVRTC_RGBA4, false);
		}
		
		WWW www = new WWW(picPath);
		
		while( !www.isDone )
		{
			yield return www.progress;
		}
		
		if ( picPath == m_friend.m_largePicPath && !(www.error != null && www.error.Length > 0) )
		{
			www.LoadImageIntoTexture(m_texture);
			TextureLoadDone();
		}
		www.Dispose();
	}
	
	public void TextureLoadDone()
	{
		CUtilFunctions.SetUITexture( m_profilePic, m_texture );
		m_loading.SetActive( false );
	}

	public void ButtonClicked()
	{
		switch ( m_mode )
		{
		case eFBFriendUIMode.kInvite:
			// Sends an app invite to just this friend's Facebook id; FBRequestCallback then
			// records it.
			FB.AppRequest(IdolLanguage.Get("siw.fb.invText"), new string[] {m_friend.m_fbid}, string.Empty, null, null, string.Empty, string.Empty, FBRequestCallback);
			break;
		case eFBFriendUIMode.kInstalled:
			// An ally request is sent only if the friend is not already one.
			if ( !BridafenGlobalVariables.s_globalVariables.Player.IsFriend( m_friend.m_id ) )
			{
				CUIManager.Singleton.EnableWaitingDialog();
				StartCoroutine( BridafenGameFlow.Singleton.CR_SendRequest( m_friend.m_id, AllyRequestCallback ) );
			}
			break;
		case eFBFriendUIMode.kReferral:
			CUIManager.Singleton.EnableWaitingDialog();
			StartCoroutine( BridafenGameFlow.Singleton.CR_ChooseReferral(m_friend, FBReferralCallback ) );
			break;
		default:
			break;
		}
	}

	public void FBRequestCallback( FBResult result )
	{
		string text = result.Text;
		DebugConsole.Log("FBCallback Text: " + text + " Error: " + result.Error);

		// The invite is recorded only when the response parses as JSON and neither the result nor
		// the JSON carries an error.
		Hashtable response = MiniJSON.jsonDecode(text) as Hashtable;

		if ( response == null )
		{
			DebugConsole.LogWarning("Unable to parse Json file: " + text);
		}
		else if ( !string.IsNullOrEmpty(result.Error) || response.ContainsKey("error") )
		{
			DebugConsole.LogError("Facebook error returned");
		}
		else
		{
			CUIManager.Singleton.EnableWaitingDialog();
			StartCoroutine( BridafenGameFlow.Singleton.CR_RecordFBInvite( m_friend.m_fbid, InviteRecorded ) );
		}
	}

	public void AllyRequestCallback( bool success )
	{
		// Rebuilds the row whether or not the request succeeded, so the request-sent state
		// appears.
		SetupFriend();
		CUIManager.Singleton.DisableDialog();
	}

	public void FBReferralCallback( bool success )
	{
		CUIManager.Singleton.DisableDialog();
		SocialInventoryWindow.s_socialInventoryWindow.CloseWindow();
	}

	public void InviteRecorded( bool success )
	{
		CUIManager.Singleton.DisableDialog();
	}

	/// <summary>
	/// Drops the picture and shows the loading indicator, so a later setup starts from a fresh
	/// texture.
	/// </summary>
	public void Unload()
	{
		m_texture = null;
		m_profilePic.mainTexture = null;
		m_loading.SetActive( true );
	}

	/// <summary>
	/// Unbinds the friend and hides the row for reuse.
	/// </summary>
	public void Reset()
	{
		m_friend = null;
		gameObject.SetActive( false );
	}
}
