/*
 * Shows a loading overlay with a random tip and a random background colour, and marks the game
 * portion as loading. It closes only when a finished load has been reported and the minimum
 * display time has passed. In town or on the world map m_displayTimer is set at once. In battle it
 * starts false and CR_Timer sets it after one second. If CloseWindow arrives before that, it only
 * records m_done, and CR_Timer finishes the close when it fires.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LoadingScreen : COverlayWindow
{
	bool m_displayTimer = false;
	bool m_done = false;
	public UILabel m_loadingText;
	public UILabel m_tip;
	public UISprite m_background;

	public GameObject m_bundleDownloading;
	public UILabel m_remainingCount;
	bool m_downloading = false;
	
	public override void OnOpen()
	{
		base.OnOpen();

		m_downloading = false;
		m_bundleDownloading.SetActive(false);

		switch ( BridafenGameBoard.s_gameBoard.m_gamePortion )
		{
		case GamePortion.kInTown:
			m_displayTimer = true;
			break;

		case GamePortion.kOnWorldMap:
			m_displayTimer = true;
			break;

		case GamePortion.kInBattle:
			m_displayTimer = false;
			m_done = false;
			// A game portion not handled here keeps whatever m_displayTimer and m_done already
			// held.
			StartCoroutine( CR_Timer() );
			break;
		}

		List<DatabaseObject> tips = StaticDatatableManager.Singleton.GetTable("Tips");
		if ( tips.Count > 0 )
		{
			int tipIndex = Random.Range(0, tips.Count );
			CTipsData tip = tips[tipIndex] as CTipsData;

			m_tip.text = tip.m_text;
		}
		else
		{
			m_tip.text = string.Empty;
		}

		BridafenGameBoard.s_gameBoard.m_gamePortionStatus = GamePortionStatus.kLoading;

		m_background.color = HeroDisplay.s_heroColors[Random.Range(0, HeroDisplay.s_heroLargBackgrounds.Length )];
	}

	IEnumerator CR_Timer()
	{
		yield return new WaitForSeconds(1.0f);
		m_displayTimer = true;

		if ( m_done )
		{
			BridafenGameBoard.s_gameBoard.m_gamePortionStatus = GamePortionStatus.kLoadedAndReady;
			base.CloseWindow();
		}
	}

	public override void CloseWindow()
	{
		m_done = true;

		if ( m_displayTimer )
		{
			BridafenGameBoard.s_gameBoard.m_gamePortionStatus = GamePortionStatus.kLoadedAndReady;
			base.CloseWindow();
		}
	}

	void Update()
	{
		// The download indicator is toggled only when the flag changes, not every frame, while the
		// remaining count is refreshed every frame during a download.
		if ( CBundleManifester.s_downloadingBundles != m_downloading )
		{
			m_downloading = CBundleManifester.s_downloadingBundles;
			m_bundleDownloading.SetActive( m_downloading );
		}

		if ( CBundleManifester.s_downloadingBundles )
		{
			m_remainingCount.text = CBundleManifester.Singleton.GetRemainingCount().ToString();
		}
	}

	public override void Back ()
	{
	}
}
