/*
 * Each frame, turns the object's local position into an offset from a chosen horizontal and
 * vertical anchor, using half the reference width and height from the shared global settings, and
 * stores it in m_position.
 */
using UnityEngine;

public class TutorialFixer : MonoBehaviour {
	
	public enum AnchorVType
	{
		kTop,
		
		kCenter,
		
		kBottom

	}

	public enum AnchorHType
	{
		kLeft,
		
		kCenter,
		
		kRight
		
	}
	
	public AnchorVType m_vertical;	
	public AnchorHType m_horizontal;		
	/// <summary>
	/// Recomputed every frame from the transform, so an inspector value is overwritten.
	/// </summary>
	public Vector2 m_position = Vector2.zero;
	
	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
		
		float offsetX = BridafenGlobalVariables.s_globalVariables.m_refWidth*0.5f;
		float offsetY = BridafenGlobalVariables.s_globalVariables.m_refHeight*0.5f;
		
		switch (m_horizontal)
		{
			case AnchorHType.kLeft:
				// Adding half the width measures from the left, e.g. x -300 with reference width
				// 800 gives 100.
				m_position.x = this.transform.localPosition.x+offsetX;
				break;

			case AnchorHType.kCenter:
				m_position.x = this.transform.localPosition.x;
				break;
			
			case AnchorHType.kRight:
				m_position.x = this.transform.localPosition.x-offsetX;
				break;
		}
		
		switch (m_vertical)
		{
			// Bottom adds and top subtracts half the height, mirroring left and right.
			case AnchorVType.kBottom:
				m_position.y = this.transform.localPosition.y+offsetY;
				break;

			case AnchorVType.kCenter:
				m_position.y = this.transform.localPosition.y;
				break;
			
			case AnchorVType.kTop:
				m_position.y = this.transform.localPosition.y-offsetY;
				break;				
		}			

	}
}
