/*
 * Shows one page of up to five minions from the game board's minion deck as battle items. Awake
 * builds the five item slots, and Setup copies the deck and fills the slots for page m_index.
 * Update keeps retrying Setup each frame until the deck holds minions, so a deck filled after
 * OnEnable still gets shown.
 */
using UnityEngine;
using System.Collections.Generic;

public class MinionBattleMenu : MonoBehaviour
{
    public MinionBattleItem m_minionItem;
    public UIGrid m_grid;
    public int m_index;
    private const int c_numItems = 5;
    bool m_setup = false;

    List<CActiveMinionItem> m_minions = new List<CActiveMinionItem>();
    List<MinionBattleItem> m_minionItems = new List<MinionBattleItem>();
    public void Awake()
    {
        m_minionItems.Add(m_minionItem);
        m_minionItem.gameObject.SetActive(false);
        for (int i = 0; i < 4; ++i)
        {
            GameObject newItem = CUtilFunctions.InstantiateSharedParent(m_minionItem.gameObject);
            MinionBattleItem item = newItem.GetComponent<MinionBattleItem>();
            newItem.SetActive(false);
            m_minionItems.Add(item);
        }
    }

    public void OnEnable()
    {
        Setup();
    }

    public void Update()
    {
        if (!m_setup && BridafenGameBoard.s_gameBoard.m_minionDeck.Count > 0)
        {
            Setup();
        }
    }
    public void Setup()
    {
        m_minions.Clear();
        m_minions.AddRange(BridafenGameBoard.s_gameBoard.m_minionDeck);
        // Page m_index starts at deck position 5*m_index. For m_index 1 and seven minions, slots 0
        // and 1 get minions 5 and 6.
        for (int i = 5*m_index, j = 0; j < c_numItems && i < m_minions.Count; ++i, ++j)
        {
            m_minionItems[j].Setup(m_minions[i]);
            m_minionItems[j].gameObject.SetActive(true);
        }
        if (m_minions.Count > 0)
        {
            m_setup = true;
        }
        m_grid.Reposition();
    }
}
