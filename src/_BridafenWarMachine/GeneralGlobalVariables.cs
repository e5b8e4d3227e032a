/*
 * Derives screen-scaling values from the device resolution so UI and board code can work in a
 * fixed reference space. Awake registers the instance in the static s_generalGLobalVariables and
 * calls SetUpScreen, which sets the reference width from the aspect ratio and fills the scale,
 * offset, centre and safe-bounds fields. ConvertFromScreenCoords and AnchorToScreen read those
 * fields, so their results are meaningful only after SetUpScreen has run.
 */
using UnityEngine;
using System;

public class GeneralGlobalVariables : MonoBehaviour
{
    public static GeneralGlobalVariables s_generalGLobalVariables;

    public enum AnchorType
    {
        kTopLeft,
        kTopRight,
        kBottomLeft,
        kBottomRight,
    }

    public const float c_referenceScreenWidth = 1280.0f;
    public const float c_referenceScreenHeight = 879.0f;

    [System.NonSerialized]
    public Vector3 m_screenScale = Vector3.one;

    [System.NonSerialized]
    public Vector3 m_invScreenScale = Vector3.one;

    [System.NonSerialized]
    Vector3 m_invMouseScreenScale = Vector3.one;

    [System.NonSerialized]
    public Vector3 m_screenCenter = Vector3.one;

    [System.NonSerialized]
    public Vector2 m_screenToBoard = Vector2.one;

    [System.NonSerialized]
    public Vector2 m_screenUiOffset = (Vector2)Vector3.zero;

    [System.NonSerialized]
    public Bounds m_safeScreenBounds = new Bounds();

    Vector2 m_invScreenSize;

    public int m_refWidth = 1280;
    public int m_refHeight = 768;

    public virtual void Awake()
    {
        s_generalGLobalVariables = this;
        SetUpScreen(m_refHeight);
    }

    /// <summary>
    /// Maps a pixel position into reference units by multiplying by reference size over screen
    /// size; with a 1920-pixel-wide screen and m_refWidth 1365, x = 960 becomes 682.5.
    /// </summary>
    public Vector2 ConvertFromScreenCoords(Vector2 screenPos)
    {
        screenPos.x *= m_refWidth * m_invScreenSize.x;
        screenPos.y *= m_refHeight * m_invScreenSize.y;
        return screenPos;
    }

    public void SetUpScreen(int referenceHeight)
    {
        m_refHeight = referenceHeight;
        
        DebugConsole.Log("Screen " + Screen.width.ToString() + "," + Screen.height.ToString());

        m_invScreenSize = new Vector2(1.0f / Screen.width, 1.0f / Screen.height);

        var aspectRatio = (float)Screen.width / (float)Screen.height;      // The aspect ratio of the device

        var scale = 1.0f;

        // Width follows the device aspect ratio at the given reference height, e.g. 768 × (1920 /
        // 1080) = 1365.3, rounded to 1365.
        m_refWidth = (int)Math.Round(m_refHeight * aspectRatio, MidpointRounding.AwayFromZero);

        // Below this aspect ratio the scale is fitted to height and only a horizontal offset is
        // set; otherwise it is fitted to width and only a vertical offset is set. For 1920 × 1080:
        // scale = 1920 / 1280 = 1.5 and offset y = (879 − 1080 / 1.5) × 0.5 = 79.5.
        if (aspectRatio < 1.2903227f)
        {
            scale = (float)Screen.height / c_referenceScreenHeight;

            var rw = c_referenceScreenWidth;
            var offx = (rw - (float)Screen.width / scale ) * 0.5f;
            m_screenUiOffset.x = offx;
        }
        else
        {
            scale = (float)Screen.width / c_referenceScreenWidth;
            var rh = c_referenceScreenHeight;
            var offy = (rh - (float)Screen.height / scale) * 0.5f;
            m_screenUiOffset.y = offy;
        }

        // constants that multiplied by the on screen positions will give units in screen corrdinates
        m_screenToBoard = new Vector2((float)m_refWidth / Screen.width, (float)m_refHeight / Screen.height);

        m_screenScale = new Vector3(scale, scale, 1.0f);
        m_invScreenScale = new Vector3(1.0f / scale, 1.0f / scale, 1.0f);

        // Rounded to whole pixels; z is fixed at 3.
        m_screenCenter = new Vector3(Mathf.Round(Screen.width / 2.0f), Mathf.Round(Screen.height / 2.0f), 3.0f);

        string debugStr = string.Empty;
        debugStr = debugStr + "Ref Width " + m_refWidth.ToString();
        debugStr = debugStr + "\nRef Height " + m_refHeight.ToString();
        debugStr = debugStr + "\nHeight " + (Screen.height / Screen.dpi).ToString();
        debugStr = debugStr + "\nWidth " + (Screen.width / Screen.dpi).ToString();
        debugStr = debugStr + "\nDPI " + Screen.dpi.ToString();

        DebugConsole.Log(debugStr);

        float heightBuffer = 0;
        float widthBuffer = 0;

        // The default Bounds is centred at the origin with zero size, so after the first call it
        // spans ±m_refWidth/2 by ±m_refHeight/2 and z from 0 to 1; Encapsulate only grows the box,
        // so a later call keeps any larger earlier extent.
        m_safeScreenBounds.Encapsulate(new Vector3(-m_refWidth * 0.5f + widthBuffer,
                                                 -m_refHeight * 0.5f + heightBuffer, 1.0f));
        m_safeScreenBounds.Encapsulate(new Vector3(m_refWidth * 0.5f - widthBuffer,
                                                   m_refHeight * 0.5f - heightBuffer, 1.0f));

    }

    /// <summary>
    /// Shifts a position by m_screenUiOffset: left anchors add x, right anchors subtract it, top
    /// anchors subtract y and bottom anchors add it.
    /// </summary>
    public Vector3 AnchorToScreen(Vector3 pos, AnchorType a)
    {
        switch(a)
        {
            case AnchorType.kTopLeft:
                pos.x += m_screenUiOffset.x;
                pos.y -= m_screenUiOffset.y;
                break;
            case AnchorType.kTopRight:
                pos.x -= m_screenUiOffset.x;
                pos.y -= m_screenUiOffset.y;
                break;
            case AnchorType.kBottomLeft:
                pos.x += m_screenUiOffset.x;
                pos.y += m_screenUiOffset.y;
                break;
            case AnchorType.kBottomRight:
                pos.x -= m_screenUiOffset.x;
                pos.y += m_screenUiOffset.y;
                break;
        }
        
        return pos;
    }
}
