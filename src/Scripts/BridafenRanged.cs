/*
 * Drives a ranged hero on the board as a per-tick state machine. It spawns or teleports in faded,
 * then idles, attacks or heals, and recovers from dying, using fixed-point maths so results match
 * across machines. UpdateTargetPoint is the tick entry point and hands off to one handler per
 * BehaviorState. Idling counts down a cooldown, picks a creep or a hurt friend, and starts the
 * attack animation. The attack handlers fire once the animation reaches its launch frame and
 * return to idle when the animation loops. The shared GetTargetDistance test decides what counts
 * as "in range" for every targeting path.
 */
using UnityEngine;
using System.Collections.Generic;

public class BridafenRanged : BridafenHero
{
	private const int						c_spawnDelay = 2;
	private const float						c_teleportDelay = 2.0f;
	private const float						c_deathFadeSpeed = 0.5f;
	/// <summary>
	/// Normal of the tilted map plane. GetTargetDistance projects board points onto this plane
	/// before measuring range.
	/// </summary>
	public static Fixed3					s_planeNormal = new Fixed3(FixedPoint.Parse("0"), FixedPoint.Parse("-.76604"), FixedPoint.Parse(".64279"));
	/// <summary>
	/// Explode scale passed to each creep hit by an area attack. Single-target healing passes
	/// FixedPoint.One instead.
	/// </summary>
	private static FixedPoint				c_rangedExplodeScale = FixedPoint.Point2;
	/// <summary>
	/// Rotation rows used by GetTargetDistance. Only rows 0 and 1 are read there, giving the two
	/// axes on which range is measured.
	/// </summary>
	public static Fixed3[]					m_rotMax = new Fixed3[]
	{
											new Fixed3(FixedPoint.Parse("0.8660254"), FixedPoint.Parse("0.3213938"), FixedPoint.Parse("0.3830222")),
											new Fixed3(FixedPoint.Parse("-0.5000001"), FixedPoint.Parse("0.5566703"), FixedPoint.Parse("0.6634141")),
											new Fixed3(FixedPoint.Parse("0.0000000149"), FixedPoint.Parse("-0.7660446"), FixedPoint.Parse("0.6427875"))
	};

	/// <summary>
	/// Typed view of the base class's m_characterData. The getter casts, so it only works when the
	/// data really is ranged character data.
	/// </summary>
	public RalveZo.RangedCharacterData m_rangedCharacterData { get { return (RalveZo.RangedCharacterData)m_characterData; } set { this.m_characterData = value; } }

	/// <summary>
	/// Hero chosen to heal or boost. It may also be set from outside through SetFriend, which is
	/// why Spawned and Idling only pick a friend when this is null.
	/// </summary>
	private BridafenHero m_friend;
	/// <summary>
	/// Set once the current attack animation has fired its projectile or effect. It is reset each
	/// time Idling starts a new attack, so each animation loop fires at most once.
	/// </summary>
	private bool m_launched;
	/// <summary>
	/// Keeps a handle to the heal effect created by HelpingFriend, so later frames can move it to
	/// the launch point of the current frame.
	/// </summary>
	private ParticleSystem2DManager.ParticleSystemPointer m_helpEffectPointer = new ParticleSystem2DManager.ParticleSystemPointer();
	
	public override bool IsFighting() { return m_state == BehaviorState.kAttacking; }
	/// <summary>
	/// Friend targets stay valid while dying or teleporting, so a healer can keep working on a
	/// downed ally. Enemy targets must be alive and not spawning, teleporting or despawned.
	/// </summary>
	public override bool IsValidTarget(bool friend) { if(friend) { return m_state != BehaviorState.kSpawning && m_state != BehaviorState.kDespawned; } return !IsDeadOrDying() && m_state != BehaviorState.kSpawning && m_state != BehaviorState.kTeleporting && m_state != BehaviorState.kTeleportingDead && m_state != BehaviorState.kDespawned; }
	/// <summary>
	/// Health at or below zero counts as dying even before the state has switched, which covers the
	/// tick between damage and DieAlready.
	/// </summary>
	public override bool IsDeadOrDying() { return m_health <= 0 || m_state == BehaviorState.kDead || m_state == BehaviorState.kDying || m_state == BehaviorState.kTeleportingDead; }

	public override void Init()
	{
		if(m_initialized)
			return;
		base.Init();
	}
	
	public override void Spawned(RalveZo.PlacementSpot spot)
	{
		if(m_rangedCharacterData.m_heroDefinition.m_charType == (int)eCharType.kTimeCat)
		{
			BridafenGlobalVariables.s_globalVariables.Player.FlagAchievement(EngineData.TrackerAchievements_Param_achievement_id.first_timecat_encounter);
		}
		
		base.Spawned(spot);
		
		// This needs to stay here so throw has a target right away. Otherwise it stays at -100.
		switch(m_characterData.m_charDef.m_targetType)
		{
		case TargetType.kEnemy:
			PickBestEnemy();
			break;
		case TargetType.kFriends:
			// Do not overwrite m_friend if we already found who we care to boost (see ThrowerSpacer).
			if(m_friend == null)
				PickBestFriend();
			break;
		}
		
		// Depends on the target picked above. With no target, the facing points toward the
		// off-board fallback point.
		m_animDirection = m_targetPoint - m_currPos;
		
		// Start with Spawn opacity
		m_displayColor = m_isLocal == false ? new Color(c_spawnAlpha, c_spawnAlpha, c_spawnAlpha, 0.75f) : Color.white;
		m_animSprite.m_initialColor = m_displayColor;
		m_animSprite.PlayAnimWithFacingRandomStartFrame(m_rangedCharacterData.m_idleAnim, m_animDirection, FixedPoint.One);
		
		Color sc;
		if(m_animSprite.Scale.x.rawValue != m_charScale.rawValue)
			m_animSprite.Scale = new Fixed2(m_charScale, m_charScale);
		sc = m_displayColor;
		// The sprite starts at the spawn alpha while the spawn-in plays. m_displayColor itself is
		// left untouched.
		sc.a = c_spawnAlpha;
		m_animSprite.color = sc;
		
		m_state = BehaviorState.kSpawning;
		// Stats are rebuilt from the hero item before spawn-in, so range and cooldown are ready
		// when PostSpawn runs Idling.
		ResetInstanceStats();
		
		SpawnInCharacter(true);
	}
	
	protected override void PostSpawn()
	{
		base.PostSpawn();
		
		if(m_animSprite != null)
			m_animSprite.color = m_displayColor;
		// A hero that teleported while dead goes back to recovering in kDying. Any other spawn or
		// teleport ends in kIdle.
		if(m_state == BehaviorState.kTeleportingDead)
			m_state = BehaviorState.kDying;
		else
			m_state = BehaviorState.kIdle;
		
		m_friend = null;
		// First cooldown before the first attack: half a second in multiplayer, two seconds
		// otherwise.
		m_idleCount = BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer ? FixedPoint.Point5 : (FixedPoint)2;
		m_idleCountCredit = FixedPoint.Zero;
		m_sortFudge = -2.0f;
		
		// Runs one state tick right away, so Idling can count down and pick a target on the spawn
		// frame.
		UpdateTargetPoint();
	}
	
	public override void Teleport(Fixed2 newPos, bool teleporterVFX = true)
	{
		base.Teleport(newPos, teleporterVFX);
		// Display and logical positions are set directly so the hero appears at the new spot
		// before the spawn-in effect runs.
		base.transform.localPosition = WorldToDisplayPosition(newPos);
		m_currPos = newPos;
		if(IsDeadOrDying())
			m_animSprite.PlayAnimWithFacing(m_rangedCharacterData.m_deathAnim, m_animDirection, FixedPoint.One);
		else
			m_animSprite.PlayAnimWithFacing(m_rangedCharacterData.m_idleAnim, m_animDirection, FixedPoint.One);
		// Fully transparent until the spawn-in fades the hero back in. PostSpawn then restores
		// m_displayColor.
		Color c = Color.white;
		c.a = 0.0f;
		m_animSprite.color = c;
		if(IsDeadOrDying())
			m_state = BehaviorState.kTeleportingDead;
		else
			m_state = BehaviorState.kTeleporting;
		
		SpawnInCharacter(teleporterVFX);
	}
	
	public override void Damaged(Fixed32 points, Fixed2 dir, StrengthVulnerability strengths, FixedPoint explodeScale, bool bonusScaling, bool showAffinity, FixedPoint moneyScale)
	{
		if(BridafenGameBoard.s_gameBoard.inPvPTutorial && m_isLocal == false) // Do not damage enemy heroes in pvp tutorial
			return;
		
		// Damage is ignored once health is already zero or less, so DieAlready and the death sound
		// happen only on the hit that crosses zero.
		if(m_health > 0)
		{
			base.Damaged(points, dir, strengths, explodeScale, bonusScaling, showAffinity, moneyScale);

			// The state check stops a second death if health reaches zero while already dying or
			// dead.
			if(m_health <= 0 && m_state != BehaviorState.kDying && m_state != BehaviorState.kDead)
			{
				DieAlready();
				if(m_rangedCharacterData.m_deathSound != null)
					m_rangedCharacterData.m_deathSound.Play(-1);
			}
		}
	}
	
	public override void RemoveFromBoard()
	{
		base.RemoveFromBoard();
		m_walking = false;
		m_enemy = null;
		m_friend = null;
		// The placement spot is released both before and after the board's ReleaseRanged call.
		m_placementSpot.m_occupied = null;
		m_placementSpot.m_socialOccupied = false;
		m_state = BehaviorState.kDespawned;
		
		// Health Display
		if(m_healthDisplay != null)
		{
			BridafenGameBoard.s_gameBoard.m_healthManager.ReleaseObject(m_healthDisplay.gameObject);
			m_healthDisplay = null;
		}
		
		BridafenGameBoard.s_gameBoard.ReleaseRanged(this);
		m_placementSpot.m_occupied = null;
		m_placementSpot.m_socialOccupied = false;
	}
	
	/// <summary>
	/// Recovery from death. Health regrows at m_healthRecover per second of tick time. Once it
	/// exceeds base health it is clamped and the hero returns to idle. For example, with a recover
	/// rate of 10 and a base of 100, recovery takes a little over 10 seconds from zero.
	/// </summary>
	void Dying()
	{
		m_health += m_healthRecover * (Fixed32)TickManager.deltaTimeFP;
		
		if(m_health > m_baseHealth)
		{
			m_health = m_baseHealth;
			GoIdle();
		}
	}

	/// <summary>
	/// Frame at which the attack fires. It is the start of the first animation event, or three
	/// quarters of the sprite's frames when there are no events. For example, 12 frames with no
	/// events gives frame 9.
	/// </summary>
	int GetLaunchFrame() {
		int idx = 0;
		EngineData.AnimEvent ae = null;
		
		if(m_rangedCharacterData.m_attackAnim.m_animEvents != null && m_rangedCharacterData.m_attackAnim.m_animEvents.Count > 0)
		{
			ae = m_rangedCharacterData.m_attackAnim.m_animEvents[0];
			idx = ae.m_startFrame;
		}
		else
		{
			idx = m_animSprite.numFrames * 3 / 4;
		}

		return idx;
	}

	/// <summary>
	/// Like GetLaunchPos, but it uses the event whose frame window [start, start + duration)
	/// contains the current frame. hadPos is false when no positioned event covers that frame; the
	/// hero's own position is then returned.
	/// </summary>
	Fixed2 GetLaunchPosForCurrentFrame(out bool hadPos)
	{
		Fixed2 pos = m_currPos;
		hadPos = false;
		EngineData.AnimEvent ae = null;

		if(m_rangedCharacterData.m_attackAnim.m_animEvents != null && m_rangedCharacterData.m_attackAnim.m_animEvents.Count > 0)
		{
			int currentFrame = (int)m_animSprite.m_currentFrame;
			
			for(int i = 0; i < m_rangedCharacterData.m_attackAnim.m_animEvents.Count; ++i)
			{
				int start = m_rangedCharacterData.m_attackAnim.m_animEvents[i].m_startFrame;
				
				if(start <= currentFrame && start + m_rangedCharacterData.m_attackAnim.m_animEvents[i].m_durationFrames > currentFrame)
				{
					ae = m_rangedCharacterData.m_attackAnim.m_animEvents[i];
					break;
				}
			}
		}


		EngineData.AnimEventWithPosition aewp = ae as EngineData.AnimEventWithPosition;
		if(aewp != null)
		{
			// Compute offset
			bool flip;
			int facingRow = m_animSprite.DirectionToFacing(out flip);
			// Launch points are stored per facing row, as pixel coordinates in the sprite cell.
			Int2 launchOffset = aewp.m_positions[facingRow];
			
			// OMG HACK
			launchOffset.c -= m_animSprite.spriteWidth / 2;
			launchOffset.r = m_animSprite.spriteHeight / 2 - launchOffset.r;
			if(flip)
				launchOffset.c = -launchOffset.c;
			
			// The pixel offset is multiplied by the character scale twice, while m_yAdjust is
			// added between the two and so is scaled once.
			launchOffset = launchOffset * m_charScale.ToFloat();
			launchOffset.r += m_characterData.m_yAdjust;
			launchOffset = launchOffset * m_charScale.ToFloat();
			
			pos.x += launchOffset.c;
			pos.y += launchOffset.r;
			hadPos = true;
		}
		
		return pos;
	}
	
	/// <summary>
	/// Launch point from the first animation event's per-facing position. It falls back to the
	/// hero's own position when there is no positioned event.
	/// </summary>
	Fixed2 GetLaunchPos()
	{
		Fixed2 pos = m_currPos;
		EngineData.AnimEvent ae = null;
		if(m_rangedCharacterData.m_attackAnim.m_animEvents != null && m_rangedCharacterData.m_attackAnim.m_animEvents.Count > 0)
		{
			ae = m_rangedCharacterData.m_attackAnim.m_animEvents[0];
		}
		EngineData.AnimEventWithPosition aewp = ae as EngineData.AnimEventWithPosition;
		if(aewp != null)
		{
			// Compute offset
			bool flip;
			int facingRow = m_animSprite.DirectionToFacing(out flip);
			Int2 launchOffset = aewp.m_positions[facingRow];

			// OMG HACK
			launchOffset.c -= m_animSprite.spriteWidth / 2;
			launchOffset.r = m_animSprite.spriteHeight / 2 - launchOffset.r;
			if(flip)
				launchOffset.c = -launchOffset.c;
			
			launchOffset = launchOffset * m_charScale.ToFloat();
			launchOffset.r += m_characterData.m_yAdjust;
			launchOffset = launchOffset * m_charScale.ToFloat();
			
			pos.x += launchOffset.c;
			pos.y += launchOffset.r;
		}
		return pos;
	}

	/// <summary>
	/// Leaves an attack and returns to idle. The cooldown is the inverse attack speed minus the
	/// time already spent in the attack. For example, an inverse rate of 1.5 s after a 1.0 s
	/// animation leaves 0.5 s of idle. If the result is negative, Idling can start again on the
	/// next tick.
	/// </summary>
	void GoIdle()
	{
		m_state = BehaviorState.kIdle;
		m_animSprite.PlayAnimWithFacing(m_rangedCharacterData.m_idleAnim, m_animDirection, FixedPoint.One);
		m_walking = false;
		m_idleCount = m_attacksPerSec.m_invAps;
		m_idleCount -= m_idleCountCredit;
	}

	void Attacking()
	{
		// Time spent animating is credited toward the next cooldown.
		m_idleCountCredit += TickManager.deltaTimeFP;
		
		if(m_enemy != null && !m_enemy.IsDeadOrDying())
		{
			m_targetPoint = m_enemy.m_currPos;
		}
		else
		{
			// Lost the target so pick a new one
			m_enemy = null;
		}
		
		int idx = GetLaunchFrame();
		if(!m_launched && m_animSprite.FrameNum >= idx)
		{
			Fixed2 pos = GetLaunchPos();
			LaunchAttack(pos);
			m_launched = true;
		}
		else if(m_animSprite.m_loopCount > 0)
		{
			GoIdle();
		}
	}
	
	/// <summary>
	/// Heal-by-projectile variant of Attacking. UpdateTargetPoint sends kHelping to HelpingFriend
	/// rather than here.
	/// </summary>
	void Helping()
	{
		m_idleCountCredit += TickManager.deltaTimeFP;
		
		if(m_friend != null && m_friend.IsValidTarget(true))
		{
			m_targetPoint = m_friend.m_currPos;
		}
		else
		{
			// Lost the target, clear it.
			m_friend = null;
		}
		
		int idx = GetLaunchFrame();
		if(!m_launched && m_animSprite.FrameNum >= idx)
		{
			Fixed2 pos = GetLaunchPos();
			LaunchAssist(pos);
			m_launched = true;
		}
		else if(m_animSprite.m_loopCount > 0)
		{
			m_state = BehaviorState.kIdle;
			m_animSprite.PlayAnimWithFacing(m_rangedCharacterData.m_idleAnim, m_animDirection, FixedPoint.One);
			m_walking = false;
			m_idleCount = m_attacksPerSec.m_invAps;
			m_idleCount -= m_idleCountCredit;
		}
	}
	
	void HelpingFriend()
	{
		m_idleCountCredit += TickManager.deltaTimeFP;
		
		// Bug: 372674 - dragging thrower boost tower and holding it over thrower to boost causes the tower animation to be choppy.
		// This is because TickManager.MaxSkip == 5 and creep spawning is off causing game to be very fast, computers are fast.
		// Code below will not work if lagged.  Alternate solution would be to take this if statement out of here.
		if(BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer && BridafenGameBoard.s_gameBoard.m_activeCreeps.Count == 0)
			return;

		int idx = GetLaunchFrame();
		// The heal fires only on or after the launch frame, once per animation, and only while the
		// friend is still a valid friend target.
		if(m_friend != null && m_friend.IsValidTarget(true) && !m_launched && m_animSprite.FrameNum >= idx)
		{
			m_launched = true;
			
			Fixed2 pos = GetLaunchPos();
			if(m_characterData.m_particleSystem1 != null)
			{
				ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(m_characterData.m_particleSystem1, m_helpEffectPointer, null, pos.ToVector3() + RalveZo.MapData.CalcDisplayOffset(m_isLocal));
			
				// The achievement is flagged only when the first particle system exists, the
				// friend is dying, and the friend is being healed.
				if(m_friend.IsDeadOrDying())
					BridafenGlobalVariables.s_globalVariables.Player.FlagAchievement(EngineData.TrackerAchievements_Param_achievement_id.be_like_mother_teresa);
			}

			Fixed2 direction = m_friend.m_currPos - m_currPos;
			
			bool onlyDoEffect = false;
			// When the item's status effect is marked primary, only the effect is applied and the
			// direct heal is skipped.
			if(m_heroItem.m_data.statusEffect != null && m_heroItem.m_data.statusEffect.m_primaryStatusEffect)
				onlyDoEffect = true;
			
			if(onlyDoEffect == false)
				m_friend.Damaged(-m_damage, direction.Normalized(), m_strengths, FixedPoint.One, false, true, m_moneyScale);
			
			// The status effect is always applied, with the negated damage as its strength.
			m_friend.StatusEffected(m_heroItem.m_data.statusEffect, -m_damage, m_moneyScale);
			
			if(m_characterData.m_particleSystem2 != null)
				ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(m_characterData.m_particleSystem2, null, null, m_friend.m_currPos.ToVector3() + RalveZo.MapData.CalcDisplayOffset(m_isLocal));
			if(m_characterData.m_attackSound != null)
				m_characterData.m_attackSound.Play(-1);
		}
		else if(m_animSprite.m_loopCount > 0)
		{
			m_state = BehaviorState.kIdle;
			m_animSprite.PlayAnimWithFacing(m_rangedCharacterData.m_idleAnim, m_animDirection, FixedPoint.One);
			m_walking = false;
			m_idleCount = m_attacksPerSec.m_invAps;
			m_idleCount -= m_idleCountCredit;
		}
		else if(m_launched && m_helpEffectPointer.m_system != null)
		{
			bool hadPos;
			Fixed2 newPos = GetLaunchPosForCurrentFrame(out hadPos);
			if(hadPos)
				m_helpEffectPointer.m_system.m_pos = newPos.ToVector3();
		}
	}

	/// <summary>
	/// Area attack. On the launch frame it hits every shootable creep on this hero's side that
	/// passes the range test, then returns to idle when the animation loops.
	/// </summary>
	void AttackingAll()
	{
		m_idleCountCredit += TickManager.deltaTimeFP;

		int idx = GetLaunchFrame();
		if(!m_launched && m_animSprite.FrameNum >= idx)
		{
			m_launched = true;
			
			Fixed2 pos = GetLaunchPos();
			if(m_characterData.m_particleSystem1 != null)
				ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(m_characterData.m_particleSystem1, null, null, pos.ToVector3() + RalveZo.MapData.CalcDisplayOffset(m_isLocal));
			
			var creeps = BridafenGameBoard.s_gameBoard.m_activeCreeps;
			// The attack sound plays once for each creep hit, not once per attack.
			foreach(var creep in creeps)
			{
				if(!creep.CanBeShot())
					continue;
				if(creep.m_isLocal != m_isLocal)
					continue;
				
				FixedPoint dist = GetTargetDistance(creep.m_currPos);
				if(dist >= 0)
				{
					Fixed2 direction = creep.m_currPos - m_currPos;
					
					bool onlyDoEffect = false;
					if(m_heroItem.m_data.statusEffect != null && m_heroItem.m_data.statusEffect.m_primaryStatusEffect)
						onlyDoEffect = true;
					
					if(onlyDoEffect == false)
						creep.Damaged(m_damage, Fixed2.Up, m_strengths, c_rangedExplodeScale, false, true, m_moneyScale);
					
					creep.StatusEffected(m_heroItem.m_data.statusEffect, m_damage, m_moneyScale);
					if(m_characterData.m_attackSound != null)
						m_characterData.m_attackSound.Play(-1);
				}
			}
		}
		else if(m_animSprite.m_loopCount > 0)
		{
			m_state = BehaviorState.kIdle;
			m_animSprite.PlayAnimWithFacing(m_rangedCharacterData.m_idleAnim, m_animDirection, FixedPoint.One);
			m_walking = false;
			m_idleCount = m_attacksPerSec.m_invAps;
			m_idleCount -= m_idleCountCredit;
		}
	}
	
	/// <summary>
	/// Area heal. It uses the same pattern as AttackingAll, but over same-side heroes other than
	/// this one, with negative damage.
	/// </summary>
	void HelpingAll()
	{
		m_idleCountCredit += TickManager.deltaTimeFP;
		
		int idx = GetLaunchFrame();
		if(!m_launched && m_animSprite.FrameNum >= idx)
		{
			m_launched = true;
			
			Fixed2 pos = GetLaunchPos();
			if(m_characterData.m_particleSystem1 != null)
				ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(m_characterData.m_particleSystem1, null, null, pos.ToVector3() + RalveZo.MapData.CalcDisplayOffset(m_isLocal));
			
			var heroes = BridafenGameBoard.s_gameBoard.m_activeHeroes;
			foreach(var hero in heroes)
			{
				if(hero == this)
					continue;
				if(hero.m_isLocal != m_isLocal)
					continue;
				
				FixedPoint dist = GetTargetDistance(hero.m_currPos);
				if(dist >= 0)
				{
					Fixed2 direction = hero.m_currPos - m_currPos;
					
					bool onlyDoEffect = false;
					if(m_heroItem.m_data.statusEffect != null && m_heroItem.m_data.statusEffect.m_primaryStatusEffect)
						onlyDoEffect = true;
					
					if(onlyDoEffect == false)
						hero.Damaged(-m_damage, direction.Normalized(), m_strengths, FixedPoint.One, false, true, m_moneyScale);
					
					hero.StatusEffected(m_heroItem.m_data.statusEffect, -m_damage, m_moneyScale);
					
					if(m_characterData.m_particleSystem2 != null)
						ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(m_characterData.m_particleSystem2, null, null, hero.m_currPos.ToVector3() + RalveZo.MapData.CalcDisplayOffset(m_isLocal));
					if(m_characterData.m_attackSound != null)
						m_characterData.m_attackSound.Play(-1);
				}
			}
		}
		else if(m_animSprite.m_loopCount > 0)
		{
			m_state = BehaviorState.kIdle;
			m_animSprite.PlayAnimWithFacing(m_rangedCharacterData.m_idleAnim, m_animDirection, FixedPoint.One);
			m_walking = false;
			m_idleCount = m_attacksPerSec.m_invAps;
			m_idleCount -= m_idleCountCredit;
		}
	}
	
	void LaunchAttack(Fixed2 launchPos)
	{
		// Takes a projectile from the pool and sets its stats before firing. The damage is copied
		// now, so later stat changes do not affect a projectile already in flight.
		BridafenProjectile proj = BridafenGameBoard.s_gameBoard.m_projectileManager.GetNextObject(BridafenGlobalVariables.s_globalVariables.m_projectilePrefab.gameObject, true).GetComponent<BridafenProjectile>();
		proj.m_damage = m_damage;
		proj.m_projScale = m_charScale;
		proj.m_hitSound = m_characterData.m_hitSound;
		
		Fixed2 posBackup = launchPos;
		proj.FireAtCharacter(m_rangedCharacterData.m_projectile, this, posBackup, m_enemy, false, m_moneyScale);
		if(m_characterData.m_attackSound != null)
			m_characterData.m_attackSound.Play(-1);
	}
	
	void LaunchAssist(Fixed2 launchPos)
	{
		// Same multiplayer no-creep guard as HelpingFriend. Returning here skips the projectile,
		// but the caller still marks the attack as launched.
		if(BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer && BridafenGameBoard.s_gameBoard.m_activeCreeps.Count == 0)
			return;
		
		BridafenProjectile proj = BridafenGameBoard.s_gameBoard.m_projectileManager.GetNextObject(BridafenGlobalVariables.s_globalVariables.m_projectilePrefab.gameObject, true).GetComponent<BridafenProjectile>();
		proj.m_damage = -m_damage;
		proj.m_projScale = m_charScale;
		proj.m_hitSound = m_characterData.m_hitSound;
		Fixed2 posBackup = launchPos;
		// The boolean true marks this projectile as a friendly assist, while LaunchAttack passes
		// false.
		proj.FireAtCharacter(m_rangedCharacterData.m_projectile, this, posBackup, m_friend, true, m_moneyScale);
		if(m_characterData.m_attackSound != null)
			m_characterData.m_attackSound.Play(-1);
	}
	
	/// <summary>
	/// Keeps the current friend or enemy only while it is still a valid target, and follows its
	/// position. The enemy check runs last, so the enemy's position wins if both are set.
	/// </summary>
	void Idling()
	{
		if(m_friend != null)
		{
			if(!m_friend.IsValidTarget(true))
				m_friend = null;
			else
				m_targetPoint = m_friend.m_currPos;
		}
		
		if(m_enemy != null)
		{
			if(!m_enemy.IsValidTarget(false))
				m_enemy = null;
			else
				m_targetPoint = m_enemy.m_currPos;
		}
		
		// Cooldown countdown in seconds of tick time. Each new attack resets the credit that
		// GoIdle later subtracts.
		m_idleCount -= TickManager.deltaTimeFP;
		if(m_idleCount < 0)
		{
			switch(m_characterData.m_charDef.m_targetType)
			{
			case TargetType.kEnemy:
				PickBestEnemy();
				if(m_enemy != null)
				{
					m_state = BehaviorState.kAttacking;
					m_launched = false;
					m_animSprite.PlayAnimWithFacing(m_rangedCharacterData.m_attackAnim, m_animDirection, FixedPoint.One);
					m_idleCountCredit = FixedPoint.Zero;
					m_walking = false;
				}
				break;
			case TargetType.kFriends:
				
				// Do not overwrite m_friend if we already found who we care to boost (see ThrowerSpacer).
				if(m_friend == null)
					PickBestFriend();
				
				if(m_friend != null)
				{
					m_state = BehaviorState.kHelping;
					m_launched = false;
					m_animSprite.PlayAnimWithFacing(m_rangedCharacterData.m_attackAnim, m_animDirection, FixedPoint.One);
					m_idleCountCredit = FixedPoint.Zero;
					m_walking = false;
				}
				break;
			case TargetType.kEnemyArea:
				// Area attacks start only when at least one shootable same-side creep is in range,
				// and play without facing.
				if(EnemiesInArea())
				{
					m_state = BehaviorState.kAttackingAll;
					m_launched = false;
					m_animSprite.PlayAnim(m_rangedCharacterData.m_attackAnim, FixedPoint.One);
					m_idleCountCredit = FixedPoint.Zero;
					m_walking = false;
				}
				break;
			case TargetType.kFriendArea:
				// Area healing starts only when m_friend is already set. This branch never picks a
				// friend itself.
				if(m_friend != null)
				{
					m_state = BehaviorState.kHelpingAll;
					m_launched = false;
					m_animSprite.PlayAnim(m_rangedCharacterData.m_attackAnim, FixedPoint.One);
					m_idleCountCredit = FixedPoint.Zero;
					m_walking = false;
				}
				break;
			}
		}
	}

	/// <summary>
	/// Ignored when the new friend is not currently a valid friend target. A friend set here
	/// survives Spawned and Idling because they only pick when m_friend is null.
	/// </summary>
	public void SetFriend(BridafenHero newFriend)
	{
		if(newFriend.IsValidTarget(true))
			m_friend = newFriend;
	}
	
	/// <summary>
	/// Returns an offset from pos. GetBestFriend(null) returns null at its me check, so this always
	/// gives (-100, 0) minus pos.
	/// </summary>
	public static Fixed2 GetBestFriendPoint(Fixed2 pos)
	{
		BridafenHero hero = GetBestFriend(null);
		
		Fixed2 point = pos;
		if(hero != null)
			point = hero.m_currPos;
		else
			point = Fixed2.Right * -100;
		
		return point - pos;
	}

	void PickBestFriend()
	{
		BridafenHero hero = GetBestFriend(this);
		if(hero != null)
		{
			m_targetPoint = hero.m_currPos;
			m_friend = hero;
			m_enemy = null;
		}
		else
		{
			// No hurt friend, so the target is parked at (-100, 0). The current m_friend stays
			// unchanged.
			m_targetPoint = Fixed2.Right * -100;
		}
	}
	
	/// <summary>
	/// Picks the same-side hurt hero with the lowest health, excluding me. Ties keep the earlier
	/// hero in the list, and only heroes below 10000 health can be chosen. Returns null when me is
	/// null, and in multiplayer while no creeps are active.
	/// </summary>
	static BridafenHero GetBestFriend(BridafenHero me)
	{
		BridafenHero curr = null;
		Fixed32 prevHealth = 10000;
		
		// Bug: 372674 - dragging thrower boost tower and holding it over thrower to boost causes the tower animation to be choppy.
		// This is because TickManager.MaxSkip == 5 and creep spawning is off causing game to be very fast, computers are fast.
		// Code below will not work if lagged.  Alternate solution would be to take this if statement out of here.
		if(BridafenGameBoard.s_gameBoard.m_levelMode == eLevelMode.kMultiplayer && BridafenGameBoard.s_gameBoard.m_activeCreeps.Count == 0)
			return null;
		
		if(me == null)
			return curr;
		
		var heroes = BridafenGameBoard.s_gameBoard.m_activeHeroes;
		for(int i = 0; i < heroes.Count; ++i)
		{
			BridafenHero hero = heroes[i];
			if(hero == me)
				continue;
			if(hero.m_isLocal != me.m_isLocal)
				continue;
			if(hero.IsHurt() && hero.m_health < prevHealth)
			{
				curr = hero;
				prevHealth = hero.m_health;
			}
		}
		return curr;
	}

	/// <summary>
	/// Returns an offset from pos to the best enemy. With no enemy, it points at the first point of
	/// the first creep path on this side, or at (-100, 0) when there is no such path.
	/// </summary>
	public static Fixed2 GetBestEnemyPoint(Fixed2 pos, Fixed32 rangeMinSq, Fixed32 rangeMaxSq, FixedPoint rangeMin, FixedPoint rangeMax, bool isLocal)
	{
		BridafenCreep creep = GetBestEnemy(pos, rangeMinSq, rangeMaxSq, rangeMin, rangeMax, isLocal);

		Fixed2 point = Fixed2.Zero;
		if(creep != null)
		{
			point = creep.m_currPos;
		}
		else
		{
			RalveZo.CreepPath path = null;
			List<RalveZo.CreepPath> paths = BridafenGameBoard.s_gameBoard.m_mapData.GetChildrenOfType<RalveZo.CreepPath>();
			int index = paths.FindIndex(p => p.m_isLocal == isLocal );
			if(index != -1)
				path = paths[index];
			
			if(path == null)
				point = Fixed2.Right * -100;
			else
				point = path.m_points[0];
		}
		
		return point - pos;
	}

	/// <summary>
	/// Same choice as GetBestEnemyPoint, but it stores the result. Choosing an enemy clears
	/// m_friend, and m_enemy is cleared when none is found.
	/// </summary>
	void PickBestEnemy()
	{
		BridafenCreep creep = GetBestEnemy(m_currPos, m_rangeMinSq, m_rangeMaxSq, m_rangeMin, m_rangeMax, m_isLocal);
		if(creep != null)
		{
			m_targetPoint = creep.m_currPos;
			m_enemy = creep;
			m_friend = null;
		}
		else
		{
			RalveZo.CreepPath path = null;
			List<RalveZo.CreepPath> paths = BridafenGameBoard.s_gameBoard.m_mapData.GetChildrenOfType<RalveZo.CreepPath>();
			int index = paths.FindIndex(p => p.m_isLocal == m_isLocal );
			if(index != -1)
				path = paths[index];
			
			if(path == null)
				m_targetPoint = Fixed2.Right * -100;
			else
				m_targetPoint = path.m_points[0];
			m_enemy = null;
		}
	}

	/// <summary>
	/// Chooses the closest shootable creep on the given side. Taunters win over everything else.
	/// The first in-range taunter replaces any earlier pick whatever its distance, and after that
	/// only closer taunters are considered. For example: non-taunter A at 2, then taunter B at 4,
	/// then non-taunter C at 1 gives B.
	/// </summary>
	static BridafenCreep GetBestEnemy(Fixed2 pos, Fixed32 rangeMinSq, Fixed32 rangeMaxSq, FixedPoint rangeMin, FixedPoint rangeMax, bool isLocal = true)
	{
		List<BridafenCreep> creeps = BridafenGameBoard.s_gameBoard.m_activeCreeps;
		BridafenCreep curr = null;
		Fixed32 prevSq = rangeMaxSq;
		bool tauntCreep = false;
		for(int i = 0; i < creeps.Count; ++i)
		{
			BridafenCreep creep = creeps[i];
			if(!creep.CanBeShot())
				continue;
			if(creep.m_isLocal != isLocal)
				continue;
			
			bool isTaunter = creep.IsA("taunter");
			if(tauntCreep && !isTaunter)
				continue;
			
			Fixed32 pathDist = (Fixed32)GetTargetDistance(creep.m_currPos, pos, rangeMin, rangeMax);
			// Out-of-range results stay at -1 rather than being squared, so the checks below
			// reject them.
			if(pathDist >= 0) {
				pathDist *= pathDist;
			}
			if((pathDist >= 0 && pathDist < prevSq) || (isTaunter && !tauntCreep && pathDist >= 0 && pathDist <= rangeMaxSq)) {
				curr = creep;
				prevSq = pathDist;
				
				tauntCreep |= isTaunter;
			}
		}
		
		return curr;
	}
	
	/// <summary>
	/// True when any shootable same-side creep passes the range test. Used to decide whether an
	/// area attack is worth starting.
	/// </summary>
	bool EnemiesInArea()
	{
		List<BridafenCreep> creeps = BridafenGameBoard.s_gameBoard.m_activeCreeps;
		for(int i = 0; i < creeps.Count; ++i)
		{
			BridafenCreep creep = creeps[i];
			if(!creep.CanBeShot())
				continue;
			if(creep.m_isLocal != m_isLocal)
				continue;
			FixedPoint dist = GetTargetDistance(creep.m_currPos);
			if(dist >= 0)
				return true;
		}
		return false;
	}
	
	bool FriendsInArea()
	{
		List<BridafenHero> heroes = BridafenGameBoard.s_gameBoard.m_activeHeroes;
		for(int i = 0; i < heroes.Count; ++i)
		{
			BridafenHero hero = heroes[i];
			if(hero == this)
				continue;
			FixedPoint dist = GetTargetDistance(hero.m_currPos);
			if(dist >= 0)
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// Per-tick entry point for this hero's behaviour. Spawning, teleporting and despawned states
	/// do nothing here.
	/// </summary>
	public override void UpdateTargetPoint()
	{
		switch(m_state)
		{
		case BehaviorState.kIdle:
			Idling();
			break;
		case BehaviorState.kAttacking:
			Attacking();
			break;
		case BehaviorState.kHelping:
			HelpingFriend();
			break;
		case BehaviorState.kAttackingAll:
			AttackingAll();
			break;
		case BehaviorState.kHelpingAll:
			HelpingAll();
			break;
		case BehaviorState.kDying:
			Dying();
			break;
		case BehaviorState.kDead:
			// We should never get here because we'll get removed from the creeps render update list if we're dead.
			break;
		}
	}
	
	FixedPoint GetTargetDistance(Fixed2 targetPos)
	{
		return GetTargetDistance(targetPos, m_currPos, m_rangeMin, m_rangeMax);
	}
	
	/// <summary>
	/// Range test on the tilted plane. The target is moved along Forward onto the plane through the
	/// origin, then both are rotated by the first two m_rotMax rows. The absolute differences on
	/// the two axes must each lie strictly between rangeMin and rangeMax. The larger of the two is
	/// returned, or -1 when out of range. For example, with min 1 and max 5: differences of (3, 4)
	/// return 4, while (0.5, 4) returns -1.
	/// </summary>
	static FixedPoint GetTargetDistance(Fixed2 targetPos, Fixed2 originPos, FixedPoint rangeMin, FixedPoint rangeMax)
	{
		Fixed3 fwdDir = Fixed3.Forward;	// TowerCreep's forward direction.
		Fixed2 dirCredit = originPos - targetPos;	// Track transform of target point.
		Fixed3 curCreepPos = new Fixed3(targetPos);	// Target creep.
		
		FixedPoint similarity = Fixed3.Dot(s_planeNormal, dirCredit);	// Plane map normal vs real world direction towards creep.
		FixedPoint inView = Fixed3.Dot(s_planeNormal, fwdDir);	// Plane normal vs real world normal.
		
		// Distance along Forward needed to reach the plane through the origin.
		FixedPoint dis = (similarity / inView);
		Fixed3 creepPathPos = curCreepPos + fwdDir * dis;	// Real world creep position onto game tower x,y.
		Fixed3 outDist = Fixed3.Zero;
		
		Fixed3 transAdjust = Fixed3.Zero;	// To be crazy, this is hard to explain.  Basically, it is the result of computing the originPos dotted with the rotMax Vectors.
		transAdjust.x = -Fixed3.Dot(m_rotMax[0], originPos);	// Translate with rotMax vectors.
		transAdjust.y = -Fixed3.Dot(m_rotMax[1], originPos);	// cont...
		
		outDist.x = Fixed3.Dot(m_rotMax[0], creepPathPos) + transAdjust.x;	// Range Distance
		outDist.y = Fixed3.Dot(m_rotMax[1], creepPathPos) + transAdjust.y;	// cont...
		outDist.z = FixedPoint.Zero;	// Not necessary to have it.
		
		outDist.x = FixedPoint.Abs(outDist.x);
		outDist.y = FixedPoint.Abs(outDist.y);

		if(outDist.x < rangeMax && outDist.y < rangeMax && outDist.x > rangeMin && outDist.y > rangeMin) {
			return FixedPoint.Max(outDist.x, outDist.y);	// Value good to compare to another value that means its from the same space.
		}
		else
			return FixedPoint.NegativeOne;
	}

	protected override void ResetInstanceStats()
	{
		m_baseHealth = m_heroItem.m_health * (Fixed32)m_battleBaseHealth;	// Instance Health
		m_damage = m_heroItem.m_attack * (Fixed32)m_battleBaseDamage;	// Instance Damage
		m_rangeMax = m_heroItem.m_data.m_rangeMax;	// Instance Range Max
		// Pre-squared range used by GetBestEnemy, which compares squared distances.
		m_rangeMaxSq = (Fixed32)m_rangeMax * (Fixed32)m_rangeMax;
		m_rangeMin = m_heroItem.m_data.m_rangeMin;	// Instance Range Min
		
		// Sets the base attack speed. The cooldown then reads the inverse rate, m_invAps, from the
		// same object.
		m_attacksPerSec.m_attSpeed = m_heroItem.m_attSpeed;
		
		m_strengths.m_valuesStr = m_heroItem.m_data.m_strengths.m_valuesStr;
		m_vulnerabilities.m_valuesStr = m_heroItem.m_data.m_vulnerabilities.m_valuesStr;
		m_resistances.m_valuesStr = m_heroItem.m_data.m_resistances.m_valuesStr;
		
		m_moneyScale = m_heroItem.m_data.m_moneyScale;
	}
}
