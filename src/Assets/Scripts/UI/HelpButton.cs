using UnityEngine;

/** The help button over the battle: a tap shows the help prompts of what is on the board. */
public class CHelpButton : MonoBehaviour {

	void OnClick() {
		if(enabled && BridafenGameBoard.s_gameBoard != null) {
			BridafenGameboardUi.Singleton().HelpClicked();
		}
	}
}
