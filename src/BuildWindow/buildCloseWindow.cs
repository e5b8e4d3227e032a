/*
 * Modal window whose only member is a write-only Text property that sets the speech bubble label.
 */
using UnityEngine;


public class BuildClosedWindow : CModalWindow
{

    // the speechbubble
    public UILabel m_speechText;

    public string Text
    {
        set { m_speechText.text = value; }
    }
}
