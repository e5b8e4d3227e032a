/*
 * Handles a tap on the game board. If the board is not already near c_endScale it zooms to that
 * scale; either way it tweens the board so the tapped point moves toward the origin, kept inside
 * the drag panel's limits. OnTap finds the target by briefly applying the end scale and position
 * to this transform, reading the drag limits it implies, then restoring the originals. The drag
 * panel's late update stays off during the tween and is turned back on in Finished when the
 * position tween ends.
 */
using UnityEngine;

public class TapZoom : MonoBehaviour
{
    //*============================================================================*/
    //*                                PUBLIC FIELDS
    //*============================================================================*/

    #region CONSTANTS

    private const float c_closeEnoughScale = 0.1f;
    /// <summary>
    /// Distance along the touch ray at which the tapped point is sampled.
    /// </summary>
    private const float c_rayCastDist = 10;

    #endregion // CONSTANTS

    #region PUBLIC_FIELDS

    /// <summary>
    /// Points to the most recent instance to run Awake.
    /// </summary>
    public static TapZoom s_tapZoom;

    public SimpleDragPanel m_dragPanel;

    public float m_tweenTime = 0.5f;

    #endregion // PUBLIC_FIELDS

    //*============================================================================*/
    //*                                PRIVATE FIELDS
    //*============================================================================*/

    #region PRIVATE_FIELDS

    private bool m_enabled = true;

    #endregion // PRIVAtE_FIELDS

    //*============================================================================*/
    //*                                UNITY_FIELDS
    //*============================================================================*/

    #region UNITY_FIELDS

    [HideInInspector]
    private Vector3 c_endScale = Vector3.one;

    #endregion // UNITY_FIELDS

    //*============================================================================*/
    //*                             PRIVATE_METHODS
    //*============================================================================*/


    #region PRIVATE_METHODS

    private void Awake()
    {
        s_tapZoom = this;
    }

    private void Finished()
    {
        // Syncs the drag panel to the final scale, recomputes limits and runs one late update
        // before turning automatic late updates back on.
        m_dragPanel.m_scale = transform.localScale;
        m_dragPanel.SetDragLimits();
        m_dragPanel.ManualLateUpdate();
        m_dragPanel.m_lateUpdateDisabled = false;
    }

    public void Enable(bool enabled)
    {
        // While false, OnTap ignores every tap.
        m_enabled = enabled;
    }

    private void OnTap(TapGesture gesture)
    {
        if (!m_enabled)
            return;

        bool zooming = true;
        // Within 0.1 of the end scale it only pans: e.g. scale.x 0.95 against 1 differs by 0.05,
        // so zooming is false.
        if (Mathf.Abs(transform.localScale.x - c_endScale.x) < c_closeEnoughScale)
        {
            zooming = false;
        }

        Ray touchRay = UICamera.currentCamera.ScreenPointToRay(gesture.Position);
        // Converts the sampled ray point into this transform's local space and flattens it to z =
        // 0.
        Vector3 dragPos = transform.InverseTransformPoint(touchRay.GetPoint(c_rayCastDist));
        dragPos.z = 0;

        Vector3 originalScale = transform.localScale;
        Vector3 originalPosition = transform.localPosition;

        Transform trans = transform;

        // Stops the drag panel's late update from overriding the temporary transform changes and
        // the tween.
        m_dragPanel.m_lateUpdateDisabled = true;
        // update to the new value.
        if (zooming)
        {
            trans.localScale = c_endScale;
        }
        // Drag limits are computed for the scale the board will end at, so the clamp below uses
        // them.
        m_dragPanel.m_scale = trans.localScale;
        m_dragPanel.SetDragLimits();

        trans.localPosition = -dragPos;
        Vector3 endPosition = trans.localPosition;
        // Clamps the target into the limits, then rounds it to whole units.
        endPosition.x = Mathf.Clamp(endPosition.x, -m_dragPanel.m_dragLimitX, m_dragPanel.m_dragLimitX);
        endPosition.y = Mathf.Clamp(endPosition.y, -m_dragPanel.m_dragLimitY, m_dragPanel.m_dragLimitY);
        endPosition.x = Mathf.Round(endPosition.x);
        endPosition.y = Mathf.Round(endPosition.y);

        // set the transform back to its original state
        trans.localScale = originalScale;
        // Restores the original transform and limits; only the tweens below move the board.
        trans.localPosition = originalPosition;
        m_dragPanel.m_scale = trans.localScale;
        m_dragPanel.SetDragLimits();

        GameObject gameboard = BridafenGameBoard.s_gameBoard.gameObject;
        if (zooming)
        {
            TweenScale ts = TweenScale.Begin(gameboard, m_tweenTime, c_endScale);
            ts.method = UITweener.Method.EaseInOut;
        }

        TweenPosition tp = TweenPosition.Begin(gameboard, m_tweenTime, endPosition);
        tp.method = UITweener.Method.EaseInOut;
        // Finished runs when the position tween completes.
        EventDelegate.Set(tp.onFinished, Finished);
    }
    #endregion // PRIVATE_METHODS
}
