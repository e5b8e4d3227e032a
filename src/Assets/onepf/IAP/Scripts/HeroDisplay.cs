/*
 * Shows a hero as five stacked sprite layers that shift with the pointer to give a parallax
 * effect. Assigning HeroItem releases the previous hero through HeroUiSheetManager, shows a
 * waiting sprite and requests the new sheet. HeroLoaded then gives every layer the same animation,
 * each set to its own frame from the hero's draw order. Each frame, Update steers the most-moved
 * layer toward the pointer or a stretch point, plus a slow random drift, and each further layer
 * moves half as far as the one before it. Awake runs Initialize, which the HeroItem setter relies
 * on, since the setter touches the layer sprites.
 */
using UnityEngine;

public class HeroDisplay : MonoBehaviour
{
    /// <summary>
    /// These arrays are indexed by hero m_charType minus one.
    /// </summary>
    public static string[] s_heroSmallBackgrounds = { "small_bw_red", "small_bw_blue", "small_bw_purple", "small_bw_green" };
    public static string[] s_heroLargBackgrounds = { "BG3", "BG3", "BG3", "BG3" };
    public static string[] s_cardInsets = { "Card_Inset_Red", "Card_Inset_Blue", "Card_Inset_Purple", "Card_Inset_Green" };
    public static string[] s_cardRarityOverlays = { string.Empty, "BronzeBracket", "SilverBracket", "GoldBracket", "GoldBracket3", "GoldBracket3" };
    public static string[] s_socialCardInsets = { "Social_Card_Inset_Blue", "Social_Card_Inset_Blue", "Social_Card_Inset_Blue", "Social_Card_Inset_Blue" };
    public static string[] s_heroBanners = { "BannerNameBlue", "BannerNameBlue", "BannerNameBlue", "BannerNameBlue" };
    /// <summary>
    /// There are five colours, but the HeroItem setter clamps the index to at most 3.
    /// </summary>
    public static Color[] s_heroColors = { new Color(171.0f / 255.0f, 53.0f / 255.0f, 36.0f / 255.0f), new Color(45 / 255.0f, 138 / 255.0f, 189 / 255.0f), new Color(93 / 255.0f, 29 / 255.0f, 133 / 255.0f), new Color(29 / 255.0f, 133 / 255.0f, 43 / 255.0f), new Color(29 / 255.0f, 133 / 255.0f, 43 / 255.0f) };
    public static string[] s_miniCardInsets = { "CharacterSel_Red", "CharacterSel_Blue", "CharacterSel_purple", "CharacterSel_Green" };

    /// <summary>
    /// Update fills positions for exactly five layers by hand.
    /// </summary>
    private const int c_numLayers = 5;
    // Ok so I need an array of the 5 sprites I want to use
    private GameObject[] m_spriteContainers;

    private IMAnimatedSprite[] m_animatedSprites;

    // UI sprite to cover loading...
    public UISprite m_waitingSprite;

    public UISprite m_coloredBg;
    // Maximum displacement of the sprites. Relative to the object's world position.
    private const int c_spriteDepths = 16;
    /// <summary>
    /// Scales a pointer position in the range -1 to 1 to local units, so the target reaches at most
    /// 50 units before jitter is added.
    /// </summary>
    private const float c_maxFront = 50.0f;

    //Random walk to make the rendered look
    private const float c_jitterStrength = 30f;
    /// <summary>
    /// Once the drift comes within this distance of its target, a new target is chosen.
    /// </summary>
    private const float c_jitterClose = 2f;
    private Vector2 m_target;
    private Vector2 m_jitterTarget;
    private Vector2 m_jitterPos;
    /// <summary>
    /// Index 4 follows the target directly, and each lower index holds half of the one above it.
    /// </summary>
    private Vector2[] m_positions;
    /// <summary>
    /// A vertical shift that centres the loaded artwork. It is recomputed on every successful load.
    /// </summary>
    private Vector2 m_centeringOffset;
    protected bool m_initialized = false;

    /// <summary>
    /// One load record is reused for every request this display makes.
    /// </summary>
    private HeroUiSheetManager.HeroUiLoadData m_loadData;


    private CHeroItem m_item;
    private Vector2 m_stretchPosition;
    /// <summary>
    /// While this is above zero, Update aims at m_stretchPosition instead of the pointer.
    /// </summary>
    private float m_stretchTime;
    // Switch out the current set of sprites
    public CHeroItem HeroItem
    {
        get
        {
            return m_item;
        }
        set
        {
            // The previous hero is released before the field changes. Assigning null does only
            // this, and the layers stay as they are.
            if (m_item != null)
            {
                HeroUiSheetManager.s_heroUiSheetManager.UnloadHero(m_item.m_defID);
            }
            m_item = value;
            if (value != null)
            {

                m_waitingSprite.gameObject.SetActive(true);

                for (int i = 0; i < m_animatedSprites.Length; i++)
                {
                    m_animatedSprites[i].gameObject.SetActive(false);
                }
                if (m_coloredBg != null)
                {
                    // m_charType 1 gives index 0, and 5 or more gives index 3. Values below 1 give
                    // a negative index.
                    m_coloredBg.spriteName = s_heroLargBackgrounds[Mathf.Min(m_item.m_data.m_charType - 1, 3)];
                    m_coloredBg.color = s_heroColors[Mathf.Min(m_item.m_data.m_charType - 1, 3)];
                }
                // The sheet loads asynchronously, and HeroLoaded receives the result.
                HeroUiSheetManager.s_heroUiSheetManager.RequestHero(m_loadData, HeroLoaded, m_item);
            }
        }
    }

    private void Awake()
    {
        // m_loadData has to exist before HeroItem is first assigned.
        m_loadData = new HeroUiSheetManager.HeroUiLoadData();
        m_positions = new Vector2[c_numLayers];
        m_jitterTarget = Vector2.zero;
        m_jitterPos = Vector2.zero;
        Initialize();
    }
    // Use this for initialization

    void Start()
    {
    }

    public virtual void Initialize()
    {
        if (!m_initialized)
        {

            // Create the same number of containers as we have sprites. So at the end of the day they all render in the same order.
            m_spriteContainers = new GameObject[c_numLayers];
            // Each layer gets a container at the local origin, named Sprite0 to Sprite4.
            for (int i = 0; i < c_numLayers; i++)
            {
                GameObject container = new GameObject();
                container.transform.parent = this.transform;
                container.name = "Sprite" + i;
                container.transform.localScale = Vector3.one;
                container.transform.localPosition = Vector3.zero;
                container.transform.localRotation = Quaternion.identity;
                m_spriteContainers[i] = container;
            }
            if (m_spriteContainers != null)
            {
                m_animatedSprites = new IMAnimatedSprite[m_spriteContainers.Length];
                for (int j = 0; j < m_spriteContainers.Length; j++)
                {
                    m_animatedSprites[j] = m_spriteContainers[j].GetComponent<IMAnimatedSprite>();
                    if (m_animatedSprites[j] == null)
                    {
                        // A new empty object has no IMAnimatedSprite, so one is added to each
                        // container.
                        m_animatedSprites[j] = m_spriteContainers[j].AddComponent<IMAnimatedSprite>();
                    }

                }
            }
            m_initialized = true;
        }
    }

    public void Update()
    {
        bool mousedown = Input.GetMouseButton(0);
        Vector2 tempPos = Vector3.zero;
        if (mousedown)
        {
            // Maps the pointer to the range -1 to 1 around the screen centre. On a 1024-wide
            // screen, x = 768 gives (768 - 512) / 512 = 0.5, which becomes a target x of 25.
            tempPos = (Vector2)Input.mousePosition;
            tempPos.x -= (Screen.width / 2);
            tempPos.y -= (Screen.height / 2);
            tempPos.x /= (Screen.width / 2);
            tempPos.y /= (Screen.height / 2);

        }
        // When no button is held, the target is zero and the layers drift back to centre.
        m_target = new Vector2(c_maxFront * tempPos.x, c_maxFront * tempPos.y);

        // A stretch point replaces the pointer target until its timer runs out.
        if (m_stretchTime > 0)
        {
            m_stretchTime -= Time.deltaTime;
            m_target = m_stretchPosition;
        }
        if (Vector2.Distance(m_jitterPos, m_jitterTarget) < c_jitterClose)
        {
            // The x and y of a random unit vector lie within radius 1, so the new drift target
            // lies within 30 units.
            m_jitterTarget = (Vector2)Random.onUnitSphere;
            m_jitterTarget.x *= c_jitterStrength;
            m_jitterTarget.y *= c_jitterStrength;
        }
        else
        {
            // Each frame the drift closes a fraction of the gap equal to deltaTime.
            m_jitterPos = Vector2.Lerp(m_jitterPos, m_jitterTarget, Time.deltaTime);
        }
        m_target += m_jitterPos;
        // The leading layer eases toward the target rather than jumping to it.
        m_positions[c_numLayers - 1] = Vector2.Lerp(m_positions[c_numLayers - 1], m_target, Time.deltaTime);
        // Each layer gets half the offset of the one before it. A lead at (40, 0) gives (20, 0),
        // (10, 0), (5, 0) and (2.5, 0).
        m_positions[c_numLayers - 2] = Vector2.Scale(m_positions[c_numLayers - 1], new Vector2(0.5f, 0.5f));
        m_positions[c_numLayers - 3] = Vector2.Scale(m_positions[c_numLayers - 2], new Vector2(0.5f, 0.5f));
        m_positions[c_numLayers - 4] = Vector2.Scale(m_positions[c_numLayers - 3], new Vector2(0.5f, 0.5f));
        m_positions[c_numLayers - 5] = Vector2.Scale(m_positions[c_numLayers - 4], new Vector2(0.5f, 0.5f));
        for (int i = 0; i < c_numLayers; i++)
        {
            // The mapping is reversed, so container 0 gets the full offset m_positions[4] and
            // container 4 gets a sixteenth of it.
            m_spriteContainers[c_numLayers - 1 - i].transform.localPosition = m_positions[i] + m_centeringOffset;
        }

    }

    /// <summary>
    /// position uses the same -1 to 1 space as the pointer. (1, 0) with a delay of 0.5 holds the
    /// target at (50, 0) for half a second.
    /// </summary>
    public void SetStretchToPoint(Vector2 position, float delay)
    {
        m_stretchPosition = new Vector2(c_maxFront * position.x, c_maxFront * position.y);
        m_stretchTime = delay;
    }

    private void HeroLoaded(HeroUiSheetManager.HeroUiLoadData loadData)
    {
        // For any other status the waiting sprite stays visible and the layers stay hidden.
        if (loadData.m_loadStatus == HeroUiSheetManager.LoadStatus.kLoaded)
        {
            m_centeringOffset = Vector2.zero;

            EngineData.SpriteAnimData animData = loadData.m_characterData.m_uiAnim;

            if (animData != null)
            {
                // 1000 acts as an upper cap, so each value becomes the smaller of 1000 and the
                // frame's own value.
                float heightToStartFrame0 = 1000;
                float heightToEndFrame4 = 1000;
                EngineData.AtlasSpriteData data = animData.GetFrame(0);
                if (data.m_yOffset < heightToStartFrame0)
                {
                    heightToStartFrame0 = data.m_yOffset;
                }

                // The animation must have at least five frames for frame 4 to be read.
                data = animData.GetFrame(4);
                if (data.m_paddingBottom < heightToEndFrame4)
                {
                    heightToEndFrame4 = data.m_paddingBottom;
                }
                for (int i = 0; i < m_animatedSprites.Length; i++)
                {
                    // m_drawOrder is one-based, so subtracting one gives the frame index for layer
                    // i.
                    int drawOrder = loadData.m_characterData.m_drawOrder[i] - 1;
                    m_animatedSprites[i].PlayAnim(animData, FixedPoint.Zero);
                    m_animatedSprites[i].SetFrame(drawOrder);
                    // Depths run from 21 for container 0 down to 17 for container 4.
                    m_animatedSprites[i].Depth = c_spriteDepths + m_animatedSprites.Length - i;
                    m_animatedSprites[i].gameObject.SetActive(true);
                }
                // A frame-0 yOffset of 40 and a frame-4 paddingBottom of 10 give a vertical shift
                // of 15.
                m_centeringOffset.y = (heightToStartFrame0 - heightToEndFrame4) * 0.5f;
            }
            m_waitingSprite.gameObject.SetActive(false);
        }
    }

}
