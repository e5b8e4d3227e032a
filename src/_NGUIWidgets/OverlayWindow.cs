/*
 * An overlay-type CWindow that closes itself when Back is called.
 */
using UnityEngine;

public class COverlayWindow : CWindow {

	public override eWindowType WindowType { 
		get { return eWindowType.kOverlay; }
	}

	public override void Back()
	{
		CloseWindow();
	}
}
