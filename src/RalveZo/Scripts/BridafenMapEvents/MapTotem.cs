using UnityEngine;
using System.Collections.Generic;

namespace RalveZo {
  public class MapTotem : MapEvent {
    /*
     * A representation so that designers can set up a totem that will debuff / buff heroes that happen to walk over the totem
     * This class handles all of the pieces on offer -- Effect animation, buff state, local buff state syncing on the tick
     * 
     */


    private const float c_objSortFudge = -20;

    /// <summary>
    /// kBad keeps m_statusValue as it is; kGood negates it before it is applied.
    /// </summary>
    public enum StatusEffectType {
      kGood,
      kBad
    }

    public enum TargetType {
      kHero,
      kCreep
    }

    public MapRadius m_positionRadius;
    public MapRadius m_spritePosRad;
    public ProjectileData m_projectile;
    public EngineData.SpriteAnimData m_deviceAnim;
    public EngineData.SpriteAnimData m_whileActiveAnim;
    public FixedPoint m_effectTime;
    public EditorSoundSelect m_hitSound;
    public EditorSoundSelect m_attackSound;
    public StatusEffectData m_statusEffect;
    public FixedPoint m_statusValue;
    public StatusEffectType m_effectType;

    public EngineData.ParticleSystemData m_particleSystem1;
    public EngineData.ParticleSystemData m_particleSystem2;

    public TargetType m_targetType = TargetType.kHero;


    private IMAnimatedSprite m_deviceSprite;
    private GameObject m_deviceObject;
    private BasicEventHandler m_handler;

    private bool m_active = false;

    // Counts what animation is used to determine projectile start position
    private int m_launchIndex = 0;

    // Dictionary that tracks which characters we can try to target
    private Dictionary<int, FixedPoint> m_characterWaitToTarget = new Dictionary<int, FixedPoint>();


    /// <summary>
    /// The sprite sits at m_spritePosRad when that is set, otherwise at m_positionRadius. The
    /// handler lives on the same object, so Unload destroys both.
    /// </summary>
    public override void InitDisplay(Transform parent, int index) {
      if (m_initialized) {
        return;
      }
      m_initialized = true;

      // First do the object
      Vector3 device_pos;
      if (m_spritePosRad != null) {
        device_pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_spritePosRad.m_position, -1);
      } else {
        device_pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_positionRadius.m_position, -1);
      }
      m_deviceObject = new GameObject();
      m_deviceObject.name = "TotemObject_" + index;
      m_deviceSprite = m_deviceObject.AddComponent<IMAnimatedSprite>();
      CUtilFunctions.ParentAndZeroTransforms(m_deviceObject, parent.gameObject);
      device_pos.z = 900;
      m_deviceSprite.transform.localPosition = device_pos;
      m_deviceSprite.PlayAnim(m_deviceAnim, FixedPoint.Zero);
      m_deviceSprite.m_sortDepth = BridafenGameBoard.BoardYtoZ(device_pos.y) + c_objSortFudge;
      m_deviceSprite.Depth = -1;          // So it actually uses sort depth

      m_handler = m_deviceObject.AddComponent<BasicEventHandler>();
      m_handler.m_event = this;

    }

    public override void Toggle() {
      m_active = true;

      // Play the activation animation if necessary
      if (m_deviceSprite.numFrames > 1) {
        // An activation animation with more than one frame delays the effect until that animation
        // completes. A single frame starts the effect at once.
        m_deviceSprite.AnimationCompleteCB += new IMAnimatedSprite.AnimationPlayEvent(BeginEffect);
        m_deviceSprite.PlayAnim(m_deviceAnim, FixedPoint.One);
      } else {
        BeginEffect();
      }
    }

    public void BeginEffect() {
      // Unsubscribe first, so that finishing the while-active animation does not start the effect
      // again. Removing a delegate that is not attached leaves the list unchanged.
      m_deviceSprite.AnimationCompleteCB -= new IMAnimatedSprite.AnimationPlayEvent(BeginEffect);
      m_handler.Activate(m_effectTime);
      m_deviceSprite.PlayAnim(m_whileActiveAnim, FixedPoint.One);
    }

    public override void TickUpdate() {
      // This is the only check before targeting; m_active is not read here.
      if (m_statusEffect == null) {
        // We won't have any affect on creeps / heroes without the effect
        return;
      }

      bool targeted = false;
      switch (m_targetType) {
        case TargetType.kCreep:
          targeted = TargetCreeps();
          break;
        case TargetType.kHero:
        default:
          targeted = TargetHeroes();
          break;
      }

      // Check to make sure we were successful and ran the equation
      if (targeted && m_particleSystem1 != null) {
        // One burst at the totem per tick that hit anything, however many characters were hit.
        ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(m_particleSystem1, null, null, m_positionRadius.m_position.ToVector2(), 0);
      }

      // Play the sound if we get past the potentially null attacker
      if (targeted && m_attackSound != null) {
        m_attackSound.Play(-1);
      }
      // Increment the exit frame based on the animation length
      if (targeted && m_projectile != null) {
        // Advances once per tick that hit something and wraps at the event count. With 3 events it
        // runs 0, 1, 2, 0.
        ++m_launchIndex;
        if (m_launchIndex >= m_whileActiveAnim.m_animEvents.Count) {
          m_launchIndex = 0;
        }
      }
    }

    /// <summary>
    /// Hits each active hero in range that is not on cooldown, then sets that hero's cooldown to
    /// GameClock plus the effect duration. For example, with clock 10 and duration 3, the hero is
    /// skipped until clock 13, because the skip test is strict. Returns true if at least one hero
    /// was hit.
    /// </summary>
    private bool TargetHeroes() {
      bool hitSomething = false;
      for (int i = 0; i < BridafenGameBoard.s_gameBoard.m_activeHeroes.Count; ++i) {
        BridafenHero hero = BridafenGameBoard.s_gameBoard.m_activeHeroes[i];
        FixedPoint waitTime;

        // See if we're on cooldown
        if (m_characterWaitToTarget.TryGetValue(hero.m_heroItem.m_id, out waitTime) &&
            waitTime > BridafenGameBoard.s_gameBoard.GameClock) {
          continue;
        }

        // Well we haven't been hit yet in the wait time period, so see if we're in range
        FixedPoint distanceToTarget = DistanceHelper.GetTargetDistance(m_positionRadius.m_position, hero.m_currPos, m_positionRadius.m_radius);
        // The code treats any non-negative distance result as in range.
        if (distanceToTarget >= FixedPoint.Zero) {
          // Hit
          m_characterWaitToTarget[hero.m_heroItem.m_id] = BridafenGameBoard.s_gameBoard.GameClock + m_statusEffect.m_duration;

          FixedPoint effectTypeMultiplier = FixedPoint.One;
          switch (m_effectType) {
            case StatusEffectType.kBad:
              effectTypeMultiplier = FixedPoint.One;
              break;
            case StatusEffectType.kGood:
              effectTypeMultiplier = FixedPoint.NegativeOne;
              break;
          }

          // If we have a projectile fire it at the player, otherwise just yoink the health
          if (m_projectile != null) {
            BridafenProjectile newProj = BridafenGameBoard.s_gameBoard.m_projectileManager.GetNextObject(BridafenGlobalVariables.s_globalVariables.m_projectilePrefab.gameObject, true).GetComponent<BridafenProjectile>();
            newProj.m_damage = (Fixed32)(m_statusValue * effectTypeMultiplier);
            newProj.m_projScale = FixedPoint.One;
            if (m_hitSound != null) {
              newProj.m_hitSound = m_hitSound;
            }

            Fixed2 startPos = m_positionRadius.m_position;
            // Every target hit in the same tick uses the same launch index. The index moves on
            // only at the end of TickUpdate.
            Fixed2 animPos = GetStartPos(m_launchIndex);
            newProj.FireAtCharacter(m_projectile, startPos, null, m_statusEffect, animPos, (BridafenCharacter)hero, false);
          } else {
            hero.StatusEffected(m_statusEffect, (Fixed32)(m_statusValue * effectTypeMultiplier), FixedPoint.One);
            if (m_particleSystem2 != null) {
              ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(m_particleSystem2, null, null, hero.m_currPos.ToVector2(), 0);
            } 
          }
          hitSomething = true;

        }
      }

      return hitSomething;
    }

    /// <summary>
    /// Same rules as TargetHeroes, with the cooldown keyed by CreepNum instead of the hero item id.
    /// </summary>
    private bool TargetCreeps() {
      bool hitSomething = false;
      for (int i = 0; i < BridafenGameBoard.s_gameBoard.m_activeCreeps.Count; ++i) {
        BridafenCreep creep = BridafenGameBoard.s_gameBoard.m_activeCreeps[i];
        FixedPoint waitTime;

        // See if we're on cooldown
        if (m_characterWaitToTarget.TryGetValue(creep.CreepNum, out waitTime) &&
            waitTime > BridafenGameBoard.s_gameBoard.GameClock) {
          continue;
        }

        // Well we haven't been hit yet in the wait time period, so see if we're in range
        FixedPoint distanceToTarget = DistanceHelper.GetTargetDistance(m_positionRadius.m_position, creep.m_currPos, m_positionRadius.m_radius);
        if (distanceToTarget >= 0) {
          // Hit
          m_characterWaitToTarget[creep.CreepNum] = BridafenGameBoard.s_gameBoard.GameClock + m_statusEffect.m_duration;

          FixedPoint effectTypeMultiplier = FixedPoint.One;
          switch (m_effectType) {
            case StatusEffectType.kBad:
              effectTypeMultiplier = FixedPoint.One;
              break;
            case StatusEffectType.kGood:
              effectTypeMultiplier = FixedPoint.NegativeOne;
              break;
          }

          // If we have a projectile fire it at the player, otherwise just yoink the health
          if (m_projectile != null) {
            BridafenProjectile newProj = BridafenGameBoard.s_gameBoard.m_projectileManager.GetNextObject(BridafenGlobalVariables.s_globalVariables.m_projectilePrefab.gameObject, true).GetComponent<BridafenProjectile>();
            newProj.m_damage = (Fixed32)(m_statusValue * effectTypeMultiplier);
            newProj.m_projScale = FixedPoint.One;
            if (m_hitSound != null) {
              newProj.m_hitSound = m_hitSound;
            }

            Fixed2 startPos = m_positionRadius.m_position;
            Fixed2 animPos = GetStartPos(m_launchIndex);
            newProj.FireAtCharacter(m_projectile, startPos, null, m_statusEffect, animPos, (BridafenCharacter)creep, false);
          } else {
            creep.StatusEffected(m_statusEffect, (Fixed32)(m_statusValue * effectTypeMultiplier), FixedPoint.One);
            if (m_particleSystem2 != null) {
              ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(m_particleSystem2, null, null, creep.m_currPos.ToVector2(), 0);
            }
          }
          hitSomething = true;
        }
      }
      return hitSomething;
    }

    /// <summary>
    /// Starts from the sprite position. An index past the event count falls back to event 0. Only
    /// an event with positions moves the start point.
    /// </summary>
    private Fixed2 GetStartPos(int index = 0) {
      Fixed2 startPos = m_spritePosRad != null ? m_spritePosRad.m_position : m_positionRadius.m_position;

      EngineData.AnimEvent animEvent = null;
      if (m_whileActiveAnim.m_animEvents != null && m_whileActiveAnim.m_animEvents.Count > 0) {
        if (index < m_whileActiveAnim.m_animEvents.Count) {
          animEvent = m_whileActiveAnim.m_animEvents[index];
        } else {
          animEvent = m_whileActiveAnim.m_animEvents[0];
        }
      }

      EngineData.AnimEventWithPosition aewp = animEvent as EngineData.AnimEventWithPosition;
      if (aewp != null) {
        bool wouldHaveFlipped;
        int animFacing = m_deviceSprite.DirectionToFacing(out wouldHaveFlipped);
        Int2 launchPos = aewp.m_positions[animFacing];

        // Re-centres the event's pixel position on the sprite and flips rows so that up is
        // positive. With width 64, height 48 and position (40, 10), the offset is (8, 14).
        launchPos.c -= m_deviceSprite.spriteWidth / 2;
        launchPos.r = m_deviceSprite.spriteHeight / 2 - launchPos.r;

        // A mirrored facing mirrors the column offset as well, so (8, 14) becomes (-8, 14).
        if (wouldHaveFlipped) {
          launchPos.c = -launchPos.c;
        }

        startPos.x += launchPos.c;
        startPos.y += launchPos.r;
      }
      return startPos;
    }

    public override void Unload() {
      if (m_deviceObject != null) {
        Object.Destroy(m_deviceObject);
      }
    }

    public override void Reset(bool coolDown = false) {
      // Reset visuals
      if (m_deviceSprite != null) {
        // Detaches BeginEffect, so an activation animation still playing cannot start the effect
        // after a reset.
        m_deviceSprite.AnimationCompleteCB -= new IMAnimatedSprite.AnimationPlayEvent(BeginEffect);
        // Less overhead to just run reverse in case we happen to be on an off frame
        if (coolDown && m_active) {
          m_deviceSprite.PlayAnim(m_deviceAnim, FixedPoint.NegativeOne);
        } else {
          m_deviceSprite.SetFrame(0);
        }
      }

      // Reset logic
      if (m_handler != null) {
        m_handler.Deactivate();
        if (!coolDown && !BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Contains(m_handler)) {
          BridafenGameBoard.s_gameBoard.m_mapEventHandlers.Add(m_handler);
        }
      }

      // Reset counters
      m_characterWaitToTarget.Clear();
      // Clearing the cooldowns and the launch index lets a reused totem hit everyone again from
      // event 0.
      m_active = false;
      m_launchIndex = 0;

    }
  }
}
