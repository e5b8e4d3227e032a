/*
 * Shows one hero icon on the IMAnimatedSprite of the same object, loading its animation through
 * HeroIconManager by hero definition ID. DefID and HeroItem both start a request and show the
 * waiting sprite. HeroLoaded applies a result only if it is for the ID currently wanted, then
 * reapplies the stored depth and colour. The setters call Initialize themselves, so they also work
 * before Awake.
 */
using UnityEngine;

public class HeroIcon : MonoBehaviour
{
    public int Depth
    {
        set
        {
            Initialize();
            // The value is kept so that HeroLoaded can apply it again after a load.
            m_spriteDepths = value;
            m_sprite.Depth = value;
        }
    }
    public Color color
    {
        set
        {
            Initialize();
            m_sprite.color = value;
            m_color = value;

        }
    }
    public int DefID
    {
        set
        {
            // A new request is made when the ID changes, or when the same ID is set while the
            // earlier load has not reached kLoaded. Setting the same ID after it has loaded does
            // nothing.
            if (m_heroDefID != value || (m_loadData != null && m_loadData.m_loadStatus != HeroIconManager.LoadStatus.kLoaded))
            {
                Initialize();
                m_heroDefID = value;
                // An ID of 0 is stored, but nothing is requested, so the current picture stays.
                if (value != 0)
                {
                    if (m_loadData == null)
                    {
                        m_loadData = new HeroIconManager.HeroIconLoadData();
                    }
                    // Use the spacer sprite as the current
                    m_waitingSprite.gameObject.SetActive(true);
                    m_sprite.gameObject.SetActive(false);

                    m_imageLoaded = false;

                    HeroIconManager.s_heroIconManager.RequestHero(m_loadData, HeroLoaded, value);
                }
            }
        }
    }
    public UISprite m_waitingSprite;
    private IMAnimatedSprite m_sprite;

    private HeroIconManager.HeroIconLoadData m_loadData;
    protected bool m_initialized = false;
    private int m_spriteDepths = 100;
    private Color m_color = Color.white;

    private int m_heroDefID;
    private CHeroItem m_item;

    public CHeroItem HeroItem
    {
        get
        {
            return m_item;
        }
        set
        {
            // Assigning the same item again does nothing. A null item is only stored. This path
            // does not reset m_imageLoaded.
            if (m_item != value)
            {
                m_item = value;
                if (value != null)
                {
                    Initialize();
                    m_waitingSprite.gameObject.SetActive(true);
                    m_sprite.gameObject.SetActive(false);
                    m_heroDefID = m_item.m_defID;
                    HeroIconManager.s_heroIconManager.RequestHero(m_loadData, HeroLoaded, m_item.m_defID);
                }
            }
        }
    }
    [HideInInspector]
    public bool m_imageLoaded = false;

    void Awake()
    {
        Initialize();
    }

    public virtual void Initialize()
    {
        if (!m_initialized)
        {
            m_loadData = new HeroIconManager.HeroIconLoadData();
            m_sprite = gameObject.GetComponent<IMAnimatedSprite>();
            m_waitingSprite.gameObject.SetActive(false);
            m_initialized = true;
        }
    }

    void Update()
    {
    }

    private void HeroLoaded(HeroIconManager.HeroIconLoadData loadData)
    {
        // Results for an ID other than m_heroDefID come from an earlier request and are ignored.
        if (loadData.m_loadStatus == HeroIconManager.LoadStatus.kLoaded && loadData.m_defId == m_heroDefID)
        {
            EngineData.SpriteAnimData animData = loadData.m_characterData.m_uiAnim;

            if (animData != null)
            {
                m_sprite.PlayAnim(animData, FixedPoint.Zero);
                m_sprite.Depth = m_spriteDepths;
                m_sprite.gameObject.SetActive(true);
                m_sprite.color = m_color;
            }
            m_waitingSprite.gameObject.SetActive(false);
            m_imageLoaded = true;
        }
    }
}
