/*
 * Slides a single achievement row in as a timed notice. PopupAchievement fills the shared item and
 * opens the window by name. OnOpen tweens the slide to the origin. CloseWindow tweens it 100 units
 * up, and the window is closed for real only when SlideFinished is called at the end of that
 * tween.
 */
using UnityEngine;

public class AchievementPopup : CTimedWindow {
    public AchievementItem m_item;
    public GameObject m_slide;
    public static AchievementPopup s_achievementPopup;

    public override bool DarkenBackground { get { return false; } }
    
    public void PopupAchievement(RalveZo.AchievementDataObject ado) {
        // The achievements building alert is raised before the authentication check, so it is set
        // even when the popup is skipped.
        BridafenGlobalVariables.s_globalVariables.SetBuildingAlert(RalveZo.Building.BuildingType.kAchievements, true);
        if (Social.localUser.authenticated) {
            return;
        }

        // Goes through the static instance set in Awake, so Awake must have run before any popup.
        s_achievementPopup.m_item.achievementDataObject = ado;
        CWindowManager.s_windowManager.OpenWindow("AchievementPopup");
    }

    public override void Awake() {
        base.Awake();
        s_achievementPopup = this;
    }

    public override void OnOpen() {
        base.OnOpen();
        Vector3 pos = Vector3.zero;
        TweenPosition.Begin(m_slide, 0.5f, pos);
    }

    public void ButtonClicked() {
        CloseWindow();
    }

    /// <summary>
    /// Does not close at once. The base close is deferred to SlideFinished, which the tween calls
    /// by name on this game object.
    /// </summary>
    public override void CloseWindow() {
        Vector3 pos = Vector3.up * 100;
        TweenPosition tp = TweenPosition.Begin(m_slide, 0.5f, pos);
        tp.callWhenFinished = "SlideFinished";
        tp.eventReceiver = gameObject;
    }

    public void SlideFinished() {
        base.CloseWindow();
    }
}
