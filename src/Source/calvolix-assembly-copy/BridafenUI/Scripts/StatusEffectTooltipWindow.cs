/*
 * Describes an item's status effect and its follow-up effect in a tooltip window, then slides the
 * window in from one side of the screen. Awake stores the instance in a static field so other code
 * can reach it. Each Open overload fills the description and the two effect displays, stacks them
 * vertically, sizes the background and starts a 0.25 second position tween whose finish hook is
 * TweenOpen. Closing is a handshake: CloseWindow either plays the tween backwards or, while the
 * slide-in is still running, only sets a flag that TweenOpen acts on. TweenDone then closes the
 * base window and fires a one-shot callback.
 */
using UnityEngine;

public class StatusEffectTooltipWindow : TooltipWindow
{
	public delegate void callback();

	public UISprite m_background;
	public GameObject m_stats;

	/// <summary>
	/// Indexed up to 1 by every Open overload: index 0 shows the effect and index 1 shows that
	/// effect's next effect.
	/// </summary>
	public StatusEffectDisplay[] m_statDisplay;

	public CHeroItem m_item;
	public BridafenHero m_character;

	public float m_pad;

	[HideInInspector]
	public static StatusEffectTooltipWindow s_statusEffectTooltipWindow;

	private TweenPosition m_tween;

	/// <summary>
	/// Set when a close is requested before the slide-in has finished; TweenOpen reads it.
	/// </summary>
	private bool m_requestClose;

	private callback m_cb;

	private bool m_initialized;

	public void OpenStatusEffectTooltip(CHeroItem hero, BridafenHero data, int side)
	{
		Init();

		CWindowManager.s_windowManager.OpenWindow("StatusEffectTooltipUI");
		m_description.text = hero.m_data.m_description;

		m_statDisplay[0].SetData(hero.m_data.statusEffect, hero, data);

		if(hero.m_data.statusEffect != null)
			m_statDisplay[1].SetData(hero.m_data.statusEffect.m_nextStatusEffect, hero, data);
		else
			m_statDisplay[1].gameObject.SetActive(false);

		Bounds relativeBounds = NGUIMath.CalculateRelativeWidgetBounds(m_description.transform);
		// The running height starts at the description's bounds height minus its local y, so a
		// description placed below the origin adds its offset. Each display is centred at that
		// height plus the pad plus its own half-height, and the height then grows by the pad plus
		// the display's full height. Example: a description 50 high at y -10 gives 60; with pad 5,
		// a 40-high display is centred at -85 and the height becomes 105.
		float height = relativeBounds.size.y - m_description.transform.localPosition.y;
		for(int i = 0; i < m_statDisplay.Length; ++i)
		{
			relativeBounds = NGUIMath.CalculateRelativeWidgetBounds(m_statDisplay[i].transform);
			m_statDisplay[i].transform.localPosition = Vector3.down * (height + m_pad + relativeBounds.extents.y);
			height += m_pad + relativeBounds.size.y;
			
		}

		relativeBounds = NGUIMath.CalculateRelativeWidgetBounds(m_stats.transform);
		// The background covers the stacked content plus 40 units, truncated to whole units.
		m_background.height = (int)(relativeBounds.size.y + 40f);

		Vector3 tweenPos = Vector3.zero;
		tweenPos.y = BridafenGlobalVariables.s_globalVariables.m_refHeight * 0.5f - 75;
		// With reference width 1024 and side 1, x is 512 - 130 = 382, and the start point set next
		// is 642, which is 260 units further out; side -1 mirrors both values.
		tweenPos.x = BridafenGlobalVariables.s_globalVariables.m_refWidth * 0.5f * side - 130 * side;

		m_tween = TweenPosition.Begin(base.gameObject, 0.25f, tweenPos);
		tweenPos.x += 260 * side;
		m_tween.from = tweenPos;

		// Setting value places the window at the start point right away, before the tween plays
		// toward the target.
		m_tween.value = tweenPos;
		m_tween.eventReceiver = base.gameObject;
		m_tween.callWhenFinished = "TweenOpen";

		m_requestClose = false;
	}

	public void OpenStatusEffectTooltip(CMinionItem minion, BridafenMinion data, int side)
	{
		Init();

		CWindowManager.s_windowManager.OpenWindow("StatusEffectTooltipUI");
		m_description.text = minion.m_data.m_description;

		m_statDisplay[0].SetData(minion.m_data.statusEffect, minion, data);

		if(minion.m_data.statusEffect != null)
			m_statDisplay[1].SetData(minion.m_data.statusEffect.m_nextStatusEffect, minion, data);
		else
			m_statDisplay[1].gameObject.SetActive(false);

		Bounds relativeBounds = NGUIMath.CalculateRelativeWidgetBounds(m_description.transform);
		float height = relativeBounds.size.y - m_description.transform.localPosition.y;
		for(int i = 0; i < m_statDisplay.Length; ++i)
		{
			relativeBounds = NGUIMath.CalculateRelativeWidgetBounds(m_statDisplay[i].transform);
			m_statDisplay[i].transform.localPosition = Vector3.down * (height + m_pad + relativeBounds.extents.y);
			height += m_pad + relativeBounds.size.y;

		}
		
		relativeBounds = NGUIMath.CalculateRelativeWidgetBounds(m_stats.transform);
		m_background.height = (int)(relativeBounds.size.y + 40f);
		
		Vector3 tweenPos = Vector3.zero;
		tweenPos.y = BridafenGlobalVariables.s_globalVariables.m_refHeight * 0.5f - 75;
		tweenPos.x = BridafenGlobalVariables.s_globalVariables.m_refWidth * 0.5f * side - 130 * side;
		
		m_tween = TweenPosition.Begin(base.gameObject, 0.25f, tweenPos);
		tweenPos.x += 260 * side;
		m_tween.from = tweenPos;
		
		m_tween.value = tweenPos;
		m_tween.eventReceiver = base.gameObject;
		m_tween.callWhenFinished = "TweenOpen";
		
		m_requestClose = false;
	}

	public void OpenStatusEffectTooltip(MinionStatData data, int side)
	{
		Init();

		CWindowManager.s_windowManager.OpenWindow("StatusEffectTooltipUI");
		m_description.text = data.m_description;

		m_statDisplay[0].SetData(data.statusEffect, data);

		if(data.statusEffect != null)
			m_statDisplay[1].SetData(data.statusEffect.m_nextStatusEffect, data);
		else
			m_statDisplay[1].gameObject.SetActive(false);

		Bounds relativeBounds = NGUIMath.CalculateRelativeWidgetBounds(m_description.transform);
		float height = relativeBounds.size.y - m_description.transform.localPosition.y;
		for(int i = 0; i < m_statDisplay.Length; ++i)
		{
			relativeBounds = NGUIMath.CalculateRelativeWidgetBounds(m_statDisplay[i].transform);
			m_statDisplay[i].transform.localPosition = Vector3.down * (height + m_pad + relativeBounds.extents.y);
			height += m_pad + relativeBounds.size.y;
			
		}
		
		relativeBounds = NGUIMath.CalculateRelativeWidgetBounds(m_stats.transform);
		m_background.height = (int)(relativeBounds.size.y + 40f);
		
		Vector3 tweenPos = Vector3.zero;
		tweenPos.y = BridafenGlobalVariables.s_globalVariables.m_refHeight * 0.5f - 75;
		tweenPos.x = BridafenGlobalVariables.s_globalVariables.m_refWidth * 0.5f * side - 130 * side;
		
		m_tween = TweenPosition.Begin(base.gameObject, 0.25f, tweenPos);
		tweenPos.x += 260 * side;
		m_tween.from = tweenPos;
		
		m_tween.value = tweenPos;
		m_tween.eventReceiver = base.gameObject;
		m_tween.callWhenFinished = "TweenOpen";
		
		m_requestClose = false;
	}

	public void Refresh()
	{
	}

	public override void Awake()
	{
		base.Awake();
		s_statusEffectTooltipWindow = this;
	}

	void Init()
	{
		if(m_initialized)
			return;

		m_initialized = true;
	}

	public override void CloseWindow()
	{
		// A tween factor below 1 means the slide-in is still running, so the close waits until
		// TweenOpen fires.
		if(m_tween.tweenFactor < 1f)
			m_requestClose = true;
		else
		{
			m_tween.callWhenFinished = "TweenDone";
			m_tween.PlayReverse();
		}
	}

	public void TweenOpen()
	{
		if(m_requestClose)
		{
			m_tween.callWhenFinished = "TweenDone";
			m_tween.PlayReverse();
		}
	}

	public void TweenDone()
	{
		base.CloseWindow();
		m_tween.callWhenFinished = string.Empty;
		m_tween.eventReceiver = null;

		m_requestClose = false;

		// The callback is taken and cleared before it runs, so a callback that registers a new one
		// or reopens the window keeps that new state.
		callback cb = m_cb;
		m_cb = null;

		if(cb != null)
			cb();
	}

	public void SetCallback(callback cb)
	{
		m_cb = cb;
	}
}
