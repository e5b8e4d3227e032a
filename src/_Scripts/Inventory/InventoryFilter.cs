/*
 * Sorts and filters hero, minion and social lists for the inventory screens using the states of UI
 * toggles. Toggle callbacks store the chosen sort in m_sortFilter and recompute two summary flags,
 * m_allTypes and m_allAffinities. The SortFilter methods read that state later: they sort the
 * caller's list in place, then copy the items that pass the type, affinity and state toggles into
 * a new list. The Sort methods apply only the ordering. Setup or ClearFiltersPressed should run
 * before the first query so the toggles and flags agree.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InventoryFilter : MonoBehaviour
{
	/// <summary>
	/// Each named value from Newest to Range is also the index of that option's toggle in
	/// m_sortToggles. Min and Max bracket the range.
	/// </summary>
	public enum SortFilter
	{
		Min = -1,
		Newest = 0,
		Damage = 1,
		Health = 2,
		Rarity = 3,
		Level = 4,
		Affinity = 5,
		Name = 6,
		Range = 7,
		Available = 8,
		Max = 9
	}

	/// <summary>
	/// Each named value is the index of its toggle in m_filterToggles, so Flyer (11) is the twelfth
	/// slot of the twelve-slot array.
	/// </summary>
	public enum TypeFilter
	{
		Min = -1,
		Melee = 0,
		Ranged = 1,
		Support = 2,
		Upgradable = 3,
		Evolvable = 4,
		Metal = 5,
		Nature = 6,
		Spirit = 7,
		Fire = 8,
		Ice = 9,
		Camped = 10,
		Flyer = 11,
		Max = 12
	}

	/// <summary>
	/// Supplies WindowMode during hero evolve filtering. In selection mode, camped heroes are left
	/// out.
	/// </summary>
	public InventoryWindow m_inventory;

	/// <summary>
	/// Supplies WindowMode during minion evolve filtering, in the same way m_inventory does for
	/// heroes.
	/// </summary>
	public MinionInventoryWindow m_minionInventory;

	/// <summary>
	/// Indexed by TypeFilter. Slots 0, 1, 2 and 11 are character types, 3, 4 and 10 are state
	/// filters, and 5 to 9 are affinities.
	/// </summary>
	public UIToggle[] m_filterToggles = new UIToggle[12];

	/// <summary>
	/// Indexed by SortFilter values, so slot 3 drives Rarity and slot 6 drives Name.
	/// </summary>
	public UIToggle[] m_sortToggles = new UIToggle[9];

	/// <summary>
	/// Set only by the Selected callbacks and by ClearFiltersPressed. Every sort and filter method
	/// switches on it.
	/// </summary>
	[HideInInspector]
	public SortFilter m_sortFilter;

	/// <summary>
	/// True when the type toggles all share one value. All on and all off both mean that no type
	/// filtering happens.
	/// </summary>
	private bool m_allTypes = true;

	/// <summary>
	/// True when the five affinity toggles all share one value. Affinity filtering is then skipped
	/// entirely.
	/// </summary>
	private bool m_allAffinities = true;

	public void Awake()
	{
	}

	/// <summary>
	/// Resets the filters first, then turns on the Newest toggle, so the UI opens sorted by Newest.
	/// </summary>
	public void Setup()
	{
		ClearFiltersPressed();
		m_sortToggles[0].value = true;
	}

	/// <summary>
	/// The defaults turn on every type and affinity toggle and turn off Upgradable, Evolvable and
	/// Camped. Only Newest is left selected among the sort toggles. The flags are then forced true
	/// to match the toggles directly, without waiting for the toggle callbacks.
	/// </summary>
	public void ClearFiltersPressed()
	{
		// The Flyer slot is guarded by a length check, so an array with only eleven toggles still
		// resets here.
		m_filterToggles[0].value = true;
		m_filterToggles[1].value = true;
		if (m_filterToggles.Length > 11)
		{
			m_filterToggles[11].value = true;
		}
		m_filterToggles[2].value = true;
		m_filterToggles[3].value = false;
		m_filterToggles[4].value = false;
		m_filterToggles[5].value = true;
		m_filterToggles[6].value = true;
		m_filterToggles[7].value = true;
		m_filterToggles[8].value = true;
		m_filterToggles[9].value = true;
		m_filterToggles[10].value = false;
		m_sortToggles[1].value = false;
		m_sortToggles[2].value = false;
		m_sortToggles[3].value = false;
		m_sortToggles[4].value = false;
		m_sortToggles[5].value = false;
		m_sortToggles[6].value = false;
		m_sortToggles[7].value = false;
		m_sortToggles[0].value = true;
		m_sortFilter = SortFilter.Newest;
		m_allTypes = true;
		m_allAffinities = true;
	}

	/// <summary>
	/// m_allTypes becomes false only when the type toggles disagree. For example, with Melee off
	/// and the rest on it is false, and only Ranged, Support and Flyer items then pass the type
	/// check. Toggle 11 is ignored when the array has eleven or fewer slots.
	/// </summary>
	public void TypeMeleePressed()
	{
		m_allTypes = m_filterToggles[0].value == m_filterToggles[1].value && m_filterToggles[0].value == m_filterToggles[2].value && (m_filterToggles.Length <= 11 || m_filterToggles[0].value == m_filterToggles[11].value);
	}

	/// <summary>
	/// Recomputes m_allTypes with the same shared test as TypeMeleePressed.
	/// </summary>
	public void TypeRangedPressed()
	{
		m_allTypes = m_filterToggles[0].value == m_filterToggles[1].value && m_filterToggles[0].value == m_filterToggles[2].value && (m_filterToggles.Length <= 11 || m_filterToggles[0].value == m_filterToggles[11].value);
	}

	/// <summary>
	/// Recomputes m_allTypes with the same shared test as TypeMeleePressed.
	/// </summary>
	public void TypeFlyerPressed()
	{
		m_allTypes = m_filterToggles[0].value == m_filterToggles[1].value && m_filterToggles[0].value == m_filterToggles[2].value && (m_filterToggles.Length <= 11 || m_filterToggles[0].value == m_filterToggles[11].value);
	}

	/// <summary>
	/// Recomputes m_allTypes with the same shared test as TypeMeleePressed.
	/// </summary>
	public void TypeSupportPressed()
	{
		m_allTypes = m_filterToggles[0].value == m_filterToggles[1].value && m_filterToggles[0].value == m_filterToggles[2].value && (m_filterToggles.Length <= 11 || m_filterToggles[0].value == m_filterToggles[11].value);
	}

	/// <summary>
	/// No state is kept for these toggles. The filter methods read the Evolvable, Upgradable and
	/// Camped toggles directly.
	/// </summary>
	public void EvolvedClicked()
	{
	}

	public void UpgradedClicked()
	{
	}

	public void CampedClicked()
	{
	}

	/// <summary>
	/// Compares toggles 5 to 9 against toggle 6. Turning any single affinity off makes
	/// m_allAffinities false, so each item's own affinity toggle is then consulted.
	/// </summary>
	public void MetalClicked()
	{
		m_allAffinities = (m_filterToggles[6].value == m_filterToggles[5].value && m_filterToggles[6].value == m_filterToggles[7].value && m_filterToggles[6].value == m_filterToggles[8].value && m_filterToggles[6].value == m_filterToggles[9].value);
	}

	/// <summary>
	/// Recomputes m_allAffinities with the same test as MetalClicked.
	/// </summary>
	public void NatureClicked()
	{
		m_allAffinities = (m_filterToggles[6].value == m_filterToggles[5].value && m_filterToggles[6].value == m_filterToggles[7].value && m_filterToggles[6].value == m_filterToggles[8].value && m_filterToggles[6].value == m_filterToggles[9].value);
	}

	/// <summary>
	/// Recomputes m_allAffinities with the same test as MetalClicked.
	/// </summary>
	public void SpiritClicked()
	{
		m_allAffinities = (m_filterToggles[6].value == m_filterToggles[5].value && m_filterToggles[6].value == m_filterToggles[7].value && m_filterToggles[6].value == m_filterToggles[8].value && m_filterToggles[6].value == m_filterToggles[9].value);
	}

	/// <summary>
	/// Recomputes m_allAffinities with the same test as MetalClicked.
	/// </summary>
	public void IceClicked()
	{
		m_allAffinities = (m_filterToggles[6].value == m_filterToggles[5].value && m_filterToggles[6].value == m_filterToggles[7].value && m_filterToggles[6].value == m_filterToggles[8].value && m_filterToggles[6].value == m_filterToggles[9].value);
	}

	/// <summary>
	/// Recomputes m_allAffinities with the same test as MetalClicked.
	/// </summary>
	public void FireClicked()
	{
		m_allAffinities = (m_filterToggles[6].value == m_filterToggles[5].value && m_filterToggles[6].value == m_filterToggles[7].value && m_filterToggles[6].value == m_filterToggles[8].value && m_filterToggles[6].value == m_filterToggles[9].value);
	}

	/// <summary>
	/// The callback may also fire when the toggle turns off. The value check means only the toggle
	/// being turned on changes m_sortFilter; the one being turned off leaves it alone.
	/// </summary>
	public void NewestSelected()
	{
		if (m_sortToggles[0].value)
		{
			m_sortFilter = SortFilter.Newest;
		}
	}

	/// <summary>
	/// Same pattern as NewestSelected, reading toggle slot 1.
	/// </summary>
	public void DamageSelected()
	{
		if (m_sortToggles[1].value)
		{
			m_sortFilter = SortFilter.Damage;
		}
	}

	/// <summary>
	/// Same pattern as NewestSelected, reading toggle slot 2.
	/// </summary>
	public void HealthSelected()
	{
		if (m_sortToggles[2].value)
		{
			m_sortFilter = SortFilter.Health;
		}
	}

	/// <summary>
	/// Same pattern as NewestSelected, reading toggle slot 6.
	/// </summary>
	public void NameSelected()
	{
		if (m_sortToggles[6].value)
		{
			m_sortFilter = SortFilter.Name;
		}
	}

	/// <summary>
	/// Same pattern as NewestSelected, reading toggle slot 5.
	/// </summary>
	public void AffinitySelected()
	{
		if (m_sortToggles[5].value)
		{
			m_sortFilter = SortFilter.Affinity;
		}
	}

	/// <summary>
	/// Same pattern as NewestSelected, reading toggle slot 7.
	/// </summary>
	public void RangeSelected()
	{
		if (m_sortToggles[7].value)
		{
			m_sortFilter = SortFilter.Range;
		}
	}

	/// <summary>
	/// Same pattern as NewestSelected, reading toggle slot 4.
	/// </summary>
	public void LevelSelected()
	{
		if (m_sortToggles[4].value)
		{
			m_sortFilter = SortFilter.Level;
		}
	}

	/// <summary>
	/// Same pattern as NewestSelected, reading toggle slot 3.
	/// </summary>
	public void RaritySelected()
	{
		if (m_sortToggles[3].value)
		{
			m_sortFilter = SortFilter.Rarity;
		}
	}

	/// <summary>
	/// The caller's list is reordered in place. The returned list is a new, filtered copy in that
	/// order. Any other m_sortFilter value, such as Available, leaves the input order unchanged.
	/// </summary>
	public List<CHeroItem> SortFilterHeroes(List<CHeroItem> heroes)
	{
		List<CHeroItem> list = new List<CHeroItem>();
		switch (m_sortFilter)
		{
		// Each comparer calls CompareTo on b before a, so the order is descending. List.Sort is
		// not stable, so items with equal keys may come out in any order.
		case SortFilter.Rarity:
			heroes.Sort((CHeroItem a, CHeroItem b) => b.m_data.m_rarity.CompareTo(a.m_data.m_rarity));
			break;
		case SortFilter.Damage:
			heroes.Sort((CHeroItem a, CHeroItem b) => b.dps.CompareTo(a.dps));
			break;
		case SortFilter.Health:
			heroes.Sort((CHeroItem a, CHeroItem b) => b.m_health.CompareTo(a.m_health));
			break;
		case SortFilter.Newest:
			heroes.Sort((CHeroItem a, CHeroItem b) => b.m_id.CompareTo(a.m_id));
			break;
		case SortFilter.Level:
			heroes.Sort((CHeroItem a, CHeroItem b) => b.Level.CompareTo(a.Level));
			break;
		case SortFilter.Affinity:
			heroes.Sort(delegate(CHeroItem a, CHeroItem b)
			{
				if (b.m_data.GetAffinity() != a.m_data.GetAffinity())
				{
					return b.m_data.GetAffinity().CompareTo(a.m_data.GetAffinity());
				}
				return b.dps.CompareTo(a.dps);
			});
			break;
		case SortFilter.Name:
			// Name is the only ascending key here, compared as a before b. Items with the same
			// name fall back to descending dps.
			heroes.Sort(delegate(CHeroItem a, CHeroItem b)
			{
				if (b.m_data.m_name != a.m_data.m_name)
				{
					return a.m_data.m_name.CompareTo(b.m_data.m_name);
				}
				return b.dps.CompareTo(a.dps);
			});
			break;
		case SortFilter.Range:
			// Larger maximum range comes first. When maximum ranges tie, larger minimum range
			// comes first.
			heroes.Sort(delegate(CHeroItem a, CHeroItem b)
			{
				if (b.m_data.m_rangeMax != a.m_data.m_rangeMax)
				{
					return b.m_data.m_rangeMax.CompareTo(a.m_data.m_rangeMax);
				}
				return b.m_data.m_rangeMin.CompareTo(a.m_data.m_rangeMin);
			});
			break;
		}
		list.Clear();
		int i = 0;
		for (i = 0; i < heroes.Count; i++)
		{
			// When the types are mixed, an item is kept only if the toggle for its m_charType is
			// on. The mapping is 1 to slot 0, 2 to slot 1, 3 to slot 11 and 4 to slot 2. Any other
			// m_charType value is dropped.
			if (!m_allTypes && ((heroes[i].m_data.m_charType != 1 || !m_filterToggles[0].value) && (heroes[i].m_data.m_charType != 2 || !m_filterToggles[1].value) && (heroes[i].m_data.m_charType != 3 || !m_filterToggles[11].value) && (heroes[i].m_data.m_charType != 4 || !m_filterToggles[2].value)))
			{
				continue;
			}
			// Affinity values map to toggle slots 5 through 9. For example, affinity 3 gives 5 + 3
			// - 1 = 7.
			if (m_allAffinities || m_filterToggles[5 + (int)heroes[i].m_data.GetAffinity() - 1].value)
			{
				// In evolve mode the state toggles are ignored. The only candidates are other
				// instances sharing the selected hero's m_defID, never the selected hero itself.
				if (BridafenState.Singleton.m_currentUIHeroState == BridafenState.UIHeroState.Evolve)
				{
					if (heroes[i].m_defID == BridafenState.Singleton.m_currentSelectedHero.m_defID && heroes[i].m_id != BridafenState.Singleton.m_currentSelectedHero.m_id && (m_inventory.WindowMode != InventoryWindow.InventoryWindowMode.kSelection || !heroes[i].Camped))
					{
						list.Add(heroes[i]);
					}
				}
				else if ((m_filterToggles[4].value && heroes[i].m_evolvable) || !m_filterToggles[4].value)
				{
					if ((m_filterToggles[10].value && heroes[i].Camped) || !m_filterToggles[10].value)
					{
						if ((m_filterToggles[3].value && heroes[i].Upgradeable) || !m_filterToggles[3].value)
						{
							list.Add(heroes[i]);
						}
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Applies the same orderings as SortFilterHeroes without filtering. It returns the same list
	/// object it was given.
	/// </summary>
	public List<CHeroItem> SortHeroes(List<CHeroItem> heroes)
	{
		switch (m_sortFilter)
		{
		case SortFilter.Rarity:
			heroes.Sort((CHeroItem a, CHeroItem b) => b.m_data.m_rarity.CompareTo(a.m_data.m_rarity));
			break;
		case SortFilter.Damage:
			heroes.Sort((CHeroItem a, CHeroItem b) => b.dps.CompareTo(a.dps));
			break;
		case SortFilter.Health:
			heroes.Sort((CHeroItem a, CHeroItem b) => b.m_health.CompareTo(a.m_health));
			break;
		case SortFilter.Newest:
			heroes.Sort((CHeroItem a, CHeroItem b) => b.m_id.CompareTo(a.m_id));
			break;
		case SortFilter.Level:
			heroes.Sort((CHeroItem a, CHeroItem b) => b.Level.CompareTo(a.Level));
			break;
		case SortFilter.Affinity:
			heroes.Sort(delegate(CHeroItem a, CHeroItem b)
			{
				if (b.m_data.GetAffinity() != a.m_data.GetAffinity())
				{
					return b.m_data.GetAffinity().CompareTo(a.m_data.GetAffinity());
				}
				return b.dps.CompareTo(a.dps);
			});
			break;
		case SortFilter.Name:
			heroes.Sort(delegate(CHeroItem a, CHeroItem b)
			{
				if (b.m_data.m_name != a.m_data.m_name)
				{
					return a.m_data.m_name.CompareTo(b.m_data.m_name);
				}
				return b.dps.CompareTo(a.dps);
			});
			break;
		case SortFilter.Range:
			heroes.Sort(delegate(CHeroItem a, CHeroItem b)
			{
				if (b.m_data.m_rangeMax != a.m_data.m_rangeMax)
				{
					return b.m_data.m_rangeMax.CompareTo(a.m_data.m_rangeMax);
				}
				return b.m_data.m_rangeMin.CompareTo(a.m_data.m_rangeMin);
			});
			break;
		}
		return heroes;
	}

	/// <summary>
	/// The sorted result is always the heroes list, mutated and returned. Newest, Damage, Health,
	/// Rarity and Level sort only heroes and ignore the other lists. Affinity, Name and Range leave
	/// it untouched.
	/// </summary>
	public List<CSocialItem> SortFilterSocial(List<CSocialItem> items, List<CSocialItem> heroes, List<CSocialItem> suggested, List<CSocialItem> tempHeroes)
	{
		switch (m_sortFilter)
		{
		case SortFilter.Newest:
			heroes.Sort((CSocialItem a, CSocialItem b) => b.m_id.CompareTo(a.m_id));
			break;
		case SortFilter.Available:
			// Available rebuilds heroes from scratch in four dps-descending groups. The groups are
			// available items, then suggested entries whose m_friendID is not -2, then suggested
			// entries whose m_friendID is -2, then unavailable items. tempHeroes is working
			// storage; whatever it holds on entry is merged into the first group.
			heroes.Clear();
			tempHeroes.AddRange(items.FindAll((CSocialItem hero) => hero.m_available));
			tempHeroes.Sort((CSocialItem a, CSocialItem b) => b.dps.CompareTo(a.dps));
			heroes.AddRange(tempHeroes);
			tempHeroes.Clear();
			// With a null suggested list, both suggested groups are skipped and the result holds
			// only items.
			if (suggested != null)
			{
				tempHeroes.AddRange(suggested.FindAll((CSocialItem a) => a.m_friendID != -2));
				tempHeroes.Sort((CSocialItem a, CSocialItem b) => b.dps.CompareTo(a.dps));
				heroes.AddRange(tempHeroes);
				tempHeroes.Clear();
			}
			if (suggested != null)
			{
				tempHeroes.AddRange(suggested.FindAll((CSocialItem a) => a.m_friendID == -2));
				tempHeroes.Sort((CSocialItem a, CSocialItem b) => b.dps.CompareTo(a.dps));
				heroes.AddRange(tempHeroes);
				tempHeroes.Clear();
			}
			tempHeroes.AddRange(items.FindAll((CSocialItem hero) => !hero.m_available));
			tempHeroes.Sort((CSocialItem a, CSocialItem b) => b.dps.CompareTo(a.dps));
			heroes.AddRange(tempHeroes);
			tempHeroes.Clear();
			break;
		case SortFilter.Damage:
			heroes.Sort((CSocialItem a, CSocialItem b) => b.dps.CompareTo(a.dps));
			break;
		case SortFilter.Health:
			heroes.Sort((CSocialItem a, CSocialItem b) => b.m_health.CompareTo(a.m_health));
			break;
		case SortFilter.Rarity:
			heroes.Sort((CSocialItem a, CSocialItem b) => b.m_data.m_rarity.CompareTo(a.m_data.m_rarity));
			break;
		case SortFilter.Level:
			heroes.Sort((CSocialItem a, CSocialItem b) => b.Level.CompareTo(a.Level));
			break;
		}
		return heroes;
	}

	/// <summary>
	/// Mirrors SortFilterHeroes for minions. It uses m_displayName, m_maxRange and m_minRange for
	/// the Name and Range keys. It reads the minion UI state and m_minionInventory in place of the
	/// hero ones.
	/// </summary>
	public List<CMinionItem> SortFilterMinions(List<CMinionItem> minions)
	{
		List<CMinionItem> list = new List<CMinionItem>();
		switch (m_sortFilter)
		{
		case SortFilter.Rarity:
			minions.Sort((CMinionItem a, CMinionItem b) => b.m_data.m_rarity.CompareTo(a.m_data.m_rarity));
			break;
		case SortFilter.Damage:
			minions.Sort((CMinionItem a, CMinionItem b) => b.dps.CompareTo(a.dps));
			break;
		case SortFilter.Health:
			minions.Sort((CMinionItem a, CMinionItem b) => b.m_health.CompareTo(a.m_health));
			break;
		case SortFilter.Newest:
			minions.Sort((CMinionItem a, CMinionItem b) => b.m_id.CompareTo(a.m_id));
			break;
		case SortFilter.Level:
			minions.Sort((CMinionItem a, CMinionItem b) => b.Level.CompareTo(a.Level));
			break;
		case SortFilter.Affinity:
			minions.Sort(delegate(CMinionItem a, CMinionItem b)
			{
				if (b.m_data.GetAffinity() != a.m_data.GetAffinity())
				{
					return b.m_data.GetAffinity().CompareTo(a.m_data.GetAffinity());
				}
				return b.dps.CompareTo(a.dps);
			});
			break;
		case SortFilter.Name:
			minions.Sort(delegate(CMinionItem a, CMinionItem b)
			{
				if (b.m_data.m_displayName != a.m_data.m_displayName)
				{
					return a.m_data.m_displayName.CompareTo(b.m_data.m_displayName);
				}
				return b.dps.CompareTo(a.dps);
			});
			break;
		case SortFilter.Range:
			minions.Sort(delegate(CMinionItem a, CMinionItem b)
			{
				if (b.m_data.m_maxRange != a.m_data.m_maxRange)
				{
					return b.m_data.m_maxRange.CompareTo(a.m_data.m_maxRange);
				}
				return b.m_data.m_minRange.CompareTo(a.m_data.m_minRange);
			});
			break;
		}
		list.Clear();
		int i = 0;
		for (i = 0; i < minions.Count; i++)
		{
			// Uses the same m_charType-to-toggle mapping as the hero filter. Any type other than 1
			// to 4 is dropped whenever m_allTypes is false.
			if (!m_allTypes && ((minions[i].m_data.m_charType != 1 || !m_filterToggles[0].value) && (minions[i].m_data.m_charType != 2 || !m_filterToggles[1].value) && (minions[i].m_data.m_charType != 3 || !m_filterToggles[11].value) && (minions[i].m_data.m_charType != 4 || !m_filterToggles[2].value)))
			{
				continue;
			}
			if (m_allAffinities || m_filterToggles[5 + (int)minions[i].m_data.GetAffinity() - 1].value)
			{
				// In minion evolve mode, only other instances with the selected minion's m_defID
				// are listed. Camped minions are also excluded in selection mode.
				if (BridafenState.Singleton.m_currentUIMinionState == BridafenState.UIMinionState.Evolve)
				{
					if (minions[i].m_defID == BridafenState.Singleton.m_currentSelectedMinion.m_defID && minions[i].m_id != BridafenState.Singleton.m_currentSelectedMinion.m_id && (m_minionInventory.WindowMode != MinionInventoryWindow.InventoryWindowMode.kSelection || !minions[i].Camped))
					{
						list.Add(minions[i]);
					}
				}
				else if ((m_filterToggles[4].value && minions[i].m_evolvable) || !m_filterToggles[4].value)
				{
					if ((m_filterToggles[10].value && minions[i].Camped) || !m_filterToggles[10].value)
					{
						if ((m_filterToggles[3].value && minions[i].Upgradeable) || !m_filterToggles[3].value)
						{
							list.Add(minions[i]);
						}
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Reorders the caller's minion list in place by the current m_sortFilter and returns it
	/// unfiltered. Available and other values without a case leave the order as it was.
	/// </summary>
	public List<CMinionItem> SortMinions(List<CMinionItem> minions)
	{
		switch (m_sortFilter)
		{
		case SortFilter.Rarity:
			minions.Sort((CMinionItem a, CMinionItem b) => b.m_data.m_rarity.CompareTo(a.m_data.m_rarity));
			break;
		case SortFilter.Damage:
			minions.Sort((CMinionItem a, CMinionItem b) => b.dps.CompareTo(a.dps));
			break;
		case SortFilter.Health:
			minions.Sort((CMinionItem a, CMinionItem b) => b.m_health.CompareTo(a.m_health));
			break;
		case SortFilter.Newest:
			minions.Sort((CMinionItem a, CMinionItem b) => b.m_id.CompareTo(a.m_id));
			break;
		case SortFilter.Level:
			minions.Sort((CMinionItem a, CMinionItem b) => b.Level.CompareTo(a.Level));
			break;
		case SortFilter.Affinity:
			minions.Sort(delegate(CMinionItem a, CMinionItem b)
			{
				if (b.m_data.GetAffinity() != a.m_data.GetAffinity())
				{
					return b.m_data.GetAffinity().CompareTo(a.m_data.GetAffinity());
				}
				return b.dps.CompareTo(a.dps);
			});
			break;
		case SortFilter.Name:
			minions.Sort(delegate(CMinionItem a, CMinionItem b)
			{
				if (b.m_data.m_displayName != a.m_data.m_displayName)
				{
					return a.m_data.m_displayName.CompareTo(b.m_data.m_displayName);
				}
				return b.dps.CompareTo(a.dps);
			});
			break;
		case SortFilter.Range:
			minions.Sort(delegate(CMinionItem a, CMinionItem b)
			{
				if (b.m_data.m_maxRange != a.m_data.m_maxRange)
				{
					return b.m_data.m_maxRange.CompareTo(a.m_data.m_maxRange);
				}
				return b.m_data.m_minRange.CompareTo(a.m_data.m_minRange);
			});
			break;
		}
		return minions;
	}
}
