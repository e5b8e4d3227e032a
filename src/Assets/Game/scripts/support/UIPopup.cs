/*
 * Keeps at most one popup shown at a time through the static s_activePopup. Calling Popup on the
 * active popup closes it. Otherwise the popup starts flattened at startPos, then scales up and
 * moves to popPos over 0.2 s. Close flattens it again over 0.1 s and deactivates it when the tween
 * ends.
 */
using UnityEngine;

public class UIPopup : MonoBehaviour
{
    public static UIPopup s_activePopup;

    public void Popup(Vector3 startPos, Vector3 popPos)
    {
        if (s_activePopup == this)
        {
            CloseActive();
            return;
        }

        transform.localPosition = startPos;
        Vector3 theScl = Vector3.one;
        // A y scale of 0.001 rather than 0 keeps the popup flat but still scalable by the tween.
        theScl.y = 0.001f;
        transform.localScale = theScl;

        gameObject.SetActive(true);

        TweenScale scaleUp = TweenScale.Begin(gameObject, 0.2f, Vector3.one);
        scaleUp.method = UITweener.Method.EaseOut;
        transform.localPosition = startPos;
        TweenPosition move = TweenPosition.Begin(gameObject, 0.2f, popPos);

        // This runs before s_activePopup is set to this popup, so it closes the previously active
        // popup, not this one.
        CloseActive();

        s_activePopup = this;
    }

    public void Close()
    {
        if (s_activePopup == this)
        {
            s_activePopup = null;
        }

        Vector3 theScl = Vector3.one;
        theScl.y = 0.001f;

        TweenScale scaleDn = TweenScale.Begin(gameObject, 0.1f, theScl);
        scaleDn.method = UITweener.Method.EaseIn;
        // The tween calls PopupFinished by its name on eventReceiver, so renaming that method
        // stops the popup from being deactivated.
        scaleDn.callWhenFinished = "PopupFinished";
        scaleDn.eventReceiver = gameObject;
    }

    private void PopupFinished()
    {
        gameObject.SetActive(false);
    }

    public static void CloseActive()
    {
        if (s_activePopup != null)
        {
            s_activePopup.Close();
        }
    }
}
