// Stands in for NGUI's helpers: EventDelegate, BetterList, NGUIMath, NGUIText, NGUITools, RealTime.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	public MonoBehaviour target;
	public string methodName;
	Callback mCallback;

	public EventDelegate() { }
	public EventDelegate(Callback call)
	{
		mCallback = call;
		if (call != null) { target = call.Target as MonoBehaviour; methodName = call.Method.Name; }
	}
	public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

	public bool Execute()
	{
		if (mCallback != null) { mCallback(); return true; }
		if (target == null || string.IsNullOrEmpty(methodName)) return false;
		MethodInfo m = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
		if (m == null) return false;
		object r = m.Invoke(m.IsStatic ? null : target, null);
		if (r is IEnumerator) target.StartCoroutine((IEnumerator)r);
		return true;
	}

	bool Matches(Callback call)
	{
		if (mCallback != null) return mCallback == call;
		return call != null && call.Target == (object)target && call.Method.Name == methodName;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate d in list.ToArray())
			if (d != null) d.Execute();
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback call)
	{
		if (list == null || call == null) return null;
		foreach (EventDelegate d in list) if (d.Matches(call)) return d;
		EventDelegate ed = new EventDelegate(call);
		list.Add(ed);
		return ed;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		if (list != null && ev != null && !list.Contains(ev)) list.Add(ev);
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback call)
	{
		if (list == null) return null;
		list.Clear();
		return Add(list, call);
	}

	public static void Set(List<EventDelegate> list, EventDelegate ev)
	{
		if (list == null) return;
		list.Clear();
		Add(list, ev);
	}

	public static bool Remove(List<EventDelegate> list, Callback call)
	{
		if (list == null) return false;
		return list.RemoveAll(d => d.Matches(call)) > 0;
	}
}

public class BetterList<T> : IEnumerable<T>
{
	public T[] buffer = new T[0];
	public int size;

	public int Count { get { return size; } }
	public T this[int i] { get { return buffer[i]; } set { buffer[i] = value; } }

	public void Add(T item)
	{
		if (size == buffer.Length) Array.Resize(ref buffer, Math.Max(8, size * 2));
		buffer[size++] = item;
	}

	public void Clear() { size = 0; }

	public IEnumerator<T> GetEnumerator() { for (int i = 0; i < size; ++i) yield return buffer[i]; }
	IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
}

public static class NGUIMath
{
	public static Rect ConvertToTexCoords(Rect rect, int width, int height)
	{
		if (width == 0 || height == 0) return rect;
		return new Rect(rect.x / width, 1f - (rect.y + rect.height) / height, rect.width / width, rect.height / height);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform trans) { return CalculateRelativeWidgetBounds(trans, trans, false); }
	public static Bounds CalculateRelativeWidgetBounds(Transform trans, bool considerInactive) { return CalculateRelativeWidgetBounds(trans, trans, considerInactive); }
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content) { return CalculateRelativeWidgetBounds(relativeTo, content, false); }

	// The box around the corners of every widget under content, in relativeTo's local space.
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
	{
		if (relativeTo == null || content == null) return new Bounds(Vector3.zero, Vector3.zero);
		bool any = false;
		Vector3 min = Vector3.zero, max = Vector3.zero;
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>(considerInactive))
		{
			if (!considerInactive && !w.enabled) continue;
			foreach (Vector3 c in w.worldCorners)
			{
				Vector3 p = relativeTo.InverseTransformPoint(c);
				if (!any) { min = max = p; any = true; continue; }
				min = Vector3.Min(min, p);
				max = Vector3.Max(max, p);
			}
		}
		Bounds b = new Bounds(min, Vector3.zero);
		b.Encapsulate(max);
		return b;
	}
}

// Text measuring with a fixed-advance font: each character is half the font size wide.
public static class NGUIText
{
	public static float pixelSize = 1f;
	public static int fontSize = 16;

	public static Vector2 CalculatePrintedSize(string text)
	{
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		string[] lines = text.Split('\n');
		int longest = 0;
		foreach (string l in lines) longest = Math.Max(longest, l.Length);
		float w = longest * fontSize * 0.5f * pixelSize;
		float h = lines.Length * fontSize * pixelSize;
		return new Vector2(w, h);
	}

	public static string TruncateWithEllipsis(string text, int width)
	{
		if (string.IsNullOrEmpty(text) || CalculatePrintedSize(text).x <= width) return text;
		for (int n = text.Length - 1; n > 0; --n)
		{
			string s = text.Substring(0, n) + "...";
			if (CalculatePrintedSize(s).x <= width) return s;
		}
		return "...";
	}
}

public static class NGUITools
{
	public static Color ApplyPMA(Color c)
	{
		if (c.a != 1f) { c.r *= c.a; c.g *= c.a; c.b *= c.a; }
		return c;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
		{
			T c = t.GetComponent<T>();
			if (c != null) return c;
		}
		return null;
	}

	public static int CalculateNextDepth(GameObject go)
	{
		int depth = -1;
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>()) depth = Mathf.Max(depth, w.depth);
		return depth + 1;
	}

	// The UI's layers are drawn by the camera carrying the UICamera.
	public static Camera FindCameraForLayer(int layer)
	{
		return UICamera.currentCamera;
	}

	// Fits the object's box collider to its widget.
	public static void UpdateWidgetCollider(GameObject go)
	{
		if (go == null) return;
		BoxCollider box = go.GetComponent<BoxCollider>();
		UIWidget w = go.GetComponent<UIWidget>();
		if (box == null || w == null) return;
		Vector4 d = w.drawingDimensions;
		box.center = new Vector3((d.x + d.z) * 0.5f, (d.y + d.w) * 0.5f, box.center.z);
		box.size = new Vector3(d.z - d.x, d.w - d.y, box.size.z);
	}
}

public class RealTime : MonoBehaviour
{
	public static float time { get { return Time.realtimeSinceStartup; } }
	/// <summary>
	/// Reads a fixed step from Host.FixedDeltaTime instead of measuring the real time since the
	/// last frame, as NGUI's RealTime does, so anything eased with it advances by the same amount
	/// each frame however long the frame took.
	/// </summary>
	public static float deltaTime { get { return Host.FixedDeltaTime; } }
}
