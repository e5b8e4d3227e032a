/*
 * Plays a reveal animation for a newly received minion. SetType records the type and shows either
 * the minion texture or the event label. Display starts fade, rotation and scale tweens plus a
 * particle burst. The finished fade calls MinionAlphaDone by name, which waits for the minion icon
 * image before AlphaAndImageDone enables clicking. OnClick reverses the tweens, and the final fade
 * calls FinishedDisplay, which runs the callback passed to Display. Call SetType before Display,
 * since Display branches on m_displayType.
 */
using UnityEngine;
using System.Collections;

public class NewMinionDisplay : MonoBehaviour
{
	public MinionInvItem m_newItem;
	public UITexture m_newMinion;
	public UILabel m_newEventMinion;
	public Vector3 m_position;
	public Vector3 m_rotation;
	public float m_scale;

	/// <summary>
	/// Set only by AlphaAndImageDone and reset by Display; OnClick returns early while it is false.
	/// </summary>
	bool m_continueable = false;
	BridafenGameFlow.callback m_callback;

	[HideInInspector] public bool m_eventTier;
	public bool m_eventReward;
	
	/// <summary>
	/// Defaults to kNormal when SetType is never called.
	/// </summary>
	NewMinionDisplayType m_displayType;
	float tweenTime = 0.5f;
	
	public enum NewMinionDisplayType
	{
		kNormal,
		kTier,
		kReward,
	}

	public CMinionItem MinionItem 
	{
		set
		{
			m_newItem.MinionItem = value;
		}
	}

	public void Display(BridafenGameFlow.callback cb)
	{
		m_continueable = false;
		
		//	Minion image should already be loaded.
		m_callback = cb;
		
		GameObject obj = null;
		
		// kTier and kReward fade in the event label; every other value fades in the minion
		// texture.
		switch (m_displayType)
		{
			case NewMinionDisplayType.kTier:
			case NewMinionDisplayType.kReward:
				obj = m_newEventMinion.gameObject;
				break;
				
			default:
				obj = m_newMinion.gameObject;
				break;
		}
		
        // Zeroing from and value makes the item start invisible and reach full alpha after 0.3s.
        TweenAlpha tweener = TweenAlpha.Begin(m_newItem.gameObject, 0.3f, 1.0f);
        tweener.from = 0;
		tweener.value = 0;

		Quaternion rot = Quaternion.Euler(m_rotation);

		// m_rotation is read as Euler angles and reached over tweenTime (0.5s).
		TweenRotation rotator = TweenRotation.Begin(m_newItem.gameObject, tweenTime, rot);

		tweener = TweenAlpha.Begin(obj, 0.5f, 1.0f);
        tweener.from = 0;
		tweener.value = 0;
		tweener.delay = 0.25f;
		tweener.eventReceiver = gameObject;
		// The callback is found by name; it fires 0.25s of delay plus 0.5s of fade, 0.75s after
		// Display.
		tweener.callWhenFinished = "MinionAlphaDone";

		// The particles sit under m_newMinion's transform, drawn two depth steps beneath it.
		ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_cardAwardedParticleSystem, null, m_newMinion.transform, Vector3.zero, CWindowManager.s_windowManager.CurrentWindow.m_panel, m_newMinion.depth - 2);

		TweenScale.Begin(m_newItem.gameObject, tweenTime, Vector3.one);
	}


	//	wait for image to load also
	void MinionAlphaDone()
	{
		if (m_newItem.m_minionIcon.m_imageLoaded)
			AlphaAndImageDone();
		else
			StartCoroutine(CR_WaitForImageLoaded());
	}


	IEnumerator CR_WaitForImageLoaded()
	{
		CUIManager.Singleton.EnableWaitingDialog();
		do
		{
			// Checks once per frame until the icon reports that it has loaded.
			yield return null;
		} while(!m_newItem.m_minionIcon.m_imageLoaded);

		CUIManager.Singleton.DisableDialog();
		AlphaAndImageDone();
	}

	void AlphaAndImageDone()
	{
		m_continueable = true;
		TweenAlpha tweener = TweenAlpha.Begin(m_newMinion.gameObject, tweenTime, 0);
		// The minion texture fades out after a 2s delay, but clicks already work.
		tweener.delay = 2.0f;
	}
	

	void OnClick()
	{
		if (!m_continueable)
			return;

		TweenAlpha tweener = TweenAlpha.Begin(m_newMinion.gameObject, tweenTime, 0);

		// Only this item fade calls back, to FinishedDisplay; the texture fade above has no
		// receiver.
		tweener = TweenAlpha.Begin(m_newItem.gameObject, tweenTime, 0);
		tweener.eventReceiver = gameObject;
		tweener.callWhenFinished = "FinishedDisplay";

		TweenRotation rotator = TweenRotation.Begin(m_newItem.gameObject, tweenTime, Quaternion.identity);
		// Returns the item to identity rotation and to scale m_scale.
		TweenScale.Begin(m_newItem.gameObject, tweenTime, Vector3.one * m_scale);
	}

	void FinishedDisplay()
	{
		if (m_callback != null)
			m_callback();
	}

	public void SetType(NewMinionDisplayType t)
	{
		m_displayType = t;

		switch (t)
		{
			case NewMinionDisplayType.kReward:
				m_newMinion.gameObject.SetActive(false);
				m_newEventMinion.gameObject.SetActive(true);
				m_newEventMinion.text = IdolLanguage.Get("er.ui.reward");
				break;

			case NewMinionDisplayType.kTier:
				m_newMinion.gameObject.SetActive(false);
				m_newEventMinion.gameObject.SetActive(true);
				m_newEventMinion.text = IdolLanguage.Get("er.ui.tier");
				break;

			default:
				m_newMinion.gameObject.SetActive(true);
				// Only the default branch tolerates a missing m_newEventMinion; kTier and kReward
				// require it.
				if (m_newEventMinion != null)
					m_newEventMinion.gameObject.SetActive(false);
				break;
		}
	}
}
