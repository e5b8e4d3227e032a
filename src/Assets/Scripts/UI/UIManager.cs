/*
 * Keeps one UI manager that builds the UIRoot prefab, finds its Camera child and works out a
 * full-screen scale from it. Dialogs, side notifications and the help button are driven through
 * references that UILoaded, SetPopup or InitPopup fill in. Create must run before Singleton
 * returns anything, and Shutdown clears the statics so a later Create builds a new instance. The
 * class is not a MonoBehaviour, so FixedUpdate runs only when outside code calls it, and it moves
 * a touch indicator that follows the pointer.
 */
using UnityEngine;

public class CUIManager : IManagedSingleton { 
	/// <summary>
	/// Null until Create runs, and reset to null by Shutdown.
	/// </summary>
	private static CUIManager s_uiManager = null;
	
	public static CUIManager Singleton { get { return s_uiManager; } }

	public static UICamera s_uiCamera = null;

	const float c_touchGrowSize = 1.0f;
	const float c_touchGrowSpeed = 6.0f;
	const float c_touchShrinkSpeed = 12.0f;
	const float c_touchMinScale = 0.1f;

	/// <summary>
	/// Written only in the native-resolution branch of the camera setup.
	/// </summary>
	public static Vector2 s_currentScreenRes;
	
	void IManagedSingleton.Shutdown() {
		s_uiManager = null;
		s_uiCamera = null;
	}

	public GameObject m_root = null;
	public ModalDialogScript m_popup;
	public UISprite m_touchIndicator;
	public CHelpButton m_helpButton;

	private CLoadedAsset m_loadedAsset = null;
	public bool Loaded { get { return m_loadedAsset != null; } }

	/// <summary>
	/// One slot per screen side, indexed 0 left, 1 up, 2 right and 3 down; UILoaded and
	/// ShowNotification both use this mapping.
	/// </summary>
	public CNotificationUI[] m_notifications = new CNotificationUI[4];

	private Vector3 m_fullScreenScale = Vector3.zero;
	public Vector3 FullScreenScale {
		get { return m_fullScreenScale; }
	}

	/// <summary>
	/// Starting at the minimum means the indicator is hidden until the first press.
	/// </summary>
	private float m_touchScale = c_touchMinScale;
	private float m_touchDesiredScale = c_touchMinScale;
	private Vector3 m_touchIndicatorLocalScale;
	private float m_touchZ;

	/// <summary>
	/// Init and AssetLoadedCallback treat Vector2.one as having no native resolution and fall back
	/// to the screen size.
	/// </summary>
	public Vector2 NativeResolution {
		get {
			Vector2 result = Vector2.one;
			return result;
		}
	}

	public static Camera CameraComponent {
        get
	    {
            if (s_uiCamera != null)
	            return s_uiCamera.GetComponent<Camera>();
	        return null;
	    } 
	}

	/// <summary>
	/// Calling this a second time does nothing, so the UIRoot prefab is instantiated once per
	/// manager.
	/// </summary>
	public static void Create() {
		if(s_uiManager != null) {
			return;
		}

		s_uiManager = new CUIManager();
		s_uiManager.Init();
		SingletonManager.RegisterSingleton(s_uiManager);
	}

	private void Init() {
		GameObject uiRootLoaded = (GameObject)Resources.Load("UI/UIRoot");
		m_root = Object.Instantiate(uiRootLoaded) as GameObject;

		// The indicator's base width and height go into x and y of the stored scale, and
		// UpdateTouchIndicator multiplies them.
		if(m_touchIndicator != null) {
			m_touchIndicator.gameObject.SetActive(false);
			m_touchIndicatorLocalScale = m_touchIndicator.transform.localScale;
			m_touchIndicatorLocalScale.x = m_touchIndicator.width;
			m_touchIndicatorLocalScale.y = m_touchIndicator.height;
			m_touchZ = m_touchIndicator.transform.position.z;
		}

		if(m_root != null) {
			Transform uiCamTransform = m_root.transform.FindChild("Camera");
			if(uiCamTransform) {
				s_uiCamera = uiCamTransform.GetComponent<UICamera>();
				Vector2 nativeResolution = Singleton.NativeResolution;
				if(nativeResolution != Vector2.one) {
					// For a native 1024x768 (ratio 1.333) and a camera aspect of 1.777, the ratio
					// is 1.333, so the width becomes about 1365 and the height stays 768.
					float aspectRatio = CameraComponent.aspect / (nativeResolution.x / nativeResolution.y);
					s_currentScreenRes.x = aspectRatio * nativeResolution.x;
					s_currentScreenRes.y = nativeResolution.y;
					m_fullScreenScale = new Vector3(s_currentScreenRes.x, s_currentScreenRes.y, 1.0f);
				} else {
					// This uses screen pixels times the root's pixel adjustment, so 1920x1080 with
					// an adjustment of 0.5 gives 960x540, with z at 0.
					m_fullScreenScale = new Vector3(Screen.width, Screen.height);
					if(m_root != null) {
						m_fullScreenScale *= UIRoot.GetPixelSizeAdjustment(m_root);
					}
				}
			}
		}
	}

	public void Unload() {
		if(m_loadedAsset != null) {
			CAssetLoader.Singleton.Unload(m_loadedAsset);
		}

		m_loadedAsset = null;
	}

	/// <summary>
	/// Repeats Init's camera and scale setup for a root supplied by the asset loader, and keeps the
	/// asset so Loaded becomes true until Unload.
	/// </summary>
	private void AssetLoadedCallback(CLoadedAsset loadedAsset, object cbParam) {
		m_loadedAsset = loadedAsset;

		m_root = loadedAsset.InstantiatedGO;

		if(m_root != null) {
			Transform uiCamTransform = m_root.transform.FindChild("Camera");
			if(uiCamTransform) {
				s_uiCamera = uiCamTransform.GetComponent<UICamera>();
				Vector2 nativeResolution = Singleton.NativeResolution;
				if(nativeResolution != Vector2.one) {
					float aspectRatio = CameraComponent.aspect / (nativeResolution.x / nativeResolution.y);
					s_currentScreenRes.x = aspectRatio * nativeResolution.x;
					s_currentScreenRes.y = nativeResolution.y;
					m_fullScreenScale = new Vector3(s_currentScreenRes.x, s_currentScreenRes.y, 1.0f);
				} else {
					m_fullScreenScale = new Vector3(Screen.width, Screen.height);
					if(m_root != null) {
						m_fullScreenScale *= UIRoot.GetPixelSizeAdjustment(m_root);
					}
				}
			}
		}
	}

	/// <summary>
	/// An asset with no instance is unloaded at once; otherwise the window manager is given the
	/// asset, placed under the UI camera at zero position and unit scale.
	/// </summary>
	private void WindowManagerLoaded(CLoadedAsset loadedAsset, object cbParam) {
		if(loadedAsset == null)
			return;

		// Be sure the object is instantiated.
		if(loadedAsset.InstantiatedGO == null) {
			loadedAsset.Unload();
			return;
		}

		CWindowManager windowManager = loadedAsset.InstantiatedGO.GetComponent<CWindowManager>();

		windowManager.m_loadedAsset = loadedAsset;
		
		// Set the transform.
		windowManager.transform.parent = CameraComponent.transform;
		windowManager.transform.localPosition = Vector3.zero;
		windowManager.transform.localScale = Vector3.one;
	}

	public void UILoaded(GameObject objLoaded) {
		if(m_popup == null) {
			m_popup = objLoaded.GetComponent<ModalDialogScript>();
		}

		if(m_helpButton == null) {
			m_helpButton = objLoaded.GetComponent<CHelpButton>();
		}

		// The scan runs only while the left slot is empty, so a later call can fill slots again if
		// no left-side notification was found.
		if(m_notifications[0] == null) {
			CNotificationUI[] notifications = objLoaded.GetComponentsInChildren<CNotificationUI>(true);
			for(int i=0; i < notifications.Length; i++) {
				if(notifications[i].m_slider != null) {
					int notificationIndex = -1;
					// Notifications whose slider has some other direction are skipped, and a later
					// match for the same side replaces an earlier one.
					switch(notifications[i].m_slider.m_offScreenDir) {
						case eUIDirection.kLeft:
							notificationIndex = 0;
							break;
						case eUIDirection.kUp:
							notificationIndex = 1;
							break;
						case eUIDirection.kRight:
							notificationIndex = 2;
							break;
						case eUIDirection.kDown:
							notificationIndex = 3;
							break;
					}

					if(notificationIndex >= 0) {
						m_notifications[notificationIndex] = notifications[i];
					}
				}
			}
		}
	}

	public void SetPopup(ModalDialogScript popup) {
		m_popup = popup;
	}

	/// <summary>
	/// The cast throws if the window named ModalDialog is not a ModalDialogScript.
	/// </summary>
	public void InitPopup () {
		CWindow window = CWindowManager.Singleton.GetWindow("ModalDialog");
		if(window != null) {
			m_popup = (ModalDialogScript)window;
		}
	}
	
	public void FixedUpdate()
	{
		UpdateTouchIndicator();
	}

	private void UpdateTouchIndicator()
	{
		// Holding the button aims for full size, and releasing aims for zero, but the shrink step
		// clamps at the minimum.
		if(Input.GetMouseButton(0)) {
			m_touchDesiredScale = 1.0f;
		} else {
			m_touchDesiredScale = 0.0f;
		}

		// Grow the indicator
		if(m_touchScale < m_touchDesiredScale) {
			// At 6 per second, growing from 0.1 to 1.0 takes about 0.15 seconds, and shrinking at
			// 12 per second takes about 0.075 seconds.
			m_touchScale += c_touchGrowSpeed * Time.deltaTime;
			if(m_touchScale > m_touchDesiredScale) {
				m_touchScale = m_touchDesiredScale;
			}
		}
		// Shrink the indicator.
		else if(m_touchScale > m_touchDesiredScale) {
			m_touchScale -= c_touchShrinkSpeed * Time.deltaTime;
			if(m_touchScale < c_touchMinScale) {
				m_touchScale = c_touchMinScale;
			}
		}

		// The exact comparison holds because the shrink clamp assigns the constant itself.
		if(m_touchScale == c_touchMinScale) {
			m_touchIndicator.gameObject.SetActive(false);
		} else {
			m_touchIndicator.gameObject.SetActive(true);
		}

		Vector3 newScale = m_touchIndicatorLocalScale;
		newScale.x *= m_touchScale;
		newScale.y *= m_touchScale;
		// Truncates, so a base width of 100 at scale 0.55 gives 55.
		m_touchIndicator.width = (int)newScale.x;
		m_touchIndicator.height = (int)newScale.y;

		Vector3 touchPos = m_touchIndicator.transform.position;
		Vector3 mousePos = Input.mousePosition;
		// Pixel coordinates become 0 to 1 viewport coordinates for the UI camera.
		mousePos.x = mousePos.x / Screen.width;
		mousePos.y = mousePos.y / Screen.height;

		Vector3 worldPos = CameraComponent.ViewportToWorldPoint(mousePos);
		touchPos.x = worldPos.x;
		touchPos.y = worldPos.y;
		// Keeps the depth captured in Init, so only x and y follow the pointer.
		touchPos.z = m_touchZ;
		m_touchIndicator.transform.position = touchPos;
	}

	/// <summary>
	/// Opens the ModalDialog window even when no popup is set, and hides the help button.
	/// </summary>
	public void EnableLoadingDialog(string msg = null) {
		CWindowManager.Singleton.OpenWindow("ModalDialog");

		if(m_popup != null) {
			m_popup.EnableLoadingDialog();
		}

		HideHelpButton();
	}

	public void EnableWaitingDialog() {
		DebugConsole.Log("Enable Waiting Dialog");

		CWindowManager.Singleton.OpenWindow("ModalDialog");

		if(m_popup != null) {
			m_popup.EnableWaitingDialog();
		}

		HideHelpButton();
	}

	public bool DialogEnabled() {
		if(m_popup != null) {
			return m_popup.IsActive();
		}

		return false;
	}

	public void EnableDialog(string title, string msg) {
		EnableDialog(title, msg, string.Empty, string.Empty, null, null, false, null);
	}

	public void EnableDialog(string title, string msg, string buttonText) {
		EnableDialog(title, msg, buttonText, string.Empty, null, null, false, null);
	}

	public void EnableDialog(string title, string msg, string buttonText, OKPressedCallback callback) {
		EnableDialog(title, msg, buttonText, string.Empty, callback, null, false, null);
	}

	public void EnableDialog(string title, string msg, string button1Text, string button2Text, bool useBackButton) {
		EnableDialog(title, msg, button1Text, button2Text, null, null, useBackButton, null);
	}

	/// <summary>
	/// Unlike the five-argument form, this one lets the back button default to on.
	/// </summary>
	public void EnableDialog(string title, string msg, string button1Text, string button2Text, OKPressedCallback callback1, OKPressedCallback callback2, bool useBackButton = true) {
		EnableDialog(title, msg, button1Text, button2Text, callback1, callback2, useBackButton, null);
	}

	/// <summary>
	/// The overloads above all end here, with empty button text and null callbacks as defaults;
	/// nothing opens unless a popup can be found.
	/// </summary>
	public void EnableDialog(string title, string msg, string button1Text, string button2Text, OKPressedCallback callback1, OKPressedCallback callback2, bool useBackButton, OKPressedCallback exitCallback) {
		if(m_popup == null) {
			InitPopup();
		}

		if(m_popup != null) {
			CWindowManager.Singleton.OpenWindow("ModalDialog");
			m_popup.EnableDialog(title, msg, button1Text, button2Text, callback1, callback2, useBackButton, exitCallback);
		}
	}

	/// <summary>
	/// Closes the window by name and does nothing if no popup was ever set.
	/// </summary>
	public void DisableDialog() {
		if(m_popup != null) {
			CWindowManager.Singleton.CloseWindow("ModalDialog");
		}
	}

	public void ShowNotification(string message, eUIDirection sideOfScreen) {
		ShowNotification(message, string.Empty, sideOfScreen);
	}

	/// <summary>
	/// Any other direction leaves the index at -1, and an unfilled slot is ignored.
	/// </summary>
	public void ShowNotification(string message, string spriteName, eUIDirection sideOfScreen) {
		int notificationIndex = -1;
		switch(sideOfScreen) {
			case eUIDirection.kLeft:
				notificationIndex = 0;
				break;
			case eUIDirection.kUp:
				notificationIndex = 1;
				break;
			case eUIDirection.kRight:
				notificationIndex = 2;
				break;
			case eUIDirection.kDown:
				notificationIndex = 3;
				break;
		}
		if(notificationIndex > -1 && m_notifications[notificationIndex] != null) {
			m_notifications[notificationIndex].ShowNotification(message, spriteName);
		}
	}

	/// <summary>
	/// This only switches the component, while Show and Hide below switch the whole GameObject.
	/// </summary>
	public void EnableHelpButton(bool shouldEnable) {
		if(m_helpButton != null) {
			m_helpButton.enabled = shouldEnable;
		}
	}

	public void ShowHelpButton() {
		if(m_helpButton != null) {
			m_helpButton.gameObject.SetActive(true);
		}
	}

	public void HideHelpButton() {
		if(m_helpButton != null) {
			m_helpButton.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// These four expect m_popup to be set already, unlike DialogEnabled, which returns false
	/// without one.
	/// </summary>
	public bool IsModalActive() { return m_popup.IsActive(); }

	public bool IsDialogActive() { return m_popup.IsDialogActive(); }
	public bool IsLoadingActive() { return m_popup.IsLoadingActive(); }
	public bool IsWaitingActive() { return m_popup.IsWaitingActive(); }

	// Utility functions
	public static void ShowHighlight(GameObject go, bool showHighlight) {
		// Only a direct child named Highlight is toggled; if it is missing, the call does nothing.
		Transform highlight = go.transform.FindChild("Highlight");
		if(highlight != null) {
			highlight.gameObject.SetActive(showHighlight);
		}
	}

	/// <summary>
	/// Transforms without a UIButton are left unchanged.
	/// </summary>
	public static void EnableButton(Transform buttonTransform, bool enableButton) {
		UIButton button = buttonTransform.GetComponent<UIButton>();
		if(button != null) {
			button.isEnabled = enableButton;
		}
	}
}
