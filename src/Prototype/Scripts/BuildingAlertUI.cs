/*
 * Shows or hides a building's alert icon from a quest flag byte, then makes the visible icon hop
 * now and then. Show looks up the flag through Init when it is missing. The recruiter uses a
 * global switch; every other building needs the flag's top bit set and a nonzero level in its low
 * seven bits. Update runs a two-state loop: idle counts a timer down, then bouncing launches
 * upward against constant gravity until the height falls below zero. The height is added to the
 * local position captured in Awake.
 */
using UnityEngine;

public class BuildingAlertUI : MonoBehaviour {

    public RalveZo.Building.BuildingType 	m_buildingType;
	public EngineData.QuestFlagData 	m_buildingFlag;

    /// <summary>
    /// Idle waits out m_bounceTimer; bouncing integrates m_bounceSpeed into m_bounceHeight.
    /// </summary>
    private enum BounceState
    {
        kIdle,
        kBouncing
    }
    private BounceState m_state;
    private float m_bounceTimer;
    private float m_bounceHeight;
    private float m_bounceSpeed;
    private Vector3 m_initalPos;
    const float c_minBounce = 30.0f;
    const float c_maxBounce = 50.0f;
    const float c_minBounceDelay = 0.2f;
    const float c_maxBounceDelay = 0.6f;
    const float c_bounceGravity = -100.0f;

    public void Awake()
    {
        m_initalPos = transform.localPosition;
    }

	public void Init(){
		m_buildingFlag = BridafenGlobalVariables.s_globalVariables.GetBuildingFlag(this.m_buildingType);
	}
	
	public void Show(){
		if(m_buildingFlag == null)
		{
			Init();
		}
		if(m_buildingFlag != null)
		{
			bool show = false;
			if(m_buildingType == RalveZo.Building.BuildingType.kRecruiter)
			{
				show = BridafenGlobalVariables.s_globalVariables.m_showRecruiterAlert;
			}
            else
            {
                // For example, flag byte 0x85 has the top bit set and level 5, so the icon shows;
                // 0x80 has the bit but level 0, so it stays hidden.
                show = AlertRequested() && GetLevel() > 0;
            }
            gameObject.SetActive(show);
            if (show)
            {
                // Each shown icon waits a random 0 to 4 seconds before its first hop, so icons on
                // several buildings don't bounce in step.
                m_bounceTimer = Random.Range(0.0f, 4.0f);
                m_bounceHeight = 0;
                m_state = BounceState.kIdle;
            }
		}
		else
		{
			gameObject.SetActive (false);
		}
	}

    //bounce up and down slightly
    public void Update()
    {
        if (m_state == BounceState.kIdle)
        {
            m_bounceTimer -= Time.deltaTime;
            if (m_bounceTimer < 0)
            {
                m_state = BounceState.kBouncing;
                m_bounceSpeed = Random.Range(c_minBounce, c_maxBounce);
                m_bounceHeight = 0;
            }
        }
        else
        {
            // Speed gets half a gravity step before the height moves and half after. With speed 40
            // and a 0.1 s frame, speed becomes 35, height rises by 3.5, and speed ends at 30.
            m_bounceSpeed += c_bounceGravity * Time.deltaTime / 2.0f;
            m_bounceHeight += m_bounceSpeed * Time.deltaTime;
            m_bounceSpeed = m_bounceSpeed + c_bounceGravity * Time.deltaTime / 2.0f;
            // Landing clamps the height to zero and waits 0.2 to 0.6 seconds before the next hop.
            if (m_bounceHeight < 0)
            {
                m_bounceHeight = 0;
                m_bounceTimer = Random.Range(c_minBounceDelay, c_maxBounceDelay);
                m_bounceHeight = 0;
                m_state = BounceState.kIdle;
            }
        }

        Vector2 newPos = m_initalPos;
        newPos.y += m_bounceHeight;
        transform.localPosition = newPos;
    }

    public int GetLevel()
    {
        byte level = 0;
        if (m_buildingFlag != null)
        {
            level = m_buildingFlag.GetByte();
            // The low seven bits hold the level; the top bit is masked off because AlertRequested
            // reads it.
            level &= 127;
        }
        return level;
    }

    public bool AlertRequested()
    {
        if (m_buildingFlag != null)
        {
            byte level = m_buildingFlag.GetByte();
            return (level & (1 << 7)) == (1 << 7);
        }
        return false;
    }
}
