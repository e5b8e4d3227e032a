/*
 * Editable data records for characters and their previews. CharacterData holds sounds, voxel data,
 * a stat definition, animations and two layout values; its melee, ranged, path-walker, creep and
 * minion subclasses read the shared m_charDef as their own stat type. SetYAdjust and SetHealthLoc
 * derive a sprite offset and a health bar height from animation data. Path walkers base the health
 * bar on the walk animation and leave m_yAdjust unchanged. Preview, UI and icon records pair stat
 * data with image names, project locations and UI animations.
 */
using DataEditor;
using EngineData;
using UnityEngine;

namespace RalveZo
{
    public class CharacterData : EditableDataObject
    {
        public static bool  s_useMedResVoxels = false;
        
        public string               m_name        = null;
        public EditorSoundSelect    m_attackSound;
        public EditorSoundSelect    m_hitSound;
        public EditorSoundSelect    m_deathSound;

        public float                m_voxelDScaleLow;
        public Color32[]            m_voxelColorsLow;
        public Color32[]            m_voxelPositionsLow;
        
        public StatData             m_charDef;        
        public SpriteAnimData       m_attackAnim  = null;
        public SpriteAnimData       m_dangleAnim  = null;
        public SpriteAnimData       m_deathAnim   = null;
        public SpriteAnimData       m_idleAnim    = null;

        public ParticleSystemData   m_particleSystem1;
        public ParticleSystemData   m_particleSystem2;
        
        public int                  m_yAdjust     = 40;  // adjust for when the sprite has transparency on top
        /// <summary>
        /// Default health bar height, kept until SetHealthLoc overwrites it.
        /// </summary>
        public int                  m_healthPos   = 142;
        
        /// <summary>
        /// Scales a base of 116 by the idle animation atlas's texture scale and converts the result
        /// with ToInt; e.g. a scale of 0.5 gives 58. Without an idle animation the value becomes
        /// 116, which replaces the default of 40.
        /// </summary>
        public virtual void SetYAdjust()
        {
            FixedPoint yAdjust = FixedPoint.FromInt(116);

            if(m_idleAnim != null)
            {
                yAdjust = yAdjust * m_idleAnim.textureAtlasData.m_textureScaledFP;
            }
            
            m_yAdjust = yAdjust.ToInt();
        }
        
        /// <summary>
        /// The health bar height is the tallest frame's height plus its bottom padding, minus half
        /// the original height, plus 20. E.g. frames reaching 100 and 120, with an original height
        /// of 90, give 120 - 45 + 20 = 95. Without an idle animation the result is 20.
        /// </summary>
        public virtual void SetHealthLoc()
        {
            int healthPos = 0;
            
            if(m_idleAnim != null)
            {
                AtlasSpriteData frameData = m_idleAnim.GetFrame(0);
                healthPos = frameData.m_height + frameData.m_paddingBottom;

                for(int i = 1; i < m_idleAnim.m_numFrames; ++i)
                {
                    frameData = m_idleAnim.GetFrame(i);
                    if(frameData.m_height + frameData.m_paddingBottom > healthPos)
                    {
                        healthPos = frameData.m_height + frameData.m_paddingBottom;
                    }
                }
                
                // adjust by half the extra space
                healthPos -= (int)(frameData.m_originalHeight * 0.5f);
            }
            
            // The halving above uses frameData as the loop left it, which is the last frame, not
            // the tallest one; the int cast drops any half, so 91 subtracts 45.
            m_healthPos = healthPos + 20;
        }
    }
    
    public class MeleeCharacterData : CharacterData
    {
        /// <summary>
        /// Reads m_charDef as HeroData. The cast throws if another StatData type is stored, while
        /// null passes through.
        /// </summary>
        public HeroData m_heroDefinition
        {
            get { return ((HeroData)m_charDef); }
            set { m_charDef = value; }
        }
    }

    public class RangedCharacterData : CharacterData
    {
        /// <summary>
        /// The same HeroData view as the melee class. Its m_projectile field is separate from the
        /// one in PathWalkerCharacterData.
        /// </summary>
        public HeroData m_heroDefinition
        {
            get { return ((HeroData)m_charDef); }
            set { m_charDef = value; }
        }
        
        public ProjectileData                   m_projectile  = null;
    }
    
    public class CreepCharacterData : PathWalkerCharacterData
    {
        /// <summary>
        /// Only the first three members have explicit values, 0 to 2. Each later member is the
        /// previous value plus one, so kBigFlyer is 3 and kBoss3 is 28, and inserting a member
        /// shifts every value after it.
        /// </summary>
        public enum CreepType
        {
            kSmallFlyer=0,
            kSmallFlyer2=1,
            kSmallFlyer3=2,

            kBigFlyer,
            kBigFlyer2,
            kBigFlyer3,

            kCrawler1,
            kCrawler2,
            kCrawler3,

            kMelee1,
            kMelee2,
            kMelee3,

            kShieldMelee1,
            kShieldMelee2,
            kShieldMelee3,

            kArcher,
            kArcher2,
            kArcher3,

            kHealer,
            kHealer2,

            kCaster1,
            kCaster2,
            kCaster3,

            kSubBoss1,
            kSubBoss2,
            kSubBoss3,

            kBoss,
            kBoss2,
            kBoss3,
        }
        
        /// <summary>
        /// Reads m_charDef as MonsterStatData, with the same cast behaviour as the hero views.
        /// </summary>
        public MonsterStatData m_creepDefinition
        {
            get { return ((MonsterStatData)m_charDef); }
            set { m_charDef = value; }
        }

        public CreepType m_creepType;

        public QuestFlagData m_haveSeen;
    }

    public class CreepPreview : EditableDataObject
    {
        public MonsterStatData  m_creepData;

        public QuestFlagData m_haveSeen;

        public string           m_imageName;
    }

    /// <summary>
    /// Base class for characters that walk paths. It adds a walk animation, a projectile, a flyer
    /// flag and traffic settings, which default to kNormalBlocker and kNormalPasser.
    /// </summary>
    public class PathWalkerCharacterData : CharacterData
    {
        public enum                             TrafficBlockerType
        {
            kNormalBlocker,
            kBlockAlways,
            kBlockNever,
        }
        
        public enum                             TrafficPasserType
        {
            kNormalPasser,
            kPassNever,
        }

        public SpriteAnimData                   m_walkAnim    = null;

        public ProjectileData                   m_projectile  = null;
        public bool                             m_isFlyer;
        public TrafficBlockerType               m_trafficBlockerType = TrafficBlockerType.kNormalBlocker;
        public TrafficPasserType                m_trafficPasserType  = TrafficPasserType.kNormalPasser;
        public override bool Registerable
        {
            get  { return true; }
        }
        
        /// <summary>
        /// Empty override: path walkers keep their stored m_yAdjust (default 40) instead of the
        /// idle-animation computation.
        /// </summary>
        public override void SetYAdjust()
        {
        }

        /// <summary>
        /// The same calculation as the base SetHealthLoc, but over the walk animation's frames.
        /// </summary>
        public override void SetHealthLoc()
        {
            int healthPos = 0;
            
            if(m_walkAnim != null)
            {
                AtlasSpriteData frameData = m_walkAnim.GetFrame(0);
                healthPos = frameData.m_paddingBottom + frameData.m_height;

                for(int i = 1; i < m_walkAnim.m_numFrames; ++i)
                {
                    frameData = m_walkAnim.GetFrame(i);
                    if(frameData.m_height + frameData.m_paddingBottom > healthPos)
                    {
                        healthPos = frameData.m_height + frameData.m_paddingBottom;
                    }
                }
                
                // adjust by half the extra space
                healthPos -= (int)(frameData.m_originalHeight * 0.5f);
            }
            
            // Without a walk animation the height is just 20, and the half subtraction again uses
            // the last frame read.
            m_healthPos = healthPos + 20;
        }
    }

    public class MinionCharacterData : PathWalkerCharacterData
    {
        /// <summary>
        /// Reads m_charDef as MinionStatData.
        /// </summary>
        public MinionStatData m_minionDefinition
        {
            get { return ((MinionStatData)m_charDef); }
            set { m_charDef = value; }
        }
    }
    
    /// <summary>
    /// Preview record pairing minion stats with image names, project location strings and a
    /// UiMinionData.
    /// </summary>
    public class MinionPreview : EditableDataObject
    {
        public MinionStatData   m_minionData;
        public string           m_imageName;
        public string           m_iconBigName;
        public string           m_projectLocation;
        public string           m_uiProjectLocation;
        public string           m_iconProjectLocation;

        public UiMinionData     m_characterData;
    }
    
    public class UiMinionData : EditableDataObject
    {
        public int[]            m_drawOrder;
        public SpriteAnimData   m_uiAnim            = null;

        private MinionPreview   m_owner;
    }
    
    /// <summary>
    /// Adds no members to MeleeCharacterData.
    /// </summary>
    public class HeroMeleeCharacterData : MeleeCharacterData
    {
        
    }
    
    public class HeroRangedCharacterData : RangedCharacterData
    {
        
    }

    /// <summary>
    /// Projectile definition: stat data plus launch, flight and hit animations.
    /// </summary>
    public class ProjectileData : EditableDataObject
    {
        public string                           m_name        = null;
        public ProjectileStatData               m_projectileData;
        public SpriteAnimData                   m_launchAnim  = null;
        public SpriteAnimData                   m_flyAnim     = null;
        public SpriteAnimData                   m_hitAnim     = null;
        
        public override bool Registerable
        {
            get  { return true; }
        }
    }

    /// <summary>
    /// Preview record pairing hero stats with icon names, project location strings and a
    /// UiCharacterData.
    /// </summary>
    public class HeroPreview : EditableDataObject
    {
        public string           m_projectLocation;
        public string           m_uiProjectLocation;
        public string           m_iconProjectLocation;

        public HeroData         m_heroData;
        public string           m_iconName;
        public string           m_iconBigName;
        public UiCharacterData  m_characterData;
    }

    public class UiCharacterData : EditableDataObject
    {
        public int[]            m_drawOrder;
        public SpriteAnimData   m_uiAnim            = null;

        private HeroPreview     m_owner;
    }

    /// <summary>
    /// Just the sprite name, and no org data.  Simple for thumbnail display.
    /// </summary>
    public class HeroIconData : EditableDataObject
    {
        public SpriteAnimData   m_uiAnim            = null;
    }

    /// <summary>
    /// Just the sprite name, and no org data.  Simple for thumbnail display.
    /// </summary>
    public class MinionIconData : EditableDataObject
    {
        public SpriteAnimData   m_uiAnim            = null;
    }
}
