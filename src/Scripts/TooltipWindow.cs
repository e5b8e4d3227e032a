/*
 * Overlay window with title and description labels that leaves the background undarkened.
 */
using UnityEngine;

public class TooltipWindow : COverlayWindow 
{
	public UILabel m_title;
	public UILabel m_description;

    public override bool DarkenBackground
    {
        get
        {
            return false;
        }
    }
}
