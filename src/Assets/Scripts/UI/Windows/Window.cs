using UnityEngine;

/**
 * Base class for windows. Has some basic functionality.
 * */

[AddComponentMenu("Idol/UI/Window")]
public class CWindow : MonoBehaviour {

	/// <summary>
	/// The setter discards its value.
	/// </summary>
	public virtual eWindowType WindowType { 
		get { return eWindowType.kBase; }
		set { }
	}

	public virtual bool DarkenBackground { get { return false; } }

	/** The panel governing this window. */
	public UIPanel m_panel;

	/** When we set the window manager to open this window, don't open it
	 * immediately. Wait until we've done some processing.
	 * */
	[HideInInspector]
	public bool m_startVisible = false;

	/** Message to send to window when clicked, if window is dependent on one widget. */
	public virtual string MessageOnClick { get { return string.Empty; } }
	
	// Use this for initialization
	public virtual void Awake () {
		// Trim Clone from the game object name, so that we can use the name as a key in the window dictionary.
		name = name.Replace("(Clone)", string.Empty);

		// Registered under the trimmed name. Only the first window with a given name is added.
		if(CWindowManager.Singleton.GetWindow(name) == null) {
			CWindowManager.Singleton.AddWindow(this);
		}

		if(m_panel == null) {
			m_panel = GetComponent<UIPanel>();
		}

		// Guarantees m_panel is non-null after Awake.
		if(m_panel == null) {
			m_panel = gameObject.AddComponent<UIPanel>();
		}
	}
	
	public virtual void Start () {
	
	}

	/// <summary>
	/// Every enable routes through Open, so overrides run on each activation.
	/// </summary>
	void OnEnable() {
		Open();
	}

	public virtual void OnOpen() {
		CWindowManager.s_windowManager.UpdateBackTimer();
	}

	/** Opens a window. */
	public virtual void Open() {
		gameObject.SetActive(true);
	}

	/** Close this window and all child windows. */
	public virtual void Close() {
		gameObject.SetActive(false);
	}

	/** Reset this window, so that it opens up in a clean state. */
	public virtual void Reset() {}

	/** Close this window. */
	public virtual void CloseWindow() {
		CWindowManager.Singleton.CloseWindow(this);
	}

	/** Plain old regular "back". */
	public virtual void Back() {
		
	}
	
	/** Do we update the depth of this menu when scrolling? Depth isn't currently being used, so really, this is just what we DIDN'T use depth for. */
	public virtual bool AllowDepthChange() {
		return true;
	}
}
