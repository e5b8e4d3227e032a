/*
 * Tracks a press on this object and marks it as dragging once it is held longer than
 * c_dragTouchTime or the pointer moves more than 6 pixels. The drag itself is only logged. Each
 * press resets the timer, start position and big-move flag.
 */
using UnityEngine;

public class DragItem : MonoBehaviour 
{
    private const float c_dragTouchTime = 0.4f;
    private const float c_selectTouchTime = 0.2f;
    private InventoryItem m_item;
    private bool m_dragging;
    private bool m_pressed;
    private bool m_bigMove;
    private Vector3 m_dragStartPos;
    private float m_touchTime;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (m_pressed && !m_dragging && !m_bigMove)
        {
            // RealTime.deltaTime keeps the hold timer counting even when game time is scaled or
            // paused.
            m_touchTime += RealTime.deltaTime;
            if (m_touchTime > c_dragTouchTime)
            {
                m_dragging = true;
            }
            else if (m_touchTime > c_selectTouchTime)
            {
            }
        }
	}

    private void OnPress(bool isDown)
    {
        m_pressed = isDown;
        // Every press or release clears dragging, so a new hold must build up again.
        m_dragging = false;
        if (isDown)
        {
            m_dragStartPos = Input.mousePosition;
            m_touchTime = 0;
            m_bigMove = false;
        }
        
    }

    private void OnClick()
    {
    }

    public void OnDrag(Vector2 delta)
    {
        // Distance is measured from the pointer position stored at press time.
        if ((Input.mousePosition - m_dragStartPos).magnitude > 6)
        {
            m_dragging = true;
        }
        DebugConsole.Log(delta.ToString());
        
    }

    private void Drag()
    {
        DebugConsole.Log( "Dragging" );
    }
}
