/*
 * RadialMenu lays out RadialItem entries on up to two arcs around a locator object. Initialize
 * runs once and clones the template m_go until there are num entries. Refresh places the first
 * m_currentDisplayNum entries and hides the rest. It turns the fan away from the left or top edge
 * when the locator is near one, and passes the arc's radius and angles to m_radial. Close clears
 * the locator, so Refresh does nothing until a new locator is set.
 */
using UnityEngine;

public class RadialMenu : SelectMenu {
    
    public radial m_radial;
    public float m_radius;
    public float m_innerRadius;

    public float m_angle = 20;
    public float m_angleI = 40;

    public float m_minAngle = 12.5f;
    public float m_minBeforeWrapping = 4;

    public float m_displayAngle;

	public GameObject m_go;

    public BoxCollider m_collider;
    
    [HideInInspector]
    public RadialItem[] m_radialItems;

    [HideInInspector]
    public Transform m_parent;

    [HideInInspector]
    public GameObject m_locator;
	
	protected bool m_initialized = false;

	protected int m_numEntries = 0;

    protected int m_currentDisplayNum;

    protected float m_scale = 1.0f;
    
    public float Scale
    {
        set
        {
            // Only initialized entries are rescaled; before Initialize just m_scale is stored for
            // Refresh to use.
            for(int i = 0; i < m_numEntries; i++)
            {
                m_radialItems[i].Scale = value;
            }

            m_scale = value;
        }
    }

    public virtual void Initialize(int num)
    {
		// Later calls are ignored, even with a different num.
		if (!m_initialized)
		{
			m_numEntries = num;
			m_radialItems = new RadialItem[num];
			
			// The template becomes entry 0 and is hidden, so the clones start hidden too until
			// Refresh activates the entries it shows.
			m_go.gameObject.SetActive(false);
			m_go.name = "Entry0000";
			
			m_radialItems[0] = m_go.GetComponent<RadialItem>();
			
			for (int i = 1; i < m_numEntries; i++)
			{
				GameObject go = (GameObject)GameObject.Instantiate(m_go);
				go.name = "Entry" + i.ToString("0000");
				m_radialItems[i] = go.GetComponent<RadialItem>();
				go.transform.parent = m_go.gameObject.transform.parent;
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;
				
				m_radialItems[i].Initialize();
			}
			
			m_initialized = true;
		}
    }
	
    public virtual void Refresh()
    {
        if (m_locator == null) { return; }

        // Moves the menu onto the locator's local position, keeping the menu's own z.
        Vector3 worldPos = m_locator.transform.localPosition;
        worldPos.z = transform.localPosition.z;
        transform.localPosition = worldPos;

        int num = m_currentDisplayNum;

        float currentPos = 0;
        float outerEntryAngle = m_angle;

        float x, y;

        float d2r = Mathf.PI / 180.0f;

        // Up to m_minBeforeWrapping entries fit on a single arc.
        int ringOuterCount = (int)Mathf.Min(m_minBeforeWrapping, num);
        int ringInnerCount = 0;

        float ringRadi = m_innerRadius * 1.25f;

        if (num > ringOuterCount)
        {
            // Example with defaults (m_angle 20, m_angleI 40) and 6 entries: ceil((240 - 20 + 40)
            // / 60) = 5, so 5 entries go to the m_radius arc 20 degrees apart and 1 to the
            // m_innerRadius arc.
            ringOuterCount = (int)Mathf.Ceil(((float)num * m_angleI - m_angle + m_angleI) / (m_angleI + m_angle));

            if ((num - ringOuterCount) > 0)
            {
                ringInnerCount = ringOuterCount;
                ringOuterCount = (num - ringInnerCount);
            }
        }

        if (ringInnerCount > 0)
        {
            // The edge tests below use this padding, which is larger once the second arc is in
            // use.
            ringRadi = m_radius * 1.25f;
        }

        // flip the radial's centers
        int direction = -1;
        // Near the left edge of the reference width, the fan flips to the right.
        if (m_locator.gameObject.transform.localPosition.x < - ((BridafenGlobalVariables.s_globalVariables.m_refWidth * 0.5f) - (m_scale * ringRadi))) 
        {
            direction = 1;
        }

        int quadrantOffset = 0;
        if(m_locator.gameObject.transform.localPosition.y > (BridafenGlobalVariables.s_globalVariables.m_refHeight * 0.5f) - (m_scale * ringRadi))
        {
            quadrantOffset = 90;
        }



        // Angles run clockwise from straight up, since x uses sine and y cosine: -45 points
        // up-left, 45 up-right, and the extra 90 turns the fan downward near the top edge.
        m_displayAngle = direction * (45 + quadrantOffset);


        // Centers the arc: 3 entries at 40 degrees apart start at -40, giving -40, 0 and 40 before
        // the display angle is added.
        currentPos = -(ringOuterCount - 1) * m_angleI * 0.5f;


        if (ringOuterCount <= 1)
        {
            outerEntryAngle = m_minAngle;
        }
        else
        {
           // Half the arc's span, but at least twice m_minAngle.
           outerEntryAngle =  Mathf.Max(-currentPos, m_minAngle * 2);
        }


        currentPos += m_displayAngle;
		      
        int i = 0;
        for (; i < ringOuterCount && i < num; i++)
        {
            // normal radial
            x = Mathf.Sin(currentPos * d2r) * m_innerRadius * m_scale;
            y = Mathf.Cos(currentPos * d2r) * m_innerRadius * m_scale;

            worldPos.x = x;
            worldPos.y = y;

			m_radialItems[i].transform.localPosition = worldPos;
			m_radialItems[i].gameObject.SetActive(true);

            currentPos += m_angleI;
        }

        currentPos = -(ringInnerCount - 1) * m_angle * 0.5f;

        if (ringInnerCount > 0)
        {
            // When the second arc is used, its half-span replaces the first arc's angle.
            outerEntryAngle = -currentPos;
        }

        currentPos += m_displayAngle;

        for (; i < num; i++)
        {
            // inner radial
            x = Mathf.Sin(currentPos * d2r) * m_radius * m_scale;
            y = Mathf.Cos(currentPos * d2r) * m_radius * m_scale;

            worldPos.x = x;
            worldPos.y = y;

			m_radialItems[i].transform.localPosition = worldPos;
			m_radialItems[i].gameObject.SetActive(true);

            currentPos += m_angle;
        }

		
		// Hides the cloned entries beyond the displayed count.
		for (; i < m_numEntries; i++)
		{
			m_radialItems[i].gameObject.SetActive(false);
		}
		
        // The radius passed on is that of the arc used last, and the display angle is negated for
        // m_radial.
        m_radial.Radius = (ringInnerCount > 0 ? m_radius : m_innerRadius) * m_scale;
        m_radial.Angle = outerEntryAngle;
        m_radial.DisplayAngle = -m_displayAngle;
    }

    public override void Open()
    {
        base.Open();
    }
    public override void Close()
    {
        base.Close();
        m_locator = null;
    }

    public override void Select(RadialItem ri)
    {
        // Every entry except the selected one has its state cleared.
        for (int i = 0; i < m_numEntries; i++)
        {
            if (m_radialItems[i] != ri)
            {
                m_radialItems[i].ClearState();
            }
        }
    }

    void LateUpdate()
    {
        // Uses the inverse of the parent's scale so the menu keeps a constant size whatever the
        // parent is scaled to.
        Vector3 scale = new Vector3(1.0f / m_parent.localScale.x, 1.0f / m_parent.localScale.y, 1.0f / m_parent.localScale.z);
        transform.localScale = scale;
    }

    public override void OnOpen()
    {
        Refresh();
    }
}
