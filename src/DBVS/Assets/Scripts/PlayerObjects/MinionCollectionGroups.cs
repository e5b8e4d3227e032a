/*
 * Holds one evolution family for the collection screen. It has four slots indexed by evolution
 * minus one, each with its minion and owned flag, plus the group's position in the tab's list.
 */
using UnityEngine;

public class MinionCollectionGroupData
{
    public MinionStatData[] m_minions = new MinionStatData[4];
    public bool[] m_owned = new bool[4];
    public int m_index = -1;

    public bool HasOwned
    {
        get
        {
            return m_owned[0] || m_owned[1] || m_owned[2] || m_owned[3];
        }
    }
    public void Setup(MinionStatData minion, bool owned, int index)
    {
        m_owned[minion.m_evolution - 1] = owned;
        m_minions[minion.m_evolution - 1] = minion;
        m_index = index;
    }

    public bool CheckMinionEvolution(MinionStatData newMinion)
    {
        MinionStatData start = null;
        MinionStatData end = null;
        for (int i = 0; i < m_minions.Length; ++i)
        {
            if (m_minions[i] != null)
            {
                // Only the last non-null slot decides the pair, and the lower evolution becomes
                // the start of the chain walk.
                if (m_minions[i].m_evolution < newMinion.m_evolution)
                {
                    start = m_minions[i];
                    end = newMinion;
                }
                else
                {
                    start = newMinion;
                    end = m_minions[i];
                }
            }
        }
        // Follows m_nextEvolution links through the shared dictionary until it reaches the higher
        // minion. In an empty group start stays null and the result is false.
        while (start != null)
        {
            if (start == end)
                return true;
            if (!string.IsNullOrEmpty(start.m_nextEvolution))
            {
                start = MinionCollectionTab.s_minionDictionary[start.m_nextEvolution];
            }
            else
            {
                start = null;
            }
        }
        return false;
    }
}
