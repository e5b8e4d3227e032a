/*
 * Renders one selectable hero slot in the character picker. Assigning CampHero does all the
 * per-hero work: it shows level pips, the spot-coloured background, the idle animation, the
 * affinity and social icons, and whether the player can afford the hero. OnClick works in two
 * steps. The first click marks the item and calls the parent menu's Select, and a second click
 * calls ConfirmSelection. ClearState and Clear let the parent reset the item.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// A radial item of the character radial menu
/// </summary>
public class CharacterRadialItem : RadialItem {
  public UISprite m_select;
  public UISprite m_charBackground;

  public GameObject m_noRanged;
  public GameObject m_noMelee;

  public Transform m_scaleT;
  public IMAnimatedSprite m_characterSprite;
  public UIButton m_button;

  public UISprite m_affinitySprite;

  public UISprite[] m_level;

  public UISprite m_socialIcon;

  /// <summary>
  /// True between the first click and a ClearState; decides whether the next click selects or
  /// confirms.
  /// </summary>
  private bool m_pressed;

  private int m_charCost;
  private CHeroItem m_hero;
  /// <summary>
  /// Blocks OnClick when false; set false for an empty slot or when gold is below m_charCost.
  /// </summary>
  private bool m_purchasable = true;

  /// <summary>
  /// Tint applied to the sprites of heroes the player cannot afford.
  /// </summary>
  private static Color s_darkColor = new Color(0.4f, 0.4f, 0.4f);

  private CActiveHeroItem m_campHero;
  public CActiveHeroItem CampHero {
    get {
      return m_campHero;
    }
    set {
      m_campHero = value;
      // Both "no hero" markers are hidden first so only the empty-slot branch below turns one back
      // on.
      m_noMelee.SetActive(false); 
      m_noRanged.SetActive(false);
      string charType = string.Empty;
      if (m_campHero != null) {
        CHeroItem item = m_campHero.Hero;
        // Pip count is the attack gained over base divided by one pip's share of the full attack
        // range, rounded. For example, with a per-pip share of 25 and attack 50 above base, two
        // pips are shown.
        int heroLevel = Fixed32.RoundToInt((item.m_attack - item.m_baseAttack) / (Fixed32)(item.m_data.m_baseAttackDiff / m_level.Length));
        for (int i = 0; i < m_level.Length; i++) {
          m_level[i].gameObject.SetActive(i < heroLevel);
        }
      } else {
        for (int i = 0; i < m_level.Length; i++) {
          m_level[i].gameObject.SetActive(false);
        }
      }


      // An empty slot still shows the spot colour and a "no melee" or "no ranged" marker, but
      // hides every hero visual and cannot be bought.
      if (value == null) {
        this.m_hero = null;
        m_charCost = 0;
        m_purchasable = false;
        switch (m_spotType) {
          case Spot.SpotLocation.Melee:
            m_charBackground.spriteName = "CharacterSel_Red";
            m_noMelee.SetActive(true);
            break;
          case Spot.SpotLocation.Ranged:
            m_noRanged.SetActive(true);
            m_charBackground.spriteName = "CharacterSel_Blue";
            break;
          default:
            m_noRanged.SetActive(true);
            m_charBackground.spriteName = "CharacterSel_Green";
            break;
        }
        m_affinitySprite.gameObject.SetActive(false);
        m_characterSprite.gameObject.SetActive(false);
        m_socialIcon.gameObject.SetActive(false);
        return;
      } else {
        m_characterSprite.gameObject.SetActive(true);
      }

      // Roughly unit-length diagonal facing, pointing +x and -y, so every idle animation faces the
      // same way.
      Fixed2 facing = new Fixed2(FixedPoint.FromThousandths(707), FixedPoint.FromThousandths(-707));

      switch (m_spotType) {
        case Spot.SpotLocation.Melee:
          m_charBackground.spriteName = "CharacterSel_Red";
          RalveZo.MeleeCharacterData meleeChar = value.m_characterData as RalveZo.MeleeCharacterData;
          m_characterSprite.PlayAnimWithFacing(meleeChar.m_idleAnim, facing, FixedPoint.Zero);
          break;
        case Spot.SpotLocation.Ranged:
          // Ranged spots hold both ranged heroes (blue) and other ranged-data types (purple). All
          // of them are read as RangedCharacterData.
          if (m_campHero.Hero.m_data.m_charType == (int)eCharType.kRanged) {
            m_charBackground.spriteName = "CharacterSel_Blue";
          } else {
            m_charBackground.spriteName = "CharacterSel_Purple";
          }
          RalveZo.RangedCharacterData rangedChar = value.m_characterData as RalveZo.RangedCharacterData;
          m_characterSprite.PlayAnimWithFacing(rangedChar.m_idleAnim, facing, FixedPoint.Zero);
          break;
        case Spot.SpotLocation.Support:
          m_charBackground.spriteName = "CharacterSel_Green";
          RalveZo.RangedCharacterData supportChar = value.m_characterData as RalveZo.RangedCharacterData;
          m_characterSprite.PlayAnimWithFacing(supportChar.m_idleAnim, facing, FixedPoint.Zero);
          break;
      }

      // Centres the frame by offsetting half the padding imbalance. For example, paddingRight 10
      // and paddingLeft 4 give x = 3.
      int padX = (m_characterSprite.SpriteData.paddingRight - m_characterSprite.SpriteData.paddingLeft) / 2;
      int padY = (m_characterSprite.SpriteData.paddingTop - m_characterSprite.SpriteData.paddingBottom) / 2;
      Vector3 pos = m_characterSprite.transform.localPosition;
      pos.x = padX;
      pos.y = padY;
      m_characterSprite.transform.localPosition = pos;

      CUtilFunctions.SetSprite(m_affinitySprite, m_campHero.Hero.m_data.GetSmallAffinitySpriteName(), true);

      // The social icon is shown only when the player has a social hero and it has this hero's id.
      m_socialIcon.gameObject.SetActive(BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero != null && m_campHero.Hero.m_id == BridafenGlobalVariables.s_globalVariables.Player.m_socialHero.Hero.m_id);

      m_hero = value.Hero;
      m_charCost = value.GetCost(true);
      // Affordability is checked against the gold of the player returned by GetPlayerIndex(true).
      // Unaffordable heroes are dimmed and their button disabled.
      if (BridafenGameBoard.s_gameBoard.m_players[BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(true)].m_gold < m_charCost) {
        m_purchasable = false;
        m_characterSprite.color = s_darkColor;
        m_affinitySprite.color = s_darkColor;
        m_socialIcon.color = s_darkColor;
        m_button.isEnabled = false;
      } else {
        m_purchasable = true;
        m_characterSprite.color = Color.white;
        m_affinitySprite.color = Color.white;
        m_socialIcon.color = Color.white;
        m_button.isEnabled = true;
      }
    }
  }

  [HideInInspector]
  public Spot.SpotLocation m_spotType;

  /// <summary>
  /// Returns the background widget's area in this item's local space. Its four world corners are
  /// transformed back and the min/max box around them is built.
  /// </summary>
  public override Bounds Bounds() {
    UIWidget widget = m_charBackground;

    Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue),
            max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
    Matrix4x4 matrix = this.transform.worldToLocalMatrix;
    Vector3 v;

    Vector3[] corners = widget.worldCorners;
    for (int i = 0; i < 4; i++) {
      v = matrix.MultiplyPoint3x4(corners[i]);

      max = Vector3.Max(v, max);
      min = Vector3.Min(v, min);
    }

    // A zero-size box at min grows to reach max, giving the exact min-to-max extent.
    Bounds newBounds = new Bounds(min, Vector3.zero);

    newBounds.Encapsulate(max);

    return newBounds;
  }

  public override void Awake() {
    // m_size comes from the background widget and is filled before base.Awake runs.
    m_size = Vector2.zero;
    m_size.x = m_charBackground.width;
    m_size.y = m_charBackground.height;

    base.Awake();
  }

  /// <summary>
  /// Left empty so the base Start behaviour does not run for this item.
  /// </summary>
  public override void Start() {
  }

  /// <summary>
  /// Scale changes are ignored by this item.
  /// </summary>
  public override float Scale {
    set {
    }
  }

  public bool IsChecked {
    get {
      return m_pressed;
    }
  }

  /// <summary>
  /// A first click on an affordable item selects it, and a second click confirms it.
  /// </summary>
  public override void OnClick() {
    if (!m_purchasable) {
      return;
		}

    if (m_pressed) {
      m_parent.ConfirmSelection(this);
    } else {
      m_pressed = true;
      m_select.gameObject.SetActive(true);
      m_parent.Select(this);
    }
  }

  public override void ClearState() {
    m_select.gameObject.SetActive(false);
    m_pressed = false;

    base.ClearState();
  }

  /// <summary>
  /// Clear also drops the cached hero, whereas ClearState only removes the selection highlight.
  /// </summary>
  public override void Clear() {
    this.m_hero = null;
    ClearState();
  }

  /// <summary>
  /// Forces every child widget to recompute its visibility, for example after the item is
  /// re-enabled or repositioned.
  /// </summary>
  public override void Refresh() {
    UIWidget[] widgetsInChildren = GetComponentsInChildren<UIWidget>();
    foreach (UIWidget widgetInChild in widgetsInChildren) {
      widgetInChild.UpdateVisibility(true);
    }
  }

  /// <summary>
  /// Polls once per frame until the player's gold reaches m_charCost, then marks the item
  /// purchasable.
  /// </summary>
  IEnumerator CR_CheckForGold() {
    while (BridafenGameBoard.s_gameBoard.m_players[BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(true)].m_gold < m_charCost) {
      yield return null;
    }
    m_purchasable = true;
  }
}
