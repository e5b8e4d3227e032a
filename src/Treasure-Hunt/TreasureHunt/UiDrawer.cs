/*
 * Slides a UI panel horizontally between its starting local position and a point m_slideAmount
 * units to the left, using a SpringPanel with strength 4 and an optional sound. Start records both
 * positions and calls SlideIt at once. Because m_state starts at kClosed, the drawer opens
 * immediately, and SlideIt then toggles between the closed and opened ends.
 */
using UnityEngine;

public class UiDrawer : MonoBehaviour
{		
	public float m_slideAmount = 338f;
	
	private Vector3 m_originalPos;
	private Vector3 m_outPos;
	
	public string m_slideSound;
	
	State m_state;
	
	enum State
	{
		kClosed,
		kClosing,
		kOpened,
		kOpening
	}
	
	// Use this for initialization
    void Start()
    {
		m_originalPos = transform.localPosition;
		m_outPos = m_originalPos;
		// With the default 338, a panel at x = 100 opens to x = -238.
		m_outPos.x -= m_slideAmount;
		
		SlideIt();
    }

    // Update is called once per frame
    void Update()
    {
		
    }
	
	void SlideIt()
	{
		// Calls made while in a transitional state are ignored.
		if (m_state == State.kClosing || m_state == State.kOpening)
		{
			return;
		}
		
		if (m_state == State.kClosed)
		{
			if (!string.IsNullOrEmpty(m_slideSound))
			{
			   BridafenGlobalVariables.s_globalVariables.m_soundBank.Play(m_slideSound);
			}
			
			SpringPanel.Begin(gameObject, m_outPos, 4.0f);
		    // The state flips as soon as the spring starts, not when the panel arrives.
		    m_state = State.kOpened;
		}
		else if(m_state == State.kOpened)
		{
			if (!string.IsNullOrEmpty(m_slideSound))
			{
			   BridafenGlobalVariables.s_globalVariables.m_soundBank.Play(m_slideSound);
			}
			
			SpringPanel.Begin(gameObject, m_originalPos, 4.0f);
		    m_state = State.kClosed;
		}
	}
}
