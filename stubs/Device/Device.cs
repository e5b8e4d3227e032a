// Stands in for the phone's screen and touch: the screen printed as text, taps, drags and keys as commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;

public static class Device
{
	const int kSettleFrames = 5;
	const int kDragSteps = 5;

	// `tap PATH [Message]`, `drag PATH dx dy`, `type PATH "TEXT"`, `key escape`, `wait SECONDS`, `screen [PATH]`, `quit`.
	public static string Execute(string commandLine)
	{
		string line = (commandLine ?? "").Trim();
		int sp = line.IndexOf(' ');
		string cmd = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant();
		string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
		switch (cmd)
		{
			case "tap":
				if (rest.Length == 0) return "usage: tap PATH [Message]";
				if (Find(rest) != null) return Tap(rest);
				int last = rest.LastIndexOf(' ');
				return last < 0 ? Tap(rest) : Tap(rest.Substring(0, last).Trim(), rest.Substring(last + 1));
			case "drag":
			{
				string[] a = rest.Split(' ');
				float dx, dy;
				if (a.Length < 3 || !float.TryParse(a[a.Length - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out dx)
					|| !float.TryParse(a[a.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out dy))
					return "usage: drag PATH dx dy";
				return Drag(string.Join(" ", a, 0, a.Length - 2).Trim(), dx, dy);
			}
			case "type":
			{
				int at = rest.LastIndexOf(" \"");
				if (at < 0 || !rest.EndsWith("\"")) return "usage: type PATH \"TEXT\"";
				return Type(rest.Substring(0, at).Trim(), rest.Substring(at + 2, rest.Length - at - 3));
			}
			case "key":
				if (rest.ToLowerInvariant() != "escape") return "unknown key: " + rest;
				Input.SetKeyDown(KeyCode.Escape);
				Settle();
				return "ok";
			case "wait":
			{
				float s;
				if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out s)) return "usage: wait SECONDS";
				Host.Run(s);
				return "ok";
			}
			case "pause":
			case "resume":
				// The app sent to the background and brought back, as the home button does.
				Host.SendToAll("OnApplicationPause", cmd == "pause", true);
				Settle();
				return "ok";
			case "screen":
				return Screen(rest.Length > 0 ? rest : null);
			case "quit":
				Application.Quit();
				return "ok";
			default:
				return "unknown command: " + line;
		}
	}

	// One line per active object: its path, then what shows on it.
	public static string Screen(string path = null)
	{
		StringBuilder sb = new StringBuilder();
		if (path != null)
		{
			GameObject go = Find(path);
			if (go == null) return "no active object at " + path;
			Print(go.transform, PathOf(go.transform), sb);
		}
		else foreach (Transform root in Roots()) Print(root, root.name, sb);
		return sb.ToString();
	}

	// A finger on the object: OnPress(true), OnPress(false), OnClick through UICamera. With a message: a tap on
	// the button wired to send it to the object (which a disabled button refuses), or the message itself when no
	// such button is on screen.
	public static string Tap(string path, string message = null)
	{
		GameObject go = Find(path);
		if (go == null) return "no active object at " + path;
		GameObject front = Front(go);
		if (front != null) return path + " is behind " + PathOf(front.transform);
		if (message == null) return TapObject(go, path);

		UIButtonMessage wired = null;
		foreach (UIButtonMessage bm in UnityEngine.Object.FindObjectsOfType<UIButtonMessage>())
		{
			GameObject target = bm.target != null ? bm.target : bm.gameObject;
			if (target == go && bm.functionName == message && (wired == null || !wired.enabled))
				wired = bm;
		}
		if (wired != null) return TapObject(wired.gameObject, path + " " + message);
		if (!Receives(go, message)) return path + " has no " + message;
		UICamera.Press(go, true);
		Host.Step();
		UICamera.Press(go, false);
		go.SendMessage(message, go, SendMessageOptions.DontRequireReceiver);
		Settle();
		return "ok";
	}

	// The keyboard: the text into the input field at path, as typed.
	public static string Type(string path, string text)
	{
		GameObject go = Find(path);
		UIInput input = go != null ? go.GetComponent<UIInput>() : null;
		if (input == null) return "no input field at " + path;
		input.value = text;
		Settle();
		return "ok";
	}

	public static string Drag(string path, float dx, float dy)
	{
		GameObject go = Find(path);
		if (go == null) return "no active object at " + path;
		Vector2 pos = ScreenPoint(go.transform.position);
		Input.mousePosition = pos;
		Input.SetMouseButton(0, true);
		UICamera.Press(go, true);
		Host.Step();
		Vector2 step = new Vector2(dx / kDragSteps, dy / kDragSteps);
		for (int i = 0; i < kDragSteps; ++i)
		{
			pos += step;
			Input.mousePosition = pos;
			UICamera.Drag(go, step);
			Host.Step();
		}
		Input.SetMouseButton(0, false);
		UICamera.Press(go, false);
		Settle();
		return "ok";
	}

	static string TapObject(GameObject go, string what)
	{
		UIButton button = go.GetComponent<UIButton>();
		if (button != null && !button.isEnabled) return what + " is disabled";
		Vector2 pos = ScreenPoint(go.transform.position);
		if (!Receives(go, "OnPress") && !Receives(go, "OnClick")) go = Under(pos) ?? go;
		Input.mousePosition = pos;
		Input.SetMouseButton(0, true);
		UICamera.Press(go, true);
		Host.Step();
		Input.SetMouseButton(0, false);
		UICamera.Press(go, false);
		UICamera.Click(go);
		Settle();
		return "ok";
	}

	static void Settle()
	{
		for (int i = 0; i < kSettleFrames && !Host.QuitRequested; ++i) Host.Step();
	}

	static bool Receives(GameObject go, string message)
	{
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
			for (Type t = mb.GetType(); t != null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(flags | BindingFlags.DeclaredOnly))
					if (m.Name == message && m.GetParameters().Length <= 1) return true;
		return false;
	}

	// NGUI's raycast: the front-most collider under the finger takes the touch. A widget with a collider that covers the
	// screen (an input blocker) lies under every finger: it takes the touches meant for objects outside its panel whose
	// panel is not above its own.
	static GameObject Front(GameObject go)
	{
		UIPanel own = NGUITools.FindInParents<UIPanel>(go);
		foreach (Collider c in UnityEngine.Object.FindObjectsOfType<Collider>())
		{
			UIWidget w = c.GetComponent<UIWidget>();
			if (!c.enabled || w == null || w.width < UnityEngine.Screen.width || w.height < UnityEngine.Screen.height) continue;
			UIPanel panel = NGUITools.FindInParents<UIPanel>(c.gameObject);
			bool inside = false;
			for (Transform t = go.transform; t != null && panel != null && !inside; t = t.parent) inside = t == panel.transform;
			if (!inside && (panel != null ? panel.depth : 0) >= (own != null ? own.depth : 0)) return c.gameObject;
		}
		return null;
	}

	// A finger on an object that hears no touch goes through to the collider under it at that point (the board's
	// minion touch under its minions).
	static GameObject Under(Vector2 pos)
	{
		foreach (BoxCollider c in UnityEngine.Object.FindObjectsOfType<BoxCollider>())
		{
			Vector2 a = ScreenPoint(c.transform.TransformPoint(c.center - c.size * 0.5f)), b = ScreenPoint(c.transform.TransformPoint(c.center + c.size * 0.5f));
			if (c.enabled && (pos.x - a.x) * (pos.x - b.x) <= 0 && (pos.y - a.y) * (pos.y - b.y) <= 0) return c.gameObject;
		}
		return null;
	}

	static Vector2 ScreenPoint(Vector3 world)
	{
		Camera cam = UICamera.currentCamera;
		Vector3 p = cam != null ? cam.WorldToScreenPoint(world) : world;
		return new Vector2(p.x, p.y);
	}

	// The active object whose path ends with path; the latest of several, or with "PATH#N" the Nth (from 0, in
	// `screen` order).
	static GameObject Find(string path)
	{
		path = path.Trim().Trim('/');
		int n = -1;
		int hash = path.LastIndexOf('#');
		if (hash > 0 && int.TryParse(path.Substring(hash + 1), NumberStyles.None, CultureInfo.InvariantCulture, out n)) path = path.Substring(0, hash);
		List<GameObject> found = new List<GameObject>();
		foreach (Transform root in Roots()) Search(root, root.name, path, found);
		if (n < 0) n = found.Count - 1;
		return n >= 0 && n < found.Count ? found[n] : null;
	}

	static void Search(Transform t, string full, string path, List<GameObject> found)
	{
		if (full == path || full.EndsWith("/" + path, StringComparison.Ordinal)) found.Add(t.gameObject);
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform c = t.GetChild(i);
			if (c.gameObject.activeSelf) Search(c, full + "/" + c.name, path, found);
		}
	}

	static List<Transform> Roots()
	{
		List<Transform> roots = new List<Transform>();
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
			if (t.parent == null && t.gameObject.activeInHierarchy) roots.Add(t);
		return roots;
	}

	static string PathOf(Transform t)
	{
		string p = t.name;
		for (Transform q = t.parent; q != null; q = q.parent) p = q.name + "/" + p;
		return p;
	}

	static void Print(Transform t, string path, StringBuilder sb)
	{
		sb.Append(path);
		foreach (UIWidget w in t.GetComponents<UIWidget>())
		{
			if (!w.isVisible) continue;
			UILabel l = w as UILabel;
			UISprite s = w as UISprite;
			if (l != null && l.text.Length > 0) sb.Append("  \"").Append(l.text.Replace("\n", "\\n")).Append('"');
			if (s != null && !string.IsNullOrEmpty(s.spriteName)) sb.Append("  [").Append(s.spriteName).Append(']');
		}
		UIButton b = t.GetComponent<UIButton>();
		if (b != null) sb.Append(b.isEnabled ? "  (button)" : "  (button, disabled)");
		else if (t.GetComponent<UIButtonMessage>() != null) sb.Append("  (button)");
		UIToggle tg = t.GetComponent<UIToggle>();
		if (tg != null) sb.Append(tg.value ? "  (on)" : "  (off)");
		sb.Append('\n');
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform c = t.GetChild(i);
			if (c.gameObject.activeSelf) Print(c, path + "/" + c.name, sb);
		}
	}
}
