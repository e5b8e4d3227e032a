/*
 * Builds the hero collection screen: owned hero groups go in one grid, and groups with no owned
 * member go in a second grid placed under it. Initialize runs once. It counts the active heroes in
 * each collection from the HeroDefs table, fills the shared ID-to-hero dictionary and clones the
 * sample group for both grids. SetupCollectionData reads the player's collection bits into
 * m_collectedIds and counts owned heroes per collection. SetupCollection then groups the selected
 * category's heroes with CheckHeroEvolution, splits owned groups from unowned ones, sorts them and
 * lays them out. SetupCollection uses the displays made by Initialize, so SetupCollectionData must
 * run before it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HeroCollectionTab : CollectionWindowTab
{
    /// <summary>
    ///  Ultimate source for all collected hero data.
    /// </summary>
    private List<HeroData> m_collectedHeros = new List<HeroData>();
    /// <summary>
    /// Holds every group of the selected category while SetupCollection builds them, and afterwards
    /// only the groups with an owned hero.
    /// </summary>
    private List<CollectionGroupData> m_currentCollectionData = new List<CollectionGroupData>();
    /// <summary>
    /// Groups with no owned hero, in the reverse of the order in which they were built.
    /// </summary>
    private List<CollectionGroupData> m_currentUnownedCollections = new List<CollectionGroupData>();
    public CollectionGroup m_sampleGroup;
    /// <summary>
    /// A static dictionary keyed by HeroDefs row ID. Initialize fills it and only OnDestroy empties
    /// it. Add throws for an ID that is already present.
    /// </summary>
    public static Dictionary<string, HeroData> s_heroDictionary = new Dictionary<string, HeroData>();

    /// <summary>
    /// A pool of NumItems displays for the owned grid.
    /// </summary>
    private CollectionGroup[] m_collectionDisplays;
    /// <summary>
    /// One display for each active hero in the largest collection, which is enough for any
    /// category.
    /// </summary>
    private CollectionGroup[] m_unownedCollectionDisplays;

    public override void Initialize()
    {
        // Later calls return here, so callers can invoke Initialize before every use.
        if (m_initialized)
        {
            return;
        }

        m_initialized = true;
        // The number of CollectionDef rows sets the size of both count arrays. A hero's
        // m_collectionIndex indexes into them.
        List<DatabaseObject> collectionArr = StaticDatatableManager.Singleton.GetTable("CollectionDef");
        int coll = collectionArr.Count;
        m_collectionCounts = new int[coll];
        m_ownedCounts = new int[coll];

        for (int ix = 0; ix < coll; ix++)
        {
            m_collectionCounts[ix] = 0;
        }

        List<DatabaseObject> HeroDefs = StaticDatatableManager.Singleton.GetTable("HeroDefs");
        for (int i = 0; i < HeroDefs.Count; i++)
        {
            HeroData data = HeroDefs[i] as HeroData;
            // A hero with an out-of-range index is logged and not counted, but it is still added
            // to the dictionary. Inactive heroes are also added but not counted.
            if (data.m_collectionIndex >= coll)
            {
                Debug.LogError("Error, bad collectionId for HeroDef " + data.m_name);
            }
            else if (data.m_active)
            {
                ++m_collectionCounts[data.m_collectionIndex];
            }

            s_heroDictionary.Add(HeroDefs[i].ID, HeroDefs[i] as HeroData);
        }

        // These clones are made with InstantiateSharedParent and are reached later through the
        // owned grid.
        m_collectionDisplays = new CollectionGroup[NumItems];
        for (int i = 0; i < m_collectionDisplays.Length; ++i)
        {
            m_collectionDisplays[i] = CUtilFunctions.InstantiateSharedParent(m_sampleGroup.gameObject).GetComponent<CollectionGroup>();
            m_collectionDisplays[i].InitItems(true);
            m_collectionDisplays[i].gameObject.name = m_sampleGroup.name + i;
        }

        // maxUnowned is the largest active count; counts of {5, 12, 8} give 12 unowned displays.
        // An empty CollectionDef table fails here when index 0 is read.
        int maxUnowned = m_collectionCounts[0];
        for (int i = 1; i < coll; i++)
        {
            if (m_collectionCounts[i] > maxUnowned)
            {
                maxUnowned = m_collectionCounts[i];
            }
        }

        m_unownedCollectionDisplays = new CollectionGroup[maxUnowned];
        for (int i = 0; i < m_unownedCollectionDisplays.Length; ++i)
        {
            // Unowned displays are made children of the unowned grid and stay hidden until
            // SetupCollection gives them data.
            m_unownedCollectionDisplays[i] = CUtilFunctions.InstantiateAsChild(m_unownedGrid.transform, m_sampleGroup.gameObject).GetComponent<CollectionGroup>();
            m_unownedCollectionDisplays[i].InitItems(false);
            m_unownedCollectionDisplays[i].gameObject.name = "Unowned" + m_sampleGroup.name + i;
            m_unownedCollectionDisplays[i].gameObject.SetActive(false);
        }

        // The template is moved up out of its parent and hidden before the owned grid refreshes
        // its children.
        m_sampleGroup.transform.parent = m_sampleGroup.transform.parent.parent;
        m_sampleGroup.gameObject.SetActive(false);
        m_ownedGrid.UpdateChildren();
    }
    public override void GetCollection()
    {
        // This is the player's collection bit array. Only its length is read here, and the bits
        // themselves are read through Player.GetCollection.
        byte[] data = BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.bitCollection;
        m_collectedIds.Clear();
        m_collectedHeros.Clear();
        // since we need to set this up with the database, we need to iterate by ID not array position.
        for (int i = 0; i < data.Length * 128; i++)
        {
            // Every key from 0 to data.Length * 128 - 1 is tried; 4 bytes give keys 0 to 511. Keys
            // with no HeroDefs row are skipped. A key is recorded only when its
            // Player.GetCollection bit is set.
            HeroData info = GetHeroByKey(i);
            if (info != null)
            {
                if (BridafenGlobalVariables.s_globalVariables.Player.GetCollection(i) == true)
                {
                    m_collectedIds.Add(i);
                    m_collectedHeros.Add(info);
                }
            }
        }
    }

    /// <summary>
    /// Scans the HeroDefs table in order and returns the first row whose key matches, or null if
    /// none does. GetCollection calls this once per candidate key, so its cost grows with the
    /// number of keys times the table size.
    /// </summary>
    private HeroData GetHeroByKey(int key)
    {
        List<DatabaseObject> HeroDefs = StaticDatatableManager.Singleton.GetTable("HeroDefs");
        for (int i = 0; i < HeroDefs.Count; i++)
        {
            HeroData data = HeroDefs[i] as HeroData;
            if (data.key == key)
            {
                return data;
            }
        }
        return null;
    }
    public override void SetupCollectionData()
    {
        // GetCollection fills m_collectedIds first. Initialize, which does nothing after its first
        // run, has to come before the count arrays are used.
        GetCollection();
        Initialize();

        int count = m_collectionCounts.Length;
        for (int ix = 0; ix < count; ix++)
        {
            m_ownedCounts[ix] = 0;
        }

        // Every ID here came from a successful lookup in GetCollection, so data is not null. Owned
        // counts include inactive heroes, while m_collectionCounts counts only active ones.
        for (int i = 0; i < m_collectedIds.Count; i++)
        {
            HeroData data = GetHeroByKey(m_collectedIds[i]);
            if (data.m_collectionIndex >= count)
            {
                Debug.LogError("Error, bad collectionId for HeroDef " + data.m_name);
            }
            else
            {
                ++m_ownedCounts[data.m_collectionIndex];
            }

        }
    }
    public override void SetupCollection()
    {
        // Every display is hidden first, and SetupCollection then assigns data only to the ones it
        // needs.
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

        // Iterate Herodefs instead of collection ids so I don't need an object for each hero
        List<DatabaseObject> HeroDefs = StaticDatatableManager.Singleton.GetTable("HeroDefs");
        // Only active heroes in m_selectedCategory are grouped. Ownership is tested with a linear
        // Contains on m_collectedIds.
        for (int i = 0; i < HeroDefs.Count; i++)
        {
            HeroData data = HeroDefs[i] as HeroData;
            if (data.m_collectionIndex == m_selectedCategory && data.m_active)
            {
                SetupHeroData(data, m_collectedIds.Contains(data.key));
            }
        }

        int counter = 0;
        // The loop walks backwards so that Remove cannot shift entries that have not been visited
        // yet. counter stays below the unowned pool size because the number of groups is at most
        // the number of active heroes in the category, which is at most maxUnowned.
        for (int i = m_currentCollectionData.Count - 1; i >= 0; --i)
        {
            if (m_currentCollectionData[i].HasOwned == false)
            {
                m_currentUnownedCollections.Add(m_currentCollectionData[i]);
                m_currentCollectionData.Remove(m_currentCollectionData[i]);
                m_unownedCollectionDisplays[counter].SetData(m_currentUnownedCollections[counter], false);
                counter++;

            }
        }
        for (int i = counter; i < m_unownedCollectionDisplays.Length; i++)
        {
            m_unownedCollectionDisplays[i].gameObject.SetActive(false);
        }

        // Owned groups are ordered by their first hero's name, using culture-sensitive
        // string.CompareTo.
        m_currentCollectionData.Sort(delegate(CollectionGroupData a, CollectionGroupData b) { return a.m_heroes[0].m_name.CompareTo(b.m_heroes[0].m_name); });
        m_ownedGrid.currentNumChildren = m_currentCollectionData.Count;
        m_ownedGrid.Reposition();

        RefreshItems();

        m_unownedGrid.Reposition();

        // The unowned grid is placed one cell below the owned grid's last child. For example, a
        // last child at y = -300 with a cellHeight of 120 puts the unowned grid at y = -420.
        Transform lastChild = m_ownedGrid.LastChild;

        Vector3 pos = m_unownedGrid.transform.localPosition;

        pos.y = lastChild.localPosition.y - m_ownedGrid.cellHeight;

        m_unownedGrid.transform.localPosition = pos;

        m_scrollView.ResetPosition();

    }

    private void SetupHeroData(HeroData hero, bool owned)
    {
        // A hero joins the first existing group whose CheckHeroEvolution accepts it. Otherwise it
        // starts a new group whose index is the current list count.
        bool alreadyExists = false;
        CollectionGroupData item;
        for (int j = 0; j < m_currentCollectionData.Count; j++)
        {
            item = m_currentCollectionData[j];
            if (item.CheckHeroEvolution(hero))
            {
                item.Setup(hero, owned, j);
                alreadyExists = true;
                break;
            }

        }
        if (alreadyExists == false)
        {
            item = new CollectionGroupData();
            item.Setup(hero, owned, m_currentCollectionData.Count);
            m_currentCollectionData.Add(item);
        }
    }

    /// <summary>
    /// Binds the owned grid's current items, one by one, to the owned groups of the same index. The
    /// grid must hold at least as many item slots as there are owned groups.
    /// </summary>
    protected override void RefreshItems()
    {
        Transform[] currentItems = m_ownedGrid.m_currentItems;

        // Nothing is bound before the grid has produced items.
        if (currentItems == null || currentItems.Length == 0)
        {
            return;
        }

        CollectionGroup display;

        int visibleCount = 0;
        for (int i = 0; i < m_currentCollectionData.Count; i++)
        {
            if (currentItems[i] != null)
            {

                display = currentItems[i].gameObject.GetComponent<CollectionGroup>();
                if (display != null)
                {
                    bool shouldDisplay = true;
                    // The first slot is shown only when slot 1 exists and the grid is at display
                    // index 0.
                    if (i == 0)
                    {
                        shouldDisplay = currentItems[1] != null && m_ownedGrid.m_displayIndex == 0;
                    }
                    else if (i == m_currentCollectionData.Count - 1 && m_currentCollectionData.Count > 2)
                    {
                        // With more than two groups, the last slot is shown only when the slot
                        // before it exists and either the grid has scrolled off index 0 or every
                        // group fits in NumItems.
                        shouldDisplay = currentItems[m_currentCollectionData.Count - 2] != null && (m_ownedGrid.m_displayIndex != 0 || m_currentCollectionData.Count < NumItems);
                    }
                    // No more than MaxVisible displays are shown, counted in index order.
                    if (visibleCount >= MaxVisible)
                    {
                        shouldDisplay = false;
                    }
                    // A display is rebound only when its data has changed. Otherwise it is
                    // refreshed or unloaded, depending on whether it should be shown.
                    if (display.m_data != m_currentCollectionData[i])
                    {
                        display.SetData(m_currentCollectionData[i], shouldDisplay);
                    }
                    else
                    {
                        if (shouldDisplay)
                        {
                            display.Refresh();
                        }
                        else
                        {
                            display.Unload();
                        }
                    }
                    if (shouldDisplay)
                    {
                        ++visibleCount;
                    }
                }
            }
        }




    }

    public void OnDisable()
    {
        // The array is still null if the tab is disabled before Initialize has run.
        if (m_unownedCollectionDisplays != null)
        {
            for (int i = 0; i < m_unownedCollectionDisplays.Length; i++)
            {
                m_unownedCollectionDisplays[i].gameObject.SetActive(false);
            }
        }
    }
    public void OnDestroy()
    {
        // The dictionary is static, so it is cleared here so that a later Initialize can add the
        // same IDs again.
        s_heroDictionary.Clear();
    }
}
