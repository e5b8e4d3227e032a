/*
 * Only delegate signatures, with no behaviour of their own: the receiver-based ones take the
 * event's value first and the receiver last, while the drag-item ones take the item first.
 */
using UnityEngine;

// What CUIEventReceiver and CDragDropUI tell their owners.
public delegate void UIEventDelegate( CUIEventReceiver receiver );
public delegate void UIEventBoolDelegate( bool state, CUIEventReceiver receiver );
public delegate void UIEventVectorDelegate( Vector2 delta, CUIEventReceiver receiver );
public delegate void UIEventObjectDelegate( GameObject dropped, CUIEventReceiver receiver );
public delegate void ItemHeldDelegate( CDragDropUI item );
public delegate void ScrollDelegate( CDragDropUI item, eUIDirection direction, float amount );
