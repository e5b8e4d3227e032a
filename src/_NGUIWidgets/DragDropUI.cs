/*
 * Makes a UI element draggable only after it has been held for m_holdTime seconds. OnPress moves
 * the state from kNone to kPressed. Update promotes it to kHeld once the hold time passes,
 * reparents the object to the screen-wide drag panel and publishes it in ObjectDragging, and the
 * next OnDrag switches to kDragging. From then on Update keeps the object under the pointer and
 * OnDrag reports edge scrolling. Dragging or hovering out while still kPressed cancels the press,
 * and release, or a drop handled by CUIEventReceiver.OnDrop, calls Clear, which restores parent,
 * position and scale.
 */
using UnityEngine;

[AddComponentMenu("Idol/UI/DragDropObject")]
public class CDragDropUI : MonoBehaviour {
	/// <summary>
	/// Set to the component whose hold time has just elapsed, and reset to null by Clear on a held
	/// or dragged object.
	/// </summary>
	public static CDragDropUI ObjectDragging
	{
		get;
		set;
	}

	public GameObject m_dragObject;
	[HideInInspector]
	public Vector3 m_startingScale = Vector3.one;
	/// <summary>
	/// Edge margin as a fraction of screen width (x) and height (y); pointer positions beyond it
	/// make OnDrag call m_scrollDelegate with a nonzero amount.
	/// </summary>
	public Vector2		m_scrollAtPercent;
	public float m_holdTime;
	public ItemHeldDelegate m_holdDelegate;
	public ItemHeldDelegate m_clearDelegate;
	public ScrollDelegate m_scrollDelegate;
	
	[HideInInspector]
	public Camera m_camera;
	[HideInInspector]
	public bool m_dropAllowed;
	[HideInInspector]
	public Vector3 m_startingPos;
	[HideInInspector]
	public  eDragDropState m_state;
	float m_holdCount;
	Vector3 m_mousePosDiff;
	Bounds m_scrollBounds;
	Transform m_originalParent;
	
	
	public void Start()
	{
		if( m_dragObject == null )
		{
			m_dragObject = this.gameObject;
		}
		
		m_startingPos = m_dragObject.transform.localPosition;
		m_originalParent = m_dragObject.transform.parent;
		m_state = eDragDropState.kNone;
		m_holdCount = 0f;
		m_dropAllowed = false;
		
		if( m_camera == null )
		{
			m_camera = NGUITools.FindCameraForLayer( this.gameObject.layer );	
		}
		
		m_scrollBounds = new Bounds();
		m_scrollBounds.center = Vector3.zero;
		// Example: a 1000x600 screen with m_scrollAtPercent (0.1, 0.1) gives min (100, 60) and max
		// (900, 540) in screen pixels.
		m_scrollBounds.min = new Vector3( Screen.width * m_scrollAtPercent.x, Screen.height * m_scrollAtPercent.y , 0.0f );
		m_scrollBounds.max = new Vector3( Screen.width - Screen.width * m_scrollAtPercent.x, Screen.height - Screen.height * m_scrollAtPercent.y, 0.0f );
	}
	
	public void OnPress( bool isDown )
	{
		if( !this.enabled )
		{
			return;	
		}
		
		if( isDown )
		{
			m_state = eDragDropState.kPressed;
			m_dropAllowed = false;
			m_startingPos = m_dragObject.transform.localPosition;
			m_startingScale = m_dragObject.transform.localScale;
		}
		else
		{		
			Clear();
		}	
	}
	
	public void Update()
	{
		if( m_state == eDragDropState.kPressed )
		{
			m_holdCount += Time.deltaTime;
			if( m_holdCount >= m_holdTime )
			{
				m_state = eDragDropState.kHeld;
				ObjectDragging = this;
				m_dropAllowed = true;

				if( m_holdDelegate != null )
				{
					m_holdDelegate( this );	
				}
				
				UIDragScrollView dragScroll = GetComponent<UIDragScrollView>();
				if( dragScroll != null )
				{
					dragScroll.enabled = false;
				}

				
				m_dragObject.transform.parent = CWindowManager.Singleton.m_screenwideDragPanel.transform;
				
				UpdateWidgetPanel();
				Vector3 pos = m_dragObject.transform.localPosition;
				pos.z = 0.0f;
				m_dragObject.transform.localPosition = pos; 
				
				// The depth passed is the camera-to-object z distance, so the pointer is projected
				// onto the object's own plane.
				Vector3 mousePos = m_camera.ScreenToWorldPoint( new Vector3( Input.mousePosition.x, Input.mousePosition.y,  m_dragObject.transform.position.z - m_camera.transform.position.z  ) );
				
				m_mousePosDiff =  mousePos - m_dragObject.transform.position;
				m_mousePosDiff = Vector3.zero;
				
				UIButton button = GetComponent<UIButton>();
				if( button != null )
				{	
					button.UpdateColor( false, true );	
				}
				
				// The collider stays off while dragging so the object does not catch pointer
				// events itself; Clear turns it back on.
				this.collider.enabled = false;
			}
		}
		
		if( m_state == eDragDropState.kDragging )
		{
			Vector3 mousePos = m_camera.ScreenToWorldPoint( new Vector3( Input.mousePosition.x, Input.mousePosition.y,  m_dragObject.transform.position.z - m_camera.transform.position.z  ) );
			
			m_dragObject.transform.position = new Vector3( mousePos.x - m_mousePosDiff.x, mousePos.y - m_mousePosDiff.y, 0f );
			Vector3 pos = m_dragObject.transform.localPosition;
			pos.z = 0.0f;
			m_dragObject.transform.localPosition = pos; 
		}
	}

	void UpdateWidgetPanel()
	{
		CUtilFunctions.UpdateWidgetsPanel( m_dragObject );
	}
	
	public void OnDrag( Vector2 delta )
	{
		if( !this.enabled )
		{
			return;	
		}
		
		// The first drag event after the hold starts actual dragging; a drag before the hold time
		// elapses cancels the press instead.
		if( m_state == eDragDropState.kHeld )
		{
			m_state = eDragDropState.kDragging;	
		}
		else if( m_state == eDragDropState.kPressed )
		{
			//we didn't hold long enough
			Debug.Log ( "Held for... " + m_holdCount + " sec" );
			Clear();	
		}
		
		if( m_state == eDragDropState.kDragging )
		{
			if( Input.mousePosition.x > m_scrollBounds.max.x )
			{
				if( m_scrollDelegate != null )
				{
					// The amount grows with distance past the margin: with max.x 900 and min.x
					// 100, a pointer at x 950 reports (950 - 900) / 100 = 0.5 to the right.
					m_scrollDelegate( this, eUIDirection.kRight, (Input.mousePosition.x - m_scrollBounds.max.x) / m_scrollBounds.min.x );
				}
			}
			else if( Input.mousePosition.x < m_scrollBounds.min.x )
			{
				if( m_scrollDelegate != null )
				{
					// At x 25 with min.x 100 this reports 1 - 0.25 = 0.75 to the left.
					m_scrollDelegate( this, eUIDirection.kLeft, 1.0f - Input.mousePosition.x / m_scrollBounds.min.x );	
				}
			}
			else
			{
				if( m_scrollDelegate != null )
				{
					// Inside the margin a zero amount is sent so horizontal scrolling stops.
					m_scrollDelegate( this, eUIDirection.kLeft, 0f );	
				}
			}
			
			if( Input.mousePosition.y > m_scrollBounds.max.y )
			{
				if( m_scrollDelegate != null )
				{
					m_scrollDelegate( this, eUIDirection.kUp, (Input.mousePosition.y - m_scrollBounds.max.y) / m_scrollBounds.min.y );
				}
			}
			else if( Input.mousePosition.y < m_scrollBounds.min.y )
			{
				if( m_scrollDelegate != null )
				{
					m_scrollDelegate( this, eUIDirection.kDown, 1.0f - Input.mousePosition.y / m_scrollBounds.min.y );	
				}
			}
			else 
			{
				if( m_scrollDelegate != null )
				{
					m_scrollDelegate( this, eUIDirection.kDown, 0f );	
				}
			}
		}
	}
	
	public void OnHover( bool isOver )
	{
		if( !this.enabled )
		{
			return;	
		}
		
		if( m_state == eDragDropState.kPressed )
		{
			if( !isOver )
			{
				//we didn't hold long enough
				Clear();
			}
		}
	}
	
	public void Clear()
	{
		if( !this.enabled )
		{
			return;	
		}
		
		// Only a held or dragged object was reparented, so only then is it moved back and
		// ObjectDragging cleared; the reset below runs for every state.
		if( m_state >= eDragDropState.kHeld )
		{
			UIDragScrollView dragScroll = GetComponent<UIDragScrollView>();
			if( dragScroll != null )
			{
				dragScroll.enabled = true;
			}
			
			ObjectDragging = null;
			m_dragObject.transform.parent = m_originalParent;
			m_dragObject.transform.localPosition =  m_startingPos; 
			m_dragObject.transform.localScale = m_startingScale;
			UpdateWidgetPanel();
		}
		
		m_state = eDragDropState.kNone;
		m_holdCount = 0f;
		
		UIButton button = GetComponent<UIButton>();
		if( button != null )
		{	
			button.UpdateColor( false, true );	
		}
		
		this.collider.enabled = true;
		
		if( m_clearDelegate != null )
		{
			m_clearDelegate( this );	
		}
	}
}
