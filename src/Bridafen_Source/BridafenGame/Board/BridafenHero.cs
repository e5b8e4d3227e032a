/*
 * Runs board heroes that sit on a placement spot: BridafenHero holds the spot, the item that
 * supplies base stats and the health and damage upgrade multipliers, and BridafenMelee adds a
 * per-tick state machine for close combat. m_heroItem must be set before Spawned, which resets the
 * upgrades and derives instance stats through ResetInstanceStats. The melee Spawned picks a
 * target, fades in with state kSpawning, and PostSpawn moves to kIdle. After that,
 * UpdateTargetPoint runs one of five state handlers (idle, waiting, fighting, returning, dying) or
 * does nothing. Damage that empties health calls DieAlready, and RemoveFromBoard frees the spot
 * and returns pooled objects.
 */
using System.Collections.Generic;
using UnityEngine;
using P31;


//  BridafenHero
//
//  Represents a stationary actor on the game board.
//
public class BridafenHero : BridafenCharacter
{
    // Public Enumerations

    public enum BehaviorState
    {
        kIdle,
        kAttacking,
        kHelping,
        kAttackingAll,
        kHelpingAll,
        kWaiting,
        kFighting,
        kReturning,
        /// <summary>
        /// Entered through DieAlready; Dying refills health here and returns to kIdle once full, so
        /// a zero recovery rate leaves the hero in this state.
        /// </summary>
        kDying,
        kDead,
        kSpawning,
        /// <summary>
        /// Set by Teleport; PostSpawn turns kTeleportingDead back into kDying and any other state
        /// into kIdle.
        /// </summary>
        kTeleporting,
        kTeleportingDead,
        kDespawned
    }


    /// <summary>
    /// Chooses which battle multiplier UpgradeHero replaces and which level counter it advances.
    /// </summary>
    public enum UpgradeStatType
    {
        kHealth,
        kDamage
    }

    // Public Instance Methods
    public RalveZo.PlacementSpot GetPlacementSpot()
    {
        return m_placementSpot;
    }

    // Public Properties

    public int BattleHealth
    {
        get
        {
            // Item health scaled by the current health multiplier and converted with ToInt; for
            // example 200 health at multiplier 1.5 gives 300.
            return (m_heroItem.m_health * m_battleBaseHealth).ToInt();

        }
    }

    public int BattleAttack
    {
        get
        {
            return (m_heroItem.m_attack * m_battleBaseDamage).ToInt();
        }
    }

    public int BattleDPS
    {
        get
        {
            // DPS is scaled by the damage multiplier, the same one used for BattleAttack.
            return (m_heroItem.dps * m_battleBaseDamage).ToInt();
        }
    }

    
    /// <summary>
    /// The base values are hashed first and the state after them, so changing this order changes
    /// the CRC. Each call also appends a text line with health, idle count, state and the running
    /// CRC to the board's CRC_string.
    /// </summary>
    public override void Hash(P31.IdolCrc32 hash)
    {
        base.Hash(hash);
        hash.Add((int)m_state);
        BridafenGameBoard gb = BridafenGameBoard.s_gameBoard;
        gb.CRC_string += "\n" + m_health.ToString("n2") + " " + m_idleCount.ToString("n2") + " " + m_state + "  " + hash.CrcValue;
    }

    /// <summary>
    /// Returns the countdown object to the minion timer pool and clears the field so a repeat call
    /// does not release it twice. Clearing m_heroItem means a new item must be assigned before the
    /// next Spawned, since the stat getters and ResetInstanceStats read it.
    /// </summary>
    public virtual void RemoveFromBoard()
    {
        if (m_countDown != null)
        {
            BridafenGameBoard.s_gameBoard.m_minionTimerManager.ReleaseObject(m_countDown.gameObject);
            m_countDown = null;
        }
        
        m_heroItem = null;
    }

    /// <summary>
    /// Reads m_heroItem, so the item must already be assigned. Upgrade levels go back to 0 and both
    /// multipliers to One, so upgrades bought for an earlier placement do not carry over.
    /// </summary>
    public virtual void Spawned(RalveZo.PlacementSpot spot)
    {
        base.Spawned();
        m_placementSpot = spot;
        m_targetPoint = spot.m_position;
        // The display position adds the map offset for the local or remote side, while m_currPos
        // stays in world coordinates.
        transform.localPosition = WorldToDisplayPosition(m_targetPoint) + RalveZo.MapData.CalcDisplayOffset(m_isLocal);
        m_currPos = m_targetPoint;
        m_walking = false;
        m_health = m_heroItem.m_health;
        m_battleDamageLvl = 0;
        m_battleHealthLvl = 0;

        m_battleBaseDamage = FixedPoint.One;
        m_battleBaseHealth = FixedPoint.One;

        m_charScale = s_testCharacterScale;

        // Runs after the multipliers are reset because it multiplies item stats by them.
        ResetInstanceStats();
        m_enemy = null;
        
    }

    /// <summary>
    /// Charges the cost at the current level, replaces the multiplier with the table value at that
    /// same level and then increments the level. The multiplier is replaced rather than compounded,
    /// so at level 0 the hero pays m_upgradeCosts[0] and gets m_upgradeVals[0]. The level must stay
    /// below both table lengths.
    /// </summary>
    public void UpgradeHero(UpgradeStatType stat, bool isLocal)
    {
        int playerIndex = BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(isLocal);

        switch(stat)
        {
            case UpgradeStatType.kDamage:

                BridafenGameBoard.s_gameBoard.m_players[playerIndex].AddMoney(-BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeCosts[m_battleDamageLvl], true);
                m_battleBaseDamage = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeVals[m_battleDamageLvl];
                m_battleDamageLvl++;
                break;
        
            case UpgradeStatType.kHealth:

                BridafenGameBoard.s_gameBoard.m_players[playerIndex].AddMoney(-BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeCosts[m_battleHealthLvl], true);
                FixedPoint prevBaseHealth = m_battleBaseHealth;
                m_battleBaseHealth = BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_upgradeVals[m_battleHealthLvl];
                // Keeps the same fraction of health: 50 of 100 at multiplier 1.0 becomes 75 of 150
                // at 1.5.
                m_health = m_health * this.m_battleBaseHealth / prevBaseHealth;
                m_battleHealthLvl++;
                break;
        }

        // Runs after the purchase so that spot activation for this player sees the new money
        // total.
        BridafenGameBoard.s_gameBoard.m_mapData.ActivateSpots(playerIndex);

        // Uninitialized effects are dropped first. Base stats are then rebuilt and each remaining
        // effect is applied again on top of them; applying effects before the reset would have
        // them overwritten.
        m_statusEffects.RemoveAll(status => !status.m_initialized);
        ResetInstanceStats();
        foreach (StatusEffect se in m_statusEffects)
        {
            se.ApplyEffect(this);
        }
    }

    /// <summary>
    /// Sets the death animation and zero health. With quest death recovery on, the recovery rate is
    /// base health divided by recovery time, so 300 health over 10 seconds refills at 30 per
    /// second. Otherwise the hero goes on its owner's dead list, and a local death also waits for
    /// screen shake. PostSpawn sets the sort offset back to 0.
    /// </summary>
    protected void DieAlready()
    {
        m_state = BehaviorState.kDying;
        m_animSprite.PlayAnimWithFacing(m_characterData.m_deathAnim, m_animDirection);

        m_walking = false;

        HeroData hdata = m_characterData.m_charDef as HeroData;
        m_health = Fixed32.Zero;
        m_healthRecover = BridafenGameBoard.s_gameBoard.m_questDeathRecover ? m_baseHealth / hdata.m_recoveryTime : Fixed32.zero;
        m_enemy = null;
        m_sortFudge = -70;

        if (!BridafenGameBoard.s_gameBoard.m_questDeathRecover)
        {
            if (m_isLocal)
            {
                BridafenGlobalVariables.s_globalVariables.Player.m_deadHeroes.Add(this);
                BridafenGameBoard.s_gameBoard.WaitForScreenShake();
            }
            else
            {
                BridafenGlobalVariables.s_globalVariables.Opponent.m_deadHeroes.Add(this);
            }
        }
    }

    // Private Fields

    protected RalveZo.PlacementSpot m_placementSpot;
    /// <summary>
    /// The creep this hero is engaging, or null when there is none; several handlers read it
    /// without a null check.
    /// </summary>
    protected BridafenCreep m_enemy;
    



    /// <summary>
    /// Selects the handler UpdateTargetPoint runs each tick.
    /// </summary>
    public BehaviorState m_state;

    public CHeroItem m_heroItem;

    /// <summary>
    /// Levels index the upgrade cost and value tables for the next purchase, and both start at 0 on
    /// Spawned.
    /// </summary>
    public int m_battleHealthLvl;
    public int m_battleDamageLvl;

    /// <summary>
    /// Battle multipliers applied to item stats; both are One after Spawned.
    /// </summary>
    protected FixedPoint m_battleBaseDamage;
    protected FixedPoint m_battleBaseHealth;
    /// <summary>
    /// Copied from hero data in ResetInstanceStats and passed on with each hit and status effect
    /// this melee hero deals.
    /// </summary>
    public FixedPoint m_moneyScale;
    /// <summary>
    /// Health gained per second while in Dying; zero unless quest death recovery is on.
    /// </summary>
    protected Fixed32 m_healthRecover;


}

//  BridafenMelee
//
public class BridafenMelee : BridafenHero
{
    // Public Properties

    public RalveZo.MeleeCharacterData m_meleeCharacterData
    {
        get
        {
            // The cast yields null if the character data is not melee data.
            return m_characterData as RalveZo.MeleeCharacterData;
        }

        set
        {
            m_characterData = value;
        }
    }

    public override bool IsFighting()
    {
        return m_state == BehaviorState.kFighting;
    }



    /// <summary>
    /// Returns early when already initialized, so base initialization runs only once.
    /// </summary>
    public override void Init()
    {
        if (m_initialized == true)
            return;

        base.Init();
    }



    public override bool IsDeadOrDying()
    {
        // kTeleportingDead counts as dead even while the hero is moving.
        return m_health <= 0 || m_state == BehaviorState.kDead || m_state == BehaviorState.kDying || m_state == BehaviorState.kTeleportingDead;
    }

    /// <summary>
    /// For friendly targeting, dying heroes stay valid and only spawning or despawned ones are
    /// excluded. Enemy targeting also rejects dead, dying and teleporting heroes.
    /// </summary>
    public override bool IsValidTarget(bool friend)
    {
        if(friend)
        {
            return m_state != BehaviorState.kSpawning && m_state != BehaviorState.kDespawned;

        }
        else
        {
            return !IsDeadOrDying() && m_state != BehaviorState.kSpawning && m_state != BehaviorState.kTeleporting && m_state != BehaviorState.kTeleportingDead && m_state != BehaviorState.kDespawned;

        }
    }

    public override void Spawned(RalveZo.PlacementSpot spot)
    {
        // Runs first so the position and m_heroItem stats are set before target selection reads
        // them.
        base.Spawned(spot);

        // Make sure we pick the best target before picking a direction anim to face
        PickBestTarget();
        // Faces the creep chosen by PickBestTarget or, if there is none, the fallback path point.
        m_animDirection = m_targetPoint - m_currPos;
        // Remote heroes are drawn grey and translucent, and PostSpawn restores this color after
        // the fade-in.
        m_displayColor = m_isLocal ? Color.white : new Color(0.5f, 0.5f, 0.5f, 0.75f);
        m_animSprite.m_initialColor = m_displayColor;
        m_animSprite.PlayAnimWithFacingRandomStartFrame(m_meleeCharacterData.m_idleAnim, m_animDirection);

        Fixed2 vec = m_animSprite.Scale;
        // Raw values are compared so the scale is rewritten only when it actually differs.
        if(vec.x.rawValue != m_charScale.rawValue)
        {
            m_animSprite.Scale = new Fixed2(m_charScale, m_charScale);
        }

        Color animSpriteColor = m_displayColor;
        animSpriteColor.a = 0;

        m_animSprite.color = animSpriteColor;

        // Handlers run nothing in kSpawning, so the hero stays still until PostSpawn.
        m_state = BehaviorState.kSpawning;
        ResetInstanceStats();

        SpawnInCharacter();
    }

    protected override void PostSpawn()
    {
        base.PostSpawn();

        if (m_animSprite != null)
            m_animSprite.color = m_displayColor;

        if (m_state == BehaviorState.kTeleportingDead)
            m_state = BehaviorState.kDying;
        else
            m_state = BehaviorState.kIdle;
        m_sortFudge = 0;

        // Delay before the first target search: half a second in multiplayer, otherwise
        // c_spawnDelay.
        m_idleCount = BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer  ? FixedPoint.Point5 : c_spawnDelay; 
        m_idleCountCredit = FixedPoint.Zero;

        // Runs one state step at once so the idle countdown starts this tick.
        UpdateTargetPoint();
    }

    public override void Teleport(Fixed2 newPos, bool teleporterVFX = true)
    {
        base.Teleport(newPos, teleporterVFX);

        // Unlike Spawned, this display position has no map offset added.
        transform.localPosition = WorldToDisplayPosition(newPos);

        m_currPos = newPos;

        if (IsDeadOrDying())
        {
            m_animSprite.PlayAnimWithFacing(m_meleeCharacterData.m_deathAnim, m_animDirection);
        }
        else
        {
            m_animSprite.PlayAnimWithFacing(m_meleeCharacterData.m_idleAnim, m_animDirection);
        }

        Color animSpriteColor = m_displayColor;
        animSpriteColor.a = 0;

        m_animSprite.color = animSpriteColor;

        // Choosing kTeleportingDead lets PostSpawn return a dead hero to kDying instead of kIdle.
        if (IsDeadOrDying())
        {
            m_state = BehaviorState.kTeleportingDead;
        }
        else
        {
            m_state = BehaviorState.kTeleporting;
        }

        SpawnInCharacter(teleporterVFX);
    }



    private void Attacking()
    {
        if (Fixed2.DistanceSq(m_currPos, m_targetPoint) < (Fixed32)16)
        {
            m_state = BehaviorState.kWaiting;

            m_animSprite.PlayAnimWithFacing(m_meleeCharacterData.m_idleAnim, m_animDirection);

            m_walking = false;
            m_currPos = m_targetPoint;
            transform.localPosition = WorldToDisplayPosition(m_targetPoint); ;
            m_targetPoint = m_enemy.m_currPos;
        }
    }

    /// <summary>
    /// Snaps the display to the target point and waits the hero's attack recovery time before
    /// Idling searches again.
    /// </summary>
    private void GoIdle()
    {
        m_state = BehaviorState.kIdle;

        m_animSprite.PlayAnimWithFacing(m_meleeCharacterData.m_idleAnim, m_animDirection);
        m_walking = false;
        transform.localPosition = WorldToDisplayPosition(m_targetPoint); ;


        HeroData hdata = m_characterData.m_charDef as HeroData;
        m_idleCount = hdata.m_attackRecoveryTime;
    }

    /// <summary>
    /// While the attack animation plays, waits for it to wrap to frame 0 or stop (rate 0) so the
    /// swing finishes; otherwise goes idle immediately.
    /// </summary>
    private void Returning()
    {
        if (m_animSprite.IsPlayingAnim(m_meleeCharacterData.m_attackAnim))
        {
            if (NewFrame(0) ||
                m_animSprite.m_animRate == 0)
            {
                GoIdle();
            }
        }
        else
        {
            GoIdle();
        }
    }

    /// <summary>
    /// The new target point is the spot position moved by the facing vector, and the enemy is
    /// dropped.
    /// </summary>
    public void ReturnHome()
    {
        m_state = BehaviorState.kReturning;
        m_targetPoint = m_placementSpot.m_position + m_animDirection;
        m_enemy = null;
    }

    /// <summary>
    /// Assumes m_enemy is set. Fighting starts only once the creep reports kWaiting or kFighting,
    /// meaning it has reached its fight point; until then the hero just tracks the creep's
    /// position.
    /// </summary>
    private void Waiting()
    {
        if (m_enemy.IsDeadOrDying())
        {
            ReturnHome();
        }
        else 
        {
            if (m_enemy.m_state == BridafenCreep.BehaviorState.kWaiting || m_enemy.m_state == BridafenCreep.BehaviorState.kFighting)
            {
                m_animSprite.PlayAnimWithFacing(m_meleeCharacterData.m_attackAnim, m_animDirection);
                m_walking = false;
                m_targetPoint = m_enemy.m_currPos;
                m_state = BehaviorState.kFighting;

                // Zeroed counters let Fighting deliver the first hit on frame 7 of the new attack
                // animation.
                m_idleCount = 0;
                m_idleCountCredit = 0;
            }
            else
            {
                m_targetPoint = m_enemy.m_currPos;
            }
        }
    }

    public override void RemoveFromBoard()
    {
        // Base cleanup runs first, then the spot is freed for other heroes and the hero returns
        // itself to the board's melee pool.
        base.RemoveFromBoard();

        m_walking = false;
        m_enemy = null;
        m_placementSpot.m_occupied = null;
        m_placementSpot.m_socialOccupied = false;
        m_state = BehaviorState.kDespawned;

        if (m_healthDisplay != null)
        {
            BridafenGameBoard.s_gameBoard.m_healthManager.ReleaseObject(m_healthDisplay.gameObject);
            m_healthDisplay = null;
        }

        BridafenGameBoard.s_gameBoard.ReleaseMelee(this);
    }

    public override void Damaged(Fixed32 points, Fixed2 dir, StrengthVulnerability strengths, FixedPoint explodeScale, bool bonusScaling, bool showAffinity, FixedPoint moneyScale)
    {
        // In the PvP tutorial the remote heroes take no damage.
        if (BridafenGameBoard.s_gameBoard.inPvPTutorial && !m_isLocal)
            return;

        if (m_health > 0)
        {
            // The incoming money scale is not forwarded; the base call receives One.
            base.Damaged(points, dir, strengths, explodeScale, bonusScaling, showAffinity, FixedPoint.One);

            //if we are out of health, set the death animation.
            if (m_health <= 0 && (m_state != BehaviorState.kDying && m_state != BehaviorState.kDead))
            {
                DieAlready();
                if (m_meleeCharacterData.m_deathSound != null)
                    m_meleeCharacterData.m_deathSound.Play();
            }
        }

    }

    /// <summary>
    /// m_idleCountCredit gathers time since the last attack animation started. After ReturnHome the
    /// method keeps running this tick, so the hit branch checks m_enemy again.
    /// </summary>
    private void Fighting()
    {
        m_idleCountCredit += TickManager.deltaTimeFP;
        
        if(m_enemy == null || m_enemy.IsDeadOrDying())
        {
            ReturnHome();
        }

        if (m_health <= 0)
        {
            DieAlready();
        }
        else if (m_idleCount > 0)
        {
            m_idleCount -= TickManager.deltaTimeFP;
            if (m_idleCount <= 0)
            {
                m_animSprite.PlayAnimWithFacing(m_meleeCharacterData.m_attackAnim, m_animDirection);

                m_idleCountCredit = 0;
            }
        }
        else if(m_enemy != null && !m_enemy.IsDeadOrDying() && NewFrame(7))
        {
            BridafenCharacter target = m_enemy;
            Fixed2 dir = target.m_currPos - m_currPos;
            Fixed32 scalingFactor = Fixed32.One;
            
            // A reflecting creep turns the hit back on this hero, in the opposite direction and at
            // 0.2 strength.
            if (target.IsReflect())
            {
                target = this;
                dir = Fixed2.Zero - dir;
                scalingFactor = Fixed32.Point2;
            }

            // When a primary status effect is set, direct damage is skipped and only the status
            // effect is applied.
            bool primaryStatus = false;
            if (m_heroItem.m_data.statusEffect != null && m_heroItem.m_data.statusEffect.m_primaryStatusEffect)
                primaryStatus = true;

            if (!primaryStatus)
                target.Damaged(m_damage * scalingFactor, dir.Normalized(), m_strengths, FixedPoint.One, false, true, m_moneyScale);

            target.StatusEffected(m_heroItem.m_data.statusEffect, m_damage, m_moneyScale);

            if(m_characterData.m_attackSound != null)
            {
                m_characterData.m_attackSound.Play();
            }
        }
        else if(m_animSprite.m_loopCount > 0)
        {
            // pick the next attack time.
            m_idleCount = m_attacksPerSec.m_invAps;
            // Time already spent counts toward the next attack: with m_invAps 1.0 and 0.3 seconds
            // of credit, the next swing comes 0.7 seconds later.
            m_idleCount -= m_idleCountCredit;
            if(m_idleCount <= 0)
            {
                m_animSprite.PlayAnimWithFacing(m_meleeCharacterData.m_attackAnim, m_animDirection);
                m_idleCountCredit = 0;
            }
        }
    }

    /// <summary>
    /// The fight offset on which an engaged creep stands; kNone means no creep was within
    /// c_fightClose of any allowed offset.
    /// </summary>
    enum FightDir
    {
        kNone,
        kLeft,
        kUp,
        kRight,
        kDown
    }


    private void Idling()
    {
        m_idleCount -= TickManager.deltaTimeFP;
        // look for a monster to attack.

        if (m_idleCount < FixedPoint.Zero)
        {
            PickBestTarget();

            if (m_enemy != null && m_enemy.CanFight() && m_fightDir != FightDir.kNone)
            {
                m_state = BehaviorState.kWaiting;
                m_animSprite.PlayAnimWithFacing(m_meleeCharacterData.m_idleAnim, m_animDirection);

                // The creep is sent to the hero's position plus the chosen offset, while the hero
                // keeps its own position as its target.
                Fixed2 fightPoint = m_currPos;
                switch (m_fightDir)
                {
                    case FightDir.kLeft:
                        fightPoint += s_leftFightDir;
                        break;
                    case FightDir.kUp:
                        fightPoint += s_upFightDir;
                        break;
                    case FightDir.kRight:
                        fightPoint += s_rightFightDir;
                        break;
                    case FightDir.kDown:
                        fightPoint += s_downFightDir;
                        break;
                }

                this.m_targetPoint = m_currPos;
                m_enemy.StartFight(this, fightPoint);
            }
            else
            {
                PickBestTarget();
                if (m_enemy != null)
                {
                    m_targetPoint = m_enemy.m_currPos;
                }
            }
        }
    }

    /// <summary>
    /// Returns a vector from the spot, not a point. It aims at the best creep, else at the first
    /// point of a creep path on the isLocal side, else at (-100, 0) before the spot position is
    /// subtracted. The creep search uses GetBestTarget's default side.
    /// </summary>
    static public Fixed2 GetBestTargetPoint(RalveZo.PlacementSpot ps, bool isLocal)
    {
        // Check for bad target:
        Fixed2 target = Fixed2.zero;

        FightDir desiredDir = FightDir.kNone;
        BridafenCreep closest = GetBestTarget(ps, ps.m_position, out desiredDir);

        if (closest != null)
        {
            target = closest.m_currPos;
        }
        else
        {
            RalveZo.CreepPath baseTarget = null;

            List<RalveZo.CreepPath> paths = BridafenGameBoard.s_gameBoard.m_mapData.GetChildrenOfType<RalveZo.CreepPath>();

            int index = paths.FindIndex(p => p.m_isLocal == isLocal);

            if (index != -1)
                baseTarget = paths[index];

            if (baseTarget == null)
            {
                target = Fixed2.Right * -100;
            }
            else
            {
                target = baseTarget.m_points[0];
            }
        }

        return target - ps.m_position;
    }

    /// <summary>
    /// Fills m_fightDir through the out argument and uses the same path fallback as
    /// GetBestTargetPoint, clearing m_enemy when no creep qualifies.
    /// </summary>
    private void PickBestTarget()
    {
        BridafenCreep closest = GetBestTarget(m_placementSpot, m_currPos, out m_fightDir, m_isLocal);

        if (closest != null)
        {
            m_targetPoint = closest.m_currPos;
            m_enemy = closest;
        }
        else
        {
            RalveZo.CreepPath baseTarget = null;

            List<RalveZo.CreepPath> paths = BridafenGameBoard.s_gameBoard.m_mapData.GetChildrenOfType<RalveZo.CreepPath>();

            int index = paths.FindIndex(p => p.m_isLocal == m_isLocal);

            if (index != -1)
                baseTarget = paths[index];

            if (baseTarget == null)
            {
                m_targetPoint = Fixed2.Right * -100;
            }
            else
            {
                m_targetPoint = baseTarget.m_points[0];
            }
            m_enemy = null;
        }             
    }

    /// <summary>
    /// Returns null with kNone for a spot that is not a MeleeSpot. Flyers, creeps that cannot fight
    /// and creeps of the other side are skipped. Each allowed offset is measured to every creep,
    /// and the single smallest distance wins.
    /// </summary>
    static private BridafenCreep GetBestTarget(RalveZo.PlacementSpot ps, Fixed2 currPos, out FightDir fightDir, bool isLocal = true)
    {
        List<BridafenCreep> monsters = BridafenGameBoard.s_gameBoard.m_activeCreeps;
        RalveZo.MeleeSpot mps = ps as RalveZo.MeleeSpot;
        if (mps == null)
        {
            fightDir = FightDir.kNone;
            return null;
        }

        BridafenCreep closest = null;
        Fixed32 closestDistSq = Fixed32.Zero;
        FightDir desiredDir = FightDir.kNone;

        Fixed32 fightDistanceSq = c_fightClose * c_fightClose;

        for (int i = 0; i < monsters.Count; i++)
        {
            BridafenCreep mon = monsters[i];

            if (mon.m_pathWalkerCharacterData.m_isFlyer)
                continue;

            if (!mon.CanFight())
                continue;

            if (mon.m_isLocal != isLocal)
                continue;
            
            Fixed2 chkPos;
            if (mps.LeftAllowed())
            {
                chkPos = currPos + s_leftFightDir;                
                Fixed32 distSq = Fixed2.DistanceSq(chkPos, mon.m_currPos);
                // The comparison is strict, so on ties the earlier creep and the earlier direction
                // (left, up, right, down) win. A new closest is never farther than an earlier one,
                // so desiredDir is kNone exactly when the best squared distance is at least 1600.
                if (closest == null || distSq < closestDistSq)
                {
                    closest = mon;
                    closestDistSq = distSq;
                    if(distSq < fightDistanceSq)
                    {
                        desiredDir = FightDir.kLeft;
                    }
                }
            }
            
            if (mps.UpAllowed())
            {
                chkPos = currPos + s_upFightDir;                
                Fixed32 distSq = Fixed2.DistanceSq(chkPos, mon.m_currPos);
                if (closest == null || distSq < closestDistSq)
                {
                    closest = mon;
                    closestDistSq = distSq;
                    if (distSq < fightDistanceSq)
                    {
                        desiredDir = FightDir.kUp;
                    }

                }
            }

            if (mps.RightAllowed())
            {
                chkPos = currPos + s_rightFightDir;                
                Fixed32 distSq = Fixed2.DistanceSq(chkPos, mon.m_currPos);
                if (closest == null || distSq < closestDistSq)
                {
                    closest = mon;
                    closestDistSq = distSq;
                    if (distSq < fightDistanceSq)
                    {
                        desiredDir = FightDir.kRight;
                    }
                }
            }

            if (mps.DownAllowed())
            {
                chkPos = currPos + s_downFightDir;
                Fixed32 distSq = Fixed2.DistanceSq(chkPos, mon.m_currPos);
                if (closest == null || distSq < closestDistSq)
                {
                    closest = mon;
                    closestDistSq = distSq;
                    if (distSq < fightDistanceSq)
                    {
                        desiredDir = FightDir.kDown;
                    }
                }
            }            
        }

        fightDir = desiredDir;

        return closest;
    }

    

    private void Dying()
    {
        // Once health passes base health it is clamped and the hero goes idle; with a zero rate it
        // never does.
        m_health += m_healthRecover * (Fixed32)TickManager.deltaTimeFP;
        if (m_health > m_baseHealth)
        {
            m_health = m_baseHealth;
            GoIdle();
        }
    }

    const float c_deathFadeSpeed = 0.5f;

    /// <summary>
    /// Called each tick; states without a case here (spawning, teleporting, despawned and others)
    /// do nothing.
    /// </summary>
    public override void UpdateTargetPoint()
    {
        switch (m_state)
        {
            case BehaviorState.kIdle:
                {
                    Idling();
                    break;
                }
            case BehaviorState.kWaiting:
                {
                    Waiting();
                    break;
                }
            case BehaviorState.kFighting:
                {
                    Fighting();
                    break;
                }
            case BehaviorState.kReturning:
                {
                    Returning();
                    break;
                }
            case BehaviorState.kDying:
                {
                    Dying();
                    break;
                }
            case BehaviorState.kDead:
                {
                    break;
                }

        }

    }


    protected override void ResetInstanceStats()
    {
        // m_heroItem has already been initialized. 

        m_baseHealth = m_heroItem.m_health * m_battleBaseHealth;
        // Base stats are the item values times the battle multipliers, so UpgradeHero and Spawned
        // must set the multipliers before calling this.
        m_damage = m_heroItem.m_attack * m_battleBaseDamage;

        m_rangeMax = m_heroItem.m_data.m_rangeMax;
        // Ranges are squared ahead of time for distance-squared comparisons; a range of 5 becomes
        // 25.
        m_rangeMaxSq = (Fixed32)m_rangeMax * (Fixed32)m_rangeMax;

        m_rangeMin = m_heroItem.m_data.m_rangeMin;
        m_rangeMinSq = (Fixed32)m_rangeMin * (Fixed32)m_rangeMin;

        

        m_attacksPerSec.m_attSpeed = m_heroItem.m_attSpeed;

        m_strengths.m_valuesStr = m_heroItem.m_data.m_strengths.m_valuesStr;
        m_vulnerabilities.m_valuesStr = m_heroItem.m_data.m_vulnerabilities.m_valuesStr;
        m_resistances.m_valuesStr = m_heroItem.m_data.m_resistances.m_valuesStr;
        
        m_moneyScale = m_heroItem.m_data.m_moneyScale;

    }

    // Private Fields


    private static FixedPoint c_fightDistance = 80;
    /// <summary>
    /// A creep within 40 of an offset point counts as in fight range; the comparison uses 1600, the
    /// squared value.
    /// </summary>
    private static FixedPoint c_fightClose = 40;

    private static Fixed2 s_leftFightDir;
    private static Fixed2 s_rightFightDir;

    private static Fixed2 s_upFightDir;
    private static Fixed2 s_downFightDir;

    /// <summary>
    /// Scales each fraction by c_fightDistance (80): left is about (-73.2, -32.3) and right the
    /// exact opposite; up is about (-48.2, 63.9) and down its opposite.
    /// </summary>
    static BridafenMelee()
    {
        FixedPoint sin22 = FixedPoint.FromThousandths(915);
        FixedPoint cos22 = FixedPoint.FromThousandths(602);
        FixedPoint sin65 = FixedPoint.FromThousandths(404);
        FixedPoint cos65 = FixedPoint.FromThousandths(799);

        s_leftFightDir = new Fixed2(-sin22 * c_fightDistance, -sin65 * c_fightDistance);
        s_rightFightDir = new Fixed2(sin22 * c_fightDistance, sin65 * c_fightDistance);
        s_upFightDir = new Fixed2(-cos22 * c_fightDistance, cos65 * c_fightDistance);
        s_downFightDir = new Fixed2(cos22 * c_fightDistance, -cos65 * c_fightDistance);
    }


    /// <summary>
    /// Written by PickBestTarget and read by Idling to place the creep.
    /// </summary>
    private FightDir m_fightDir;
   
    /// <summary>
    /// Idle delay in seconds after PostSpawn outside multiplayer.
    /// </summary>
    private static FixedPoint c_spawnDelay = 1;    

    private static FixedPoint c_teleportDelay = 2;
}
