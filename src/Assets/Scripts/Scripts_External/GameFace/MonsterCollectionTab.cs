/*
 * Fills the collection window's monsters tab from the creep previews. Initialize keeps each
 * preview that has creep data and a valid category, counts creeps per category, and makes the
 * display items once by cloning the sample. SetupCollectionData then counts the seen creeps per
 * category, SetupCollection lists the selected category's creeps, and RefreshItems binds them to
 * the grid's items. Restart makes the next Initialize count everything afresh.
 */
using UnityEngine;
using System.Collections.Generic;
using RalveZo;

/** The monsters tab of the collection window: the creeps of the chosen category, those seen first. */
public class MonsterCollectionTab : CollectionWindowTab
{
	public MonsterCollectionUI m_sampleItem;

	MonsterCollectionUI[] m_displays;
	List<CreepPreview> m_creeps = new List<CreepPreview>();
	List<CreepPreview> m_currentCreeps = new List<CreepPreview>();

	public override void Initialize()
	{
		if (m_initialized)
		{
			return;
		}
		m_initialized = true;

		int collectionSize = StaticDatatableManager.Singleton.GetTable("CollectionDef").Count;
		m_collectionCounts = new int[collectionSize];
		m_ownedCounts = new int[collectionSize];
		m_creeps.Clear();
		foreach (CreepPreview creep in BridafenGlobalVariables.s_globalVariables.m_previewCreeps)
		{
			// An index at or past the CollectionDef row count would fall outside both count
			// arrays.
			if (creep.m_creepData == null || creep.m_creepData.m_collectionIndex >= collectionSize)
			{
				continue;
			}
			m_creeps.Add(creep);
			++m_collectionCounts[creep.m_creepData.m_collectionIndex];
		}

		// The clones survive Restart, so they are made only once.
		if (m_displays == null)
		{
			m_displays = new MonsterCollectionUI[NumItems];
			for (int i = 0; i < m_displays.Length; ++i)
			{
				m_displays[i] = CUtilFunctions.InstantiateSharedParent(m_sampleItem.gameObject).GetComponent<MonsterCollectionUI>();
				m_displays[i].m_tab = this;
				m_displays[i].gameObject.name = m_sampleItem.name + i;
			}
			// The sample is moved to its parent's parent and hidden, taking it out of its old
			// parent before the grid updates its children.
			m_sampleItem.transform.parent = m_sampleItem.transform.parent.parent;
			m_sampleItem.gameObject.SetActive(false);
			m_ownedGrid.UpdateChildren();
		}
	}

	// the creeps seen, by their place in the preview list
	public override void GetCollection()
	{
		m_collectedIds.Clear();
		for (int i = 0; i < m_creeps.Count; ++i)
		{
			if (m_creeps[i].m_haveSeen != null && m_creeps[i].m_haveSeen.GetBool())
			{
				// Stored ids are positions in m_creeps, not row IDs, so they hold only until
				// m_creeps is rebuilt.
				m_collectedIds.Add(i);
			}
		}
	}

	public override void SetupCollectionData()
	{
		Initialize();
		GetCollection();
		System.Array.Clear(m_ownedCounts, 0, m_ownedCounts.Length);
		for (int i = 0; i < m_collectedIds.Count; ++i)
		{
			++m_ownedCounts[m_creeps[m_collectedIds[i]].m_creepData.m_collectionIndex];
		}
	}

	public override void SetupCollection()
	{
		m_currentCreeps.Clear();
		for (int i = 0; i < m_creeps.Count; ++i)
		{
			if (m_creeps[i].m_creepData.m_collectionIndex == m_selectedCategory)
			{
				m_currentCreeps.Add(m_creeps[i]);
			}
		}
		m_currentCreeps.Sort((CreepPreview a, CreepPreview b) =>
		{
			// Seen creeps come first, then names in string.Compare order; each comparison finds
			// positions with IndexOf.
			bool aSeen = m_collectedIds.Contains(m_creeps.IndexOf(a));
			bool bSeen = m_collectedIds.Contains(m_creeps.IndexOf(b));
			return aSeen != bSeen ? (aSeen ? -1 : 1) : string.Compare(a.m_creepData.m_displayName, b.m_creepData.m_displayName);
		});
		m_ownedGrid.currentNumChildren = m_currentCreeps.Count;
		base.SetupCollection();
	}

	protected override void RefreshItems()
	{
		Transform[] items = m_ownedGrid.m_currentItems;
		if (items == null)
		{
			return;
		}
		int visible = 0;
		for (int i = 0; i < m_currentCreeps.Count && i < items.Length; ++i)
		{
			MonsterCollectionUI display = items[i] != null ? items[i].GetComponent<MonsterCollectionUI>() : null;
			if (display == null)
			{
				continue;
			}
			// Only the first MaxVisible displays found get images; a later display still showing
			// the same creep unloads its image, while one given a new creep is set without an
			// image.
			bool loadImage = visible++ < MaxVisible;
			if (display.m_creepPreview != m_currentCreeps[i])
			{
				display.SetData(m_currentCreeps[i], loadImage);
			}
			else if (loadImage)
			{
				display.Refresh();
			}
			else
			{
				display.Unload();
			}
		}
	}

	/** The creep previews are loaded again (a new login): count them afresh when next shown. */
	public void Restart()
	{
		m_initialized = false;
		m_creeps.Clear();
		m_currentCreeps.Clear();
		m_collectedIds.Clear();
	}
}
