/*
 * Database record holding a tutorial's English texts and text widths.
 */
using UnityEngine;

public class TutorialDesc : DatabaseObject 
{
    public string	m_EnglishTitle;
	public string	m_EnglishBody;
	public string	m_EnglishStory;
    public int      m_speechTextWidth;
    public int      m_instructionsTextWidth;
}
