/*
 * Shows one mode at a time: a message dialog with one or two buttons, a loading display or a
 * waiting display, with SetMode turning on only the widgets of the chosen mode. EnableDialog
 * stores the callbacks for both buttons and the back key, then fills in the texts. Every press
 * goes through Pressed, which ignores it unless a dialog is showing and no disable check is
 * pending. Close resets the mode to none, so the Is...Active queries report false once the window
 * is closed.
 */
using UnityEngine;

public delegate void OKPressedCallback();

/**
 * The "ModalDialog" window: a message with one or two buttons, or the loading / waiting display.
 * Its buttons send OnButton1 / OnButton2 to it.
 * */
public class ModalDialogScript : CWindow {

	public delegate bool DisableDialogCheck();

	enum eMode {
		kNone,
		kDialog,
		kLoading,
		kWaiting,
	}

	public UILabel m_title;
	public UILabel m_message;
	public UILabel m_button1Label;
	public UILabel m_button2Label;
	public GameObject m_button1;
	public GameObject m_button2;
	public GameObject m_loading;
	public GameObject m_waiting;

	/** While set, the buttons wait until it returns true. */
	[HideInInspector]
	public DisableDialogCheck m_disableDialogCheck = null;

	private eMode m_mode = eMode.kNone;
	private OKPressedCallback m_callback1;
	private OKPressedCallback m_callback2;
	private OKPressedCallback m_exitCallback;
	private bool m_useBackButton;

	public override eWindowType WindowType {
		get { return eWindowType.kModal; }
		set { }
	}

	public override bool DarkenBackground { get { return true; } }

	public override void Awake() {
		base.Awake();
		if(CUIManager.Singleton != null) {
			CUIManager.Singleton.SetPopup(this);
		}
	}

	void Update() {
		// The check is polled each frame only in dialog mode; in loading or waiting mode it stays
		// set and is not called.
		if(m_disableDialogCheck != null && m_mode == eMode.kDialog && m_disableDialogCheck()) {
			m_disableDialogCheck = null;
		}
	}

	public bool IsActive() { return gameObject.activeSelf && m_mode != eMode.kNone; }
	public bool IsDialogActive() { return gameObject.activeSelf && m_mode == eMode.kDialog; }
	public bool IsLoadingActive() { return gameObject.activeSelf && m_mode == eMode.kLoading; }
	public bool IsWaitingActive() { return gameObject.activeSelf && m_mode == eMode.kWaiting; }

	public void EnableLoadingDialog() {
		SetMode(eMode.kLoading);
	}

	public void EnableWaitingDialog() {
		SetMode(eMode.kWaiting);
	}

	public void EnableDialog(string title, string msg, string button1Text, string button2Text, OKPressedCallback callback1, OKPressedCallback callback2, bool useBackButton, OKPressedCallback exitCallback) {
		m_callback1 = callback1;
		m_callback2 = callback2;
		m_exitCallback = exitCallback;
		m_useBackButton = useBackButton;
		// A check left from an earlier dialog is dropped here, so a caller that needs one must set
		// m_disableDialogCheck after this call.
		m_disableDialogCheck = null;

		m_title.text = title;
		m_message.text = msg;
		m_button1Label.text = string.IsNullOrEmpty(button1Text) ? "OK" : button1Text;
		m_button2Label.text = button2Text;
		SetMode(eMode.kDialog);
		// SetMode has just turned both buttons on, so this has to come after it to hide the second
		// button when its text is null or empty, as in a one-button notice.
		m_button2.SetActive(!string.IsNullOrEmpty(button2Text));
		m_button2Label.gameObject.SetActive(m_button2.activeSelf);
	}

	private void SetMode(eMode mode) {
		m_mode = mode;
		bool dialog = mode == eMode.kDialog;
		m_title.gameObject.SetActive(dialog);
		m_message.gameObject.SetActive(dialog);
		m_button1.SetActive(dialog);
		m_button2.SetActive(dialog);
		m_button1Label.gameObject.SetActive(dialog);
		m_button2Label.gameObject.SetActive(dialog);
		m_loading.SetActive(mode == eMode.kLoading);
		m_waiting.SetActive(mode == eMode.kWaiting);
	}

	public void OnButton1() {
		Pressed(m_callback1);
	}

	public void OnButton2() {
		Pressed(m_callback2);
	}

	public override void Back() {
		// Without useBackButton the back key does nothing; a null exitCallback still closes the
		// dialog.
		if(m_mode == eMode.kDialog && m_useBackButton) {
			Pressed(m_exitCallback);
		}
	}

	/** Closes the dialog, then calls back (the callback may raise another dialog). */
	private void Pressed(OKPressedCallback callback) {
		if(m_mode != eMode.kDialog || m_disableDialogCheck != null) {
			return;
		}
		CloseWindow();
		if(callback != null) {
			callback();
		}
	}

	public override void Close() {
		m_mode = eMode.kNone;
		base.Close();
	}
}
