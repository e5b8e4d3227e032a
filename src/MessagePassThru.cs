/*
 * Forwards NGUI click and press events received by this object to its parent, by method name,
 * through UICamera.Notify; each kind is gated by its flag, and presses also pass the down state.
 */
using UnityEngine;

public class MessagePassThru : MonoBehaviour
{
	public bool Click = true;
	public bool Press = true;
	
	public string ClickFunc = "OnClick";
	public string PressFunc = "OnPress";

	public enum Trigger { OnClick, OnPress }

	/** Pass on the presses too (OnPress), or the clicks only (OnClick). */
	public Trigger trigger {
		get { return Press ? Trigger.OnPress : Trigger.OnClick; }
		set { Press = value == Trigger.OnPress; }
	}
	
	void OnClick()
	{
		if( !Click ) return;
		
		GameObject go = transform.parent.gameObject;
		UICamera.Notify( go , ClickFunc , null );
	}
	
	void OnPress( bool down )
	{
		if( !Press ) return;

		GameObject go = transform.parent.gameObject;
		UICamera.Notify( go , PressFunc , down );
	}
}
