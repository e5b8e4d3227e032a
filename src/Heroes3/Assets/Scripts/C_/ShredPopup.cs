using UnityEngine;

/** Shown while heroes or minions are shredded, then the blue cubes they gave until it is tapped away. */
public class ShredPopup : CModalWindow {

	public UILabel m_message;

	public override void OnOpen() {
		base.OnOpen();
		m_message.text = IdolLanguage.Get("iw.shred.msg");
	}

	/** The server answered: no cubes means the shred failed and the popup goes. */
	public void ShredDone(int cubes) {
		if(cubes <= 0) {
			CloseWindow();
			return;
		}
		m_message.text = string.Format("+{0:n0} {1}", cubes, IdolLanguage.Get("rp.code.dispCubes"));
	}

	void OnClick() {
		CloseWindow();
	}
}
