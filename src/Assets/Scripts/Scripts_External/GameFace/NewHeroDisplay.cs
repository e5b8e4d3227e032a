/*
 * Plays a reveal animation for a newly received hero. SetType sets m_displayType and chooses
 * whether the hero texture or the event label shows. Display fades, rotates and scales the item
 * and starts a particle burst. The tween then calls HeroAlphaDone by name, which waits until the
 * hero icon image has loaded before AlphaAndImageDone allows clicks. OnClick tweens everything
 * back, and FinishedDisplay then invokes the callback given to Display. SetType should come before
 * Display, because Display reads m_displayType.
 */
using UnityEngine;
using System.Collections;

public class NewHeroDisplay : MonoBehaviour
{
	public InventoryItem m_newItem;
	public UITexture m_newHero;
	public UILabel m_newEventHero;
	public Vector3 m_position;
	public Vector3 m_rotation;
	public float m_scale;

	/// <summary>
	/// False from Display until both the fade and the image load finish; clicks before that are
	/// ignored.
	/// </summary>
	bool m_continueable = false;
	BridafenGameFlow.callback m_callback;

	[HideInInspector] public bool m_eventTier;
	public bool m_eventReward;
	
	/// <summary>
	/// Stays knormal, the first enum value, if SetType is never called.
	/// </summary>
	NewHeroDisplayType m_displayType;
	float tweenTime = 0.5f;
	
	public enum NewHeroDisplayType
	{
		knormal,
		ktier,
		kreward,
	}

	public CHeroItem HeroItem 
	{
		set
		{
			m_newItem.HeroItem = value;
		}
	}

	public void Display(BridafenGameFlow.callback cb)
	{
		m_continueable = false;
		
		//	hero image should already be loaded.
		m_callback = cb;
		
		GameObject obj = null;
		
		// Tier and reward types fade in the event label, and the normal type fades in the hero
		// texture.
		switch (m_displayType)
		{
			case NewHeroDisplayType.ktier:
			case NewHeroDisplayType.kreward:
				obj = m_newEventHero.gameObject;
				break;
				
			default:
				obj = m_newHero.gameObject;
				break;
		}
		
        // Setting from and value to 0 starts the item fully transparent, then fades it to 1 over
        // 0.3s.
        TweenAlpha tweener = TweenAlpha.Begin(m_newItem.gameObject, 0.3f, 1.0f);
        tweener.from = 0;
		tweener.value = 0;

		Quaternion rot = Quaternion.Euler(m_rotation);

		TweenRotation rotator = TweenRotation.Begin(m_newItem.gameObject, tweenTime, rot);

		tweener = TweenAlpha.Begin(obj, 0.5f, 1.0f);
        tweener.from = 0;
		tweener.value = 0;
		tweener.delay = 0.25f;
		tweener.eventReceiver = gameObject;
		// The tween calls this method by name, so renaming HeroAlphaDone breaks it. It fires 0.25s
		// + 0.5s = 0.75s after Display.
		tweener.callWhenFinished = "HeroAlphaDone";

		// The particles are parented to m_newHero and drawn two depth units below it.
		ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_cardAwardedParticleSystem, null, m_newHero.transform, Vector3.zero, CWindowManager.s_windowManager.CurrentWindow.m_panel, m_newHero.depth - 2);

		// Scales up to 1; OnClick later scales back to m_scale.
		TweenScale.Begin(m_newItem.gameObject, tweenTime, Vector3.one);
	}


	//	wait for image to load also
	void HeroAlphaDone()
	{
		if (m_newItem.m_heroIcon.m_imageLoaded)
			AlphaAndImageDone();
		else
			StartCoroutine(CR_WaitForImageLoaded());
	}


	IEnumerator CR_WaitForImageLoaded()
	{
		CUIManager.Singleton.EnableWaitingDialog();
		do
		{
			// Polls once per frame while the waiting dialog is shown.
			yield return null;
		} while(!m_newItem.m_heroIcon.m_imageLoaded);

		CUIManager.Singleton.DisableDialog();
		AlphaAndImageDone();
	}

	void AlphaAndImageDone()
	{
		m_continueable = true;
		TweenAlpha tweener = TweenAlpha.Begin(m_newHero.gameObject, tweenTime, 0);
		// Clicks are accepted at once; after a 2s delay the hero texture fades out over 0.5s.
		tweener.delay = 2.0f;
	}
	

	void OnClick()
	{
		if (!m_continueable)
			return;

		// Both the texture and the item fade out, but only the item's fade calls back, to
		// FinishedDisplay.
		TweenAlpha tweener = TweenAlpha.Begin(m_newHero.gameObject, tweenTime, 0);

		tweener = TweenAlpha.Begin(m_newItem.gameObject, tweenTime, 0);
		tweener.eventReceiver = gameObject;
		tweener.callWhenFinished = "FinishedDisplay";

		TweenRotation rotator = TweenRotation.Begin(m_newItem.gameObject, tweenTime, Quaternion.identity);
		TweenScale.Begin(m_newItem.gameObject, tweenTime, Vector3.one * m_scale);
	}

	void FinishedDisplay()
	{
		// With a null callback the display just ends.
		if (m_callback != null)
			m_callback();
	}

	public void SetType(NewHeroDisplayType t)
	{
		m_displayType = t;

		switch (t)
		{
			case NewHeroDisplayType.kreward:
				m_newHero.gameObject.SetActive(false);
				m_newEventHero.gameObject.SetActive(true);
				m_newEventHero.text = IdolLanguage.Get("er.ui.reward");
				break;

			case NewHeroDisplayType.ktier:
				m_newHero.gameObject.SetActive(false);
				m_newEventHero.gameObject.SetActive(true);
				m_newEventHero.text = IdolLanguage.Get("er.ui.tier");
				break;

			default:
				m_newHero.gameObject.SetActive(true);
				// Only this branch checks for null, so the tier and reward types need
				// m_newEventHero assigned.
				if (m_newEventHero != null)
					m_newEventHero.gameObject.SetActive(false);
				break;
		}
	}
}
