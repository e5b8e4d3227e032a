using UnityEngine;

public class MessagePassThru : MonoBehaviour
{
	public bool Click = true;
	public bool Press = true;
	
	public string ClickFunc = "OnClick";
	public string PressFunc = "OnPress";

	public enum Trigger { OnClick, OnPress }

	/** Pass on the clicks only, or the presses only. */
	public Trigger trigger {
		get { return Click ? Trigger.OnClick : Trigger.OnPress; }
		set { Click = value == Trigger.OnClick; Press = value == Trigger.OnPress; }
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
