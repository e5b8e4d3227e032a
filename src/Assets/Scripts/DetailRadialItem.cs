/*
 * A radial menu entry that confirms right away, or needs two clicks when m_confirmSelection is
 * set. In that case the first click highlights it and asks the parent menu to select it, and the
 * second click confirms. OnOpen greys out and disables items that the m_isEnabled delegate
 * rejects. ClearState restores the unpressed look, so the next click starts the two-step sequence
 * again.
 */
using UnityEngine;

public class DetailRadialItem : RadialItem
{
	public string m_callback;
	public GameObject m_go;
 	public CheckIsEnabled m_isEnabled;
	public GameObject		m_select;
	public GameObject		m_background;
    public UISprite         m_icon;
    public UISprite         m_buttonBG;
    public UILabel          m_label;
    public UILabel          m_newValue;
	private bool			m_itemEnabled = true;
	private bool			m_pressed;

	public bool				m_confirmSelection;

	public override void Start()
	{
	}
	
	public override void OnClick()
	{
		// Items disabled by OnOpen ignore clicks, so neither selection nor confirmation reaches
		// the parent.
		if(!m_itemEnabled)
		{
			return;
		}
		
		if(m_confirmSelection)
		{
			if(m_pressed)
			{
				m_parent.ConfirmSelection(this);
			}
			else
			{
				// This is set before the parent's Select runs, so the next click confirms instead
				// of selecting again.
				m_pressed = true;
				if(m_select != null ) { m_select.SetActive( true ); }
				if(m_newValue != null ) { m_newValue.gameObject.SetActive(true); }
				if(m_background != null ) { m_background.SetActive( false ); }
				if(m_buttonBG != null) { m_buttonBG.spriteName = "ButtonGreen"; }
				m_parent.Select(this);
			}
		}
		else
		{
			m_parent.ConfirmSelection(this);
		}
	}
		
	public override void ClearState()
	{
		if(m_select != null) {m_select.SetActive(false);}
		if(m_background != null) { m_background.SetActive( true ); }
		if(m_newValue != null) { m_newValue.gameObject.SetActive(false); }
		if(m_buttonBG != null) { m_buttonBG.spriteName = "ButtonBlue"; }
		m_pressed = false;
	}
	
	public override void Clear()
	{
	}
	
	public void OnOpen()
	{
		m_itemEnabled = true;
		
		// With no delegate or no label, the item stays enabled.
		if(m_isEnabled != null && m_label != null)
		{
			if(m_isEnabled(this))
			{
				m_label.color = Color.white;
			}
			else
			{
				m_label.color = Color.grey;
				m_itemEnabled = false;
			}
		}
	}
}
