/*
 * Runs the loading splash window. Awake registers the window as BridafenGameFlow.s_splash,
 * requests the "MiscAtlases" project for the loading animation, and starts the bar easing from 0
 * toward 0.2. Other code calls SetStatus and SetDelta, and Update eases the bar toward the target
 * and shows a bundle download count while bundles download. When the application resumes outside
 * the editor, a coroutine may open the login window. Close marks the board ready and destroys the
 * window.
 */
using UnityEngine;
using System.Collections;

public class SplashScreenDisplay : CWindow 
{
	public IMAnimatedSprite m_loadingAnimation;
	private EngineData.TextureAtlasData m_atlas = null;
	private EngineData.SpriteAnimData m_spriteData = null;
	/// <summary>
	/// Filled by LoadProject and read in DataLoadedCallback.
	/// </summary>
	private DataEditor.Ptr< DataEditor.ProjectObject > m_atlasProject = new DataEditor.Ptr<DataEditor.ProjectObject>();
	
	public UILabel m_status;
	public HealthBar m_slider;
	
	public GameObject m_progressBar;
	
	// download display
	public GameObject m_bundleDownloading;
	public UILabel m_remainingCount;
	
	/// <summary>
	/// SetDelta moves targetVal; Update eases currentVal toward it.
	/// </summary>
	private float targetVal = 0.0f;
	private float currentVal = 0.0f;
	
	private bool m_downloading = false;
	
	public override void Awake() 
	{
		base.Awake();
		
		DebugConsole.Log( "============== SplashScreenDisplay Awake =======================" );
		
		CAssetManager.Singleton.LoadProject(
			"MiscAtlases",
			DataLoadedCallback,
			ref m_atlasProject,
			BridafenGlobalVariables.s_globalVariables.transform,
			null );
		
		BridafenGameFlow.s_splash = this;
		
		m_status.text = "Locating Server";
		
		targetVal = 0.2f;
		currentVal = 0f;
	}
	
	public void OnDestroy()
	{
		BridafenGameFlow.s_splash = null;
	}
	
	void DataLoadedCallback( DataEditor.ProjectObject po, object param )
	{ 
		// Takes the first texture atlas child, then its first sprite animation. If either is
		// missing, the animation object is still activated but not played.
		m_atlas = m_atlasProject.m_ptr.GetChild( typeof( EngineData.TextureAtlasData ) ) as EngineData.TextureAtlasData;
		
		if( m_atlas != null )
		{
			EngineData.SpriteAnimData spriteData = m_atlas.GetChild( typeof(EngineData.SpriteAnimData) ) as EngineData.SpriteAnimData;
			
			if(spriteData != null)
			{
				m_loadingAnimation.PlayAnim(spriteData, 1);
			}
		}
		
		m_loadingAnimation.gameObject.SetActive(true);
	}
	
	public void SetStatus( string status )
	{
		m_status.text = status;
	}
	
	public void SetDelta( float val )
	{
		targetVal = val;
	}
	
	void Update()
	{
		// Closes 1% of the remaining gap each frame: from 0 toward 0.2, the first frame gives
		// 0.002.
		currentVal += ( 0.010f ) * ( targetVal - currentVal );
		currentVal = Mathf.Min( currentVal, 1.0f );
		
		m_slider.SetHealth( currentVal );
		
		// Above 0.995 the bar drops back to 0.8, so it keeps moving while the target stays at 1.
		if( currentVal > 0.995 )
		{
			currentVal = 0.8f;
		}
		
		// The panel is toggled only when the download flag changes, not every frame.
		if( CBundleManifester.s_downloadingBundles != m_downloading )
		{
			m_downloading = CBundleManifester.s_downloadingBundles;
			
			m_bundleDownloading.SetActive( m_downloading );
		}
		
		if( CBundleManifester.s_downloadingBundles )
		{
			m_remainingCount.text = CBundleManifester.Singleton.GetRemainingCount().ToString();
		}
	}
	
	public void OnApplicationPause( bool pause )
	{
		if( !pause )
		{
			if( !Application.isEditor )
			{
				StartCoroutine( CR_CheckForLogin() );
			}
		}
	}
	
	public override void OnOpen()
	{
		base.OnOpen();
		
		// Resetting both lets the next Update re-sync the panel with the download flag.
		m_downloading = false;
		m_bundleDownloading.SetActive( false );
	}
	
	public override void Close()
	{
		if( BridafenGameBoard.s_gameBoard != null )
		{
			BridafenGameBoard.s_gameBoard.m_gamePortionStatus = GamePortionStatus.kLoadedAndReady;
		}
		
		base.Close();
		
		// s_splash is also cleared in OnDestroy; clearing it here takes effect immediately.
		Destroy( gameObject );

		BridafenGameFlow.s_splash = null;
	}
	
	public IEnumerator CR_CheckForLogin()
	{
		// Waits one second after resume, then opens login only if it is not open, the player is
		// logged out and static data has loaded.
		yield return new WaitForSeconds( 1.0f );
		
		if( !CWindowManager.Singleton.IsWindowOpen( "LoginWindow" ) &&
			BridafenGameFlow.Singleton.m_loginState == BridafenGameFlow.LoginState.kLoggedOut && 
			BridafenGameFlow.Singleton.m_staticDataLoaded )
		{
			DebugConsole.Log( "CR_CheckForLogin fired" );
			
			CWindowManager.Singleton.OpenWindow( "LoginWindow" );
		}
	}
}
