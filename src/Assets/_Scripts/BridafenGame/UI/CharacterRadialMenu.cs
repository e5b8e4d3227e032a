/*
 * Radial menu that lists the heroes a spot can take. Refresh filters the hero deck to heroes
 * matching the current spot's type, keeping normal heroes and social heroes that cost nothing. It
 * assigns them to the first items and highlights the spot. Selecting an item clears the others,
 * shows the attack range for ranged types and opens the detail window. Confirming places the hero
 * on the spot unless the multiplayer hero limit is reached.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Radial menu of characters
/// </summary>
public class CharacterRadialMenu : RadialMenu {
  public float m_menuRadius;

  private Spot m_spot;
  public Spot CurrentSpot {
    get {
      return m_spot;
    }
    // Must be given a non-null spot, since its GameObject becomes the menu's locator.
    set {
      m_spot = value;
      m_locator = value.gameObject;
    }
  }

  public override void Awake() {
    base.Awake();
  }

  // Reset the game data to refresh the items in the menu
  public override void Refresh() {
    // The hero list we'll use in the radial menu
    List<CActiveHeroItem> activeHeroes = BridafenGameBoard.s_gameBoard.m_heroDeck.FindAll((ahi) => {
      return ahi.Hero != null && ahi.Hero.m_data.SpotType == m_spot.m_spotType &&
        (ahi.m_heroType == CActiveHeroItem.ActiveHeroType.kNormal ||
        (ahi.m_heroType == CActiveHeroItem.ActiveHeroType.kSocial && ahi.GetCost(true) == 0));
    });

    m_currentDisplayNum = activeHeroes.Count;
    CharacterRadialItem item = null;

    for (int i = 0; i < m_currentDisplayNum; i++) {
      item = m_radialItems[i] as CharacterRadialItem;
      item.CampHero = activeHeroes[i];
    }

    BridafenGameBoard.s_gameBoard.DisplayHighlight(this.transform.localPosition, m_spot);

    base.Refresh();
  }

  public override void Select(RadialItem ri) {
    base.Select(ri);

    // Only the chosen item stays highlighted; all others are reset.
    for (int i = 0; i < m_numEntries; i++) {
      if (m_radialItems[i] != ri) {
        m_radialItems[i].ClearState();
      }
    }

    CharacterRadialItem item = ri as CharacterRadialItem;

    Vector3 pos = this.transform.localPosition;
    pos.z = m_locator.transform.localPosition.z;

    // The range circle is shown only for types other than melee and healer. Its size is twice
    // m_rangeMax, so a max range of 3 is drawn as 6.
    if (item.CampHero.Hero.m_data.m_charType != (int)eCharType.kMelee
      && item.CampHero.Hero.m_data.m_charType != (int)eCharType.kHealer) {
      BridafenGameBoard.s_gameBoard.DisplayRange(pos, (int)item.CampHero.Hero.m_data.m_rangeMax * 2);
    } else {
      BridafenGameBoard.s_gameBoard.m_rangedRadius.gameObject.SetActive(false);
    }

    Vector3 angleVec = ri.transform.localPosition.normalized;

    CampSelectWindow cui = CWindowManager.Singleton.GetWindow("CampSelectUI") as CampSelectWindow;
    cui.m_item = item.CampHero.Hero;
    CWindowManager.Singleton.OpenWindow("CampSelectUI");
  }

  public override void ConfirmSelection(RadialItem ri) {
    // Outside multiplayer any number of heroes can be placed. In multiplayer, placement stops once
    // the placed count reaches the limit.
    if ((BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer)
      || (BridafenGameBoard.s_gameBoard.m_charSelectMenu.m_placedHeroCount < BridafenGameBoard.s_gameBoard.m_mpHeroLimit)) {
      base.ConfirmSelection(ri);
      CharacterRadialItem item = ri as CharacterRadialItem;
      m_spot.PlaceHero(item.CampHero);
      CWindowManager.s_windowManager.ColliderClicked();
    }
  }

	public override void Close() {
    // Every item is cleared, including its cached hero, before the base close runs and the
    // range/highlight markers are removed.
    for (int i  = 0; i < m_numEntries; i++) {
      m_radialItems[i].Clear();
    }
    base.Close();
    BridafenGameBoard.s_gameBoard.CloseRangeAndHighlight();
  }

  public override void OnOpen() {
    base.OnOpen();
    BridafenGameBoard.s_gameBoard.m_rangedRadius.gameObject.SetActive(false);
  }
}
