/*
 * A modal window that closes itself m_waitSeconds after it opens, using a coroutine started in
 * OnOpen; Close stops that coroutine before closing.
 */
using UnityEngine;
using System.Collections;

public class CTimedWindow : CModalWindow {
	
	public int m_waitSeconds = 3;
	
	public override eWindowType WindowType {
		get { return eWindowType.KTimed; }
	}
	
	public override void OnOpen ()
	{
		base.OnOpen ();
		
		StartCoroutine( CR_Waiting() );
	}
	
	public virtual IEnumerator CR_Waiting()
	{
		yield return new WaitForSeconds( m_waitSeconds );
		CloseWindow();
	}
	
	public override void Close ()
	{
		StopCoroutine( "CR_Waiting" );
		base.Close ();
	}
}
