/*
 * One selectable entry in a collection list. A click reports m_index to CollectionWindow, and
 * SetSelected swaps the background sprite to show which entry is selected.
 */
using UnityEngine;

public class MapCollectionItem : MonoBehaviour 
{
	public UISprite m_bg;
	public UILabel m_title;
	public UILabel m_numFound;
	public CollectionWindow m_collectionWindow;

	[HideInInspector]
	public int m_index = 0;
	
	public void CLicked() 
	{
		m_collectionWindow.CollectionClicked(m_index);
	}

	public void SetSelected( bool selected )
	{
		if ( selected )
		{
			m_bg.spriteName = "ffON";
		}
		else
		{
			m_bg.spriteName = "ButtonBlue";
		}
	}
}
