/*
 * Radial menu for placing heroes on a board spot. Setting CurrentSpot moves the menu onto the spot
 * and uses it as the locator. Refresh fills the radial items with deck heroes whose spot type
 * matches, keeping camp heroes and social heroes that cost nothing, and highlights the spot.
 * Select shows the range ring for heroes other than melee and healer, places "CharacterSelectUI"
 * beside the grid, and opens it. ConfirmSelection places the hero unless the multiplayer hero
 * limit has been reached.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterGridMenu : GridMenu
{
    private Vector3 m_charaterDetailPos;

    private Spot m_spot;

    public Spot CurrentSpot
    {
        get 
        {
            return m_spot;
        }
        // CurrentSpot must be set before Refresh and Select, because they read m_spot and
        // m_locator.
        set 
        {
            transform.localPosition = value.gameObject.transform.localPosition;
            m_spot = value;
            m_locator = value.gameObject;
        }
    }

    public override void Awake()
    {
        base.Awake();
    }

    public override void Refresh()
    {
        List<CActiveHeroItem> heroList = BridafenGameBoard.s_gameBoard.m_heroDeck.FindAll((CActiveHeroItem ahi) => { 
            return ahi.Hero != null && 
                ahi.Hero.m_data.SpotType == m_spot.m_spotType &&
                (ahi.m_heroType == CActiveHeroItem.ActiveHeroType.kCamp ||
                (ahi.m_heroType == CActiveHeroItem.ActiveHeroType.kSocial && ahi.GetCost(true) == 0)); });

        // At least one item is always shown. With no matching heroes one slot gets a null
        // CampHero. m_radialItems must hold at least as many items as there are matching heroes.
        m_currentDisplayNum = Mathf.Max(heroList.Count, 1);

        CharacterRadialItem charRI = null;
			
        for (int i = 0; i < m_currentDisplayNum; i++)
        {
            charRI = m_radialItems[i] as CharacterRadialItem;
            charRI.m_spotType = m_spot.m_spotType;
            charRI.CampHero = (heroList.Count == 0)? null : heroList[i];
        }
		
		BridafenGameBoard.s_gameBoard.DisplayHighlight(m_locator.transform.localPosition, m_spot);

		base.Refresh();
	}

    public override void Select(RadialItem ri)
	{
		base.Select(ri);
		
		CharacterRadialItem charRI = ri as CharacterRadialItem;
		Vector3 locatorPos = transform.localPosition;
		locatorPos.z = m_locator.transform.localPosition.z;

        if (charRI.CampHero.Hero.m_data.m_charType != (int)eCharType.kMelee && charRI.CampHero.Hero.m_data.m_charType != (int)eCharType.kHealer)
		{
            // The range display gets twice the hero's maximum range.
            BridafenGameBoard.s_gameBoard.DisplayRange(locatorPos, (int)charRI.CampHero.Hero.m_data.m_rangeMax * 2);
		}
		else
		{
			BridafenGameBoard.s_gameBoard.m_rangedRadius.gameObject.SetActive(false);
		}

        Vector3 riVec = ri.transform.localPosition.normalized;
        CampSelectWindow campSelectWindow = CWindowManager.Singleton.GetWindow("CharacterSelectUI") as CampSelectWindow;

        campSelectWindow.m_item = charRI.CampHero.Hero;

        Vector3 campEndPoint = (m_gridBackground.transform.localPosition*transform.localScale.y + transform.localPosition);
        //determine what side the detail will be on
        int side = -m_edge;
        int parentSideTemp = -m_edge;
        if (side == 0)
        {
            if (m_left > m_right)
            {
                parentSideTemp = -1;
                if (m_right > campSelectWindow.m_background.width + m_offset.x)
                {
                    side = 1;
                }
                else
                {
                    side = -1;
                }
            }
            else
            {
                parentSideTemp = 1;
                if (m_left > campSelectWindow.m_background.width + m_offset.x)
                {
                    side = -1;
                }
                else
                {
                    side = 1;
                }
            }
        }

        // Moves the window by half its width plus half the scaled grid width plus the offset,
        // toward the chosen side.
        campEndPoint.x += (m_offset.x + (campSelectWindow.m_background.width + m_gridBackground.width*transform.localScale.x)*0.5f) * side;
        campSelectWindow.transform.localPosition = campEndPoint;
        campSelectWindow.m_parentSide = parentSideTemp;

        CWindowManager.Singleton.OpenWindow("CharacterSelectUI");
    }

    public override void ConfirmSelection(RadialItem ri)
    {
        // Outside multiplayer, placing a hero is always allowed.
        if (BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer || 
            BridafenGameBoard.s_gameBoard.m_charSelectMenu.m_placedHeroCount < BridafenGameBoard.s_gameBoard.m_mpHeroLimit)
        {
            base.ConfirmSelection(ri);
            CharacterRadialItem charRI = ri as CharacterRadialItem;
            m_spot.PlaceHero(charRI.CampHero);
            CWindowManager.s_windowManager.ColliderClicked();
        }
	}

	public override void Close()
	{
		// Only the first m_numEntries items are cleared before the base class closes the menu.
		for (int i = 0; i < m_numEntries; i++)
		{
			m_radialItems[i].Clear();
		}
		
		base.Close();
		BridafenGameBoard.s_gameBoard.CloseRangeAndHighlight();
	}
    
    public override void OnOpen()
    {
        base.OnOpen();
        BridafenGameBoard.s_gameBoard.m_rangedRadius.gameObject.SetActive(false);
    }
}
