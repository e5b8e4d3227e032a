/*
 * One row in a team list: Setup binds an existing deck, while SetupEmptyHero and SetupEmptyMinion
 * create a new deck of that kind; each shows the deck name, or "NEW!" when it is blank. OnClick
 * passes the bound deck to m_teamSelection.TeamClicked.
 */
using UnityEngine;

public class TeamItem : MonoBehaviour
{
    public UILabel m_name;
    public CDeck m_deck;
    public TeamSelection m_teamSelection;

    public void Setup(CDeck deck)
    {
        m_deck = deck;
        m_name.text = m_deck.m_deckName;
        if (string.IsNullOrEmpty(m_name.text))
        {
            m_name.text = "NEW!";
        }
    }

    public void SetupEmptyHero()
    {
		m_deck = CDeck.CreateNewHeroDeck();
		m_name.text = m_deck.m_deckName;
		if (string.IsNullOrEmpty(m_name.text))
		{
			m_name.text = "NEW!";
		}
    }
	
	public void SetupEmptyMinion()
	{
		m_deck = CDeck.CreateNewMinionDeck();
		m_name.text = m_deck.m_deckName;
		if (string.IsNullOrEmpty(m_name.text))
		{
			m_name.text = "NEW!";
		}
	}

    public void OnClick()
    {
        m_teamSelection.TeamClicked(m_deck);
    }
}
