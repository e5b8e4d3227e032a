/*
 * Runs the team screen, where a list of the player's decks and a list of member slots share one
 * panel and only one of them is visible at a time. SetupHeroes or SetupMinions sets m_heroes,
 * fills the deck list from the player's decks and then calls TeamClicked, which fills up to ten
 * member slots for the chosen deck and shows its icon and name. Deck entries and member slots are
 * pooled: each template becomes entry 0, clones are added only when more are needed, and the
 * member pool is shared by heroes and minions. m_selectingTeam records which list is showing, and
 * ChangeTeamClicked flips it.
 */
using UnityEngine;
using System.Collections.Generic;

public class TeamSelection : MonoBehaviour 
{
    /// <summary>
    /// Number of member slots laid out per team; items past these counts are neither shown nor
    /// added to the totals.
    /// </summary>
    private const int c_maxHeroes = 10;
    private const int c_maxMinions = 10;

    public UIScrollView m_teamScrollView;
    public UIGrid m_teamGrid;
    /// <summary>
    /// Template for deck entries; it is optional, and without it the deck list is never built.
    /// </summary>
    public TeamItem m_teamItem;
    public bool m_showEmptyTeams;
    public UIScrollView m_memberScrollView;
    public UIGrid m_memberGrid;
    /// <summary>
    /// Template slot; Awake uses it without a null check, so it must be assigned.
    /// </summary>
    public TeamMemberUI m_memberItem;
    public bool m_showEmptyMembers = true;

    public UISprite m_teamIcon;
    public UIInput m_teamName;

    public UILabel m_totalDPS;
    public UILabel m_totalHealth;

    public UILabel m_deckButtonLabel;

    private List<TeamItem> m_teamItems = new List<TeamItem>();
    private List<TeamMemberUI> m_memberItems = new List<TeamMemberUI>();

    /// <summary>
    /// True while the deck list is showing instead of the member list.
    /// </summary>
    private bool m_selectingTeam;

    /// <summary>
    /// Which kind of deck is being shown. SetupHeroes, SetupMinions and the two team setup methods
    /// set it, and UpdateItems and TeamClicked read it.
    /// </summary>
    private bool m_heroes = true;
    private CDeck m_currentDeck;
    public CDeck CurrentDeck { get { return m_currentDeck; } }

    /// <summary>
    /// The templates become pool entry 0 and stay hidden until a setup call activates them.
    /// </summary>
    public void Awake()
    {
        if(m_teamItem != null)
        {
            m_teamItems.Add(m_teamItem);
            m_teamItem.gameObject.SetActive(false);
        }
        
        m_memberItems.Add(m_memberItem);
        m_memberItem.gameObject.SetActive(false);
    }

    /// <summary>
    /// Has to run before SetupHeroes or SetupMinions to take effect. Their final TeamClicked sees
    /// m_selectingTeam true and calls ChangeTeamClicked, which flips the panel back to the member
    /// list and sets the button to "Change Team".
    /// </summary>
    public void SetupForInventory()
    {
        m_selectingTeam = true;
        
        m_teamScrollView.gameObject.SetActive(m_selectingTeam);
        m_memberScrollView.gameObject.SetActive(!m_selectingTeam);
    }

    public void SetupHeroes()
    {
        m_heroes = true;

        m_currentDeck = BridafenGlobalVariables.s_globalVariables.Player.CurrentHeroDeck;
        
        // The deck list is rebuilt only when all three widgets are assigned; TeamClicked below
        // runs either way.
        if(m_teamScrollView != null && m_teamItem != null && m_teamGrid != null)
        {
            // preemptively disable all the items
            for(int i = 0; i < m_teamItems.Count; ++i)
            {
                m_teamItems[i].gameObject.SetActive(false);
            }

            // instCnt counts shown entries apart from the deck index, so skipped decks leave no
            // gaps. Example: with 3 deck slots, two hero decks and the second one empty, and
            // m_showEmptyTeams false, index 0 fills entry 0 while indices 1 and 2 are skipped,
            // leaving one entry. With m_showEmptyTeams true there are three entries, and
            // SetupEmptyHero builds the last one.
            int instCnt = 0;
            for(int i = 0; i < BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_deckCnt; ++i)
            {
                if(m_showEmptyTeams == false && 
                    (i >= BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks.Count
                    || BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[i].m_deckIDs == null
                    || BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[i].m_deckIDs.Count == 0))
                {
                    continue;
                }

                // The pool grows by one only when every existing entry is already in use.
                if(m_teamItems.Count == instCnt)
                {
                    GameObject teamListItem = CUtilFunctions.InstantiateSharedParent(m_teamItem.gameObject);
                    TeamItem temp = teamListItem.GetComponent<TeamItem>();
                    m_teamItems.Add(temp);
                }
                
                if(i < BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks.Count)
                {
                    m_teamItems[instCnt].Setup(BridafenGlobalVariables.s_globalVariables.Player.m_heroDecks[i]);
                }
                else
                {
                    m_teamItems[instCnt].SetupEmptyHero();
                }
                m_teamItems[instCnt].gameObject.SetActive(true);
                instCnt++;
            }
            m_teamGrid.Reposition();
            m_teamScrollView.ResetPosition();
        }

        // TeamClicked reads m_currentDeck without a null check, so the player must have a current
        // deck.
        TeamClicked(m_currentDeck);
    }

    /// <summary>
    /// Same steps as SetupHeroes, run over the minion decks with SetupEmptyMinion for deck slots
    /// that have no deck.
    /// </summary>
    public void SetupMinions()
    {
        m_heroes = false;

        m_currentDeck = BridafenGlobalVariables.s_globalVariables.Player.CurrentMinionDeck;
        
        if(m_teamScrollView != null && m_teamItem != null && m_teamGrid != null)
        {
            // preemptively disable all the items
            for(int i = 0; i < m_teamItems.Count; ++i)
            {
                m_teamItems[i].gameObject.SetActive(false);
            }

            int instCnt = 0;
            for(int i = 0; i < BridafenGlobalVariables.s_globalVariables.Player.m_playerDBData.m_deckCnt; ++i)
            {
                if(m_showEmptyTeams == false && 
                    (i >= BridafenGlobalVariables.s_globalVariables.Player.m_minionDecks.Count
                    || BridafenGlobalVariables.s_globalVariables.Player.m_minionDecks[i].m_deckIDs == null
                    || BridafenGlobalVariables.s_globalVariables.Player.m_minionDecks[i].m_deckIDs.Count == 0))
                {
                    continue;
                }
                
                if(m_teamItems.Count == instCnt)
                {
                    GameObject teamListItem = CUtilFunctions.InstantiateSharedParent(m_teamItem.gameObject);
                    TeamItem temp = teamListItem.GetComponent<TeamItem>();
                    m_teamItems.Add(temp);
                }

                if(i < BridafenGlobalVariables.s_globalVariables.Player.m_minionDecks.Count)
                {
                    m_teamItems[instCnt].Setup(BridafenGlobalVariables.s_globalVariables.Player.m_minionDecks[i]);
                }
                else
                {
                    m_teamItems[instCnt].SetupEmptyMinion();
                }
                m_teamItems[instCnt].gameObject.SetActive(true);
                instCnt++;
            }
            m_teamGrid.Reposition();
            m_teamScrollView.ResetPosition();
        }

        TeamClicked(m_currentDeck);
    }

    /// <summary>
    /// Rebuilds the member slots of the current deck without moving the scroll view, unlike
    /// TeamClicked.
    /// </summary>
    public void UpdateItems()
    {
        for(int i = 0; i < m_memberItems.Count; ++i)
        {
            m_memberItems[i].gameObject.SetActive(false);
        }

        if(m_heroes)
        {
            List<CHeroItem> heroes = BridafenGlobalVariables.s_globalVariables.Player.GetHeroesByDeck(m_currentDeck);
            SetupHeroesTeam(heroes, false);
        }
        else
        {
            List<CMinionItem> minions = BridafenGlobalVariables.s_globalVariables.Player.GetMinionsByDeck(m_currentDeck);
            SetupMinionsTeam(minions, false);
        }
    }

    /// <summary>
    /// Hides every slot, rebuilds the slots for the selected deck with a scroll reset, then shows
    /// the deck's icon and name. A blank or "New!" name is stored as "New!", and the field shows
    /// "Add Name" as a prompt in its place.
    /// </summary>
    public void TeamClicked(CDeck selectedDeck)
    {
        m_currentDeck = selectedDeck;

        for(int i = 0; i < m_memberItems.Count; ++i)
        {
            m_memberItems[i].gameObject.SetActive(false);
        }

        if(m_heroes)
        {
            List<CHeroItem> heroes = BridafenGlobalVariables.s_globalVariables.Player.GetHeroesByDeck(m_currentDeck);
            SetupHeroesTeam(heroes, true);
        }
        else
        {
            List<CMinionItem> minions = BridafenGlobalVariables.s_globalVariables.Player.GetMinionsByDeck(m_currentDeck);
            SetupMinionsTeam(minions, true);
        }
        
        CUtilFunctions.SetSprite(m_teamIcon, m_currentDeck.IconName, true);

        if(m_teamName != null)
        {
            m_teamName.text = m_currentDeck.m_deckName;
            if(string.IsNullOrEmpty(m_teamName.text) || m_teamName.text == "New!")
            {
                m_currentDeck.m_deckName = "New!";
                m_teamName.text = "Add Name";
            }
        }

        // A deck picked from the deck list sends the panel back to the member list.
        if(m_selectingTeam)
        {
            ChangeTeamClicked();
        }
    }

    /// <summary>
    /// Fills slots 0 to 9 in order and sums the dps and health of the heroes placed. Example: with
    /// three heroes and m_showEmptyMembers true, slots 0-2 show heroes and slots 3-9 show empty
    /// placeholders; with it false, slots 3-9 are hidden.
    /// </summary>
    public void SetupHeroesTeam(List<CHeroItem> heroes, bool resetScroll)
    {
        m_heroes = true;

        Fixed32 dps = Fixed32.zero;
        Fixed32 health = Fixed32.zero;

        // we will show up to c_maxHeroes items
        // (either a hero item or an empty item)
        for(int i = 0; i < c_maxHeroes; ++i)
        {
            // i only equals the pool size once every earlier slot exists, so the pool grows one
            // clone at a time.
            if(i == m_memberItems.Count)
            {
                GameObject teamMemberItem = CUtilFunctions.InstantiateSharedParent(m_memberItem.gameObject);
                TeamMemberUI temp = teamMemberItem.GetComponent<TeamMemberUI>();
                m_memberItems.Add(temp);
            }

            if(i < heroes.Count)
            {
                dps += heroes[i].dps;
                health += heroes[i].m_health;
                m_memberItems[i].Setup(heroes[i]);
                // Names start with a two-digit slot number, so slot 3 becomes "03" followed by the
                // hero name, and "99Empty" places empty slots after filled ones in ordinal name
                // order.
                if(i < 10)
                {
                    m_memberItems[i].gameObject.name = "0" + i + heroes[i].m_data.m_name;
                }
                else
                {
                    m_memberItems[i].gameObject.name = "" + i + heroes[i].m_data.m_name;
                }
                m_memberItems[i].gameObject.SetActive(true);
            }
            else
            {
                if(m_showEmptyMembers)
                {
                    // SetupEmpty deactivates non-inventory slots, so the object is activated again
                    // right after.
                    m_memberItems[i].SetupEmpty();
                    m_memberItems[i].gameObject.name = "99Empty";
                    m_memberItems[i].gameObject.SetActive(true);
                }
                else
                {
                    m_memberItems[i].gameObject.SetActive(false);
                }
            }
        }

        if(m_totalDPS != null)
        {
            m_totalDPS.text = dps.ToInt().ToString();
        }
        if(m_totalHealth != null)
        {
            m_totalHealth.text = health.ToInt().ToString();
        }

        // Layout runs once, after the loop has applied every activation change.
        m_memberGrid.Reposition();
        if(resetScroll && m_memberScrollView != null)
        {
            m_memberScrollView.ResetPosition();
        }
    }

    /// <summary>
    /// Same layout and totals as SetupHeroesTeam, using the minions' display names; resetScroll
    /// defaults to false here.
    /// </summary>
    public void SetupMinionsTeam(List<CMinionItem> minions, bool resetScroll = false)
    {
        m_heroes = false;

        Fixed32 dps = Fixed32.zero;
        Fixed32 health = Fixed32.zero;

        // we will show up to c_maxMinions items
        // (either a minion item or an empty item)
        for(int i = 0; i < c_maxMinions; ++i)
        {
            if(i == m_memberItems.Count)
            {
                GameObject teamMemberItem = CUtilFunctions.InstantiateSharedParent(m_memberItem.gameObject);
                TeamMemberUI temp = teamMemberItem.GetComponent<TeamMemberUI>();
                m_memberItems.Add(temp);
            }

            if(i < minions.Count)
            {
                dps += minions[i].dps;
                health += minions[i].m_health;
                m_memberItems[i].Setup(minions[i]);
                if(i < 10)
                {
                    m_memberItems[i].gameObject.name = "0" + i + minions[i].m_data.m_displayName;
                }
                else
                {
                    m_memberItems[i].gameObject.name = "" + i + minions[i].m_data.m_displayName;
                }
                m_memberItems[i].gameObject.SetActive(true);
            }
            else
            {
                if(m_showEmptyMembers)
                {
                    m_memberItems[i].SetupEmpty();
                    m_memberItems[i].gameObject.name = "99Empty";
                    m_memberItems[i].gameObject.SetActive(true);
                }
                else
                { 
                    m_memberItems[i].gameObject.SetActive(false);
                }
            }
        }

        if(m_totalDPS != null)
        {
            m_totalDPS.text = dps.ToInt().ToString();
        }
        if(m_totalHealth != null)
        {
            m_totalHealth.text = health.ToInt().ToString();
        }

        m_memberGrid.Reposition();
        if(resetScroll && m_memberScrollView != null)
        {
            m_memberScrollView.ResetPosition();
        }
    }

    /// <summary>
    /// Removal is by item id on the current deck; the caller clears the slot.
    /// </summary>
    public void RemoveFromDeck(CHeroItem hero)
    {
        m_currentDeck.RemoveFromDeck(hero.m_id);
    }

    public void RemoveFromDeck(CMinionItem minion)
    {
        m_currentDeck.RemoveFromDeck(minion.m_id);
    }

    /// <summary>
    /// Flips between the deck list and the member list, resets both scroll views and relabels the
    /// button, which reads "Cancel" while a deck is being chosen and "Change Team" otherwise.
    /// </summary>
    public void ChangeTeamClicked()
    {
        m_selectingTeam = !m_selectingTeam;

        m_teamScrollView.gameObject.SetActive(m_selectingTeam);
        m_memberScrollView.gameObject.SetActive(!m_selectingTeam);
        m_teamScrollView.ResetPosition();
        m_memberScrollView.ResetPosition();

        if(m_selectingTeam)
        {
            m_deckButtonLabel.text = "Cancel";
        }
        else
        {
            m_deckButtonLabel.text = "Change Team";
        }
    }

    /// <summary>
    /// Same name rule as TeamClicked, but a blank or "New!" name leaves the field empty for typing
    /// instead of showing the prompt.
    /// </summary>
    public void TeamNameClicked()
    {
        CUtilFunctions.SetSprite(m_teamIcon, m_currentDeck.IconName, true);

        if(m_teamName != null)
        {
            m_teamName.text = m_currentDeck.m_deckName;
            if(string.IsNullOrEmpty(m_teamName.text) || m_teamName.text == "New!")
            {
                m_currentDeck.m_deckName = "New!";
                m_teamName.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Copies the typed name into the deck and marks the deck for saving.
    /// </summary>
    public void TeamNameChanged()
    {
        m_currentDeck.m_deckName = m_teamName.text;
        m_currentDeck.m_needsSave = true;
    }

    /// <summary>
    /// Blanks every pooled slot when the screen is disabled.
    /// </summary>
    public void OnDisable()
    {
        for(int i = 0; i < m_memberItems.Count; ++i)
        {
            m_memberItems[i].Unload();
        }
    }
}
