// Stands in for NGUI's interaction side: UICamera, buttons, toggles, sliders, inputs, popup lists, scroll views, grids, tables.
using System.Collections.Generic;
using UnityEngine;

// Touch input: the device hands its taps and drags to UICamera, which sends NGUI's messages to the touched object.
public class UICamera : MonoBehaviour
{
	static List<UICamera> sList = new List<UICamera>();
	static Camera sCamera;
	static GameObject sSelected;		// the object last pressed (OnSelect)
	static bool sDragStarted;			// the finger down has moved (OnDragStart sent)

	public static Camera currentCamera
	{
		get
		{
			if (sCamera != null) return sCamera;
			foreach (UICamera uc in sList)
			{
				Camera c = uc.GetComponent<Camera>();
				if (c != null) return c;
			}
			return Object.FindObjectOfType<Camera>();
		}
		set { sCamera = value; }
	}

	protected void OnEnable() { sList.Add(this); }
	protected void OnDisable() { sList.Remove(this); }

	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	// A finger comes down on go (OnPress(true), selecting it), or lifts (OnPress(false)).
	public static void Press(GameObject go, bool pressed)
	{
		if (pressed && sSelected != go)
		{
			Notify(sSelected, "OnSelect", false);
			sSelected = go;
			Notify(go, "OnSelect", true);
		}
		Notify(go, "OnPress", pressed);
		if (!pressed && sDragStarted) Notify(go, "OnDragEnd", null);
		sDragStarted = false;
	}

	public static void Click(GameObject go)
	{
		Notify(go, "OnClick", null);
	}

	public static void Drag(GameObject go, Vector2 delta)
	{
		if (!sDragStarted)
		{
			sDragStarted = true;
			Notify(go, "OnDragStart", null);
		}
		Notify(go, "OnDrag", delta);
	}
}

public class UIWidgetContainer : MonoBehaviour
{
	// The children a grid or table lays out: the active ones (every one with hideInactive off), by name when sorted.
	protected List<Transform> LayoutChildren(bool sorted, bool hideInactive)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		}
		if (sorted) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		return list;
	}

	// The scroll view around laid-out content fits its bars to it.
	protected void UpdateScrollView()
	{
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (sv != null) sv.UpdateScrollbars(true);
	}
}

public class UIButton : UIWidgetContainer
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	public GameObject tweenTarget;
	public Color disabledColor = Color.grey;

	bool mIsEnabled = true;
	bool mColorSet;
	Color mDefaultColor = Color.white;

	// Off when the script is disabled, or set off, or its collider is off.
	public bool isEnabled
	{
		// Without any collider the button still counts as enabled here, while NGUI's button
		// reports itself disabled when it finds no enabled collider.
		get { Collider c = collider; return enabled && mIsEnabled && (c == null || c.enabled); }
		set
		{
			Collider c = collider;
			if (c != null) c.enabled = value;
			if (mIsEnabled != value) { mIsEnabled = value; UpdateColor(value, true); }
		}
	}

	UIWidget targetWidget
	{
		get { return (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UIWidget>(); }
	}

	public Color defaultColor
	{
		get
		{
			if (!mColorSet)
			{
				UIWidget w = targetWidget;
				if (w != null) mDefaultColor = w.color;
				mColorSet = true;
			}
			return mDefaultColor;
		}
		set { mDefaultColor = value; mColorSet = true; UpdateColor(isEnabled, true); }
	}

	public void UpdateColor(bool shouldBeEnabled, bool immediate)
	{
		UIWidget w = targetWidget;
		// The immediate argument is ignored and the color is set at once, whereas NGUI's button
		// color tweens to it over its duration unless immediate is true.
		if (w != null) w.color = shouldBeEnabled ? defaultColor : disabledColor;
	}

	protected virtual void OnClick()
	{
		if (!isEnabled) return;
		UIButton prev = current;
		current = this;
		EventDelegate.Execute(onClick);
		current = prev;
	}
}

public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick }

	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;

	/// <summary>
	/// There is no OnHover handler here, so the OnMouseOver and OnMouseOut triggers never send,
	/// unlike NGUI's UIButtonMessage, which fires them from OnHover.
	/// </summary>
	protected void OnClick() { if (enabled && trigger == Trigger.OnClick) Send(); }
	protected void OnDoubleClick() { if (enabled && trigger == Trigger.OnDoubleClick) Send(); }
	protected void OnPress(bool isPressed)
	{
		if (enabled && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))) Send();
	}

	// Sends functionName to the target (itself when none), with this button as the argument.
	public void Send()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		GameObject go = target != null ? target : gameObject;
		go.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

public class UIToggle : UIWidgetContainer
{
	static List<UIToggle> sList = new List<UIToggle>();
	public static UIToggle current;

	public int group;
	public UIWidget activeSprite;
	public bool optionCanBeNone;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] bool mIsActive;

	public bool value { get { return mIsActive; } set { Set(value); } }
	public bool isChecked { get { return mIsActive; } set { Set(value); } }

	protected void OnEnable() { sList.Add(this); }
	protected void OnDisable() { sList.Remove(this); }

	protected void OnClick()
	{
		if (!enabled) return;
		if (mIsActive && group != 0 && !optionCanBeNone) return;
		value = !mIsActive;
	}

	void Set(bool state)
	{
		if (mIsActive == state) return;
		if (state && group != 0)
			foreach (UIToggle t in sList.ToArray())
				if (t != this && t.group == group) t.Set(false);
		mIsActive = state;
		// The check mark's alpha snaps to 1 or 0, whereas NGUI's toggle fades it with a short
		// TweenAlpha unless an instant tween is asked for or the toggle is inactive.
		if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
		UIToggle prev = current;
		current = this;
		EventDelegate.Execute(onChange);
		current = prev;
	}
}

public class UISlider : UIWidgetContainer
{
	public static UISlider current;

	public UIWidget foregroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] protected float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			value = Mathf.Clamp01(value);
			if (mValue == value) return;
			mValue = value;
			ForceUpdate();
			UISlider prev = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = prev;
		}
	}

	// Shows the value on the foreground: a sprite is filled that far.
	public void ForceUpdate()
	{
		// Only a UISprite foreground shows the value, through fillAmount, whatever its sprite
		// type; NGUI's progress bar also shows it on other foreground widgets.
		UISprite s = foregroundWidget as UISprite;
		if (s != null) s.fillAmount = mValue;
	}
}

public class UIScrollBar : UISlider
{
}

public class UIInput : MonoBehaviour
{
	public static UIInput current;

	public UILabel label;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] string mValue = "";

	public string value
	{
		get { return mValue; }
		set
		{
			// Null becomes empty, but no validation or character limit is applied before the text
			// reaches the label, unlike NGUI's input.
			value = value ?? "";
			if (mValue == value) return;
			mValue = value;
			if (label != null) label.text = value;
			UIInput prev = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = prev;
		}
	}

	public string text { get { return value; } set { this.value = value; } }
}

public class UIPopupList : UIWidgetContainer
{
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public List<EventDelegate> onClose = new List<EventDelegate>();
	[SerializeField] string mSelected;
	bool mOpen;

	public bool isOpen { get { return mOpen; } }

	public string value
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			mSelected = value;
			UIPopupList prev = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = prev;
		}
	}

	public void Close()
	{
		if (!mOpen) return;
		mOpen = false;
		EventDelegate.Execute(onClose);
	}

	protected void OnClick()
	{
		// Opening only sets the flag when there are items: no list of items is shown and no click
		// ever picks one, so value changes only when it is set in code.
		if (mOpen) Close();
		else mOpen = items.Count > 0;
	}
}

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted }
	public delegate void OnDragFinished();
	public delegate void OnDragging();

	public Movement movement = Movement.Horizontal;
	public Vector2 relativePositionOnReset = Vector2.zero;
	public UIScrollBar horizontalScrollBar;
	public UIScrollBar verticalScrollBar;
	public OnDragFinished onDragFinished;
	public OnDragging onDragging;

	bool mPressed;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }
	public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

	public void ResetPosition()
	{
		SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, true);
	}

	// Scrolls so that 0 shows the content's left (top) edge and 1 its right (bottom) edge.
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		UIPanel p = panel;
		if (p == null) return;
		Bounds b = bounds;
		Vector4 clip = p.clipRange;
		Vector2 offset = p.clipOffset;
		if (movement != Movement.Vertical && clip.z > 0f)
		{
			float left = Mathf.Lerp(b.min.x, Mathf.Max(b.min.x, b.max.x - clip.z), x);
			offset.x += left - (clip.x - clip.z * 0.5f);
		}
		if (movement != Movement.Horizontal && clip.w > 0f)
		{
			float top = Mathf.Lerp(b.max.y, Mathf.Min(b.max.y, b.min.y + clip.w), y);
			offset.y += top - (clip.y + clip.w * 0.5f);
		}
		MoveRelative(new Vector3(p.clipOffset.x - offset.x, p.clipOffset.y - offset.y, 0f));
		if (updateScrollbars) UpdateScrollbars(false);
	}

	// Moves the content by relative while the clip window stays where it is on screen.
	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel p = panel;
		if (p != null) p.clipOffset = new Vector2(p.clipOffset.x - relative.x, p.clipOffset.y - relative.y);
	}

	/// <summary>
	/// recalculateBounds is ignored because bounds are measured afresh on every read here, whereas
	/// NGUI's scroll view caches them and recalculates only when asked.
	/// </summary>
	public void UpdateScrollbars(bool recalculateBounds)
	{
		UIPanel p = panel;
		if (p == null) return;
		Bounds b = bounds;
		Vector4 clip = p.clipRange;
		if (horizontalScrollBar != null)
		{
			float range = b.size.x - clip.z;
			horizontalScrollBar.value = range > 0f ? (clip.x - clip.z * 0.5f - b.min.x) / range : 0f;
		}
		if (verticalScrollBar != null)
		{
			float range = b.size.y - clip.w;
			verticalScrollBar.value = range > 0f ? (b.max.y - clip.y - clip.w * 0.5f) / range : 0f;
		}
	}

	public void Press(bool pressed)
	{
		if (mPressed == pressed) return;
		mPressed = pressed;
		if (pressed)
		{
			SpringPanel sp = GetComponent<SpringPanel>();
			if (sp != null) sp.enabled = false;
			return;
		}
		RestrictWithinBounds();
		if (onDragFinished != null) onDragFinished();
	}

	// A finger's screen delta moves the content along the allowed axes.
	public void Drag(Vector2 delta)
	{
		float scale = UIRoot.GetPixelSizeAdjustment(gameObject);
		Vector3 move = new Vector3(movement == Movement.Vertical ? 0f : delta.x * scale, movement == Movement.Horizontal ? 0f : delta.y * scale, 0f);
		MoveRelative(move);
		UpdateScrollbars(false);
		if (onDragging != null) onDragging();
	}

	// Brings the content back inside the window when it was dragged past its ends.
	public void RestrictWithinBounds()
	{
		UIPanel p = panel;
		if (p == null) return;
		Bounds b = bounds;
		Vector4 clip = p.clipRange;
		Vector3 fix = Vector3.zero;
		if (movement != Movement.Vertical && clip.z > 0f)
		{
			float l = clip.x - clip.z * 0.5f, r = clip.x + clip.z * 0.5f;
			if (b.size.x <= clip.z || b.min.x > l) fix.x = l - b.min.x;
			else if (b.max.x < r) fix.x = r - b.max.x;
		}
		if (movement != Movement.Horizontal && clip.w > 0f)
		{
			float bot = clip.y - clip.w * 0.5f, top = clip.y + clip.w * 0.5f;
			if (b.size.y <= clip.w || b.max.y < top) fix.y = top - b.max.y;
			else if (b.min.y > bot) fix.y = bot - b.min.y;
		}
		// The content jumps straight back, whereas NGUI's scroll view normally springs it back
		// with a SpringPanel.
		if (fix != Vector3.zero) MoveRelative(fix);
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	UIScrollView view { get { return scrollView != null ? scrollView : NGUITools.FindInParents<UIScrollView>(gameObject); } }

	protected void OnPress(bool pressed) { UIScrollView sv = view; if (sv != null && enabled) sv.Press(pressed); }
	protected void OnDrag(Vector2 delta) { UIScrollView sv = view; if (sv != null && enabled) sv.Drag(delta); }
}

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	// Eases the panel towards target, moving its clip window back by as much.
	protected void Update()
	{
		Vector3 before = transform.localPosition;
		Vector3 after = Vector3.Lerp(before, target, 1f - (float)System.Math.Exp(-strength * RealTime.deltaTime));
		bool done = (after - target).sqrMagnitude < 0.01f;
		if (done) after = target;
		UIScrollView sv = GetComponent<UIScrollView>();
		if (sv != null) sv.MoveRelative(after - before);
		else transform.localPosition = after;
		if (sv != null) sv.UpdateScrollbars(false);
		if (!done) return;
		enabled = false;
		if (onFinished != null) onFinished();
	}

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}

public class UICenterOnChild : MonoBehaviour
{
	public float springStrength = 8f;
	public SpringPanel.OnFinished onFinished;

	// Springs the scroll view so that target sits in the middle of its window.
	public void CenterOn(Transform target)
	{
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
		UIPanel p = sv != null ? sv.panel : null;
		if (p == null || target == null) return;
		Transform pt = p.transform;
		Vector4 clip = p.clipRange;
		Vector3 offset = pt.InverseTransformPoint(target.position) - new Vector3(clip.x, clip.y, 0f);
		if (sv.movement == UIScrollView.Movement.Horizontal) offset.y = 0f;
		if (sv.movement == UIScrollView.Movement.Vertical) offset.x = 0f;
		offset.z = 0f;
		SpringPanel.Begin(p.cachedGameObject, pt.localPosition - offset, springStrength).onFinished = onFinished;
	}
}

public class UIGrid : UIWidgetContainer
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool sorted;
	public bool hideInactive = true;

	protected void Start() { Reposition(); }

	// Lays the children out in cells, line by line.
	public void Reposition()
	{
		List<Transform> list = LayoutChildren(sorted, hideInactive);
		int x = 0, y = 0;
		foreach (Transform t in list)
		{
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, z) : new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
		}
		UpdateScrollView();
	}
}

public class UITable : UIWidgetContainer
{
	public int columns;
	public Vector2 padding = Vector2.zero;
	public bool sorted;
	public bool hideInactive = true;

	protected void Start() { Reposition(); }

	// Lays the children out by the size of their widgets: columns wide as their widest, rows tall as their tallest.
	public void Reposition()
	{
		List<Transform> list = LayoutChildren(sorted, hideInactive);
		int cols = columns > 0 ? columns : Mathf.Max(1, list.Count);
		int rows = (list.Count + cols - 1) / cols;
		Bounds[] bounds = new Bounds[list.Count];
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[Mathf.Max(1, rows)];
		for (int i = 0; i < list.Count; ++i)
		{
			bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(list[i], !hideInactive);
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], bounds[i].size.x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], bounds[i].size.y);
		}
		float y = 0f;
		for (int r = 0; r < rows; ++r)
		{
			float x = 0f;
			for (int c = 0; c < cols && r * cols + c < list.Count; ++c)
			{
				int i = r * cols + c;
				Vector3 p = list[i].localPosition;
				Vector3 s = list[i].localScale;
				list[i].localPosition = new Vector3(x + padding.x - bounds[i].min.x * s.x, y - padding.y - bounds[i].max.y * s.y, p.z);
				x += colWidth[c] + padding.x * 2f;
			}
			y -= rowHeight[r] + padding.y * 2f;
		}
		UpdateScrollView();
	}
}
