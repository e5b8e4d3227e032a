/*
 * Drives a fan-shaped UI sprite built from two radial halves and two edge sprites. DisplayAngle
 * rotates the whole object about z. Radius sizes both halves and places the edge sprites at the
 * rim. Angle fills each half as a fraction of 90 degrees and turns the left and right edge holders
 * by plus and minus that angle. Radius and Angle both rebuild the box collider from the stored
 * angle and from m_radialL's size, so the collider matches whichever was set last. For example, an
 * angle of 30 with a radius of 100 gives a fill of 0.333, a collider 100 wide and 100 high,
 * centred 50 up.
 */
using UnityEngine;

public class radial : MonoBehaviour
{
    public UISprite m_radialR;
    public UISprite m_radialL;

    public GameObject m_left;
    public GameObject m_right;

    public UISprite m_leftSprite;
    public UISprite m_rightSprite;

    public BoxCollider m_collider;

    /// <summary>
    /// The share of the radius used as the height of each edge sprite.
    /// </summary>
    public float m_sidePercentage;

    private float m_displayAngle = 0;
    private float m_radius = 0;
    private float m_angle = 0;

    public float DisplayAngle
    {
        get { return m_displayAngle; }
        set
        {
            m_displayAngle = value;
            gameObject.transform.localEulerAngles = Vector3.forward * value;
        }
    }

    public float Radius
    {
        get { return m_radius; }
        set
        {
            m_radius = value;

            if (m_radialL != null)
            {
                // The cast to int truncates, so a radius of 100.7 gives 100-pixel sprites.
                m_radialL.width = (int) value;
                m_radialL.height = (int) value;
            }

            if (m_radialR != null)
            {
                m_radialR.width = (int) value;
                m_radialR.height = (int) value;
            }

            if (m_leftSprite != null)
            {
                // With a radius of 100 and m_sidePercentage 0.5, the edge sprite is 50 high and
                // sits at y 99, one unit inside the rim.
                m_leftSprite.height = (int) (((int) value) * m_sidePercentage);
                m_leftSprite.transform.localPosition = Vector3.up * (((int) value) - 1);
            }

            if (m_rightSprite != null)
            {
                m_rightSprite.height = (int) (((int) value) * m_sidePercentage);
                m_rightSprite.transform.localPosition = Vector3.up * (((int) value) - 1);
            }

            if (m_collider)
            {
                Vector3 size = m_collider.size;
                // The collider width is the chord across the fan, sin(angle) times radius times 2,
                // so it grows with the angle up to 90 degrees.
                size.x = Mathf.Sin(Mathf.Deg2Rad * m_angle) * m_radialL.width * 2;
                size.y = m_radialL.height;
                m_collider.size = size;
                m_collider.center = Vector3.up * m_radialL.height * 0.5f;
            }
        }
    }

    public float Angle
    {
        get { return m_angle; }
        set
        {
            Vector3 angles = new Vector3(0, 0, value);
            m_angle = value;

            if (m_radialR != null)
            {
                // The fill is relative to 90 degrees. An angle of 45 fills each half to 0.5,
                // giving a 90-degree fan in total.
                m_radialR.fillAmount = value / 90.0f;
            }

            if (m_radialL != null)
            {
                m_radialL.fillAmount = value / 90.0f;
            }

            if (m_left != null)
            {
                m_left.transform.localEulerAngles = angles;
            }

            if (m_right != null)
            {
                // The right holder takes the negated angle, so the two edges open symmetrically
                // about the centre line.
                m_right.transform.localEulerAngles = -angles;
            }

            if (m_collider)
            {
                Vector3 size = m_collider.size;
                size.x = Mathf.Sin(Mathf.Deg2Rad * m_angle) * m_radialL.width * 2;
                size.y = m_radialL.height;
                m_collider.size = size;
                m_collider.center = Vector3.up * m_radialL.height * 0.5f;
            }
        }
    }
}
