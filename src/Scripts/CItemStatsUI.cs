/*
 * Fills an item detail panel from either a player item or a bare item definition. Both paths store
 * the source, choose which stats delegate applies, and call SetUI to set the sprite, name,
 * description and count. Stat labels are filled only by that delegate, and Clear blanks the panel
 * again.
 */
using UnityEngine;
using CommonStatic;

public delegate void SetStatsDelegate(UILabel[] labels, BasePlayerItem item);
public delegate void SetDefStatsDelegate(UILabel[] labels, CInventoryItemDef itemDef);

public class CItemStatsUI : MonoBehaviour {
	
	public UISprite m_sprite = null;
	public UILabel m_name = null;
	public UILabel m_description = null;
	public UILabel m_countLabel = null;
	public GameObject m_infinity = null;
	public UILabel[] m_stats = null;
	public SetStatsDelegate m_setStatsDelegate = null;
	public SetDefStatsDelegate m_setDefStatsDelegate = null;
	
	private BasePlayerItem m_currentItem = null;
	private CInventoryItemDef m_currentItemDef = null;
	
	public BasePlayerItem CurrentItem {
		get {
			return m_currentItem;
		}
	}
	
	public CInventoryItemDef CurrentItemDef {
		get {
			return m_currentItemDef;
		}
	}
	
	/// <summary>
	/// The definition delegate is cleared so that SetUI calls only the item delegate. item must not
	/// be null, because its ItemDef is read.
	/// </summary>
	public virtual void SetItem(BasePlayerItem item, SetStatsDelegate setStatsDelegate) {
		m_currentItem = item;
		m_currentItemDef = item.ItemDef;
		m_setStatsDelegate = setStatsDelegate;
		m_setDefStatsDelegate = null;
		
		SetUI(m_currentItemDef, item.m_count);
		
	}
	
	public virtual void SetItemDef(CInventoryItemDef itemDef, SetDefStatsDelegate setDefStatsDelegate) {
		m_currentItem = null;
		m_currentItemDef = itemDef;
		m_setStatsDelegate = null;
		m_setDefStatsDelegate = setDefStatsDelegate;
		
		// A bare definition has no count, so 0 is passed and the label shows 0.
		SetUI(m_currentItemDef, 0);
	}
	
	private void SetUI(CInventoryItemDef def, int count) {
		CUtilFunctions.SetSprite(m_sprite, def.m_spriteName, true);
		if(m_name != null) {
			m_name.text = def.m_name;
		}
		if(m_description != null) {
			m_description.text = def.m_description;
		}
		if(m_countLabel != null) {
			// A negative count shows the infinity object instead of a number, so m_infinity must
			// be set whenever m_countLabel is. Counts get group separators; for example, 1234
			// becomes "1,234" under an English culture.
			if(count >= 0) {
				m_countLabel.text = string.Format("{0:n0}", count);
				m_countLabel.gameObject.SetActive(true);
				m_infinity.SetActive(false);
			} else {
				m_countLabel.gameObject.SetActive(false);
				m_infinity.SetActive(true);
			}
		}
		if(m_setStatsDelegate != null) {
			m_setStatsDelegate(m_stats, m_currentItem);
		}
		if(m_setDefStatsDelegate != null) {
			m_setDefStatsDelegate(m_stats, def);
		}
	}
	
	/// <summary>
	/// Needs m_name, m_description and every m_stats entry to be assigned, since none of them is
	/// checked here. The delegates and the count label keep their current state.
	/// </summary>
	public virtual void Clear() {
		CUtilFunctions.SetSprite(m_sprite, string.Empty, false);
		m_name.text = string.Empty;
		m_description.text = string.Empty;
		for(int i = 0; i < m_stats.Length; i++) {
			m_stats[i].text = string.Empty;
		}
		m_currentItem = null;
		m_currentItemDef = null;
	}
}
