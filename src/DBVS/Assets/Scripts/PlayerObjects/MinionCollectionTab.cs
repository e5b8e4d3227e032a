/*
 * Builds the minion collection tab by grouping the selected category's minion definitions into
 * evolution families. It splits those families into owned and unowned lists and shows them in two
 * grids. Initialize runs once: it counts active minions per collection, fills the shared ID
 * dictionary and creates the reusable group displays. SetupCollectionData reads the player's
 * collected keys and counts owned minions per collection. SetupCollection then builds the families
 * for the chosen category, and RefreshItems binds owned families to grid items, loading icons only
 * for those in view.
 */
using UnityEngine;
using System.Collections.Generic;

public class MinionCollectionTab : CollectionWindowTab
{
    public MinionCollectionGroup m_sampleGroup;
    /// <summary>
    /// Keyed by ID, so evolution chains can be followed from m_nextEvolution strings.
    /// </summary>
    public static Dictionary<string, MinionStatData> s_minionDictionary = new Dictionary<string, MinionStatData>();
    MinionCollectionGroup[] m_collectionDisplays;
    MinionCollectionGroup[] m_unownedCollectionDisplays;
    List<MinionStatData> m_collectedMinions = new List<MinionStatData>();
    List<MinionCollectionGroupData> m_currentCollectionData = new List<MinionCollectionGroupData>();
    List<MinionCollectionGroupData> m_currentUnownedCollections = new List<MinionCollectionGroupData>();
    public override void Initialize()
    {
        if (m_initialized)
            return;
        m_initialized = true;
        // The table's row count sets how many collections there are and sizes both count arrays.
        List<DatabaseObject> collectionDefs = StaticDatatableManager.Singleton.GetTable("CollectionDef");
        int collectionSize = collectionDefs.Count;
        m_collectionCounts = new int[collectionSize];
        m_ownedCounts = new int[collectionSize];
        for (int i = 0; i < collectionSize; ++i)
        {
            m_collectionCounts[i] = 0;
        }
        List<DatabaseObject> minionDefs = StaticDatatableManager.Singleton.GetTable("MinionDefs");
        for (int i = 0; i < minionDefs.Count; ++i)
        {
            MinionStatData minionstat = minionDefs[i] as MinionStatData;
            // A minion with an out-of-range collection index is logged and not counted, but still
            // enters the dictionary. Inactive minions are also added but not counted.
            if (minionstat.m_collectionIndex >= collectionSize)
            {
                Debug.LogError("Error, bad collectionId for MinionDef " + minionstat.m_displayName);
            }
            else if (minionstat.m_active)
            {
                m_collectionCounts[minionstat.m_collectionIndex]++;
            }
            // Add throws on a duplicate ID. The m_initialized guard and the clear in OnDestroy
            // keep a second pass from adding the same IDs.
            s_minionDictionary.Add(minionDefs[i].ID, minionDefs[i] as MinionStatData);
        }
        m_collectionDisplays = new MinionCollectionGroup[NumItems];
        for (int i = 0; i < m_collectionDisplays.Length; ++i)
        {
            m_collectionDisplays[i] = CUtilFunctions.InstantiateSharedParent(m_sampleGroup.gameObject).GetComponent<MinionCollectionGroup>();
            m_collectionDisplays[i].InitItems(true);
            m_collectionDisplays[i].gameObject.name = m_sampleGroup.name + i;
        }
        // Unowned displays are sized to the largest active count of any collection, since each
        // unowned family holds at least one such minion. Counts of 4, 9 and 6 give nine displays.
        int maxUnowned = m_collectionCounts[0];
        for (int i = 1; i < collectionSize; ++i)
        {
            if (m_collectionCounts[i] > maxUnowned)
            {
                maxUnowned = m_collectionCounts[i];
            }
        }
        m_unownedCollectionDisplays = new MinionCollectionGroup[maxUnowned];
        for (int i = 0; i < m_unownedCollectionDisplays.Length; ++i)
        {
            m_unownedCollectionDisplays[i] = CUtilFunctions.InstantiateAsChild(m_unownedGrid.transform, m_sampleGroup.gameObject).GetComponent<MinionCollectionGroup>();
            m_unownedCollectionDisplays[i].InitItems(false);
            m_unownedCollectionDisplays[i].gameObject.name = "Unowned" + m_sampleGroup.name + i;
            m_unownedCollectionDisplays[i].gameObject.SetActive(false);
        }
        // Moving the template to its grandparent and hiding it separates it from the clones that
        // share its old parent, before the owned grid updates its children.
        m_sampleGroup.transform.parent = m_sampleGroup.transform.parent.parent;
        m_sampleGroup.gameObject.SetActive(false);
        m_ownedGrid.UpdateChildren();
    }

    public override void GetCollection()
    {
        byte[] collection = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_minionBitCollection;
        m_collectedIds.Clear();
        m_collectedMinions.Clear();
        // Probes every key from 0 up to 128 times the byte count. Each probe scans the whole
        // MinionDefs table, and a key is kept only if it has a definition and the player has
        // collected it.
        for (int i = 0; i < collection.Length * 128; ++i)
        {
            MinionStatData currMinion = GetMinionByKey(i);
            if (currMinion != null)
            {
                if (BridafenGlobalVariables.s_globalVariables.Player.GetMinionCollection(i))
                {
                    m_collectedIds.Add(i);
                    m_collectedMinions.Add(currMinion);
                }
            }
        }
    }
    MinionStatData GetMinionByKey(int key)
    {
        List<DatabaseObject> minions = StaticDatatableManager.Singleton.GetTable("MinionDefs");
        for (int i = 0; i < minions.Count; ++i)
        {
            MinionStatData minionStat = minions[i] as MinionStatData;
            if (minionStat.key == key)
            {
                return minionStat;
            }
        }
        return null;
    }

    public override void SetupCollectionData()
    {
        // GetCollection runs first to refresh the collected keys. Initialize returns at once after
        // the first call.
        GetCollection();
        Initialize();
        int collectionSize = m_collectionCounts.Length;

        // Owned counts are zeroed on each call, so repeated setups do not accumulate.
        for (int i = 0; i < collectionSize;++i )
        {
            m_ownedCounts[i] = 0;
        }
        for (int i = 0; i < m_collectedIds.Count; ++i)
        {
            MinionStatData currMinion = GetMinionByKey(m_collectedIds[i]);
            if (currMinion.m_collectionIndex >= collectionSize)
            {
                Debug.LogError("Error, bad collectionId for MinionDef " + currMinion.m_displayName);
            }
            else if (currMinion.m_active)
            {
                m_ownedCounts[currMinion.m_collectionIndex]++;
            }
        }
    }

    public override void SetupCollection()
    {
        for (int i = 0; i < m_collectionDisplays.Length; ++i)
        {
            m_collectionDisplays[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < m_unownedCollectionDisplays.Length; ++i)
        {
            m_unownedCollectionDisplays[i].gameObject.SetActive(false);
        }
        m_currentCollectionData.Clear();
        m_currentUnownedCollections.Clear();
        List<DatabaseObject> minionDefs = StaticDatatableManager.Singleton.GetTable("MinionDefs");
        for (int j = 0; j < minionDefs.Count;++j)
        {
            MinionStatData currMinion = minionDefs[j] as MinionStatData;
            // Only active minions of the selected category are grouped, and each is marked owned
            // if its key was collected.
            if(currMinion.m_collectionIndex == m_selectedCategory && currMinion.m_active)
            {
                bool owned = m_collectedIds.Contains(currMinion.key);
                SetupMinionData(currMinion, owned);
            }
        }
        int index = 0;
        // Walking backward lets Remove drop the current family without shifting entries still to
        // be visited. Each family with no owned member moves to the unowned list and fills the
        // next unowned display with images off.
        for (int i = m_currentCollectionData.Count - 1; i >= 0; --i)
        {
            if (!m_currentCollectionData[i].HasOwned)
            {
                m_currentUnownedCollections.Add(m_currentCollectionData[i]);
                m_currentCollectionData.Remove(m_currentCollectionData[i]);
                m_unownedCollectionDisplays[index].SetData(m_currentUnownedCollections[index], false);
                ++index;
            }
        }
        for (int i = index; i < m_unownedCollectionDisplays.Length; ++i)
        {
            m_unownedCollectionDisplays[i].gameObject.SetActive(false);
        }
        // Owned families are ordered by the display name of their first-evolution minion.
        m_currentCollectionData.Sort((MinionCollectionGroupData a, MinionCollectionGroupData b) => { return a.m_minions[0].m_displayName.CompareTo(b.m_minions[0].m_displayName); });
        m_ownedGrid.currentNumChildren = m_currentCollectionData.Count;
        m_ownedGrid.Reposition();
        RefreshItems();
        m_unownedGrid.Reposition();
        Transform lastOwned = m_ownedGrid.LastChild;
        Vector3 newPosition = m_unownedGrid.transform.localPosition;
        // Places the unowned grid one cell height below the last owned child.
        newPosition.y = lastOwned.localPosition.y - m_ownedGrid.cellHeight;
        m_unownedGrid.transform.localPosition = newPosition;
        m_scrollView.ResetPosition();
    }

    void SetupMinionData(MinionStatData minion, bool owned)
    {
        bool setup = false;
        MinionCollectionGroupData group;
        // A minion joins the first family whose chain check links it to that family's members.
        // Otherwise it starts a new family, whose index is its list position.
        for (int j = 0; j < m_currentCollectionData.Count; ++j)
        {
            group = m_currentCollectionData[j];
            if (group.CheckMinionEvolution(minion))
            {
                group.Setup(minion, owned, j);
                setup = true;
                break;
            }
        }
        if (!setup)
        {
            group = new MinionCollectionGroupData();
            group.Setup(minion, owned, m_currentCollectionData.Count);
            m_currentCollectionData.Add(group);
        }
    }

    protected override void RefreshItems()
    {
        Transform[] items = m_ownedGrid.m_currentItems;
        if (items == null || items.Length == 0)
            return;
        MinionCollectionGroup collection;
        int visible = 0;
        for (int i = 0; i < m_currentCollectionData.Count; ++i)
        {
            if (items[i] != null)
            {
                collection = items[i].gameObject.GetComponent<MinionCollectionGroup>();
                if (collection != null)
                {
                    bool loadImages = true;
                    //LeftMost Side Stuff
                    if (i == 0)
                    {
                        // The first item loads only when a second item exists and the grid is
                        // showing from index 0.
                        loadImages = items[1] != null && m_ownedGrid.m_displayIndex == 0;
                    }
                    //Right Most Side
                    else if (i == m_currentCollectionData.Count - 1 && m_currentCollectionData.Count > 2)
                    {
                        // When there are more than two items, the last one loads only if the item
                        // before it exists and the grid is not at index 0 with at least NumItems
                        // families.
                        loadImages = items[m_currentCollectionData.Count-2] != null && !(m_ownedGrid.m_displayIndex == 0 && m_currentCollectionData.Count >= NumItems);
                    }
                    // After MaxVisible items have loaded, later ones stay unloaded.
                    if (visible >= MaxVisible)
                    {
                        loadImages = false;
                    }
                    // A display holding other data is rebound. One already holding this data just
                    // reloads or drops its icons.
                    if (collection.m_data != m_currentCollectionData[i])
                    {
                        collection.SetData(m_currentCollectionData[i], loadImages);
                    }
                    else if(loadImages)
                    {
                        collection.Refresh();
                    }
                    else
                    {
                        collection.Unload();
                    }
                    if (loadImages)
                    {
                        ++visible;
                    }
                }
            }
        }
    }

    public void OnDisable()
    {
        if (m_unownedCollectionDisplays != null)
        {
            for (int i = 0; i < m_unownedCollectionDisplays.Length; ++i)
            {
                m_unownedCollectionDisplays[i].gameObject.SetActive(false);
            }
        }
    }

    public void OnDestroy()
    {
        // Clearing the static dictionary lets a new tab instance add the same IDs again in
        // Initialize.
        s_minionDictionary.Clear();
    }
}
