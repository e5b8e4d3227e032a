/*
 * Runs a stationary map object that one ground creep at a time can fight and damage. InitDisplay
 * builds its sprite once. Activate restores health and adds it to the board's m_mapDummies list.
 * FightCreep accepts a creep inside m_positionRadius, sends it to the closest allowed side and
 * records it as the enemy. VerifyEnemy drops that enemy once it dies or its creep number changes.
 * Damaged lowers health, and at zero or below Reset clears the enemy and removes the object from
 * the board list, so Activate must run again before it can be fought.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RalveZo {
  public class MapDummy : DataEditor.EditableDataObject {
    private const float c_objSortFudge = -20;
    /// <summary>
    /// Base length of the four fight offsets below; each offset scales it by a fraction given in
    /// thousandths.
    /// </summary>
    private static FixedPoint c_fightDistance = (FixedPoint)80;

    private static FixedPoint c_fightDistanceNeg = c_fightDistance * FixedPoint.NegativeOne;
    /// <summary>
    /// Worked example: the left offset is (-80 × 0.915, -80 × 0.404) = (-73.2, -32.32) from the
    /// dummy's position.
    /// </summary>
    private static Fixed2 s_leftFightDir = new Fixed2(c_fightDistanceNeg * FixedPoint.FromThousandths(915), c_fightDistanceNeg * FixedPoint.FromThousandths(404));
    private static Fixed2 s_rightFightDir = new Fixed2(c_fightDistance * FixedPoint.FromThousandths(915), c_fightDistance * FixedPoint.FromThousandths(404));
    private static Fixed2 s_upFightDir = new Fixed2(c_fightDistanceNeg * FixedPoint.FromThousandths(602), c_fightDistance * FixedPoint.FromThousandths(799));
    private static Fixed2 s_downFightDir = new Fixed2(c_fightDistance * FixedPoint.FromThousandths(602), c_fightDistanceNeg * FixedPoint.FromThousandths(799));

    // Editor Values
    public MapRadius m_positionRadius;
    public MapRadius m_spritePosition;
    public EngineData.SpriteAnimData m_dummyAnim;
    public FixedPoint m_dummyHealth;
    public MapDummy m_nextDummy;
    /// <summary>
    /// Bit mask of the sides a creep may fight from: bit 1 left, bit 2 up, bit 4 right, bit 8 down;
    /// the default 255 allows all four.
    /// </summary>
    public byte m_allowedAttackDirections = 255;
    public bool m_isLocal = true;
    public Color32[] m_voxelColors;
    public Color32[] m_voxelPositions;
    public float m_voxelScale = 1.0f;

    public override bool Registerable { get { return true; } }

    // Display Classes
    private IMAnimatedSprite m_attachedSprite;
    private GameObject m_attachedObject;

    // Logic Classes
    private bool m_active = false;
    private Fixed32 m_health;
    private BridafenCreep m_enemy;
    /// <summary>
    /// Kept beside m_enemy so VerifyEnemy can tell when that creep reference now reports a
    /// different creep number.
    /// </summary>
    private int m_enemyNum;
    bool m_initialized = false;

    /// <summary>
    /// Only the first call builds anything; later calls return at once because m_initialized stays
    /// true.
    /// </summary>
    public void InitDisplay(Transform parent, int index, int dummyIndex) {
      if (m_initialized) {
        return;
      }
      m_initialized = true;

      // First do the object
      Vector3 dummy_pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_positionRadius.m_position, -1);
      m_attachedObject = new GameObject();
      m_attachedObject.name = "DummyObject_" + index + "_" + dummyIndex;
      m_attachedSprite = m_attachedObject.AddComponent<IMAnimatedSprite>();
      CUtilFunctions.ParentAndZeroTransforms(m_attachedObject, parent.gameObject);

      if (m_spritePosition != null) {
        dummy_pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_spritePosition.m_position, -1);
      } else {
        dummy_pos = BridafenGameBoard.s_gameBoard.FixedToWorld(m_positionRadius.m_position, -1);
      }
      dummy_pos.z = 900;
      m_attachedSprite.transform.localPosition = dummy_pos;
      m_attachedSprite.PlayAnim(m_dummyAnim, FixedPoint.Zero);
      // The sprite is ordered by its board Y, pulled 20 units by c_objSortFudge.
      m_attachedSprite.m_sortDepth = BridafenGameBoard.BoardYtoZ(dummy_pos.y) + c_objSortFudge;
      m_attachedSprite.Depth = -1;          // So it actually uses sort depth

    }

    /// <summary>
    /// Health is restored on every call, but the board list only gets this object when it moves
    /// from inactive to active, so repeated calls add no duplicates.
    /// </summary>
    public void Activate() {
      // Adjust the health
      m_health = (Fixed32)m_dummyHealth;

      // Play the reveal animation if we're around
      m_attachedSprite.PlayAnim(m_dummyAnim, FixedPoint.One);

      // Add ourselves to the object list
      if (!m_active) {
        m_active = true;
        BridafenGameBoard.s_gameBoard.m_mapDummies.Add(this);
      }
    }

    public override void Unload() {
      if (m_attachedObject != null) {
        Object.Destroy(m_attachedObject);
      }
    }

    private bool LeftAllowed() {
      return (m_allowedAttackDirections & 1) != 0;
    }
    private bool UpAllowed() {
      return (m_allowedAttackDirections & 2) != 0;
    }
    private bool RightAllowed() {
      return (m_allowedAttackDirections & 4) != 0;
    }
    private bool DownAllowed() {
      return (m_allowedAttackDirections & 8) != 0;
    }


    /// <summary>
    /// Tries the allowed sides in the order left, up, right, down and keeps the one with the
    /// smallest squared distance to the creep; the strict comparison keeps the earlier side on a
    /// tie. With no side allowed it returns the dummy's own position.
    /// </summary>
    private Fixed2 BestFightPosition(BridafenCreep dc) {
      Fixed2 best = m_positionRadius.m_position;
      Fixed32 cur_best = Fixed32.MaxValue;
      if (LeftAllowed()) {
        Fixed2 temp = m_positionRadius.m_position + s_leftFightDir;
        Fixed32 temp_dist = Fixed2.DistanceSq(temp, dc.m_currPos);
        if (cur_best > temp_dist) {
          cur_best = temp_dist;
          best = temp;
        }
      }
      if (UpAllowed()) {
        Fixed2 temp = m_positionRadius.m_position + s_upFightDir;
        Fixed32 temp_dist = Fixed2.DistanceSq(temp, dc.m_currPos);
        if (cur_best > temp_dist) {
          cur_best = temp_dist;
          best = temp;
        }
      }
      if (RightAllowed()) {
        Fixed2 temp = m_positionRadius.m_position + s_rightFightDir;
        Fixed32 temp_dist = Fixed2.DistanceSq(temp, dc.m_currPos);
        if (cur_best > temp_dist) {
          cur_best = temp_dist;
          best = temp;
        }
      }
      if (DownAllowed()) {
        Fixed2 temp = m_positionRadius.m_position + s_downFightDir;
        Fixed32 temp_dist = Fixed2.DistanceSq(temp, dc.m_currPos);
        if (cur_best > temp_dist) {
          cur_best = temp_dist;
          best = temp;
        }
      }

      return best;
    }
    
    /// <summary>
    /// Ignored while inactive. Reaching zero or below ends the fight: with voxel colours set the
    /// sprite snaps to frame 0, otherwise Reset(true) plays the reveal animation backwards.
    /// </summary>
    public void Damaged(Fixed32 points, Fixed2 dir, StrengthVulnerability strengths, FixedPoint explodeScale, bool bonusScaling) {
      if (!m_active) {
        return;
      }
      m_health -= points;
      if (m_health <= 0) {
        if (m_voxelColors != null && m_voxelColors.Length > 0) {
          Reset();
        } else {
          Reset(true);
        }
      }
    }

    /// <summary>
    /// Leaves the object inactive, with no enemy, and off the board's m_mapDummies list until
    /// Activate runs again.
    /// </summary>
    public void Reset(bool coolDown = false) {
      // Reset visuals
      if (coolDown && m_active) {
        m_attachedSprite.PlayAnim(m_dummyAnim, FixedPoint.NegativeOne);
      } else {
        m_attachedSprite.SetFrame(0);
      }
      m_active = false;

      // Reset logic
      m_enemy = null;
      m_enemyNum = -1;

      // Reset the board
      BridafenGameBoard.s_gameBoard.m_mapDummies.Remove(this);
    }

    public bool IsValidTarget() {
      return m_active;
    }

    /// <summary>
    /// VerifyEnemy runs first, so a dead or reassigned creep no longer counts as fighting.
    /// </summary>
    public bool IsFighting() {
      VerifyEnemy();
      return m_active && m_enemy != null;
    }

    /// <summary>
    /// Fails if inactive, already fighting a live enemy, or the creep cannot fight, is a flyer or
    /// is outside the radius. On success the creep is told where to stand and becomes the single
    /// enemy.
    /// </summary>
    public bool FightCreep(BridafenCreep dc) {
      if (!m_active) {
        return false;
      }

      VerifyEnemy();
      if (m_enemy != null) {
        // Someone's already fighting the dummy
        return false;
      }

      // Check whether this creep can fight.
      if (!dc.CanFight()) {
        return false;
      }


      if (dc.m_pathWalkerCharacterData.m_isFlyer) {
        // Flyers currently can't fight the dummies. Because they're stuerpid they'd probably go into a broken state.
        return false;
      }

      // Compares squares to avoid a root, e.g. radius 100 gives a limit of 10000, so a creep 90
      // away (8100) is accepted.
      Fixed32 squareRadiusLimit = (Fixed32)m_positionRadius.m_radius * (Fixed32)m_positionRadius.m_radius;
      Fixed32 squareDistance = Fixed2.DistanceSq(dc.m_currPos, m_positionRadius.m_position);
      if (squareDistance <= squareRadiusLimit) {
        Fixed2 fight_pos = BestFightPosition(dc);
        dc.StartFight(this, fight_pos);
        m_enemy = dc;
        m_enemyNum = dc.CreepNum;
        return true;
      }

      return false;
    }

    private void VerifyEnemy() {
      if (m_enemy != null) {
        bool kill = false;
        if (m_enemy.IsDeadOrDying()) {
          kill = true;
        }
        if (m_enemyNum != m_enemy.CreepNum) {
          kill = true;
        }
        if (kill) {
          m_enemy = null;
          m_enemyNum = -1;
        }
      }
    }

  }
}
