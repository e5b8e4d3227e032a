/*
 * Sizes a sprite to a fraction of a backing sprite's width, and hides the whole object when that
 * fraction is close to zero.
 */
using UnityEngine;

public class HealthBar : MonoBehaviour
{
    public int ValueWidth
    {
        get
        {
            return m_sprite.width;
        }
    }
    /// <summary>
    /// function goes from 0-1
    /// </summary>
    public void SetHealth(FixedPoint val)
    {
        SetHealth(val.ToFloat());
    }

    public void SetHealth(float val)
    {
        // The foreground sprite is looked up on the first call rather than in a Unity callback.
        if (m_sprite == null)
        {
            m_sprite = GetComponent<UISprite>();
        }
        // Fractions below 0.001, including any negative value, only hide the bar. Its width is not
        // updated.
        if (val < 0.001f)
        {
            gameObject.SetActive(false);
            return;
        }
        // For example, a backing width of 200 and a value of 0.25 give a width of 50.
        float width = m_behindSprite.width * val;
        m_sprite.width = Mathf.RoundToInt(width);
        gameObject.SetActive(true);

    }
    public UISprite m_behindSprite;
    private UISprite m_sprite;
}
