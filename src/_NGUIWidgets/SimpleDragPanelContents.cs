using UnityEngine;

/** Put on a collider so that pressing and dragging it drags the panel (the one above it when none is given). */
public class SimpleDragPanelContents : MonoBehaviour {

	[System.NonSerialized]
	public SimpleDragPanel draggablePanel;

	SimpleDragPanel Panel {
		get { return draggablePanel != null ? draggablePanel : NGUITools.FindInParents<SimpleDragPanel>(gameObject); }
	}

	void OnPress(bool pressed) {
		SimpleDragPanel panel = Panel;
		if(enabled && panel != null) {
			panel.Press(pressed);
		}
	}

	void OnDrag(Vector2 delta) {
		SimpleDragPanel panel = Panel;
		if(enabled && panel != null) {
			panel.Drag();
		}
	}
}
