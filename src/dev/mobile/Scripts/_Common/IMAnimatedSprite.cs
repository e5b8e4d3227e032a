/*
 * Plays frame-based sprite animations from SpriteAnimData on NGUI UISprites by advancing a
 * fixed-point frame position. PlayAnim sets up a main sprite and a second base sprite drawn one
 * depth below it, which is used by non-basic anim types. UpdateInternal runs from Update, or from
 * UpdateTick when m_ManualUpdate is set. It advances the frame, handles wrapping, loop counts and
 * callbacks, and calls SetFrame. SetFrame picks the atlas frame for the current facing and mirrors
 * the transform for reflected facings. Each tick also refreshes the box used by CheckCollision,
 * and AutoSort keeps the component registered with IMSpriteSorter while it is enabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class IMAnimatedSprite : MonoBehaviour, System.IComparable<IMAnimatedSprite>
{
    private const float c_piOver2 = Mathf.PI/2.0f;
    private const float c_2pi = Mathf.PI*2.0f;
    /// <summary>
    /// Multiplier on the anim's frame rate. Zero freezes the frame and negative values play
    /// backwards. It is set by PlayAnim and zeroed by StopAnim or when a finite loop count runs
    /// out.
    /// </summary>
    [HideInInspector] public FixedPoint m_animRate;
    /// <summary>
    /// Fractional frame position within one facing's run of frames, kept in [0, numFramesPerFacing)
    /// after each update. Its integer part is the frame shown.
    /// </summary>
    [HideInInspector] public FixedPoint m_currentFrame;
    /// <summary>
    /// Wraps counted since the last PlayAnim. For a finite anim it is clamped to m_numLoops when
    /// playback stops.
    /// </summary>
    [HideInInspector] public int m_loopCount;
    /// <summary>
    /// When true, Update does nothing and the owner must advance the animation through UpdateTick.
    /// </summary>
    public bool m_ManualUpdate;
    /// <summary>
    /// Position used for the collision box instead of transform.localPosition when m_useOtherPos is
    /// true. Init resets m_useOtherPos to false.
    /// </summary>
    public Vector3 m_localPos;
    public bool m_useOtherPos;
    public Color m_initialColor = Color.white;
    [HideInInspector] public bool m_hasCollision;
    /// <summary>
    /// Pixel-perfect size of the current frame, captured in SetFrame before Scale is applied, so
    /// Scale always multiplies the unscaled size.
    /// </summary>
    private Fixed2 m_baseSize;

    private int m_frameNum;
    /// <summary>
    /// Frame number from before the latest UpdateInternal. NewFrame compares it with m_frameNum.
    /// </summary>
    private int m_prevFrameNum;
    /// <summary>
    /// Request from AlignBottom made before a sprite existed. PlayAnim applies it once SetupSprites
    /// has created the sprite.
    /// </summary>
    private bool m_alignBottom;
    private bool m_autoSort;
    /// <summary>
    /// Whether this instance is currently registered with IMSpriteSorter. It keeps Add and Remove
    /// to one call each per registration.
    /// </summary>
    private bool m_sorted;
    /// <summary>
    /// Requested draw depth. It is applied to the main sprite, and to the base sprite one lower.
    /// CompareTo uses this field rather than the sprite's own depth.
    /// </summary>
    public int m_depth;

    [HideInInspector]
    public bool visible = true;

    /// <summary>
    /// True until the first wrap increments m_loopCount. PlayAnim resets the count, so this reads
    /// false after a looping anim's first cycle and after a finite anim ends.
    /// </summary>
    [HideInInspector]
    public bool Playing
    {
        get { return (m_loopCount == 0); }
    }

    private EngineData.SpriteAnimData m_animData;
    public UISpriteData SpriteData { get { return m_currentUiSpriteData; } }

    private Fixed2 m_scale = Fixed2.One;
    /// <summary>
    /// Setting the scale resizes the sprite to m_baseSize times the scale, rounded, and SetFrame
    /// reapplies it whenever a new pixel-perfect size is taken. Example: a 32 by 48 frame at scale
    /// 1.5 becomes 48 by 72.
    /// </summary>
    public Fixed2 Scale {
        get {
            return m_scale;
        }
        set { 
            m_scale = value; 
            m_sprite.width = FixedPoint.RoundToInt(m_scale.x * m_baseSize.x);
            m_sprite.height = FixedPoint.RoundToInt(m_scale.y * m_baseSize.y);
        }
    }

    public int spriteWidth {
        get { return m_sprite.width; }
    }

    public int spriteHeight {
        get { return m_sprite.height; }
    }

    private UISprite m_sprite;
    private UISprite m_baseSprite;
    /// <summary>
    /// Facing row actually used for frame lookup, after reflected facings have been folded back
    /// into [0, numFacings).
    /// </summary>
    private int m_animFacing;
    
    private EngineData.AtlasSpriteData m_currentFrameData;
    private UISpriteData m_currentUiSpriteData;

    /// <summary>
    /// Frame shown by the base sprite for non-basic anim types. OnScreen, SetBoxCollision and the
    /// collision box use it instead of the main frame for those types.
    /// </summary>
    private EngineData.AtlasSpriteData m_currentBaseFrameData;
    private UISpriteData m_currentUiBaseSpriteData;

    /// <summary>
    /// Last non-null panel seen by UpdateInternal. OnScreen returns false until one has been found.
    /// </summary>
    private UIPanel m_panel;
    /// <summary>
    /// Set only on ticks where UpdateInternal called SetFrame, and cleared at the start of every
    /// tick that has a sprite.
    /// </summary>
    [HideInInspector]
    public bool m_frameUpdated;

    /// <summary>
    /// Direction the animation faces. The angle of this vector picks the facing row and whether the
    /// sprite is mirrored.
    /// </summary>
    public Fixed2 m_facingDir = Fixed2.Up;

    public int FrameNum {
        get { return m_frameNum; }
    }

    /// <summary>
    /// Setting true registers with IMSpriteSorter at once only if the object is active in the
    /// hierarchy; otherwise OnEnable or Start registers it later. An error is logged when no
    /// UIAnimatedPanel is found among the parents, but the value is still stored.
    /// </summary>
    public bool AutoSort {
        get { return m_autoSort; }
        set {
            // Init is guarded by m_initialized, so this call only does work if the setter runs
            // before Awake has.
            Init();
            UIAnimatedPanel animPanel = NGUITools.FindInParents<UIAnimatedPanel>(gameObject);
            if (animPanel == null && value )
            {
                DebugConsole.LogError("Autosort not under correct parent - change " + name);
            }
            m_autoSort = value;
            if (value && !m_sorted && gameObject.activeInHierarchy) {
                IMSpriteSorter.Singleton().Add(this);
                m_sorted = true;
            } else if (!value && m_sorted) {
                IMSpriteSorter.Singleton().Remove(this);
                m_sorted = false;
            }
        }
    }

    public UISprite Sprite {
        get { return m_sprite; } 
    }

    public Color color {
        get
        {
            if (m_sprite == null)
            {
                return Color.white;
            }
            return m_sprite.color;
        }
        set {
            if (m_sprite != null)
            {
                m_sprite.color = value;
            }
        }
    }

    public int numFrames {
        get {
            if (m_animData == null)
            {
                return 0;
            }
            return m_animData.numFramesPerFacing; 
        }
    }
    
    public int numFacings {
        get {
            if (m_animData == null)
            {
                return 0;
            }
            return m_animData.m_numFacings; 
        }
    }
    
    /// <summary>
    /// An m_numLoops of zero means the anim loops without end. UpdateInternal only stops playback
    /// when m_numLoops is above zero.
    /// </summary>
    public bool isLooping {
        get {
            if (m_animData == null)
            {
                return false;
            }
            return (m_animData.m_numLoops == 0); 
        }
    }
    public delegate void AnimationPlayEvent();
    public AnimationPlayEvent AnimationCompleteCB { get; set; }
    public AnimationPlayEvent AnimationLoopedCB { get; set; }

    public UIAtlas Atlas {
        get {
            if (m_sprite == null)
            {
                return null;
            }
            return m_sprite.atlas;
        }
    }
    /// <summary>
    /// Reads the sprite's own depth, or 0 with no sprite. Writing also stores m_depth, so the value
    /// is kept until SetupSprites creates the sprites.
    /// </summary>
    public int Depth {
        get
        {
            if (m_sprite == null)
            {
                return 0;
            }
            return m_sprite.depth; 
        }
        set
        {
            m_depth = value;
            if (m_sprite != null)
            {
                m_sprite.depth = value;
            }
            if (m_baseSprite != null)
            {
                // The base image sits one depth lower so the main frame draws on top of it.
                m_baseSprite.depth = value-1;
            }
        }
    }

    /// <summary>
    /// True only on the tick where the shown frame changed to frameNum, because m_prevFrameNum
    /// holds the frame from before that tick's update.
    /// </summary>
    public bool NewFrame(int frameNum)
    {
        return (m_frameNum == frameNum && !(m_prevFrameNum == frameNum));
    }
    
    public bool IsPlayingAnim(EngineData.SpriteAnimData sad)
    {
        return (m_animData == sad);
    }

    /// <summary>
    /// Angle of the vector in [0, 2π), with the components passed to Atan2 in (x, y) order.
    /// Negative results are shifted up by a full turn.
    /// </summary>
    private FixedPoint Angle(Fixed2 a)
    {
        FixedPoint ang = FixedPoint.Atan2(a.x, a.y);
        if (ang < FixedPoint.Zero)
        {
            ang += FixedPoint.TWOPI;
        }
        return ang;
    }

    /// <summary>
    /// Same as Angle(a), but subtracts a fixed offset before wrapping so every facing lookup can be
    /// rotated by PROJECT_ANGLE_ADJUST.
    /// </summary>
    private FixedPoint Angle(Fixed2 a, FixedPoint adjust)
    {
        FixedPoint ang = FixedPoint.Atan2(a.x, a.y);
        ang -= adjust;
        if (ang < FixedPoint.Zero)
        {
            ang += FixedPoint.TWOPI;
        }
        return ang;
    }
    
    /// <summary>
    /// Offset subtracted from every facing angle. Its raw value is compared with zero, so the plain
    /// Angle is used when no offset is set.
    /// </summary>
    public static FixedPoint PROJECT_ANGLE_ADJUST = FixedPoint.Zero;
    /// <summary>
    /// When true, four-facing anims take their facing from the c_hackedAngles lookup instead of
    /// equal angular steps.
    /// </summary>
    public static bool HACKED_ROTATION = false;
    private static int c_hackedAnglesWidth = 5;
    /// <summary>
    /// Holds one entry per 5-degree bin of a full turn, 72 entries in all, filled once in Init.
    /// Non-negative entries are facings and negative entries encode mirrored facings.
    /// </summary>
    private static int[] c_hackedAngles = new int[360/c_hackedAnglesWidth];
    private static bool c_hackedAnglesInit = false;

    /// <summary>
    /// Turns the angle into a bin index: degrees divided by the bin width, rounded, with the modulo
    /// sending a rounded 72 back to bin 0. A negative entry -(k+1) becomes maxFacing - k; with
    /// maxFacing 7, an entry of -1 gives 7 and -4 gives 4.
    /// </summary>
    private int HackedFacing(FixedPoint angle, int maxFacing)
    {
        FixedPoint deg = angle * (FixedPoint.Rad2Deg / FixedPoint.FromInt(c_hackedAnglesWidth));
        int deg_int = deg.RoundToInt();
        deg_int = deg_int % c_hackedAngles.Length;
        int face = c_hackedAngles[deg_int];
        if (face < 0)
        {
            face = -(face+1);
            face = maxFacing - face;
        }
        return face;
    }
    
    /// <summary>
    /// Makes the same facing choice as UpdateFacing but returns it, reporting mirroring through
    /// flipped instead of touching the transform. Needs m_animData to be set.
    /// </summary>
    public int DirectionToFacing(out bool flipped)
    {
        int face = 0;
        int faces = m_animData.m_numFacings;
        flipped = false;
        FixedPoint angle;
        if (PROJECT_ANGLE_ADJUST.rawValue != FixedPoint.Zero.rawValue)
        {
            angle = Angle(m_facingDir, PROJECT_ANGLE_ADJUST);
        }
        else
        {
            angle = Angle(m_facingDir);
        }
        // maxFacing is the highest index on the full circle of mirrored facings. With equal steps
        // and 5 facings it is 8; with the lookup and 4 facings it is 7.
        int maxFacing;
        if (HACKED_ROTATION && faces == 4)
        {
            maxFacing = (faces*2)-1;
        }
        else
        {
            maxFacing = (faces-1)*2;
        }

        // A single facing never changes row; it is only mirrored once the angle passes π.
        if (faces == 1)
        {
            if (angle > FixedPoint.PI)
            {
                flipped = true;
            }
        }
        else
        {
            if (HACKED_ROTATION && faces == 4)
            {
                face = HackedFacing(angle, maxFacing);
                if (face > maxFacing)
                {
                    face = 0;
                }
            }
            else
            {
                // Splits the circle into steps of π/(faces-1) and rounds. With 5 facings the steps
                // are 45 degrees: 90 degrees gives 2 and 225 gives 5. 350 rounds to 8, which is
                // past maxFacing - 1 and wraps to 0.
                angle /= FixedPoint.PI / FixedPoint.FromInt(faces - 1);
                face = FixedPoint.RoundToInt(angle);
                if (face > maxFacing - 1)
                {
                    face = 0;
                }
            }
            // Indices past the last real facing are mirror images. With 5 facings, 5 becomes 8 - 5
            // = 3 and is flagged as flipped.
            if (face > faces - 1)
            {
                face = maxFacing - face;
                flipped = true;
            }
        }
        return face;
    }
    
    /// <summary>
    /// Applies the facing choice to this sprite: it stores the row in m_animFacing and mirrors by
    /// negating the x scale. SetFrame calls it on every frame change.
    /// </summary>
    private void UpdateFacing()
    {
        int faces = m_animData.m_numFacings;
        FixedPoint angle;
        if (PROJECT_ANGLE_ADJUST.rawValue != FixedPoint.Zero.rawValue)
        {
            angle = Angle(m_facingDir, PROJECT_ANGLE_ADJUST);
        }
        else
        {
            angle = Angle(m_facingDir);
        }
        int maxFacing;
        if (HACKED_ROTATION && faces == 4)
        {
            maxFacing = (faces * 2) - 1;
        }
        else
        {
            maxFacing = (faces - 1) * 2;
        }
        // The local scale is rebuilt from one on every call, so any other scale set on this
        // transform is overwritten by the next SetFrame.
        Vector3 scale = Vector3.one;

        if (faces == 1)
        {
            m_animFacing = 0;
            if (angle > FixedPoint.PI)
            {
                scale.x = -1;
            }
        }
        else
        {
            int face = 0;
            if (HACKED_ROTATION && faces == 4)
            {
                face = HackedFacing(angle, maxFacing);
                if (face > maxFacing)
                {
                    face = 0;
                }
            }
            else
            { 
                angle /= FixedPoint.PI / FixedPoint.FromInt(faces-1);
                face = FixedPoint.RoundToInt(angle);
                if (face > maxFacing - 1)
                {
                    face = 0;
                }
            }
    
            m_animFacing = face;
            if (face > faces-1)
            {
                scale.x = -scale.x;
                m_animFacing = maxFacing - face;
            }
        } 
        transform.localScale = scale;
    }
    
    /// <summary>
    /// With no sprite yet, only the request is stored. With a sprite, the pivot moves to the bottom
    /// and the local position is put back unchanged.
    /// </summary>
    public void AlignBottom()
    {
        m_alignBottom = true;
        if (m_sprite != null)
        {
            Vector3 p = m_sprite.cachedTransform.localPosition;
            m_sprite.pivot = UIWidget.Pivot.Bottom;
            m_sprite.cachedTransform.localPosition = p;
            m_alignBottom = false;
        }
    }
    
    public void AlignCenter()
    {
        if (m_sprite != null)
        {
            Vector3 p = m_sprite.cachedTransform.localPosition;
            m_sprite.pivot = UIWidget.Pivot.Center;
            m_sprite.cachedTransform.localPosition = p;
        }
    }
    
    public void AlignLeft()
    {
        if (m_sprite != null)
        {
            Vector3 p = m_sprite.cachedTransform.localPosition;
            m_sprite.pivot = UIWidget.Pivot.Left;
            m_sprite.cachedTransform.localPosition = p;
        }
    }

    private void Awake()
    {
		Init();
    }

    /// <summary>
    /// Registration is also tried here and in OnEnable, and m_sorted keeps an instance from being
    /// added twice.
    /// </summary>
    private void Start()
    {
        if (m_autoSort && !m_sorted)
        {
            IMSpriteSorter.Singleton().Add(this);
            m_sorted = true;
        }
    }
    
    /// <summary>
    /// Gives a rough visibility test. A sprite in a soft-clipped panel always counts as on screen;
    /// missing data or near-zero alpha counts as off screen. Otherwise the frame's original size,
    /// trimmed by padding, is placed around transform.localPosition and compared with half the
    /// screen size around the origin.
    /// </summary>
    public bool OnScreen()
    {
        if (m_sprite == null || m_panel == null)
        {
            return false;
        }
        if (m_panel.clipping == UIDrawCall.Clipping.SoftClip)
        {
            return true;
        }
        if (m_sprite.alpha < 0.001f)
        {
            return false;
        }
        if (m_animData == null)
        {
            return false;
        }
        EngineData.AtlasSpriteData atlasData = m_currentFrameData;
        UISpriteData uiData = m_currentUiSpriteData;
        // Non-basic anims measure the base frame instead of the main frame.
        if (m_animData.m_animType != EngineData.SpriteAnimData.AnimType.kBasic) {
            atlasData = m_currentBaseFrameData;
            uiData = m_currentUiBaseSpriteData;
        }
        
        float width = atlasData.m_originalWidth;
        float height = atlasData.m_originalHeight;
        // x0 and x1 are the left and right edges, y0 is the top and y1 the bottom. Example: width
        // 100 at x 0 with left padding 10 gives x0 = -40.
        float x0 = ((float)transform.localPosition.x) - width * 0.5f + uiData.paddingLeft;
        float x1 = ((float)transform.localPosition.x) + width * 0.5f - uiData.paddingRight;
        float y0 = ((float)transform.localPosition.y) + height*0.5f  - uiData.paddingTop;
        float y1 = ((float)transform.localPosition.y) - height * 0.5f + uiData.paddingBottom;
        
        // Each test rejects the box only when it lies wholly beyond one screen edge, so a partial
        // overlap counts as on screen.
        if (x0 > Screen.width*0.5f)
        {
            return false;
        }
        if (x1 < -Screen.width*0.5f)
        {
            return false;
        }
        if (y1 > Screen.height*0.5f)
        {
            return false;
        }
        if (y0 < -Screen.height*0.5f)
        {
            return false;
        }
        return true;
    }

    private void SetVisibility()
    {
    }

    private bool m_initialized;

    /// <summary>
    /// Creates this instance's collision containers and, on the first instance only, builds the
    /// shared c_hackedAngles table. It is called from Awake and the AutoSort setter, and
    /// m_initialized makes later calls return at once.
    /// </summary>
    private void Init()
    {
        if (m_initialized)
        {
            return;
        }
        m_AABB = new IMAABB();
        m_collisions = new List<IMAnimatedSprite>();
        m_collisionsAlt = new List<IMAnimatedSprite>();
        m_initialized = true;
        m_useOtherPos = false;

        if (!c_hackedAnglesInit)
        {
            float[] limits = new float[] { 
                37.01f,
                66.14f,
                113.9f,
                143.0f,
                217.0f,
                246.1f,
                293.86f,
                322.99f
            };
            // contents[i] is the table value for the span ending at midpoints[i]. HackedFacing
            // decodes the negative values as mirrored facings.
            int[] contents = new int[] { 0,1,2,3,-4,-3,-2,-1 };
            float[] midpoints = new float[limits.Length];
            bool fillToEnd = true;
            float backTrack = 0;
            // Each midpoint lies halfway between a limit and the next one, and the last wraps
            // round to the first limit. If that last midpoint passes 360, it is clamped to 360 and
            // the excess is kept in backTrack.
            for (int i = 0; i < limits.Length; i++)
            {
                if (i < limits.Length-1)
                {
                    float w = limits[i + 1] - limits[i];
                    midpoints[i] = limits[i] + w / 2;
                }
                if (i == limits.Length-1)
                {
                    float previousw = limits[i] - 360;
                    float currentw = limits[0] - previousw;
                    float x = limits[i] + currentw / 2;
                    if (x > 360)
                    {
                        fillToEnd = false;
                        midpoints[i] = 360;
                        backTrack = x - 360;
                    }
                    else
                    {
                        fillToEnd = true;
                        midpoints[i] = x;
                    }
                }
            }
            int c = 0;
            // Fills the bins from the previous midpoint's bin up to, but not including, this
            // midpoint's bin with contents[i]. Each value thus covers the bins ending at its
            // midpoint, rounded to the bin width.
            for (int i = 0; i < midpoints.Length; i++)
            {
                int v = contents[i];
                float m = midpoints[i];
                int cm = Mathf.RoundToInt(m / c_hackedAnglesWidth);
                for (int j = c; j < cm; j++)
                {
                    c_hackedAngles[j] = v;
                }
                c = cm;
            }
            // Handles the bins at the wrap. Any excess past 360 overwrites the first bins with the
            // last value; otherwise the remaining bins up to the end take contents[0].
            if (!fillToEnd)
            {
                int o = Mathf.RoundToInt(backTrack / c_hackedAnglesWidth);
                for (int i = 0; i < o; i++ )
                {
                    c_hackedAngles[i] = contents[contents.Length-1];
                }
            }
            else
            {
                for (int i = c; i < c_hackedAngles.Length; i++ )
                {
                    c_hackedAngles[i] = contents[0];
                }
            }
            c_hackedAnglesInit = true;
        }
    }

    private void OnEnable()
    {
        if (m_autoSort && !m_sorted)
        {
            IMSpriteSorter.Singleton().Add(this);
            m_sorted = true;
        }
    }

    /// <summary>
    /// Unregisters on disable so the sorter only holds enabled instances. m_autoSort stays set, so
    /// OnEnable can register again.
    /// </summary>
    private void OnDisable()
    {
        if (m_autoSort && m_sorted)
        {
            IMSpriteSorter.Singleton().Remove(this);
            m_sorted = false;
        }
    }

    /// <summary>
    /// Going through the AutoSort setter unregisters from IMSpriteSorter at shutdown; it also runs
    /// Init and the parent check.
    /// </summary>
    private void OnApplicationQuit()
    {
        AutoSort = false;
    }

    /// <summary>
    /// Advances by TickManager.deltaTimeAnimFP each frame, unless m_ManualUpdate hands control to
    /// UpdateTick.
    /// </summary>
    private void Update()
    {
        if (!m_ManualUpdate)
        {
            UpdateInternal(TickManager.deltaTimeAnimFP);
        }
    }

    public void UpdateTick(FixedPoint deltaTime)
    {
        UpdateInternal(deltaTime);
    }

    /// <summary>
    /// Runs one animation step. It advances the fractional frame, wraps it and counts loops, shows
    /// a new frame only when the integer frame changes, then refreshes the collision box. A
    /// non-zero m_animRate needs m_animData to be set.
    /// </summary>
    private void UpdateInternal(FixedPoint deltaTime)
    {
        // Recorded before the early return, so NewFrame stays false on ticks without a sprite.
        m_prevFrameNum = m_frameNum;
        if (m_sprite == null)
        {
            return;
        }
        m_frameUpdated = false;
        // Keeps the last known panel for OnScreen while the sprite is without one.
        if (m_sprite.panel != null)
        {
            m_panel = m_sprite.panel;
        }
        bool callComplete = false;
        if (m_animRate == 0)
        {
            SetVisibility();
        }
        else
        {
            // Frames advanced are rate × delta time × the anim's frame rate. For example, rate 1,
            // frame rate 12 and delta 0.25 add 3 frames.
            FixedPoint newFrame = m_currentFrame + m_animRate * deltaTime * m_animData.m_frameRate;
            int newFrameInt = newFrame.ToInt();
            
            bool wrapped = false;
            // this is basically looping code
            if (m_animRate > FixedPoint.zero && newFrameInt >= m_animData.numFramesPerFacing)
            {
                wrapped = true;
                // Forward wraps restart after the lead-in frames. Example: with 10 frames per
                // facing and 2 lead-in frames, 9.6 advanced by 0.6 gives 10.2, then 10.2 - 10 + 2
                // = 2.2, shown as frame 2.
                newFrame = newFrame - (FixedPoint)m_animData.numFramesPerFacing;
                newFrame = newFrame + (FixedPoint)m_animData.m_leadInFrames;
            }
            else if (m_animRate < FixedPoint.Zero && newFrame < FixedPoint.zero)
            {
                // Backward wraps are only flagged here. Repeat below brings the negative position
                // back into range, with no lead-in offset.
                wrapped = true;
            }
             
            newFrame = FixedPoint.Repeat(newFrame, (FixedPoint)m_animData.numFramesPerFacing);
            newFrameInt = newFrame.ToInt();
            // Loop bookkeeping and SetFrame run only when the integer frame changes, so a tick
            // that stays within one frame leaves the sprite untouched.
            if (newFrameInt != m_currentFrame.ToInt())
            {
                // OK, we've moved to a new frame
                bool finalFrame = true;
                if (wrapped)
                {
                    if (AnimationLoopedCB != null)
                    {
                       AnimationLoopedCB.Invoke();
                    }

                    m_loopCount++;
                    // When a finite anim has used all its loops, the rate drops to zero and the
                    // position stays where it was before the wrap, so the frame already shown
                    // stays on screen. The completion callback waits until the collision box is
                    // updated.
                    if (m_animData.m_numLoops > 0 && m_loopCount >= m_animData.m_numLoops)
                    {
						m_loopCount = m_animData.m_numLoops;
                        finalFrame = false;
                        m_animRate = FixedPoint.zero;
                        newFrame = m_currentFrame;
                        callComplete = true;
                    }                    
                }
                if (finalFrame)
                {
                    SetFrame(newFrameInt);
                    m_frameUpdated = true;
                }
            }
            
            m_currentFrame = newFrame;
            SetVisibility();
            m_frameNum = newFrameInt;
        }

        // Non-basic anims size the collision box from the base frame.
        if (m_animData != null) {
            UISpriteData activeSpriteData = m_currentUiSpriteData;
            if (m_animData.m_animType != EngineData.SpriteAnimData.AnimType.kBasic) {
                activeSpriteData = m_currentUiBaseSpriteData;
            }
            if (m_useOtherPos) {
                m_AABB.Update((Vector4)m_localPos, activeSpriteData);
            } else {
                m_AABB.Update((Vector4)transform.localPosition, activeSpriteData);
            }
        }
        // Cleared on every tick that gets past the early return.
        m_orderedList = null;
        // Invoked last, so a handler that starts another anim is not overwritten by the rest of
        // this tick.
        if (callComplete && AnimationCompleteCB != null)
        {
            AnimationCompleteCB.Invoke();
        }
    }

    /// <summary>
    /// Fits a BoxCollider to the visible area. The size comes from the sprite data, the centre is
    /// offset by the padding difference, then shifted by half the sprite size away from the pivot
    /// edge. Returns without change before any frame has been set.
    /// </summary>
    public void SetBoxCollision(BoxCollider box)
    {
		if (m_currentUiSpriteData == null) {
			return;
		}
        float height = m_sprite.height;
        float width = m_sprite.width;
        
        UISpriteData activeSpriteData = m_currentUiSpriteData;
        if (m_animData.m_animType != EngineData.SpriteAnimData.AnimType.kBasic) {
            height = m_baseSprite.height;
            width = m_baseSprite.width;
            activeSpriteData = m_currentUiBaseSpriteData;
        }
        // Example: left padding 4 and right padding 2 give center.x = 1. With a Bottom pivot and
        // height 40, center.y then gains 20, because the sprite extends upward from its pivot.
        Vector3 center = new Vector3((activeSpriteData.paddingLeft - activeSpriteData.paddingRight) * 0.5f, (activeSpriteData.paddingBottom - activeSpriteData.paddingTop) * 0.5f, 0);
        switch (m_sprite.pivot)
        {
            case UIWidget.Pivot.BottomLeft:
            case UIWidget.Pivot.Bottom:
            case UIWidget.Pivot.BottomRight:
                center.y += height*0.5f;
                break;
            case UIWidget.Pivot.TopLeft:
            case UIWidget.Pivot.Top:
            case UIWidget.Pivot.TopRight:
                center.y -= height*0.5f;
                break;
        }
        switch (m_sprite.pivot)
        {
            case UIWidget.Pivot.TopLeft:
            case UIWidget.Pivot.Left:
            case UIWidget.Pivot.BottomLeft:
                center.x += width*0.5f;
                break;
            case UIWidget.Pivot.TopRight:
            case UIWidget.Pivot.Right:
            case UIWidget.Pivot.BottomRight:
                center.x -= width*0.5f;
                break;
        }
        box.center = center;
        // The size uses the sprite data rather than the scaled widget, so Scale does not change
        // the box size.
        box.size = new Vector3(activeSpriteData.width, activeSpriteData.height, 0);
    }
    
    /// <summary>
    /// Reuses an existing UISprite as the main sprite or adds one, then adds a second UISprite on
    /// the same GameObject as the base sprite. Needs m_animData, since the base sprite is enabled
    /// only for non-basic anim types.
    /// </summary>
    private void SetupSprites()
    {
        if (m_sprite == null)
        {
            m_sprite = gameObject.GetComponent<UISprite>();
            
            if (m_sprite == null)
            {
                m_sprite = gameObject.AddComponent<UISprite>();
                m_sprite.depth = m_depth;
            }
        }
        
        if (m_baseSprite == null)
        {
            m_baseSprite = gameObject.AddComponent<UISprite>();
            m_baseSprite.depth = m_depth-1;
        }
        
        if (m_animData.m_animType != EngineData.SpriteAnimData.AnimType.kBasic) {
            m_baseSprite.enabled = true;
        } else {
            m_baseSprite.enabled = false;
        }
    }
    
    /// <summary>
    /// Start routine shared by the public overloads. It resets position, rate, facing and loop
    /// count, prepares sprites, colour and alignment, assigns atlases, then shows the start frame
    /// and the sprites.
    /// </summary>
    private void PlayAnim(EngineData.SpriteAnimData spriteAnimData, FixedPoint rateMultiplier, FixedPoint startFrame, Fixed2 facingDir)
    {
        m_currentFrame = startFrame;
        m_animData = spriteAnimData;
        m_animRate = rateMultiplier;
        m_facingDir = facingDir;
        m_frameNum = (int)startFrame;
        m_loopCount = 0;
        
        SetupSprites();
        
        // m_initialColor is reapplied on every play, replacing any colour set since.
        color = m_initialColor;
        if (m_alignBottom)
        {
            AlignBottom();
        }
        
        // The main sprite always uses this anim's atlas. The base sprite uses the same atlas for
        // kDeltaFromFirstFrame and the base anim's atlas for kDeltaFromBase.
        UIAtlas atlas = m_animData.textureAtlasData.nguiAtlas;
        if (m_animData.m_animType == EngineData.SpriteAnimData.AnimType.kDeltaFromFirstFrame)
        {
            m_baseSprite.atlas = atlas;
        }
        else if (m_animData.m_animType == EngineData.SpriteAnimData.AnimType.kDeltaFromBase)
        {
            UIAtlas baseAtlas = m_animData.m_baseAnim.textureAtlasData.nguiAtlas;
            m_baseSprite.atlas = baseAtlas;
        }
        // SetFrame after sprites set up
        m_sprite.atlas = atlas;
        SetFrame((int)startFrame);
        
        ShowSprite(true);
    }
    
    /// <summary>
    /// Clears both sprites, drops the anim data and hides them. Until the next PlayAnim, SetFrame
    /// and SetFrameNoFacings cannot be used, and UpdateInternal only does its per-tick bookkeeping
    /// because the rate is zero.
    /// </summary>
    public void StopAnim()
    {
        if (m_sprite != null)
        {
            m_sprite.SetAtlasSprite(null);
            m_sprite.spriteName = string.Empty;
        }
        if (m_baseSprite != null)
        {
            m_baseSprite.SetAtlasSprite(null);
            m_baseSprite.spriteName = string.Empty;
        }
        m_currentFrame = FixedPoint.zero;
        m_animData = null;
        m_animRate = FixedPoint.zero;

        m_currentUiSpriteData = null;
        m_currentFrameData = null;
        m_currentUiBaseSpriteData = null;
        m_currentBaseFrameData = null;

        ShowSprite(false);
        
    }   
    
    /// <summary>
    /// Shows frame frameNum of the current facing. It refreshes the facing from m_facingDir, looks
    /// the frame up in the anim's flattened frame list and resizes the sprite to its pixel-perfect
    /// size times Scale. For delta anim types it also updates the base sprite.
    /// </summary>
    public void SetFrame(int frameNum)
    {
        UpdateFacing();
        int newFacingFrame = m_animFacing;
        // Reflects an index past the last facing back into range; for example, with 5 facings
        // index 6 becomes 2.
        if (newFacingFrame >= m_animData.m_numFacings) {
            int maxFacing = m_animData.m_numFacings - 1;
            newFacingFrame = 2 * maxFacing - newFacingFrame;
        }

        // Frames are stored facing by facing, so facing 2 with 8 frames per facing and frame 3
        // gives index 19.
        int nextFrame = newFacingFrame*m_animData.numFramesPerFacing + frameNum;
        
        m_currentUiSpriteData = m_animData.GetuiSpriteData(nextFrame);
        m_sprite.SetAtlasSprite(m_currentUiSpriteData);
        m_currentFrameData = m_animData.GetFrame(nextFrame);
        
        // MakePixelPerfect sets the native size, which is stored as m_baseSize before the scale is
        // reapplied.
        m_sprite.MakePixelPerfect();
        m_baseSize.x = (FixedPoint)m_sprite.width;
        m_baseSize.y = (FixedPoint)m_sprite.height;
        m_sprite.width = FixedPoint.RoundToInt(m_scale.x * m_baseSize.x);
        m_sprite.height = FixedPoint.RoundToInt(m_scale.y * m_baseSize.y);
        
        // Set Base information
        if (m_animData.m_animType == EngineData.SpriteAnimData.AnimType.kDeltaFromFirstFrame)
        {
            // kDeltaFromFirstFrame draws this facing's first frame of the same anim underneath.
            int firstFrame = newFacingFrame*m_animData.numFramesPerFacing;
            m_currentUiBaseSpriteData = m_animData.GetuiSpriteData(firstFrame);
            m_baseSprite.SetAtlasSprite(m_currentUiBaseSpriteData);
            m_currentBaseFrameData = m_animData.GetFrame(firstFrame);
            m_baseSprite.MakePixelPerfect();
        }
        else if (m_animData.m_animType == EngineData.SpriteAnimData.AnimType.kDeltaFromBase)
        {
            // kDeltaFromBase draws the first frame of the same facing from m_baseAnim, indexed
            // with the base anim's own frames per facing.
            int firstFrame = newFacingFrame*m_animData.m_baseAnim.numFramesPerFacing;
            m_currentUiBaseSpriteData = m_animData.m_baseAnim.GetuiSpriteData(firstFrame);
            m_baseSprite.SetAtlasSprite(m_currentUiBaseSpriteData);
            m_currentBaseFrameData = m_animData.m_baseAnim.GetFrame(firstFrame);
            m_baseSprite.MakePixelPerfect();
        }
        if (m_animData.m_animType == EngineData.SpriteAnimData.AnimType.kDeltaFromFirstFrame) 
        {
            // can skip drawing frame zero that is kDeltaFromFirstFrame
            if (frameNum == 0 && m_sprite.enabled)
            {
                m_sprite.enabled = false;
            }
            else if (!m_sprite.enabled)
            {
                m_sprite.enabled = true;
            }
        }
    }
    
    /// <summary>
    /// Shows a frame by its absolute index across all facings, clamped to [0, m_numFrames - 1];
    /// with 32 frames, 40 shows 31. It neither reads m_facingDir nor changes the transform scale,
    /// and the base sprite always uses frame 0.
    /// </summary>
    public void SetFrameNoFacings(int frame)
    {
        if (frame < 0)
        {
            frame = 0;
        }
        if (frame >= m_animData.m_numFrames)
        {
            frame = m_animData.m_numFrames - 1;
        }
        
        m_currentUiSpriteData = m_animData.GetuiSpriteData(frame);
        m_sprite.SetAtlasSprite(m_currentUiSpriteData);
        m_currentFrameData = m_animData.GetFrame(frame);
        m_sprite.MakePixelPerfect();
        m_baseSize.x = (FixedPoint)m_sprite.width;
        m_baseSize.y = (FixedPoint)m_sprite.height;
        m_sprite.width = FixedPoint.RoundToInt(m_scale.x * m_baseSize.x);
        m_sprite.height = FixedPoint.RoundToInt(m_scale.y * m_baseSize.y);
        
        // Set Base information
        if (m_animData.m_animType == EngineData.SpriteAnimData.AnimType.kDeltaFromFirstFrame)
        {
            int firstFrame = 0;
            m_currentUiBaseSpriteData = m_animData.GetuiSpriteData(firstFrame);
            m_baseSprite.SetAtlasSprite(m_currentUiBaseSpriteData);
            m_currentBaseFrameData = m_animData.GetFrame(firstFrame);
            m_baseSprite.MakePixelPerfect();
        }
        else if (m_animData.m_animType == EngineData.SpriteAnimData.AnimType.kDeltaFromBase)
        {
            int firstFrame = 0;
            m_currentUiBaseSpriteData = m_animData.m_baseAnim.GetuiSpriteData(firstFrame);
            m_baseSprite.SetAtlasSprite(m_currentUiBaseSpriteData);
            m_currentBaseFrameData = m_animData.m_baseAnim.GetFrame(firstFrame);
            m_baseSprite.MakePixelPerfect();
        }
        if (m_animData.m_animType == EngineData.SpriteAnimData.AnimType.kDeltaFromFirstFrame) 
        {
            // can skip drawing frame zero that is kDeltaFromFirstFrame
            if (frame == 0 && m_sprite.enabled)
            {
                m_sprite.enabled = false;
            }
            else if (!m_sprite.enabled)
            {
                m_sprite.enabled = true;
            }
        }
    }

    /// <summary>
    /// Enables or hides both sprites, adding the base sprite if it is missing. When showing a basic
    /// anim, the base sprite's state is left alone, so SetupSprites' choice to disable it stands.
    /// </summary>
    public void ShowSprite(bool show) {
        if (m_sprite == null)
        {
            m_sprite = gameObject.GetComponent<UISprite>();
        }
        if (m_baseSprite == null) {
            m_baseSprite = gameObject.AddComponent<UISprite>();
        }
        
        if (m_sprite != null)
        {
            m_sprite.enabled = show;
        }

        if (m_baseSprite != null)
        {
            if (!show || m_animData == null) {
                m_baseSprite.enabled = show;
            } else {
                if (m_animData.m_animType != EngineData.SpriteAnimData.AnimType.kBasic) {
                    m_baseSprite.enabled = show;
                }
            }
        }
    }

    public void PlayAnim(EngineData.SpriteAnimData spriteAnimData)
    {
        PlayAnim(spriteAnimData, FixedPoint.One);
    }

    public void PlayAnimWithFacing(EngineData.SpriteAnimData spriteAnimData, Fixed2 facingDir)
    {
        PlayAnimWithFacing(spriteAnimData, facingDir, FixedPoint.One);
    }

    public void PlayAnim(EngineData.SpriteAnimData spriteAnimData, int rateMultiplier)
    {
        PlayAnim(spriteAnimData, (FixedPoint)rateMultiplier);
    }
    
    /// <summary>
    /// Zero or positive rates start at frame 0. Every overload without a facing argument plays
    /// facing Fixed2.Up.
    /// </summary>
    public void PlayAnim(EngineData.SpriteAnimData spriteAnimData, FixedPoint rateMultiplier)
    {
        // can still play backwards if rate is negative
        if (rateMultiplier >= FixedPoint.Zero)
        {
            PlayAnim(spriteAnimData, rateMultiplier, FixedPoint.zero, Fixed2.Up);
        }
        else
        {
            //negative rate forces start on last frame
            PlayAnim(spriteAnimData, rateMultiplier, FixedPoint.FromParts(spriteAnimData.numFramesPerFacing-1,999), Fixed2.Up);
        }
    }
    
    public void PlayAnimWithFacing(EngineData.SpriteAnimData spriteAnimData, Fixed2 facingDir, FixedPoint rateMultiplier)
    {
        // can still play backwards if rate is negative
        if (rateMultiplier >= FixedPoint.zero)
        {
            PlayAnim(spriteAnimData, rateMultiplier, FixedPoint.zero, facingDir);
        }
        else
        {
            //negative rate forces start on last frame
            PlayAnim(spriteAnimData, rateMultiplier, FixedPoint.FromParts(spriteAnimData.numFramesPerFacing-1,999), facingDir);
        }   
    }
    
    public void PlayAnimWithFacing(EngineData.SpriteAnimData spriteAnimData, Fixed2 facingDir, FixedPoint rateMultiplier, FixedPoint startFrame)
    {
        PlayAnim(spriteAnimData, rateMultiplier, startFrame, facingDir);
    }
    
    public void PlayAnimWithFacingRandomStartFrame(EngineData.SpriteAnimData spriteAnimData, Fixed2 facingDir)
    {
        PlayAnimWithFacingRandomStartFrame(spriteAnimData, facingDir, FixedPoint.One);
    }

    /// <summary>
    /// The start frame comes from SyncedRandom and is passed to PlayAnim unchanged.
    /// </summary>
    public void PlayAnimWithFacingRandomStartFrame(EngineData.SpriteAnimData spriteAnimData, Fixed2 facingDir, FixedPoint rateMultiplier)
    {
        int numFrames = spriteAnimData.numFramesPerFacing;
        int startFrame = SyncedRandom.Range(0, numFrames);
        
        PlayAnim(spriteAnimData, rateMultiplier, (FixedPoint)startFrame, facingDir);        
    }
    
    /// <summary>
    /// Orders by m_sortDepth, then by m_depth. If either side has no sprite, equal m_sortDepth
    /// values compare as equal whatever m_depth holds.
    /// </summary>
    public int CompareTo(IMAnimatedSprite other)
    {
		if (m_sortDepth < other.m_sortDepth)
		{
			return -1;
		}
		if (m_sortDepth > other.m_sortDepth)
		{
			return 1;
		}
        if (m_sprite == null || other.m_sprite == null)
        {
            return 0;
        }
        if (m_depth < other.m_depth)
        {
            return -1;
        }
        if (m_depth > other.m_depth)
        {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Axis-aligned box in the same local coordinates as the sprite positions, rebuilt each tick
    /// from the frame's sprite data.
    /// </summary>
    public class IMAABB
    {
        public float x0;
        public float x1;
        public float y0;
        public float y1;

        public IMAABB()
        {

        }

        public bool Intersect(IMAABB b)
        {
            // Edges are inclusive, so boxes that only touch count as intersecting.
            return x0 <= b.x1 && x1 >= b.x0 && y0 <= b.y1 && y1 >= b.y0;
        }
		// not done in TickUpdate - should be able to use non-pixel perfect sprite size
        public void Update(Vector4 pos, UISpriteData asd)
        {
            // The box is centred on pos and uses the sprite data's width and height, ignoring
            // pivot and Scale.
            x0 = pos.x - asd.width * 0.5f;
            x1 = pos.x + asd.width * 0.5f;
            y0 = pos.y - asd.height * 0.5f;
            y1 = pos.y + asd.height * 0.5f;
        }
    }

    /// <summary>
    /// Records an overlap between sprites from different atlases. This sprite goes into
    /// other.m_collisions, other goes into this.m_collisionsAlt, and both get m_hasCollision.
    /// Nothing in this class clears these lists or flags.
    /// </summary>
    public void CheckCollision(IMAnimatedSprite other)
    {
        // Sprites sharing an atlas, including two that both lack a sprite, are never tested
        // against each other.
        if (Atlas == other.Atlas)
        {
            return;
        }
        if (m_AABB != null && other.m_AABB != null && m_AABB.Intersect(other.m_AABB))
        {
            other.m_collisions.Add(this);
            other.m_hasCollision = true;
            m_hasCollision = true;
            m_collisionsAlt.Add(other);
        }
    }
    
    /// <summary>
    /// Unloads the texture atlas data behind the current anim; the anim itself stays assigned.
    /// </summary>
    public void Unload()
    {
        if (m_animData != null && m_animData.textureAtlasData != null)
        {
            m_animData.textureAtlasData.Unload();
        }
    }

    /// <summary>
    /// Sprites whose CheckCollision found an overlap with this one. m_collisionsAlt lists the
    /// sprites this one's own calls found.
    /// </summary>
    [HideInInspector]
    public List<IMAnimatedSprite> m_collisions;
    public List<IMAnimatedSprite> m_collisionsAlt;
    /// <summary>
    /// Reset to null by every UpdateInternal that has a sprite.
    /// </summary>
    public IMSpriteSorter.IndexedList m_orderedList = null;
    private IMAABB m_AABB;
    /// <summary>
    /// Primary key in CompareTo; m_depth only breaks ties.
    /// </summary>
    public float m_sortDepth = 0.0f;
}
