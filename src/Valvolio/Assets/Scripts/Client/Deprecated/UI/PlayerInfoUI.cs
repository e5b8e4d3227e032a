/*
 * Fills a player card with a name, a rank label, star sprites and a profile picture, either for
 * the local player or for the current opponent, reading everything from the global variables
 * singleton. Picture loading is handed to the game flow's LoadProfilePic, and TextureLoadDone
 * receives the result. SetupOpponent hides and blanks the card when there is no usable opponent.
 */
using UnityEngine;

public class PlayerInfoUI : MonoBehaviour
{
	public UITexture m_fbPic;
	public UILabel m_name;
	public UILabel m_rank;

	public Texture m_defaultPlayerPic;
	public Texture2D m_qwizardPic;

	public UISprite[] m_stars;

	Texture2D m_picTexture;

	public void SetupPlayer()
	{
		// Inside the editor the account's player ID is shown instead of the display name.
		if (!Application.isEditor)
			m_name.text = BridafenGlobalVariables.s_globalVariables.m_user.displayName;
		else
			m_name.text = IMGameFace.m_account.PlayerID.ToString();
		int rank = BridafenGlobalVariables.s_globalVariables.Player.PVPLevel;
		// A rank of 0 leaves the label empty rather than showing "Rank 0".
		if (rank == 0)
		{
			m_rank.text = string.Empty;
		}
		else
		{
			m_rank.text = "Rank " + rank;
		}

		int numStars = BridafenGlobalVariables.s_globalVariables.Player.PVPStars;

		for (int i = 0; i < m_stars.Length; ++i)
		{
			// Stars light up by position. With 3 stars and 5 sprites, indices 0–2 are shown and
			// 3–4 are hidden; a count of 0 or less hides them all.
			m_stars[i].gameObject.SetActive( i < numStars );
		}

		Debug.Log("Load Profile Pic");
		BridafenGameFlow.Singleton.LoadProfilePic(BridafenGameFlow.Singleton.m_fbSelf.m_picPath, m_fbPic, m_defaultPlayerPic, new BridafenGameFlow.textureCallback(TextureLoadDone));
	}

	public void SetupOpponent( bool empty )
	{
		// Short-circuit order matters here: the camped heroes length is read only after Opponent
		// has been checked for null. An opponent with no camped heroes is treated the same as no
		// opponent.
		if ( empty || BridafenGlobalVariables.s_globalVariables.Opponent == null || BridafenGlobalVariables.s_globalVariables.Opponent.m_campedHeroes.Length == 0 )
		{
			gameObject.SetActive( false );
			m_name.text = "...";
			m_rank.text = string.Empty;
	
			for ( int i = 0; i < m_stars.Length; ++i )
			{
				m_stars[ i ].gameObject.SetActive( false );
			}

			Debug.Log("Set Default Pic");
			
			CUtilFunctions.SetUITexture(m_fbPic, m_defaultPlayerPic, false);
		}
		else
		{
			gameObject.SetActive( true );
			m_name.text = BridafenGlobalVariables.s_globalVariables.Opponent.m_displayName;

			// During the PvP tutorial the opponent gets the fixed picture and exactly one star,
			// and no picture is loaded.
			if (!BridafenGameBoard.s_gameBoard.inPvPTutorial)
			{
				Debug.Log("Load Opp Profile Pic " + BridafenGlobalVariables.s_globalVariables.Opponent.m_picPath);

				BridafenGameFlow.Singleton.LoadProfilePic(BridafenGlobalVariables.s_globalVariables.Opponent.m_picPath, m_fbPic, m_defaultPlayerPic, new BridafenGameFlow.textureCallback(TextureLoadDone));

				int numStars = BridafenGlobalVariables.s_globalVariables.Opponent.PVPStars;

				for (int i = 0; i < m_stars.Length; ++i)
				{
					m_stars[ i ].gameObject.SetActive( i < numStars );
				}
			}
			else
			{
				CUtilFunctions.SetUITexture(m_fbPic, m_qwizardPic, false);

				for (int i = 0; i < m_stars.Length; ++i)
				{
					m_stars[ i ].gameObject.SetActive( i == 0 );
				}
			}

			// Unlike SetupPlayer, there is no zero check here, so level 0 shows as "Rank 0".
			m_rank.text = "Rank " + BridafenGlobalVariables.s_globalVariables.Opponent.PVPLevel;
		}
	}

	/// <summary>
	/// Callback passed to LoadProfilePic by both setup methods. It keeps the texture in a field and
	/// applies it to the card's picture widget.
	/// </summary>
	public void TextureLoadDone( Texture2D tex )
	{
		m_picTexture = tex;
		CUtilFunctions.SetUITexture(m_fbPic, m_picTexture, false);
	}
}
