/*
 * Forwards NGUI input events to assignable delegates, passing itself so handlers can read m_id and
 * m_storedData. It also tracks press and drag state to detect a hold. On a drop it checks
 * CDragDropUI.m_dropAllowed before calling m_dropCallback, then ends any drag in progress.
 */
using UnityEngine;

public class CUIEventReceiver : MonoBehaviour
{
	[HideInInspector]
	public int	m_id;
	[HideInInspector]
	public object m_storedData;
	/// <summary>
	/// Any value above -1 replaces the default 0.15 s hold time in Awake.
	/// </summary>
	public float m_reqHoldTimeOverride = -1f;
	protected float m_reqHoldTime = 0.15f;
	
	public UIEventDelegate m_clickedCallback;
	public UIEventDelegate m_selectCallback;
	public UIEventDelegate m_doubleClickedCallback;
	public UIEventBoolDelegate m_hoverCallback;
	public UIEventBoolDelegate m_pressCallback;
	public UIEventDelegate m_holdCallback;
	public UIEventDelegate m_dragBeginCallback;
	public UIEventVectorDelegate m_dragCallback;
	public UIEventDelegate m_dragOverCallback;
	public UIEventDelegate m_dragOutCallback;
	public UIEventDelegate m_dragEndCallback;
	public UIEventObjectDelegate m_dropCallback;

	
	protected bool  m_isPressed;
	protected bool  m_dragging;
	protected float m_holdCount;
	
	public bool IsPressed { get { return m_isPressed; } }
	public bool IsHeld { get { return m_holdCount >= m_reqHoldTime; } }
	
	public virtual void Awake()
	{
		if( m_reqHoldTimeOverride > -1f )
		{
			m_reqHoldTime = m_reqHoldTimeOverride;	
		}
	}
	
	public virtual void Update()
	{
		// Hold time counts only while pressed and not dragging, and resets to 0 otherwise; once it
		// reaches the required time, m_holdCallback fires every frame, not just once.
		if( m_isPressed && !m_dragging )
		{
			m_holdCount += Time.deltaTime;
			
			if( m_holdCount >= m_reqHoldTime )
			{
				if( m_holdCallback != null )
				{
					m_holdCallback( this );
				}
			}
		}
		else
		{
			m_holdCount = 0f;
		}
	}
	
	public virtual void OnClick()
	{
		if( m_clickedCallback != null )
		{
			m_clickedCallback( this );	
		}
	}
	
	public virtual void OnSelect()
	{
		if( m_selectCallback != null )
		{
			m_selectCallback( this );	
		}
	}
	
	public virtual void OnDoubleClick()
	{
		if( m_doubleClickedCallback != null )
		{
			m_doubleClickedCallback( this );	
		}
	}
	
	public virtual void OnHover( bool isOver )
	{
		if( m_hoverCallback != null )
		{
			m_hoverCallback( isOver, this );	
		}
		
		// Hovering over or out while held also fires the hold callback.
		if( IsHeld && m_holdCallback != null )
		{
			m_holdCallback( this );
		}
	}
	
	public virtual void OnPress( bool isDown )
	{
		if( m_pressCallback != null )
		{
			m_pressCallback( isDown, this );	
		}
		
		m_isPressed = isDown;
		
		// Releasing also ends dragging, so the next press counts hold time again.
		if( !isDown )
		{
			m_dragging = false;
		}
	}
	
	public virtual void OnDragStart()
	{
		if( m_dragBeginCallback != null )
		{
			m_dragBeginCallback( this );	
		}
		
		m_dragging = true;
	}
	
	public virtual void OnDrag( Vector2 delta )
	{
		if( m_dragCallback != null )
		{
			m_dragCallback( delta, this );	
		}
	}
	
	public virtual void OnDragOver()
	{
		if( m_dragOverCallback != null )
		{
			m_dragOverCallback( this );	
		}
	}
	
	public virtual void OnDragOut()
	{
		if( m_dragOutCallback != null )
		{
			m_dragOutCallback( this );	
		}
	}
	
	public virtual void OnDragEnd()
	{
		if( m_dragEndCallback != null )
		{
			m_dragEndCallback( this );	
		}
		
		m_dragging = false;
	}
	
	public virtual void OnDrop( GameObject dropped )
	{
		CDragDropUI dragObj = dropped.GetComponent<CDragDropUI>();
		if( dragObj != null && dragObj.m_dropAllowed )
		{
			if( m_dropCallback != null )
			{
				m_dropCallback( dropped, this );	
			}
			// Clearing the flag means a second receiver getting the same drop does not call its
			// callback.
			dragObj.m_dropAllowed = false;
		}
		
		//in case they weren't dropped inside the UI, we still want the drag to stop
		if( CDragDropUI.ObjectDragging != null )
		{
			// OnPress(false) runs Clear on the dragged object, restoring its parent and position.
			CDragDropUI.ObjectDragging.OnPress( false );	
		}
	}
}
