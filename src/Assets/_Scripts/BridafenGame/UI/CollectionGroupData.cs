
/// <summary>
/// Holds up to four evolution stages of one hero line, slotted by m_evolution - 1.
/// CheckHeroEvolution orders the last stored hero and the new hero by evolution, then follows
/// m_nextEvolution links from the lower one. It reports whether the chain reaches the higher one.
/// </summary>
public class CollectionGroupData {
  public HeroData[] m_heroes = new HeroData[4];
  public bool[] m_owned = new bool[4];
  public int m_index = -1;

  public bool HasOwned {
    get {
      return m_owned[0] || m_owned[1] || m_owned[2] || m_owned[3];
    }
  }

  public void Setup(HeroData hero, bool owned, int index) {
    // m_evolution must be 1 to 4 to index these four-slot arrays.
    m_owned[hero.m_evolution - 1] = owned;
    m_heroes[hero.m_evolution - 1] = hero;
    m_index = index;
  }

  public bool CheckHeroEvolution(HeroData newHero) {
    HeroData min = null;
    HeroData max = null;

    // Each stored hero overwrites min and max, so the last non-null slot decides the comparison.
    for (int i = 0; i < m_heroes.Length; i++) {
      if (m_heroes[i] != null) {
        if (m_heroes[i].m_evolution < newHero.m_evolution) {
          min = m_heroes[i];
          max = newHero;
        } else {
          min = newHero;
          max = m_heroes[i];
        }
      }
    }

    while (min != null) {
      if (min == max) {
        return true;
      } else if (!string.IsNullOrEmpty(min.m_nextEvolution)) {
        min = HeroCollectionTab.s_heroDictionary[min.m_nextEvolution];
      } else {
        min = null;
      }
    }

    return false;
  }

}
