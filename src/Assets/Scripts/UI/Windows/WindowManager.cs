using UnityEngine;
using System.Collections.Generic;

public enum eWindowType {
	kBase,
	kOverlay,
	kModal,
	KTimed,
}

/**
 * Keeps every window by name, loads the ones not yet in the scene from the window list (UI/Windows/<name>)
 * and keeps the order of the open ones (the last is the current window).
 * */
[AddComponentMenu("Idol/UI/Window Manager")]
public class CWindowManager : MonoBehaviour {

	public delegate bool ColliderCallback();

	public static CWindowManager s_windowManager = null;
	public static CWindowManager Singleton { get { return s_windowManager; } }

	const string c_windowPath = "UI/Windows/";
	const float c_backDelay = 0.5f;

	public UIAtlas[] m_atlases;
	public UISprite m_darkenedBackground;
	public BoxCollider m_fallthroughCollider;
	public UIPanel m_screenwideDragPanel;

	[HideInInspector]
	public CLoadedAsset m_loadedAsset = null;
	[HideInInspector]
	public ColliderCallback m_colliderCallback = null;

	private Dictionary<string, CWindow> m_windows = new Dictionary<string, CWindow>();
	private List<CWindow> m_openWindows = new List<CWindow>();
	private Dictionary<CWindow, CWindow> m_coveredWindows = new Dictionary<CWindow, CWindow>();	// open full windows under a full window, with the one that covers each
	private CWindow m_closingWindow = null;
	private float m_backTime = 0.0f;

	void Awake() {
		s_windowManager = this;
		UpdateBackground();
	}

	void OnDestroy() {
		if(s_windowManager == this) {
			s_windowManager = null;
		}
	}

	void Update() {
		if(Input.GetKeyDown(KeyCode.Escape) && Time.realtimeSinceStartup - m_backTime > c_backDelay) {
			CWindow current = CurrentWindow;
			if(current != null) {
				UpdateBackTimer();
				BackListener backListener = current.GetComponentInChildren<BackListener>();
				if(backListener != null) {
					EventDelegate.Execute(backListener.onClick);
				} else {
					current.Back();
				}
			}
		}
	}

	/** The last opened window that is still open and shown. */
	public CWindow CurrentWindow {
		get {
			for(int i = m_openWindows.Count - 1; i >= 0; --i) {
				if(m_openWindows[i] != null && m_openWindows[i].gameObject.activeSelf) {
					return m_openWindows[i];
				}
				if(!m_coveredWindows.ContainsKey(m_openWindows[i])) {
					m_openWindows.RemoveAt(i);
				}
			}
			return null;
		}
	}

	public void AddWindow(CWindow window) {
		m_windows[window.name] = window;
	}

	/** Forget that the window is open, without closing it. */
	public void RemoveWindow(CWindow window) {
		m_openWindows.Remove(window);
		UpdateBackground();
	}

	public CWindow GetWindow(string windowName) {
		CWindow window;
		if(m_windows.TryGetValue(windowName, out window)) {
			if(window != null) {
				return window;
			}
			m_windows.Remove(windowName);
		}
		return null;
	}

	/** Loads the window, closed (unless it was opened while it loaded), so that it opens at once when asked. */
	public CWindow CacheWindow(string windowName) {
		CWindow window = GetWindow(windowName);
		if(window == null) {
			window = LoadWindow(windowName);
			if(window != null && !m_openWindows.Contains(window)) {
				window.gameObject.SetActive(false);
			}
		}
		return window;
	}

	public void UnloadWindow(string windowName) {
		CWindow window = GetWindow(windowName);
		if(window != null) {
			CloseWindow(window);
			m_windows.Remove(windowName);
			Destroy(window.gameObject);
		}
	}

	private CWindow LoadWindow(string windowName) {
		GameObject prefab = Resources.Load(c_windowPath + windowName) as GameObject;
		if(prefab == null) {
			DebugConsole.LogError("Window " + windowName + " is not in the window list");
			return null;
		}

		GameObject go = Instantiate(prefab) as GameObject;
		go.transform.parent = transform;
		go.name = windowName;

		CWindow window = go.GetComponent<CWindow>();
		if(window == null) {
			DebugConsole.LogError("Window " + windowName + " has no window component");
			Destroy(go);
			return null;
		}
		if(GetWindow(windowName) == null) {
			AddWindow(window);
		}
		return window;
	}

	public CWindow OpenWindow(string windowName) {
		CWindow window = GetWindow(windowName);
		if(window == null) {
			window = LoadWindow(windowName);
		}
		if(window != null) {
			OpenWindow(window);
		}
		return window;
	}

	public void OpenWindow(CWindow window) {
		// A full window hides the full windows it covers until it closes; the board's own work (its ticks and
		// coroutines) goes on under the windows over it.
		if(window.WindowType == eWindowType.kBase) {
			foreach(CWindow covered in m_openWindows.FindAll(w => w != null && w != window && w.gameObject.activeSelf && !m_coveredWindows.ContainsKey(w) && w.WindowType == eWindowType.kBase)) {
				if(covered != BridafenGameBoard.s_gameBoard) {
					covered.gameObject.SetActive(false);
				}
				m_coveredWindows[covered] = window;
			}
		}
		m_coveredWindows.Remove(window);
		if(!window.gameObject.activeSelf) {
			window.gameObject.SetActive(true);
		}
		BringToFront(window);
		window.OnOpen();
		UpdateBackground();
	}

	/** Opens one window in place of another. */
	public void ReplaceWindow(string openName, string closeName) {
		OpenWindow(openName);
		CloseWindow(closeName);
	}

	public void CloseWindow(string windowName) {
		CWindow window = GetWindow(windowName);
		if(window != null) {
			CloseWindow(window);
		}
	}

	public void CloseWindow(CWindow window) {
		if(window == null || window == m_closingWindow) {
			return;
		}
		CWindow coveredBy;
		bool wasShown = !m_coveredWindows.TryGetValue(window, out coveredBy);
		m_coveredWindows.Remove(window);
		bool wasOpen = m_openWindows.Remove(window);
		if(wasOpen || window.gameObject.activeSelf) {
			CWindow closing = m_closingWindow;
			m_closingWindow = window;
			window.Close();
			m_closingWindow = closing;
		}
		// A full window gone, the full windows it covered show again and open on what changed meanwhile
		// (closed while covered itself, they stay under the window that covers it).
		foreach(CWindow covered in m_openWindows.FindAll(w => w != null && m_coveredWindows.ContainsKey(w) && m_coveredWindows[w] == window)) {
			if(!wasShown) {
				m_coveredWindows[covered] = coveredBy;
				continue;
			}
			m_coveredWindows.Remove(covered);
			covered.gameObject.SetActive(true);
			covered.OnOpen();
		}
		UpdateBackground();
	}

	public void CloseLastWindow() {
		CWindow window = CurrentWindow;
		if(window != null) {
			CloseWindow(window);
		}
	}

	public void CloseAllWindows() {
		m_coveredWindows.Clear();
		List<CWindow> open = new List<CWindow>(m_openWindows);
		for(int i = open.Count - 1; i >= 0; --i) {
			CloseWindow(open[i]);
		}
	}

	public bool IsWindowOpen(string windowName) {
		CWindow window = GetWindow(windowName);
		return window != null && window.gameObject.activeSelf;
	}

	/** Sends a message to every open window. */
	public void MessageOpenWindows(string message) {
		MessageOpenWindows(message, null);
	}

	public void MessageOpenWindows(string message, object param) {
		foreach(CWindow window in new List<CWindow>(m_windows.Values)) {
			if(window != null && window.gameObject.activeInHierarchy) {
				window.SendMessage(message, param, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/** Puts the window on top of the other open windows. */
	public void BringToFront(CWindow window) {
		int depth = 0;
		for(int i = 0; i < m_openWindows.Count; ++i) {
			CWindow open = m_openWindows[i];
			if(open != null && open != window && open.m_panel != null) {
				depth = Mathf.Max(depth, open.m_panel.depth + 1);
			}
		}
		m_openWindows.Remove(window);
		m_openWindows.Add(window);
		if(window.m_panel != null && window.AllowDepthChange() && window.m_panel.depth < depth) {
			window.m_panel.depth = depth;
		}
	}

	/** Ignores taps for a while. */
	public void BlockInput(float seconds) {
		if(CUIManager.s_uiCamera != null) {
			StopCoroutine("CR_BlockInput");
			StartCoroutine("CR_BlockInput", seconds);
		}
	}

	System.Collections.IEnumerator CR_BlockInput(float seconds) {
		CUIManager.s_uiCamera.enabled = false;
		yield return new WaitForSeconds(seconds);
		CUIManager.s_uiCamera.enabled = true;
	}

	public void UpdateBackTimer() {
		m_backTime = Time.realtimeSinceStartup;
	}

	/** The screen-wide collider behind the windows is tapped. */
	public void ColliderClicked() {
		if(m_colliderCallback != null) {
			m_colliderCallback();
			return;
		}
		// The last open modal window: an overlay (the character select over the board) may be above it.
		CModalWindow modal = m_openWindows.FindLast(w => w != null && w.gameObject.activeSelf && w.WindowType != eWindowType.kOverlay) as CModalWindow;
		if(modal != null && modal.m_closeOnBGClicked) {
			if(modal.MessageOnClick.Length > 0) {
				modal.SendMessage(modal.MessageOnClick, SendMessageOptions.DontRequireReceiver);
			} else {
				modal.CloseWindow();
			}
		}
	}

	/** Turns on the screen-wide collider with a callback for its taps. */
	public void EnableCollider(ColliderCallback callback) {
		m_colliderCallback = callback;
		UpdateBackground();
	}

	public void RenableCollider(float z) {
		if(m_fallthroughCollider != null) {
			Vector3 pos = m_fallthroughCollider.transform.localPosition;
			pos.z = z;
			m_fallthroughCollider.transform.localPosition = pos;
			m_fallthroughCollider.gameObject.SetActive(true);
		}
	}

	/** Lets drags on the screen-wide collider move the panel (null: none). */
	public void EnableDragPanel(SimpleDragPanel panel) {
		if(m_fallthroughCollider == null) {
			return;
		}
		SimpleDragPanelContents contents = m_fallthroughCollider.GetComponent<SimpleDragPanelContents>();
		if(contents == null) {
			contents = m_fallthroughCollider.gameObject.AddComponent<SimpleDragPanelContents>();
		}
		contents.draggablePanel = panel;
		contents.enabled = panel != null;
	}

	private void UpdateBackground() {
		bool darken = false;
		bool modal = m_colliderCallback != null;
		for(int i = 0; i < m_openWindows.Count; ++i) {
			CWindow window = m_openWindows[i];
			if(window != null && window.gameObject.activeSelf) {
				darken |= window.DarkenBackground;
				modal |= window.WindowType == eWindowType.kModal || window.WindowType == eWindowType.KTimed;
			}
		}
		if(m_darkenedBackground != null) {
			m_darkenedBackground.gameObject.SetActive(darken);
		}
		if(m_fallthroughCollider != null) {
			m_fallthroughCollider.gameObject.SetActive(modal);
		}
	}
}
