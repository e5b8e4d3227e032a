/*
 * Runs a map event that places a turret sprite on the board and, while active, shoots projectiles
 * at creeps in range. InitDisplay builds the sprite and handler once and turns the fire rate into
 * a delay. Toggle plays the activation animation, starts the handler for m_turretTime and arms the
 * fire timer. Each TickUpdate counts that timer down, then fires at the closest in-range creep
 * that shares the turret's m_isLocal flag. PickBestEnemy also sets the aim direction that
 * GetStartPos uses for the launch point.
 */
using UnityEngine;

namespace RalveZo {
  public class MapTurret : MapEvent {
    /*
     * A MapEvent where a turret sprite is placed down on the play area that sits there for some amount of time
     * While its active it will do damage to nearing creeps on projectile-fire intervals. It will not damage heroes.
     * 
     * Not a long term solution becaue control of the projectile dmg is individual per-rock instead of instance-wide
     * like we'd want.
     */

    /* Editor Classes */
    private const float c_objSortFudge = -20;
    public MapRadius m_positionRadius;
    public ProjectileData m_projectile;
    public EngineData.SpriteAnimData m_turretActivateAnim;
    public EngineData.SpriteAnimData m_turretWhileActiveAnim;
    public FixedPoint m_turretTime;
    public FixedPoint m_projectileDamage;
    public FixedPoint m_projectileRoF;
    public string m_strengthsStr;
    /// <summary>
    /// Built in InitDisplay from m_strengthsStr and passed to every projectile fired.
    /// </summary>
    private StrengthVulnerability m_strengths;
    public bool m_useStatusEffect;
    public StatusEffectData m_statusEffect;
    public EditorSoundSelect m_hitSound;
    public EditorSoundSelect m_attackSound;

    /* Display Classes */
    private IMAnimatedSprite m_attachedSprite;
    private GameObject m_attachedObject;
    private Fixed2 m_animDirection;

    /* Logic Classes */
    private bool m_active = false;
    /// <summary>
    /// Only creeps whose own m_isLocal matches this flag are targeted.
    /// </summary>
    public bool m_isLocal = true;
    private BasicEventHandler m_handler;
    /// <summary>
    /// Ticks between shots, the inverse of m_projectileRoF.
    /// </summary>
    private FixedPoint m_projectileDelay;
    /// <summary>
    /// Counts down from m_projectileDelay; a shot is possible once it reaches zero or below.
    /// </summary>
    private FixedPoint m_projectileWait;
    private BridafenCreep m_targetCreep;

    public override void InitDisplay(Transform parent, int index) {
      if (m_initialized) {
        return;
      }
      m_initialized = true;

      // First do the object
      Vector3 turret_pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_positionRadius.m_position, -1);
      m_attachedObject = new GameObject();
      m_attachedObject.name = "TurretObject_" + index;
      m_attachedSprite = m_attachedObject.AddComponent<IMAnimatedSprite>();
      CUtilFunctions.ParentAndZeroTransforms(m_attachedObject, parent.gameObject);
      turret_pos.z = 900;
      m_attachedSprite.transform.localPosition = turret_pos;
      m_attachedSprite.PlayAnim(m_turretActivateAnim, FixedPoint.Zero);
      m_attachedSprite.m_sortDepth = BridafenGameBoard.BoardYtoZ(turret_pos.y) + c_objSortFudge;
      m_attachedSprite.Depth = -1;          // So it actually uses sort depth

      m_handler = m_attachedObject.AddComponent<BasicEventHandler>();
      m_handler.m_event = this;

      // Worked example: a rate of 2 gives a delay of 1/2.
      m_projectileDelay = m_projectileRoF.Inverse();
      m_strengths = new StrengthVulnerability();
      m_strengths.m_valuesStr = m_strengthsStr;

      // With the flag off, projectiles are fired with no status effect.
      if (!m_useStatusEffect) {
        m_statusEffect = null;
      }

      // Initial aim until PickBestEnemy first sets a direction.
      m_animDirection = Fixed2.Left;

    }

    public override void Toggle() {
      // Play the reveal animation if it's around
      if (m_attachedSprite != null) {
        // Assignment replaces any earlier completion handlers, so PostActivate is the only one
        // that runs when the reveal ends.
        m_attachedSprite.AnimationCompleteCB = PostActivate;
        m_attachedSprite.PlayAnim(m_turretActivateAnim, FixedPoint.One);
      }

      m_active = true;
      // The first shot comes one full delay after activation, not at once.
      m_projectileWait = m_projectileDelay;

      if (m_handler != null) {
        m_handler.Activate(m_turretTime);
      }
    }

    private void PostActivate() {
      m_attachedSprite.AnimationCompleteCB -= PostActivate;
      m_attachedSprite.PlayAnim(m_turretWhileActiveAnim, FixedPoint.One);
    }

    public override void TickUpdate() {
      if (!m_active) {
        return;
      }

      // Worked example, exact arithmetic: delay 0.5 and tick 0.1 reach 0 after five ticks, and the
      // sixth tick fires because 0 is not above zero.
      if (m_projectileWait > FixedPoint.Zero) {
        m_projectileWait -= TickManager.deltaTimeFP;
      } else {
        // Try and find something to fire on
        m_targetCreep = PickBestEnemy();
        // The wait is not re-armed here, so the turret searches every tick and fires on the first
        // tick a target is in range.
        if (m_targetCreep == null) {
          return;
        }

        BridafenProjectile newProj = BridafenGameBoard.s_gameBoard.m_projectileManager.GetNextObject(BridafenGlobalVariables.s_globalVariables.m_projectilePrefab.gameObject, true).GetComponent<BridafenProjectile>();
        newProj.m_damage = (Fixed32)m_projectileDamage;
        newProj.m_projScale = FixedPoint.One;
        if (m_hitSound != null) {
          newProj.m_hitSound = m_hitSound;
        }

        Fixed2 startPos = m_positionRadius.m_position;
        Fixed2 animPos = GetStartPos();
        newProj.FireAtCharacter(m_projectile, startPos, m_strengths, m_statusEffect, animPos, (BridafenCharacter)m_targetCreep, false);

        // Play the sound if we get past the potentially null attacke
        if (m_attackSound != null) {
          m_attackSound.Play(-1);
        }

        // Re-armed only after a shot.
        m_projectileWait = m_projectileDelay;
      }
    }

    private Fixed2 GetStartPos() {
      // The base launch point sits 5 units from the turret along the aim direction.
      Fixed2 startPos = m_positionRadius.m_position + (m_animDirection.Normalized() * (FixedPoint)5);

      EngineData.AnimEvent animEvent = null;
      if (m_turretWhileActiveAnim.m_animEvents != null && m_turretWhileActiveAnim.m_animEvents.Count > 0) {
        animEvent = m_turretWhileActiveAnim.m_animEvents[0];
      }

      EngineData.AnimEventWithPosition aewp = animEvent as EngineData.AnimEventWithPosition;
      if (aewp != null) {
        bool wouldHaveFlipped;
        int animFacing = m_attachedSprite.DirectionToFacing(out wouldHaveFlipped);
        // The first event's offset for the current facing is made relative to the sprite centre.
        // Example: width 64, height 64 and offset (40, 10) give column 8 and row 22, and the
        // column becomes -8 when the sprite is flipped.
        Int2 launchPos = aewp.m_positions[animFacing];

        launchPos.c -= m_attachedSprite.spriteWidth / 2;
        launchPos.r = m_attachedSprite.spriteHeight / 2 - launchPos.r;

        if (wouldHaveFlipped) {
          launchPos.c = -launchPos.c;
        }

        startPos.x += launchPos.c;
        startPos.y += launchPos.r;
      }
      return startPos;
    }
    
    private int GetLaunchFrame() {
      int fireFrame = 0;

      EngineData.AnimEvent animEvent = null;
      if (m_turretWhileActiveAnim.m_animEvents != null && m_turretWhileActiveAnim.m_animEvents.Count > 0) {
        animEvent = m_turretWhileActiveAnim.m_animEvents[0];
        fireFrame = animEvent.m_startFrame;
      } else {
        // Without events, three quarters of the frame count with integer division, e.g. 10 frames
        // give frame 7.
        fireFrame = m_attachedSprite.numFrames * 3 / 4;
      }

      return fireFrame;
    }

    private BridafenCreep PickBestEnemy() {
      var l = BridafenGameBoard.s_gameBoard.m_activeCreeps;
      BridafenCreep best = null;
      FixedPoint best_dsq = FixedPoint.MaxValue;
      Fixed2 endingPos;


      for (int i = 0; i < l.Count; ++i) {
        BridafenCreep dc = l[i];
        // Skip creeps that can't be shot
        if (!dc.CanBeShot()) {
          continue;
        }

        // Check to make sure we're local
        if (dc.m_isLocal != m_isLocal) {
          continue;
        }

        // Scale the radius down by the 2D game board squish
        FixedPoint dsq = DistanceHelper.GetTargetDistance(m_positionRadius.m_position, dc.m_currPos, m_positionRadius.m_radius);
        // A negative distance means out of range. The smallest non-negative value wins, and the
        // earlier creep keeps its place on a tie.
        if (dsq >= FixedPoint.Zero && dsq < best_dsq) {
          best = dc;
          best_dsq = dsq;
        }
      }

      // With no target, the aim turns toward the first point of the map's creep path, or toward
      // (-100, 0) if the map has no path.
      if (best != null) {
        endingPos = best.m_currPos;
      } else {
        CreepPath cp = BridafenGameBoard.s_gameBoard.m_mapData.GetChild(typeof(CreepPath)) as CreepPath;
        if (cp == null) {
          endingPos = new Fixed2((FixedPoint)(-100), FixedPoint.Zero);
        } else {
          endingPos = cp.m_points[0];
        }
      }

      // Updated on every search, even when no creep is returned.
      m_animDirection = endingPos - m_positionRadius.m_position;

      return best;
    }

    public override void Unload() {
      if (m_attachedObject != null) {
        Object.Destroy(m_attachedObject);
      }
    }

    public override void Reset(bool coolDown = false) {
      // Reset visuals
      if (m_attachedSprite != null) {
        // Less overhead to just run reverse in case we happen to be on an off frame
        if (coolDown && m_active) {
          // On a cooldown reset the reveal plays backwards; otherwise the sprite stops on frame 0
          // of the activation animation.
          m_attachedSprite.PlayAnim(m_turretActivateAnim, FixedPoint.NegativeOne);
        } else {
          m_attachedSprite.PlayAnim(m_turretActivateAnim, FixedPoint.Zero);
          m_attachedSprite.SetFrame(0);
        }
      }
      m_active = false;

      // Reset logic
      if (m_handler != null) {
        m_handler.Deactivate();
        // On a full reset the handler is put back on the board's handler list if it is missing, so
        // the event can be triggered again.
        if (!coolDown && !BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Contains(m_handler)) {
          BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Add(m_handler);
        }
      }
      // Clears the stored target so a later activation starts a fresh search.
      m_targetCreep = null;

    }
  }
}
