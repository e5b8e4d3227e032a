/*
 * Runs one minion creep spawned from a player's minion item. Attack and health come from the item,
 * while timing, range and reward come from the minion definition, and per-instance powers sit on
 * top of the shared creep behaviour. Spawned resets movement, targeting and power state, then
 * parses up to three power strings into MinionPower objects: a passive one activated at once, one
 * fired by a "PUSH" activation and one fired on death. Running powers live in m_activePowers,
 * which UpdateTargetPoint ticks and prunes every update. Powers act only by setting flags that
 * Damaged, IsReflect, CanFight, IsValidTarget, IsA and the two target pickers read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
 
 
// A single allied creep: its battle stats, targeting and special powers.
 
public class BridafenMinion : BridafenCreep
{
	//------------------------------------------------------------------------
	// Member Variables

	// Playerdata
	public CMinionItem m_minionItem = null;

	//----------
	// INSTANCE
	#region Member Variables

	// powers
	private List<MinionPower> m_activePowers = new List<MinionPower>();
	/// <summary>
	/// Set while a bubble power runs; Damaged skips the base damage path while it is true.
	/// </summary>
	private bool m_invulnerable = false;
	/// <summary>
	/// Set by a reflect power; IsReflect then reports true and Damaged skips the base damage path.
	/// </summary>
	private bool m_reflect = false;
	/// <summary>
	/// Set by a cloak power; CanFight and IsValidTarget return false while it is true.
	/// </summary>
	private bool m_cloak = false;
	/// <summary>
	/// Set by a taunt power and reported through IsA("taunter").
	/// </summary>
	private bool m_taunt = false;
	/// <summary>
	/// Character type that PickBestEnemy and PickBestFriend prefer; a target priority power sets
	/// it, and its deactivation puts it back to 0.
	/// </summary>
	private int m_targetPriority = 0;
	
	/// <summary>
	/// Built in Spawned and activated only through ActivePower("PUSH"); null when the definition
	/// names no power or its string parses to kNull.
	/// </summary>
	private MinionPower m_pushTriggerPower      = null;
	/// <summary>
	/// Activated by DieAlready after the base death handling has run.
	/// </summary>
	private MinionPower m_deathTriggerPower     = null;
	/// <summary>
	/// Activated once at spawn; passive powers never time out, so it stays in m_activePowers until
	/// the minion dies.
	/// </summary>
	private MinionPower m_passivePower          = null;

	/// <summary>
	/// The scale, cap and null-damage fields are read by ResetInstanceStats and cleared in Spawned.
	/// </summary>
	private bool m_isStatScaled                 = false;
	private Fixed32 m_statScale                 = Fixed32.Zero;
	private bool m_isHealthCapped               = false;
	private Fixed32 m_healthCap                 = Fixed32.Zero;
	private bool m_nullDamage                   = false;

	#endregion  // !Member Variables 

	//------------------------------------------------------------------------
	// Properties
	
	public int BattleHealth
	{
		get { return m_minionItem.m_health.ToInt(); }
	}
	public int BattleAttack
	{
		get { return m_minionItem.m_attack.ToInt(); }
	}
	public int BattleDPS
	{
		get { return m_minionItem.dps.ToInt(); }
	}


	// new aims everything at minionCharacterData instead of characterData
	new public RalveZo.MinionCharacterData m_minionCharacterData
	{
		// The getter casts m_characterData, so it throws InvalidCastException if the data is not
		// MinionCharacterData.
		get {
			return (RalveZo.MinionCharacterData)m_characterData; }
		set {
			m_characterData = value; }
	}

	override public StatData m_statData
	{
		get {
			// Stat data for a minion is its minion definition rather than the generic character
			// definition.
			return m_minionCharacterData.m_minionDefinition; }
	}


	/// <summary>
	/// Only "taunter" is recognised and any other string returns false; a null val throws, because
	/// Equals is called on it.
	/// </summary>
	override public bool IsA(string val)
	{
		bool returnMe = false;

		if( val.Equals ( "taunter") )
		{
			returnMe = m_taunt;
		}

		return returnMe;
	}

	//------------------------------------------------------------------------
	// Functions
	
	//----------------------------------------
	public override void Spawned() 
	{
		m_sortFudge = 0.0f;

		base.Spawned();
		m_deathFade = 3.0f;

		m_difficultyScale = 1;
		m_baseDifficultyScale = 1;

		ResetInstanceStats();			//initializing this here for purposes of scaling the spawned values...

		m_charScale = BridafenCharacter.s_testMinionScale;

		// Starting health is the item's health, overwriting whatever ResetInstanceStats left in
		// m_health.
		m_health = m_minionItem.m_health;

		m_enemy = null;
		m_dummy = null;
		m_state = BehaviorState.kCreeping;
		m_startCounter = 400;        //fix for panda pose
		m_meleeFighting = false;
		m_rangedFighting = false;

		m_activeShortcut = null;
		m_registeredWithBoard = false;
		m_prevIntersection = null;
		m_currIntersection = null;
		m_intersectionValue = 0;
		m_curveOffset = 0;

		m_oldPath = null;
		m_oldSegmentT = FixedPoint.Zero;
		m_oldSegmentIndex = 0;

		m_activeShortcut = null;
		
		m_displayColor = (m_isLocal == BridafenGameBoard.s_gameBoard.m_creepsStarted) ? new Color(0.5f, 0.5f, 0.5f, 0.75f) : Color.white;
		m_animSprite.m_initialColor = m_displayColor;
		m_animSprite.PlayAnimWithFacingRandomStartFrame(
			m_minionCharacterData.m_walkAnim, m_animDirection, FixedPoint.One );
		m_walking = true;

		m_animSprite.color = m_displayColor;
		// A minion counts as ranged exactly when its character data has a projectile.
		m_isRanged = (m_minionCharacterData.m_projectile != null);

		m_idleCount = m_attacksPerSec.m_invAps;
		m_idleCountCredit = 0;

		// what path do I start on?
		// Note: in offline, assume 000 means p1
		if( m_minionItem.m_playerIndex == 0 )
		{
			SetPath( BridafenGameBoard.s_gameBoard.m_mapData.m_prototypeData.m_path1 );
		}
		else
		{
			SetPath( BridafenGameBoard.s_gameBoard.m_mapData.m_prototypeData.m_path0 );
		}

		// update local
		m_isLocal = m_minionItem.m_playerIndex != BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex;

		// move away from the creep I start ahead of (hack)
		if( m_pathListNode.Next != null )
		{
			BridafenCreep nx = m_pathListNode.Next.Value;
			m_desiredDistance = nx.PathDistance;
			if( m_desiredDistance > BridafenCreep.c_normalDesiredDistance )
				m_desiredDistance = BridafenCreep.c_normalDesiredDistance;
		}
		else
			m_desiredDistance = BridafenCreep.c_normalDesiredDistance;
		
		// spawn time
		m_spawnTime = TickManager.SecondsToTicks( BridafenGameBoard.s_gameBoard.GameClock );

		// powers
		m_activePowers.Clear();
		// The flags are cleared before the powers are parsed, so the passive power's Activate
		// below, which sets some of them, is not undone.
		m_invulnerable       = false;
		m_reflect            = false;
		m_cloak              = false;
		m_targetPriority     = 0;
		m_isStatScaled       = false;
		m_statScale          = Fixed32.Zero;
		m_isHealthCapped     = false;
		m_healthCap          = Fixed32.Zero;
		m_nullDamage         = false;

		// A null or empty string means no power. A string that parses to kNull (unknown keyword or
		// too few fields) is also dropped.
		if( m_minionCharacterData.m_minionDefinition.m_minionPassivePower != null &&
			m_minionCharacterData.m_minionDefinition.m_minionPassivePower != string.Empty )
		{
			m_passivePower = new MinionPower( this,
				m_minionCharacterData.m_minionDefinition.m_minionPassivePower, true );

			// Only the passive power is activated here and added to the active list.
			if( m_passivePower.MinionPowerType != MinionPower.PowerType.kNull )
			{
				m_passivePower.Activate();
				m_activePowers.Add( m_passivePower );
			}
			else 
			{
				m_passivePower = null;
			}
		}
		else 
		{
			m_passivePower = null;
		}

		if( m_minionCharacterData.m_minionDefinition.m_minionPushTriggerPower != null &&
			m_minionCharacterData.m_minionDefinition.m_minionPushTriggerPower != string.Empty )
		{
			// The push and death powers are built but not activated; ActivePower and DieAlready
			// fire them later.
			m_pushTriggerPower = new MinionPower( this,
				m_minionCharacterData.m_minionDefinition.m_minionPushTriggerPower );

			if( m_pushTriggerPower.MinionPowerType == MinionPower.PowerType.kNull )
			{
				m_pushTriggerPower = null;
			}
		}
		else
		{
			m_pushTriggerPower = null;
		}

		if( m_minionCharacterData.m_minionDefinition.m_minionDeathTriggerPower != null &&
			m_minionCharacterData.m_minionDefinition.m_minionDeathTriggerPower != string.Empty )
		{
			m_deathTriggerPower = new MinionPower( this,
				m_minionCharacterData.m_minionDefinition.m_minionDeathTriggerPower );

			if( m_deathTriggerPower.MinionPowerType == MinionPower.PowerType.kNull )
			{
				m_deathTriggerPower = null;
			}
		}
		else
		{
			m_deathTriggerPower = null;
		}
	}

	public void PostSpawnBurst()
	{
	}

	public void PostSpawnMirrorImage()
	{
	}

	/// <summary>
	/// Overrides are applied after the base reset in a fixed order: the scaled stats, then the
	/// null-damage zeroing, then the health cap, which replaces base health even when scaled.
	/// Current health is clamped last. Example: a cap of 50 with m_health 80 gives base 50 and
	/// health 50.
	/// </summary>
	protected override void ResetInstanceStats()
	{
		base.ResetInstanceStats();

		if( m_isStatScaled )
		{
			// Damage and health are scaled from the item values. For example, min damage 10,
			// difficulty 1 and scale 2 give 20.
			m_damage = GetMinDamage();
			m_damage *= m_difficultyScale;
			m_damage *= m_statScale;
			
			m_baseHealth = GetMinHealth();
			m_baseHealth *= m_difficultyScale;
			m_baseHealth *= m_statScale;
		}

		if( m_nullDamage )
		{
			m_damage = 0;
		}

		if( m_isHealthCapped )
		{
			m_baseHealth = m_healthCap;
		}

		if( m_health > m_baseHealth )
			m_health = m_baseHealth;
	}

	/// <summary>
	/// Delay, repeat, walk speed, ranges and reward come from the shared minion definition. Damage
	/// and health come from the per-player item.
	/// </summary>
	public override FixedPoint GetAttackDelay() 
	{ 
		return m_minionCharacterData.m_minionDefinition.m_attackDelay; 
	}

	public override int GetAttackRepeat() 
	{ 
		return m_minionCharacterData.m_minionDefinition.m_attackRepeat; 
	}

	public override FixedPoint GetWalkSpeed() 
	{ 
		return m_minionCharacterData.m_minionDefinition.m_walkSpeed; 
	}

	public override FixedPoint GetAttackRepeatDelay() 
	{ 
		return m_minionCharacterData.m_minionDefinition.m_attackRepeatDelay; 
	}

	/// <summary>
	/// Attack and health come from the item, so the same minion type can differ between players.
	/// </summary>
	public override Fixed32 GetMinDamage() 
	{ 
		return m_minionItem. m_attack;
	}

	public override Fixed32 GetMinHealth() 
	{ 
		return m_minionItem.m_health;
	}

	public override FixedPoint GetMinRange() 
	{ 
		return m_minionCharacterData.m_minionDefinition.m_minRange; 
	}

	public override FixedPoint GetMaxRange() 
	{ 
		return m_minionCharacterData.m_minionDefinition.m_maxRange; 
	}

	public override int GetReward() 
	{ 
		return m_minionCharacterData.m_minionDefinition.m_reward; 
	}

	public override bool IsReflect()
	{
		// True if either a reflect power is active or the base class reports reflection.
		return m_reflect || base.IsReflect();
	}

	/// <summary>
	/// Returns the hero nearest to this minion among heroes that can be shot and share its
	/// m_isLocal, counting only those strictly inside m_rangeMaxSq. On ties the earlier hero in the
	/// list wins, because the comparison is strict. Returns null when none qualify.
	/// </summary>
	public override BridafenCharacter ReflectNewTarget()
	{
		List<BridafenHero> heroes = BridafenGameBoard.s_gameBoard.m_activeHeroes;
		Fixed32 minDistSq = m_rangeMaxSq;
		BridafenHero returnMe = null;

		for( int i = 0 ; i < heroes.Count ; ++i )
		{
			BridafenHero cur = heroes[i];
			
			if( cur.CanBeShot() == false )					continue;				// hero is out of the game
			if ( cur.m_isLocal != m_isLocal )				continue;				// hero is from opponent - 'friendly fire' is ok

			Fixed32 d = Fixed2.DistanceSq( m_currPos, cur.m_currPos );
			if( d < minDistSq )
			{
				minDistSq = d;
				returnMe = cur;
			}
		}

		return returnMe;
	}

	/// <summary>
	/// Scans active heroes with squared distances. Once a hero whose HeroData character type equals
	/// m_targetPriority is chosen, only other priority heroes are considered, and they replace it
	/// only when nearer. Heroes without HeroData never count as priority.
	/// </summary>
	protected override void PickBestEnemy() 
	{
		List<BridafenHero> heroes = BridafenGameBoard.s_gameBoard.m_activeHeroes;
		BridafenHero bestTarget = null;
		Fixed32 minDistSq = m_rangeMaxSq;
		bool targetPriority = false;

		for( int i = 0 ; i < heroes.Count ; ++i )
		{
			BridafenHero cur = heroes[i];
			
			if( cur.CanBeShot() == false )					continue;				// hero is out of the game
			if ( cur.m_isLocal != m_isLocal )				continue;				// hero is from opponent - 'friendly fire' is ok
			
			bool targetPriorityCurrent = false;

			HeroData heroData = cur.m_characterData.m_charDef as HeroData;

			if( heroData != null )	
			{
				targetPriorityCurrent = heroData.m_charType == m_targetPriority;
			}

			if( targetPriority && !targetPriorityCurrent )	continue;				// skip if we already have a target priority and none of the targets

			Fixed32 d = Fixed2.DistanceSq( m_currPos, cur.m_currPos );
			
			// The first priority hero inside the min/max ring wins even if farther than the
			// current pick. Example: a plain hero at distSq 4 is chosen, then a priority hero at 9
			// with min 1 and max 16 replaces it. Otherwise a hero must be beyond min range and
			// nearer than the best so far.
			if( ( !targetPriority && targetPriorityCurrent && d > m_rangeMinSq && d < m_rangeMaxSq ) || ( d < minDistSq && d > m_rangeMinSq ) )	// panda can wait until it has a real target							
			{
				bestTarget = cur;
				minDistSq = d;
				targetPriority |= targetPriorityCurrent;
			}
		}

		if( bestTarget != null )
		{
			// The melee and ranged references are null when the target is not of that class.
			// m_dummy is cleared only when a target is found.
			m_targetPoint = bestTarget.m_currPos;
			m_enemy = bestTarget;
			m_meleeEnemy = bestTarget as BridafenMelee;
			m_rangedEnemy = bestTarget as BridafenRanged;
			m_dummy = null;
		}
		else
		{
			m_enemy = null;
			m_meleeEnemy = null;
			m_rangedEnemy = null;
		}

		// Choosing an enemy always clears the friend, so only one kind of target is held.
		m_friend = null;
	}

	/// <summary>
	/// Picks the hurt, not dead or dying, same-side creep (never itself) inside max range with the
	/// lowest health; there is no minimum range here. minHealth starts at 1000000, so any hurt
	/// creep below that qualifies. Once a minion of the priority character type is chosen, only
	/// priority minions are considered.
	/// </summary>
	protected override void PickBestFriend() 
	{
		List<BridafenCreep> creeps = BridafenGameBoard.s_gameBoard.m_activeCreeps;
		BridafenCreep bestTarget = null;
		Fixed32 minHealth = Fixed32.FromInt( 1000000 );
		bool targetPriority = false;

		for( int i = 0 ; i < creeps.Count ; ++i )
		{
			BridafenCreep cur = creeps[i];
			
			if( cur == this )							continue;							// skip yourself
			if( cur.m_isLocal != m_isLocal )			continue;							// skip creeps from opponent

			bool targetPriorityCurrent = false;

			BridafenMinion curMinion = cur as BridafenMinion;

			if( curMinion != null )
			{
				MinionStatData minionStatData = curMinion.m_minionCharacterData.m_minionDefinition;

				if( minionStatData != null )
				{
					targetPriorityCurrent = minionStatData.m_charType == m_targetPriority;
				}
			}

			if( targetPriority && !targetPriorityCurrent )	continue;				// skip if we already have a target priority and none of the targets

			// The first priority minion in range is taken whatever its health compared with the
			// current pick.
			if( !targetPriority && targetPriorityCurrent
				&& cur.IsHurt()
				&& !cur.IsDeadOrDying() )
			{
				Fixed32 d = Fixed2.DistanceSq( m_currPos, cur.m_currPos ); 
				if( d < m_rangeMaxSq )
				{
					bestTarget = cur;
					minHealth = cur.m_health;
					targetPriority |= targetPriorityCurrent;
				}
			}
			else if( cur.IsHurt() && cur.m_health < minHealth && !cur.IsDeadOrDying() )
			{
				Fixed32 d = Fixed2.DistanceSq( m_currPos, cur.m_currPos ); 
				if( d < m_rangeMaxSq )
				{
					bestTarget = cur;
					minHealth = cur.m_health;
					targetPriority |= targetPriorityCurrent;
				}
			}
		}

		if( bestTarget != null )
		{
			m_friend = bestTarget;
		}
		else
		{
			m_friend = null;
		}

		// Choosing a friend always clears every enemy reference.
		m_enemy = null;
		m_meleeEnemy = null;
		m_rangedEnemy = null;
	}

	public override void Damaged(Fixed32 points, Fixed2 dir, StrengthVulnerability strengths, FixedPoint explodeScale
		, bool bonusScaling, bool showAffinity, FixedPoint moneyScale )
	{
		// Base damage runs only when neither bubble nor reflect is active.
		if( m_invulnerable == false && m_reflect == false )
		{
			base.Damaged( points, dir, strengths, explodeScale, bonusScaling, showAffinity, moneyScale );
		}
		else if( m_invulnerable )	// blocked by bubble
		{
		}
	}

	protected override void DieAlready( Fixed2 dir, FixedPoint explodeAmount, FixedPoint moneyScale )
	{
		// The death trigger fires after the base death handling.
		base.DieAlready( dir, explodeAmount, moneyScale );

		if( m_deathTriggerPower != null )
		{
			m_deathTriggerPower.Activate();
		}
	}

	protected override void DeadAndGone()
	{
		// Each active power is deactivated so its flags and particles are cleared before the base
		// teardown.
		foreach( MinionPower power in m_activePowers )
		{
			power.Deactivate();
		}

		m_activePowers.Clear();

		base.DeadAndGone();
	}

	public override void ActivePower( string power )
	{
		// Dead or dying minions ignore activations.
		if( m_state == BehaviorState.kDead || m_state == BehaviorState.kDying )		return;

		base.ActivePower( power );

		// Matched case-insensitively through ToUpper, and only when a push power was parsed at
		// spawn.
		if( power.ToUpper().Equals( "PUSH" ) && m_pushTriggerPower != null )
		{
			m_pushTriggerPower.Activate();
			m_activePowers.Add( m_pushTriggerPower );
		}
	}

	public override void SendPushPower()
	{
		Debug.Log ( "Power Clicked" );

		// Requests the PUSH power through a MinionActivate message instead of calling ActivePower
		// directly.
		MinionActivate.Send( m_ID, "PUSH" , FixedPoint.Point5 );
	}

	public override bool HasPushPower()
	{
		return m_pushTriggerPower != null;
	}

	public override bool CanFight()
	{
		// A cloaked minion cannot fight and is not a valid target.
		return m_cloak == false && base.CanFight();
	}

	public override bool IsValidTarget( bool friend )
	{
		return m_cloak == false && base.IsValidTarget( friend );
	}

	public override void UpdateTargetPoint()
	{
		base.UpdateTargetPoint();

		// Ticks run before the prune, so a power whose time runs out this tick deactivates itself
		// inside TickUpdate first.
		foreach( MinionPower power in m_activePowers )
		{
			power.TickUpdate();
		}

		// clean up completed powers
		m_activePowers.RemoveAll( mp => mp.StillActive() == false );

		// Once dead or dying, every remaining power, including the passive one, is deactivated and
		// dropped.
		if( m_state == BehaviorState.kDead || m_state == BehaviorState.kDying )
		{
			foreach( MinionPower power in m_activePowers )
			{
				power.Deactivate();
			}

			m_activePowers.Clear();
		}
	}

	// enums
	public enum UpgradeStatType
	{
		kHealth,
		kDamage
	}

	// minion powers
	private class MinionPower
	{
		//----------
		// enums
		public enum PowerType
		{
			kNull,
			kAoE,
			kBurst,
			kBubble,
			kReflect,
			kTaunt,
			kTargetPriority,
			kTeleport,
			kMirrorImage,
			kCloak,
			kAura
		}

		//----------
		// classes
		private delegate void ActivateDelegate();

		//----------
		// members

		// keep info
		private string      m_defString             = null;			// 'AoE:4.0:6'		[radius:damage]
		private BridafenMinion  m_parent                = null;
		private bool        m_passive               = false;
		
		// particles
		private EngineData.ParticleSystemData m_powerParticleSystem = null;		// currently active PS

		// forward pointing functions
		private PowerType           m_type              = PowerType.kNull;
		private ActivateDelegate    m_activatePtr       = null;
		private ActivateDelegate    m_tickUpdatePtr     = null;
		private ActivateDelegate    m_deactivatePtr     = null;
		
		// multi-use data
		private FixedPoint          m_duration          = 0;
		private FixedPoint          m_range             = 0;
		private Fixed32             m_damage            = 0;
		private int                 m_burstCount        = 0;
		private Fixed32             m_statScale         = 0;
		private Fixed32             m_health            = 0;
		private int                 m_characterType     = 0;

		private FixedPoint          m_timeElapsed       = 0;
		private bool                m_alreadyActivated  = false;
		private ParticleSystem2DManager.ParticleSystemPointer m_particleSystemPointer
									= new ParticleSystem2DManager.ParticleSystemPointer();

		// status effect specific
		private int                 m_statusEffectID    = 0;
		private StatusEffectData    m_statusEffect      = null;

		//----------
		// functions

		///////////////////////////////////////
		// initialization
		///////////////////////////////////////
		public MinionPower( BridafenMinion dm, string defString, bool passive = false )
		{
			m_defString         = defString;
			m_parent            = dm;
			m_passive           = passive;
			m_type              = PowerType.kNull;
			m_activatePtr       = null;
			m_tickUpdatePtr     = null;
			m_deactivatePtr     = null;
			m_timeElapsed       = 0;
			m_alreadyActivated  = false;

			// Used as the fixed duration of aura powers: 5 seconds.
			const float TAUNT_DURATION_SECONDS = 5.0f;

			// create functions
			string[] split = defString.Split( ':' );
			switch( split[0].ToUpper() )
			{
				case "AOE":
				{
					if( split.Length < 3 )
						break;
					
					m_type          = PowerType.kAoE;
					m_activatePtr   = new ActivateDelegate( ActivateAoE );

					// params: 0: radius, 1: damage
					m_range         = (int)Convert.ToSingle( split[1] );
					m_damage        = (int)Convert.ToDouble( split[2] );
				}
				break;

				case "BURST":
				{
					if( split.Length < 3 )
						break;
					
					m_type          = PowerType.kBurst;
					m_activatePtr   = new ActivateDelegate( ActivateBurst );

					// params: 0: burst count, 1: growth ratio
					m_burstCount    = Convert.ToInt32( split[1] );
					m_statScale     = (int)Convert.ToDouble( split[2] );

					if(split.Length >= 4)	//NEW: optional health scaling for spawned minion
					{
						m_health    = (int)Convert.ToDouble( split[3] );
					}
					else
						m_health 	= Fixed32.Zero;

					if( BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_burstPower != null )
					{
						m_powerParticleSystem = BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_burstPower;
					}
				}
				break;

				case "BUBBLE":
				{
					if( split.Length < 2 )
						break;
					
					m_type          = PowerType.kBubble;
					m_activatePtr   = new ActivateDelegate( ActivateBubble );
					m_tickUpdatePtr = new ActivateDelegate( TickUpdateBubble );
					m_deactivatePtr = new ActivateDelegate( DeactivateBubble );
					
					// params: 0: duration
					m_duration      = (int)Convert.ToSingle( split[1] );

					if( BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_bubblePower != null )
					{
						m_powerParticleSystem = BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_bubblePower;
					}
				}
				break;

				case "REFLECT":
				{
					if( split.Length < 2 )
						break;
					
					m_type          = PowerType.kReflect;
					m_activatePtr   = new ActivateDelegate( ActivateReflect );
					m_tickUpdatePtr = new ActivateDelegate( TickUpdateReflect );
					m_deactivatePtr = new ActivateDelegate( DeactivateReflect );

					// particle system
					if( BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_reflectPower != null )
					{
						m_powerParticleSystem = BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_reflectPower;
					}

					// params: 0: duration
					m_duration      = (int)Convert.ToSingle( split[1] );
				}
				break;

				case "TAUNT":
				{
					if( split.Length < 3 )
						break;
					
					m_type          = PowerType.kTaunt;
					m_activatePtr   = new ActivateDelegate( ActivateTaunt );
					m_tickUpdatePtr = new ActivateDelegate( TickUpdateTaunt );
					m_deactivatePtr = new ActivateDelegate( DeactivateTaunt );
					
					// params: 0: radius, 1: duration
					m_duration      = (int)Convert.ToSingle( split[2] );
					m_range         = (int)Convert.ToSingle( split[1] );

					if( BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_tauntPower != null )
					{
						m_powerParticleSystem = BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_tauntPower;
					}
				}
				break;

				case "TARGETPRIORITY":
				{
					if( split.Length < 2 )
						break;
					
					m_type          = PowerType.kTargetPriority;
					m_activatePtr   = new ActivateDelegate( ActivateTargetPriority );
					m_deactivatePtr = new ActivateDelegate( DeactivateTargetPriority );

					// params: 0: character type
					m_characterType = Convert.ToInt32( split[1] );

					m_powerParticleSystem = BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_priorityPower;
				}
				break;

				case "TELEPORT":
				{
					if( split.Length < 2 )
						break;
					
					m_type          = PowerType.kTeleport;
					m_activatePtr   = new ActivateDelegate( ActivateTeleport );

					// params: 0: range
					m_range         = (int)Convert.ToSingle( split[1] );
					if( BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_teleportPower != null )
					{
						m_powerParticleSystem = BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_teleportPower;
					}
				}
				break;

				case "MIRRORIMAGE":
				{
					if( split.Length < 3 )
						break;
					
					m_type          = PowerType.kMirrorImage;
					m_activatePtr   = new ActivateDelegate( ActivateMirrorImage );
					m_tickUpdatePtr = new ActivateDelegate( TickUpdateMirrorImage );
					m_deactivatePtr = new ActivateDelegate( DeactivateMirrorImage );

					// params: 0: duration, 1: damageScale
					m_duration      = (int)Convert.ToSingle( split[1] );
					m_statScale = (int)Convert.ToDouble( split[2] );

					if( BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_mirrorPower != null )
					{
						m_powerParticleSystem = BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_mirrorPower;
					}
				}
				break;

				case "CLOAK":
				{
					if( split.Length < 2 )
						break;
					
					m_type          = PowerType.kCloak;
					m_activatePtr   = new ActivateDelegate( ActivateCloak );
					m_tickUpdatePtr = new ActivateDelegate( TickUpdateCloak );
					m_deactivatePtr = new ActivateDelegate( DeactivateCloak );

					// params: 0: duration
					m_duration      = (int)Convert.ToSingle( split[1] );

					if( BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_cloakPower != null )
					{
						m_powerParticleSystem = BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_cloakPower;
					}
				}
				break;

				case "AURA":
				{
					if( split.Length < 3 )
						break;
					
					m_type          = PowerType.kAura;
					m_activatePtr   = new ActivateDelegate( ActivateAura );
					m_tickUpdatePtr = new ActivateDelegate( TickUpdateAura );
					m_deactivatePtr = new ActivateDelegate( DeactivateAura );

					if( BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_auraPower != null )
					{
						m_powerParticleSystem = BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_auraPower;
					}

					// params: 0: range, 1: status effect id
					m_duration      = (int)TAUNT_DURATION_SECONDS;
					m_range         = (int)Convert.ToSingle( split[1] );
					m_statusEffectID = Convert.ToInt32( split[2] );
					// The status effect is looked up in the "HeroStatusEffects" table by id
					// string; the as-cast leaves null if the entry is another type.
					m_statusEffect = StaticDatatableManager.Singleton
						.GeTableObjPtr( "HeroStatusEffects", m_statusEffectID.ToString() ) as StatusEffectData;
				}
				break;

			}

		}
	
		public PowerType MinionPowerType { get { return m_type; }}

		///////////////////////////////////////
		// most recent tick update + diagnostics + deactivation
		///////////////////////////////////////
		public void TickUpdate()
		{
			// Time advances first and activity is rechecked. If this step crosses the duration,
			// Deactivate runs instead of the tick delegate. Example: duration 5, elapsed 4.9 and
			// delta 0.2 give 5.1, so the power deactivates.
			if( StillActive() )
			{
				// first!
				m_timeElapsed += TickManager.deltaTimeFP;

				if( StillActive() )
				{
					// process count / etc
					if( m_tickUpdatePtr != null )
						m_tickUpdatePtr();
				}
				else
				{
					Deactivate();
				}
			}
		}

		public bool StillActive()
		{
			// Powers that never set a duration (AoE, burst, teleport) have duration 0. Unless
			// passive, they are inactive straight after Activate and are pruned on the next
			// update.
			return m_passive || m_timeElapsed < m_duration;
		}

		// full power activation
		public void Activate()
		{
			if( m_alreadyActivated )		return;													// this is needed as more than one thing may activate a power

			m_alreadyActivated  = true;
			// Resets the timer so the full duration counts from this activation.
			m_timeElapsed       = FixedPoint.Zero;

			if( m_activatePtr != null )
			{
				m_activatePtr();
				// Particles are created only when an activate delegate exists and a particle
				// system was set. They are attached to the parent's transform at its position plus
				// the display offset.
				if( m_powerParticleSystem != null )
				{
					// Create Particle System
					ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(
						m_powerParticleSystem, m_particleSystemPointer, m_parent.transform,
						m_parent.m_currPos.ToVector3() + RalveZo.MapData.CalcDisplayOffset( m_parent.m_isLocal ), 1 );
				}
			}

			// The UI is told about every activation, including types whose activate delegate does
			// nothing.
			BridafenGameboardUi.Singleton().DisplayMinionPower( m_parent );
		}

		public void Deactivate()
		{
			// Elapsed is set to the duration so a non-passive power reports inactive; a passive
			// power still reports active.
			m_timeElapsed = m_duration;

			if( m_deactivatePtr != null )
			{
				m_deactivatePtr();
			}

			// particles
			if(m_particleSystemPointer != null && m_particleSystemPointer.m_system != null )		//does this power have particle effects...
				m_particleSystemPointer.m_system.StopAndKillParticles();							//rip...
		}

		///////////////////////////////////////
		// activation 
		///////////////////////////////////////
		private void ActivateAura()
		{
			// nothing right now ( all ticks )
		}

		private void ActivateAoE()
		{
			bool hurtFriends = true;
			Fixed32 d;

			// find enemies
			if( hurtFriends )
			{
				// Radius and distance are compared squared. Each same-side hero that can be shot
				// and is strictly inside the radius takes m_damage once, at activation.
				Fixed32 rangeSq = (Fixed32)m_range * (Fixed32)m_range;

				List<BridafenHero> heroes = BridafenGameBoard.s_gameBoard.m_activeHeroes;
				for( int i = 0 ; i < heroes.Count ; ++i )
				{
					BridafenHero cur = heroes[i];
					
					if( cur.CanBeShot() == false )					continue;				// hero is out of the game
					if ( cur.m_isLocal != m_parent.m_isLocal )		continue;				// hero is from opponent - 'friendly fire' is ok

					d = Fixed2.DistanceSq( m_parent.m_currPos, cur.m_currPos ); 
					if( d < rangeSq )
					{
						DebugConsole.Log( "AoE target: " + cur.m_ID );
						cur.Damaged( m_damage, Fixed2.Right, null, FixedPoint.One, false, true, FixedPoint.One );
					}
				}
			}

			if( BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_aoePower != null )
			{
				// The AoE range is displayed only when the global AoE particle data is set.
				BridafenGameBoard.s_gameBoard.DisplayAOERange( m_parent.m_currPos.ToVector3() + RalveZo.MapData.CalcDisplayOffset( m_parent.m_isLocal ), m_range.ToInt() );
			}
		}

		private void ActivateBurst()
		{
			//nothing to do here
		}

		private void ActivateBubble()
		{
			// this is handled by the 'Damaged' function
			m_parent.m_invulnerable = true;
		}

		private void ActivateReflect()
		{
			// this is handled by the 'IsReflect' function
			m_parent.m_reflect = true;
		}

		private void ActivateTaunt()
		{
			// this is handled by the 'IsA' function
			m_parent.m_taunt = true;
		}

		private void ActivateTargetPriority()
		{
			// PickBestEnemy and PickBestFriend read this until DeactivateTargetPriority resets it
			// to 0.
			m_parent.m_targetPriority = m_characterType;
		}

		private void ActivateTeleport()
		{
			// Moves the parent by the parsed range, truncated to an integer.
			m_parent.Teleport( m_range );
		}

		private void ActivateMirrorImage()
		{
		}

		private void ActivateCloak()
		{
			m_parent.m_cloak = true;

			// undo the attack
			if( m_parent.m_meleeFighting &&
				m_parent.m_state == BehaviorState.kAttacking )
			{
				BridafenMelee melee = m_parent.m_enemy as BridafenMelee;
				if( melee != null ) { melee.ReturnHome(); }
				m_parent.EndFight();
			}
		}

		///////////////////////////////////////        
		// tick 
		///////////////////////////////////////        
		void TickUpdateAura()
		{
			// The parent's target type picks who the aura affects. kFriends or kFriendArea affects
			// same-side creeps with the negated parent damage. kEnemies or kEnemyArea affects
			// same-side heroes with the parent damage. The effect is reapplied every tick while in
			// range.
			bool hitEnemies = m_parent.m_minionCharacterData.m_charDef.m_targetType == TargetType.kFriends ||
				m_parent.m_minionCharacterData.m_charDef.m_targetType == TargetType.kFriendArea;
			bool hitFriends = m_parent.m_minionCharacterData.m_charDef.m_targetType == TargetType.kEnemies ||
				m_parent.m_minionCharacterData.m_charDef.m_targetType == TargetType.kEnemyArea;

			// find creeps
			Fixed32 rangeSq = (Fixed32)m_range * (Fixed32)m_range;

			if( hitEnemies )
			{
				List<BridafenCreep> creeps = BridafenGameBoard.s_gameBoard.m_activeCreeps;
				for( int i = 0 ; i < creeps.Count ; ++i )
				{
					BridafenCreep cur = creeps[i];
					
					if( cur.CanBeShot() == false )					continue;				// hero is out of the game
					if ( cur.m_isLocal != m_parent.m_isLocal )		continue;				// creep is from opponent

					Fixed32 d = Fixed2.DistanceSq( m_parent.m_currPos, cur.m_currPos ); 
					if( d < rangeSq )
					{
						cur.StatusEffected( m_statusEffect, (Fixed32)( -m_parent.m_damage ), FixedPoint.One );
					}
				}
			}

			// find creeps
			if( hitFriends )
			{
				List<BridafenHero> heroes = BridafenGameBoard.s_gameBoard.m_activeHeroes;
				for( int i = 0 ; i < heroes.Count ; ++i )
				{
					BridafenHero cur = heroes[i];
					
					if( cur.CanBeShot() == false )					continue;				// hero is out of the game
					if ( cur.m_isLocal != m_parent.m_isLocal )		continue;				// hero is from opponent - 'friendly fire' is ok

					Fixed32 d = Fixed2.DistanceSq( m_parent.m_currPos, cur.m_currPos ); 
					if( d < rangeSq )
					{
						cur.StatusEffected( m_statusEffect, m_parent.m_damage, FixedPoint.One );
					}
				}
			}
		}
		
		void TickUpdateBubble()
		{
		}

		void TickUpdateReflect()
		{
		}
		
		void TickUpdateTaunt()
		{
			// nothing right now
		}

		void TickUpdateMirrorImage()
		{
			// nothing right now
		}

		void TickUpdateCloak()
		{
			// nothing right now
		}
		
		///////////////////////////////////////        
		// deactivate
		///////////////////////////////////////        
		void DeactivateAura()
		{
			// Ending an aura drops the parent's passive power reference.
			m_parent.m_passivePower = null;
		}

		void DeactivateBubble()
		{
			m_parent.m_invulnerable = false;
		}

		void DeactivateReflect()
		{
			m_parent.m_reflect = false;
		}

		void DeactivateTaunt()
		{
			m_parent.m_taunt = false;
		}

		void DeactivateTargetPriority()
		{
			// 0 is the value Spawned uses when no target priority power is active.
			m_parent.m_targetPriority = 0;
		}
		
		void DeactivateMirrorImage()
		{
		}

		void DeactivateCloak()
		{
			m_parent.m_cloak = false;
		}
	}
}
