/*
 * Shows a countdown label that drops by the tick's delta time, stops at zero and follows a parent
 * transform with a fixed offset. SetParent must run before TickUpdate, which reads m_parent.
 */
using UnityEngine;

public class CountDown : MonoBehaviour 
{
	public UILabel m_label;
	public float m_time;


	public Transform m_parent;
	public Vector3 m_loc;

	public void SetParent( Transform t, Vector3 loc )
	{
		m_parent = t;
		m_loc = loc;
	}

	public void TickUpdate()
	{
		m_time -= TickManager.deltaTimeFP.ToFloat();

		if ( m_time < 0f )
			m_time = 0f;

		// Shows up to two decimals, so 3.456 gives "3.46" and 2 gives "2".
		m_label.text = m_time.ToString("0.##");

		transform.localPosition = m_parent.localPosition + m_loc;
	}
}
