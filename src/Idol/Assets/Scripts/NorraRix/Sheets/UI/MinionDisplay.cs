/*
 * Shows a minion as five stacked animated sprite layers that drift with a parallax effect.
 * Assigning MinionItem releases the previous minion's sheet, shows the waiting sprite and asks
 * MinionUiSheetManager to load the new one. MinionLoaded then sets each layer's frame and depth
 * and hides the waiting sprite. Each Update builds a target from the mouse, or from a point set by
 * SetStretchToPoint, and adds a wandering jitter. It eases the front layer toward that target and
 * gives each layer behind half the offset of the one before. Awake builds the layers through
 * Initialize, so they exist before any item is assigned.
 */
using UnityEngine;


//-------------------------------------------------------
public class MinionDisplay : MonoBehaviour
{

    /// <summary>
    /// Update fills m_positions[0] to [4] by hand, so it assumes exactly five layers.
    /// </summary>
    const int c_numLayers = 5;
    /// <summary>
    /// Base depth; MinionLoaded gives layer i depth 21 - i, so layer 0 draws on top.
    /// </summary>
    const int c_spriteDepths = 16;
    /// <summary>
    /// Largest offset, in local units, that the target reaches when the normalized input is 1, i.e.
    /// at a screen edge.
    /// </summary>
    const float c_maxFront = 50f;
    /// <summary>
    /// Radius of the random drift target; a new target is picked once the drift point comes within
    /// c_jitterClose of the current one.
    /// </summary>
    const float c_jitterStrength = 30f;
    const float c_jitterClose = 2f;

    public static Color[]  s_minionColors = 
    {
        new Color(0.792156862745098f, 0.2f, 0.2f), 
        new Color(0, 0.537254901960784f, 0.792156862745098f), 
        new Color(0.63921568627451f, 0, 0.792156862745098f), 
        new Color(0.537254901960784f, 0.792156862745098f, 0),
        new Color(0.11372549f, 0.52156866f, 0.16862746f),
    };
    
    public static string[] s_minionSmallBackgrounds = 
    {
        "small_bw_red", 
        "small_bw_blue", 
        "small_bw_purple", 
        "small_bw_green",
    };

    public static string[] s_minionLargeBackgrounds =
    {
        "BG1",
        "BG1",
        "BG1",
        "BG1",
    };

    public static string[] s_cardInsets = 
    {
        "Card_Inset_Red", 
        "Card_Inset_Blue", 
        "Card_Inset_Purple", 
        "Card_Inset_Green",
    };

    /// <summary>
    /// The first entry is empty, so index 0 carries no overlay sprite.
    /// </summary>
    public static string[] s_cardRarityOverlays = new string[]
    {
        string.Empty,
        "BronzeBracket", 
        "SilverBracket", 
        "GoldBracket",
        "GoldBracket2",
        "GoldBracket3",
    };

     public static string[] s_socialCardInsets = 
    {
        "Social_Card_Inset_Red", 
        "Social_Card_Inset_Blue", 
        "Social_Card_Inset_Purple", 
        "Social_Card_Inset_Green",
    };

    public static string[] s_minionBanners =
    {
        "BannerNameBlue",
        "BannerNameBlue",
        "BannerNameBlue",
        "BannerNameBlue",
    };

    public static string[] s_miniCardInsets = 
    {
        "CharacterSel_Red", 
        "CharacterSel_Blue", 
        "CharacterSel_purple", 
        "CharacterSel_Green",
    };

    /// <summary>
    /// Parallel arrays: m_animatedSprites[i] is the component on m_spriteContainers[i].
    /// </summary>
    private GameObject[] m_spriteContainers;
    private IMAnimatedSprite[] m_animatedSprites;
    public UISprite m_waitingSprite;
    public UISprite m_coloredBg;    
    
    /// <summary>
    /// m_target is this frame's goal for the front layer, m_jitterPos eases toward m_jitterTarget
    /// to make a slow random wander, and m_positions holds layer offsets from smallest to largest.
    /// </summary>
    Vector2 m_target;
    Vector2 m_jitterTarget;
    Vector2 m_jitterPos;
    Vector2[] m_positions;
    /// <summary>
    /// Vertical shift added to every layer, set from frame offsets in MinionLoaded.
    /// </summary>
    Vector2 m_centeringOffset;

    protected bool m_initialized;
    private MinionUiSheetManager.MinionUiLoadData m_loadData;
    private CMinionItem m_item;

    /// <summary>
    /// Point that replaces the input target while m_stretchTime, counted down in seconds in Update,
    /// is above zero.
    /// </summary>
    Vector2 m_stretchPosition;
    float m_stretchTime;


    /// <summary>
    /// The setter relies on Initialize having built m_animatedSprites.
    /// </summary>
    public CMinionItem MinionItem
    {
        get { return m_item; } 
        set
        {
            // Releases the sheet of the minion being replaced before the new one is requested;
            // assigning null only releases it.
            if (m_item != null)
            {
                MinionUiSheetManager.s_minionUiSheetManager.UnloadMinion(m_item.m_defID);
            }
            m_item = value;
            if (value != null)
            {
                // Layers stay hidden behind the waiting sprite until MinionLoaded reports the
                // sheet as loaded.
                m_waitingSprite.gameObject.SetActive(true);
                for (int i = 0; i < m_animatedSprites.Length; i++)
                {
                    m_animatedSprites[i].gameObject.SetActive(false);
                }

                if (m_coloredBg != null)
                {
                    // charType 1 to 4 maps to index 0 to 3, and anything higher clamps to 3, so
                    // charType 5 uses index 3.
                    m_coloredBg.spriteName = s_minionLargeBackgrounds[Mathf.Min(m_item.m_data.m_charType - 1, 3)];
                }

                // The same m_loadData object is passed on every request, and MinionLoaded receives
                // the load result.
                MinionUiSheetManager.s_minionUiSheetManager.RequestMinion(m_loadData, MinionLoaded, m_item);
            }
        }
    }

    //---------------------------------------------------------
    void Awake()
    {            
        // Allocates the per-layer offsets before Initialize builds the layers.
        m_loadData = new MinionUiSheetManager.MinionUiLoadData();
        m_positions = new Vector2[c_numLayers];    
        m_jitterTarget = Vector2.zero;
        m_jitterPos = Vector2.zero;

        Initialize();
    }

    //-------------------------------------------------------
    void Start()
    {          
    }

    //-------------------------------------------------------
    public virtual void Initialize()
    {
        // The guard keeps repeated calls, including calls from overrides, from creating a second
        // set of containers.
        if (!m_initialized)
        {
            m_spriteContainers = new GameObject[c_numLayers];
            for (int i = 0; i < c_numLayers; i++)
            {
                // Each container is reset to identity under this transform, so Update's
                // localPosition offsets are its only displacement.
                GameObject fob = new GameObject();
                fob.transform.parent = transform;
                fob.name = "Sprite" + i;
                fob.transform.localScale = Vector3.one;
                fob.transform.localPosition = Vector3.zero;
                fob.transform.localRotation = Quaternion.identity;
                m_spriteContainers[i] = fob;
            }

            if (m_spriteContainers != null)
            {
                m_animatedSprites = new IMAnimatedSprite[m_spriteContainers.Length];

                for (int i = 0; i < m_spriteContainers.Length; i++)
                {
                    m_animatedSprites[i] = m_spriteContainers[i].GetComponent<IMAnimatedSprite>();
                    if (m_animatedSprites[i] == null)
                    {
                        m_animatedSprites[i] = m_spriteContainers[i].AddComponent<IMAnimatedSprite>();
                    }
                }
            }

            m_initialized = true;
        }
    }

    //------------------------------------------------------------------
    public void Update()    
    {
        // With no button pressed the input is zero, so the front layer eases back to the centre
        // plus jitter.
        bool mouseDown = Input.GetMouseButton(0);
        Vector2 mousepos = Vector3.zero;
        if(mouseDown)
        {
            mousepos = Input.mousePosition;
            // Maps the pixel position to -1..1 around the screen centre. On a 1920-wide screen, x
            // = 1440 gives (1440 - 960) / 960 = 0.5, a target x of 25.
            mousepos.x -= Screen.width / 2;
            mousepos.y -= Screen.height / 2;
            mousepos.x /= Screen.width / 2;
            mousepos.y /= Screen.height / 2;
        }

        m_target = new Vector2(c_maxFront * mousepos.x, c_maxFront * mousepos.y);

        // A pending stretch overrides the input target until its time runs out; the jitter is
        // still added.
        if (m_stretchTime > 0)
        {
            m_stretchTime -= Time.deltaTime;
            m_target = m_stretchPosition;
        }

        // Random.onUnitSphere's x and y have length at most 1, so the jitter target lies within 30
        // units of the centre.
        if (Vector2.Distance(m_jitterPos, m_jitterTarget) < c_jitterClose)
        {
            m_jitterTarget = Random.onUnitSphere;
            m_jitterTarget.x *= c_jitterStrength;
            m_jitterTarget.y *= c_jitterStrength;
        }
        else
        {
            // Each frame covers a deltaTime fraction of the remaining distance, so the drift slows
            // as it closes in; a new target is chosen once it is within 2 units.
            m_jitterPos = Vector2.Lerp(m_jitterPos, m_jitterTarget, Time.deltaTime);
        }

        m_target += m_jitterPos;
        // Only the front offset is eased, and each layer behind takes half of the previous one, so
        // a front offset of 40 gives 20, 10, 5 and 2.5.
        m_positions[4] = Vector2.Lerp(m_positions[4], m_target, Time.deltaTime);
        m_positions[3] = Vector2.Scale(m_positions[4], new Vector2(0.5f, 0.5f));
        m_positions[2] = Vector2.Scale(m_positions[3], new Vector2(0.5f, 0.5f));
        m_positions[1] = Vector2.Scale(m_positions[2], new Vector2(0.5f, 0.5f));
        m_positions[0] = Vector2.Scale(m_positions[1], new Vector2(0.5f, 0.5f));

        for (int i = 0; i < c_numLayers; i++)
        {
            // The index is reversed: container 0, drawn on top, gets the largest offset
            // m_positions[4], and container 4 gets the smallest.
            m_spriteContainers[c_numLayers - 1 - i].transform.localPosition = (Vector3)(m_positions[i] + m_centeringOffset);
        }
    }

    //---------------------------------------------------
    public void SetStretchToPoint(Vector2 position, float delay)
    {
        // position uses the same -1..1 scale as the mouse input, and delay is how many seconds it
        // holds the target.
        m_stretchPosition = new Vector2(c_maxFront * position.x, c_maxFront * position.y);
        m_stretchTime = delay;
    }

    //------------------------------------------------------------------
    private void MinionLoaded(MinionUiSheetManager.MinionUiLoadData loadData)
    {              
        // Any other status leaves the layers hidden and the waiting sprite showing.
        if(loadData.m_loadStatus == MinionUiSheetManager.LoadStatus.kLoaded)
        {
            m_centeringOffset = Vector2.zero;            

            //start animation and set sprites
            EngineData.SpriteAnimData anim = loadData.m_characterData.m_uiAnim;


            if(anim != null)
            {
                // Both values start at 1000, so each takes the frame value when it is smaller.
                // high comes from frame 0's y offset and low from the last layer frame's bottom
                // padding.
                float high = 1000;
                float low = 1000;
                var frame = anim.GetFrame(0);
                if(frame.m_yOffset < high)
                {
                    high = frame.m_yOffset;
                }
                frame = anim.GetFrame(c_numLayers - 1);
                if(frame.m_paddingBottom < low)
                {
                    low = frame.m_paddingBottom;
                }

                for (int i = 0; i < m_animatedSprites.Length; i++)
                {
                    // m_drawOrder is 1-based, so a value of 1 selects frame 0.
                    int frameNum = loadData.m_characterData.m_drawOrder[i] - 1;
                    m_animatedSprites[i].PlayAnim(anim);
                    m_animatedSprites[i].SetFrame(frameNum);
                    m_animatedSprites[i].Depth = c_spriteDepths + 5 - i;
                    m_animatedSprites[i].gameObject.SetActive(true);
                }

                // Half the difference is used, so high 10 and low 30 give an offset of -10.
                m_centeringOffset.y = (high - low) * .5f;
            }

            m_waitingSprite.gameObject.SetActive(false);
        }
    }
}
