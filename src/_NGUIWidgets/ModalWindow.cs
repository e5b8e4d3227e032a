/*
 * A modal CWindow that darkens the background, reports its inspector-set click message, does not
 * pass input through, and closes itself on Back.
 */
using UnityEngine;

public class CModalWindow : CWindow {

	public string m_messageOnClick = string.Empty;
	public bool m_closeOnBGClicked = true;
	
	public override eWindowType WindowType {
		get { return eWindowType.kModal; }
	}
	
	public override bool DarkenBackground {
		get { return true; }
	}

	public override string MessageOnClick { 
		get { return m_messageOnClick; }
	}
	
	public virtual bool PassThru {
		get { return false; }
	}
	
	public override void Back()
	{
		CloseWindow();
	}
}
