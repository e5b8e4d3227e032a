/*
 * Presents the login choices. Each one is handed to BridafenGameFlow and the window closes. Update
 * also closes the window once the login state is no longer kLoggedOut. While it is open, the
 * splash screen's progress bar and status label are hidden, and Close shows them again. Back asks
 * for confirmation before quitting the application.
 */
using UnityEngine;

public class LoginWindow : COverlayWindow
{
	public UILabel m_legalText;

	public override void Awake ()
	{
		base.Awake ();

		// The localized format string takes two arguments, filled with an NGUI colour tag and the
		// closing tag "[-]", so the part between them renders in grey.
		m_legalText.text = string.Format( IdolLanguage.Get( "login.ui.legal" ), "[808080]", "[-]" );
	}

	public void FBClicked()
	{
		BridafenGameFlow.Singleton.FacebookLogin();
		CloseWindow();
	}

	public void MobageClicked()
	{
		BridafenGameFlow.Singleton.MobageLogin();
		CloseWindow();
	}

	public void GuestClicked()
	{
		BridafenGameFlow.Singleton.GuestLogin();
		CloseWindow();
	}

	public override void OnOpen()
	{
		// hack to get it to work
		SplashScreenDisplay splash = (SplashScreenDisplay)CWindowManager.Singleton.GetWindow( "SplashScreens" );
		if ( splash != null )
		{
			if ( splash.m_progressBar != null )
			{
				splash.m_progressBar.SetActive( false );
			}
			if ( splash.m_status != null )
			{
				 splash.m_status.gameObject.SetActive( false );
			}
		}
		base.OnOpen();
	}

	public void Update()
	{
		if ( BridafenGameFlow.Singleton.m_loginState != BridafenGameFlow.LoginState.kLoggedOut )
		{
			CloseWindow();
		}
	}

	public override void Close()
	{
		base.Close();
		// hack to get it to work
		SplashScreenDisplay splash = (SplashScreenDisplay)CWindowManager.Singleton.GetWindow( "SplashScreens" );
		if ( splash != null )
		{
			if ( splash.m_progressBar != null )
			{
				splash.m_progressBar.SetActive( true );
			}
			if ( splash.m_status != null )
			{
				splash.m_status.gameObject.SetActive( true );
			}
		}
	}

	public void TermsOfUseClicked()
	{
		Mobage.SocialService.openCustomerRelationPage( "TERMS_AND_CONDITIONS" );
	}

	public void PrivacyPolicyClicked()
	{
		Mobage.SocialService.openCustomerRelationPage( "PRIVACY_POLICY" );
	}

	public override void Back ()
	{
		// Only one of the two button callbacks is set, to QuitConfirmed. The other is null.
		CUIManager.Singleton.EnableDialog(
			IdolLanguage.Get( "login.back.title" ),
			IdolLanguage.Get( "login.back.msg" ),
			IdolLanguage.Get( "login.back.no" ),
			IdolLanguage.Get( "login.back.yes" ),
			null,
			QuitConfirmed,
			false,
			null );
	}

	public void QuitConfirmed()
	{
		Application.Quit();
	}
}
