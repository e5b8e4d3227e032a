/*
 * Runs one path-walking enemy unit as a per-tick state machine: UpdateTargetPoint dispatches on
 * m_state to handlers for walking, melee and ranged combat, healing, traffic jams, starting and
 * dying. Spawned loads stats from the creep definition scaled by difficulty, then SetPath places
 * the creep on its path and links its node into that path's creep list. Creeping advances a
 * PathingInfo cursor along the path. It also queues at intersections, takes shortcuts, teleporters
 * and obstructions, and slows behind the creep ahead, which it finds through the shared linked
 * list. Damage flows through Damaged into DieAlready, then Dying and DeadAndGone, which hands the
 * creep back to the board singleton.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


/// <summary>
/// Overrides the character hooks Init, Hash, UpdateTargetPoint, Damaged, Teleport, PostSpawn,
/// IsValidTarget and ResetInstanceStats. All other behaviour runs from UpdateTargetPoint once per
/// tick.
/// </summary>
public class BridafenCreep : BridafenCharacter
{
	/// <summary>
	/// kAttacking is the walk to a melee meeting point, kWaiting holds at that point, and kFighting
	/// swings. kTeleporting has no handler in UpdateTargetPoint and is left only through PostSpawn.
	/// IsDead counts both kDying and kDead.
	/// </summary>
	public enum BehaviorState
	{
		kCreeping,
		kAttacking,
		kWaiting,
		kFighting,
		kRangedAttacking,
		kHelping,
		kDying,
		kDead,
		kStarting,
		kTrafficJam,	// Waiting for the traffic to clear.
		kTeleporting,
	}
	
	const int c_numWalkFacings = 7;

	/// <summary>
	/// Dying subtracts deltaTime times c_deathFadeSpeed (0.5) each tick, so the fade from 3.0 to 0
	/// lasts 6 units of game time. At a delta of 0.05 that is 3.0 / 0.025 = 120 ticks.
	/// </summary>
	protected const float c_deathFadeTime = 3.0f;
	/// <summary>
	/// Sideways offset applied to each new path target. Its sign picks whether it is scaled by the
	/// path's right or left width. Spawned overwrites it from the creep position.
	/// </summary>
	public FixedPoint m_curveOffset = FixedPoint.FromInt( 30 );	// For splitting monsters from creepspawners.
	
	/// <summary>
	/// When the creep ahead has stopped, this spacing replaces m_desiredDistance.
	/// </summary>
	protected static FixedPoint c_closeDesiredDistance = FixedPoint.FromInt( 250 );
	/// <summary>
	/// Upper bound for m_desiredDistance at spawn. It is also the value used when there is no creep
	/// ahead.
	/// </summary>
	protected static FixedPoint c_normalDesiredDistance = FixedPoint.FromInt( 350 );
	/// <summary>
	/// Path-distance gap to the nearest fighting creep, ahead or behind, below which AttackIfCan
	/// refuses to start an attack.
	/// </summary>
	protected static FixedPoint c_tooCloseToAttack = FixedPoint.FromInt( 150 );
	/// <summary>
	/// Distance that m_totalDistanceTraveled must exceed before the creep reports
	/// CreepPassedThreshold to the waves.
	/// </summary>
	static FixedPoint c_thresholdDistance = FixedPoint.FromInt( 500 );
	/// <summary>
	/// Countdown shared by TrafficJam, which sets a random 0.2–0.5, and Waiting, which sets 0.3.
	/// </summary>
	FixedPoint m_randWait = FixedPoint.Zero;
		
	public RalveZo.CreepPath m_path = null;
	/// <summary>
	/// A pending warp target. Creeping or a teleporter consumes it through WarpToPath, which clears
	/// it first.
	/// </summary>
	protected RalveZo.CreepPath m_jumpToPath = null;
	public PathingInfo m_pathingInfo = null;
	
	/// <summary>
	/// The path, segment index and segment t left behind when a shortcut was taken, so
	/// ReturnToOldPath can resume there. Every path switch resets them.
	/// </summary>
	protected RalveZo.CreepPath m_oldPath = null;
	protected FixedPoint m_oldSegmentT = FixedPoint.Zero;
	protected int m_oldSegmentIndex = 0;
	
	/// <summary>
	/// The Pick methods keep at most one kind of target set: hero (m_enemy, with melee and ranged
	/// casts), dummy, or friend.
	/// </summary>
	public BridafenMelee m_meleeEnemy = null;
	protected BridafenHero m_enemy = null;
	protected RalveZo.MapDummy m_dummy = null;
	protected BridafenCreep m_friend = null;
	protected BridafenRanged m_rangedEnemy = null;
	protected RalveZo.CreepPosition m_cp = null;
	
	/// <summary>
	/// Extra volleys left before the long repeat delay. The post-decrement in the attack handlers
	/// means a value of 2 gives three volleys in all.
	/// </summary>
	protected int m_attackRepeats = 0;
	/// <summary>
	/// Other creeps read these two flags through GetLeader and GetClosestAttacker, so they must be
	/// cleared when a fight ends, as EndFight does.
	/// </summary>
	protected bool m_meleeFighting = false;
	protected bool m_rangedFighting = false;
	public RalveZo.MapShortcut m_activeShortcut = null;
	
	/// <summary>
	/// Guards against firing more than one projectile per cycle of the attack animation.
	/// </summary>
	protected bool m_launched = false;
	/// <summary>
	/// Ensures CreepPassedThreshold is reported at most once per spawn. Spawned resets it, and the
	/// threshold, end-of-path and death branches all check it.
	/// </summary>
	protected bool m_registeredWithBoard = false;
	
	/// <summary>
	/// Membership in an intersection's traffic queue. m_prevIntersection stops the creep
	/// re-entering the intersection it just left.
	/// </summary>
	protected RalveZo.MapIntersection m_currIntersection = null;
	protected RalveZo.MapIntersection m_prevIntersection = null;
	/// <summary>
	/// Ticket taken from the intersection's m_trafficValue on entry. A higher value means the creep
	/// queued later, which GetLeader uses to ignore later arrivals.
	/// </summary>
	public int m_intersectionValue = 0;
	
	protected float m_deathFade = c_deathFadeTime;
	protected FixedPoint c_deathFadeSpeed = FixedPoint.Point5;
	protected int m_creepNum = 0;
	
	/// <summary>
	/// Created once in Init and moved between paths' m_creepsList. Because entries are added with
	/// AddFirst, Next points at a creep that joined earlier, and GetLeader treats it as ahead.
	/// </summary>
	protected LinkedListNode<BridafenCreep> m_pathListNode = null;
	/// <summary>
	/// Target gap on path distance to the creep ahead. It is set at spawn and capped at
	/// c_normalDesiredDistance.
	/// </summary>
	public FixedPoint m_desiredDistance = FixedPoint.Zero;
	protected bool m_isRanged = false;

	/// <summary>
	/// Multiplies both damage and base health in ResetInstanceStats.
	/// </summary>
	protected FixedPoint m_difficultyScale = FixedPoint.One;
	protected FixedPoint m_baseDifficultyScale = FixedPoint.One;
	/// <summary>
	/// Cleared at the start of each Creeping tick. It is set again when an obstruction blocks this
	/// creep or the creep ahead is obstructed.
	/// </summary>
	protected bool m_obstructed = false;
	
	public int m_spawnTime = 0;

	public BehaviorState m_state;

	/// <summary>
	/// Both properties cast the same m_characterData field, and the explicit cast throws
	/// InvalidCastException if the stored data is not of that type. Both setters write that one
	/// field.
	/// </summary>
	public RalveZo.CreepCharacterData m_creepCharacterData
	{
		get
		{
			return (RalveZo.CreepCharacterData)m_characterData;
		}
		set
		{
			m_characterData = value;
		}
	}
	
	public RalveZo.PathWalkerCharacterData m_pathWalkerCharacterData
	{
		get
		{
			return (RalveZo.PathWalkerCharacterData)m_characterData;
		}
		set
		{
			m_characterData = value;
		}
	}

	/// <summary>
	/// The stat source for IDs, status effects and strength strings. It is virtual so subclasses
	/// can supply another.
	/// </summary>
	public virtual StatData m_statData
	{
		get
		{
			return ((RalveZo.CreepCharacterData)m_characterData).m_creepDefinition;
		}
	}
	
	public int CreepNum
	{
		get
		{
			return m_creepNum;
		}
	}
	
	bool m_voxelDeath = false;
	/// <summary>
	/// Holds the game open for the first half of the death fade: true until m_deathFade falls to
	/// 1.5 out of 3.0.
	/// </summary>
	public bool KeepGameRunning()
	{
		return ( m_deathFade > (c_deathFadeTime/2.0f) );
	}
	
	/// <summary>
	/// Also catches a creep whose health reached zero before its state changed to dying.
	/// </summary>
	public override bool IsDeadOrDying()
	{
		return (IsDead() || m_health <= Fixed32.Zero) ? true : false;
	}
	
	/// <summary>
	/// The base class matches nothing, and subclasses override this to answer for their own kinds.
	/// </summary>
	public virtual bool IsA( string val )
	{
		return false;
	}
	
	public bool IsDead()
	{
		return ( m_state == BehaviorState.kDead || m_state == BehaviorState.kDying ) ? true : false;
	}
	
	private LinkedListNode<BridafenCreep> PathListNode
	{
		get
		{
			return m_pathListNode;
		}
	}
	
	public FixedPoint PathValue
	{
		get
		{
			return m_pathingInfo.m_pathVal;
		}
	}
	
	/// <summary>
	/// Cursor distance along the current path. Creeps compare it with each other for spacing, which
	/// is meaningful only within the same path list.
	/// </summary>
	public FixedPoint PathDistance
	{
		get
		{
			return m_pathingInfo.m_pathDist;
		}
	}
	
	public bool IsObstructed
	{
		get
		{
			return m_obstructed;
		}
	}
	
	/// <summary>
	/// Dead creeps are skipped, so released creeps do not change the sync checksum. For live
	/// creeps, the state is added to the hash and a readable line is appended to the board's
	/// CRC_string, with positions, health and idle count formatted "n2", plus the state, frame and
	/// running CRC.
	/// </summary>
	public override void Hash( IdolCrc32 hash )
	{
		if ( m_state != BehaviorState.kDead )
		{
			base.Hash( hash );
			hash.Add( (int)m_state );
			BridafenGameBoard gameBoard = BridafenGameBoard.s_gameBoard;
			gameBoard.CRC_string += "\nCreep: ("+m_currPos.x.ToString( "n2" )+", "+m_currPos.y.ToString( "n2" )+"), ("+m_nextPos.x.ToString( "n2" )+", "+m_nextPos.y.ToString( "n2" )+"), "+m_health.ToString( "n2" )+", "+m_idleCount.ToString( "n2" )+","+m_state+" "+m_animSprite.FrameNum+" "+hash.CrcValue;
		}
	}
	
	/// <summary>
	/// Idempotent once m_initialized is set. The list node and pathing info are created only once,
	/// so path switches reuse the same objects.
	/// </summary>
	public override void Init()
	{
		if ( m_initialized )
		{
			return;
		}
		base.Init();
		
		// Get the list node created.
		m_pathListNode = new LinkedListNode<BridafenCreep>( this );
		
		// Get the path parameters.
		m_pathingInfo = new PathingInfo();
	}
	
	/// <summary>
	/// Consumes m_jumpToPath, which must be non-null, and places the creep at the start of that
	/// path: t is zero, the transform and m_currPos are snapped there, and the node moves to the
	/// front of the new path's list. Clearing the old-path fields afterwards makes any later
	/// ReturnToOldPath a no-op.
	/// </summary>
	void WarpToPath()
	{
		RalveZo.CreepPath jump = m_jumpToPath;
		m_jumpToPath = null;
		Init();
		m_path = jump;
		m_path.InitPathInfo( m_pathingInfo, FixedPoint.Zero );
		m_targetPoint = m_pathingInfo.m_point;
		
		// A LinkedListNode can be in only one list, and AddFirst throws InvalidOperationException
		// if it is still attached to another.
		if ( m_pathListNode.List != null )
		{
			m_pathListNode.List.Remove( m_pathListNode );
		}

		// Flyers stay out of the creep list, so ground creeps never queue behind them or count
		// them as fighters.
		if ( ! m_pathWalkerCharacterData.m_isFlyer )
		{
			m_path.m_creepsList.AddFirst( m_pathListNode );
		}
		
		// Place at the correct position.
		transform.localPosition = WorldToDisplayPosition( m_pathingInfo.m_point ) + RalveZo.MapData.CalcDisplayOffset( m_isLocal );
		m_targetPoint = m_pathingInfo.m_point;
		m_currPos = m_targetPoint;
		
		// Throw old path data.
		m_oldPath = null;
		m_oldSegmentT = FixedPoint.Zero;
		m_oldSegmentIndex = 0;
		m_activeShortcut = null;
	}
	
	/// <summary>
	/// Warps onto the path, then runs one state tick through UpdateTargetPoint and snaps to the
	/// target it produced. It then runs a second tick from that spot. Spawned relies on this to
	/// start the creep already moving.
	/// </summary>
	public void SetPath( RalveZo.CreepPath path )
	{
		m_jumpToPath = path;
		WarpToPath();
		UpdateTargetPoint();
		transform.localPosition = WorldToDisplayPosition( m_targetPoint ) + RalveZo.MapData.CalcDisplayOffset( m_isLocal );
		
		m_currPos = m_targetPoint;
		UpdateTargetPoint();
	}
	
	/// <summary>
	/// Like WarpToPath but without moving the transform or m_currPos, so the creep walks from where
	/// it stands to the new path's start. The old-path fields are cleared here; Creeping restores
	/// them right after when taking a shortcut.
	/// </summary>
	public void SetNewPath( RalveZo.CreepPath path )
	{
		Init();
		
		m_path = path;
		
		if ( m_pathListNode.List != null )
		{
			m_pathListNode.List.Remove( m_pathListNode );
		}
		if ( ! m_pathWalkerCharacterData.m_isFlyer )
		{
			m_path.m_creepsList.AddFirst( m_pathListNode );
		}
		m_path.InitPathInfo( m_pathingInfo, FixedPoint.Zero );
		m_targetPoint = m_pathingInfo.m_point;

		m_oldPath = null;
		m_oldSegmentT = FixedPoint.Zero;
		m_oldSegmentIndex = 0;
		m_activeShortcut = null;
	}
	
	/// <summary>
	/// Resumes the saved path only if the current cursor has not passed (segmentIndex, segmentT),
	/// comparing index first and then t. For example, current (2, 0.4) against (2, 0.5) swaps back,
	/// while current (3, 0.1) does not.
	/// </summary>
	public void ReturnToOldPath( int segmentIndex, FixedPoint segmentT )
	{
		if ( m_oldPath != null )
		{
			if (
				m_pathingInfo.m_currentSegmentIndex < segmentIndex
				||
				( m_pathingInfo.m_currentSegmentIndex == segmentIndex && m_pathingInfo.m_segmentT <= segmentT )
				)
			{
				// Swap to the old path.
				Init();
				
				m_path = m_oldPath;
				
				if ( m_pathListNode.List != null )
				{
					m_pathListNode.List.Remove( m_pathListNode );
				}
				if ( ! m_pathWalkerCharacterData.m_isFlyer )
				{
					m_path.m_creepsList.AddFirst( m_pathListNode );
				}
				
				
				// Shortcut the advance through the path.
				m_pathingInfo.m_segmentT = m_oldSegmentT;
				m_pathingInfo.m_currentSegmentIndex = m_oldSegmentIndex;
				m_oldPath.GetNextPoint( m_pathingInfo, FixedPoint.Zero );
				m_targetPoint = m_pathingInfo.m_point;
				
				// Throw old path data.
				m_oldPath = null;
				m_oldSegmentT = FixedPoint.Zero;
				m_oldSegmentIndex = 0;
				m_activeShortcut = null;
			}
		}
	}
	
	/// <summary>
	/// Uses the start frame of the attack animation's first event. With no events it uses three
	/// quarters of the frame count by integer division, so 12 frames gives frame 9 and 10 frames
	/// gives frame 7.
	/// </summary>
	int GetLaunchFrame()
	{
		int launchFrame = 0;
		EngineData.AnimEvent ev = null;
		if ( m_pathWalkerCharacterData.m_attackAnim.m_animEvents != null && m_pathWalkerCharacterData.m_attackAnim.m_animEvents.Count > 0 )
		{
			ev = m_pathWalkerCharacterData.m_attackAnim.m_animEvents[0];
			launchFrame = ev.m_startFrame;
		}
		else
		{
			launchFrame = ( m_animSprite.numFrames * 3 ) / 4;
		}
		
		return launchFrame;
	}
	
	/// <summary>
	/// Event positions are sprite pixel coordinates per facing, with rows counted from the top.
	/// They are turned into an offset from the sprite centre with y pointing up, so a 64×64 sprite
	/// with column 40 and row 20 gives (8, 12). Left facings are mirrored, then the offset is
	/// scaled and added to m_currPos. Without a positioned event the result is m_currPos.
	/// </summary>
	Fixed2 GetLaunchPos()
	{
		Fixed2 launchPos = m_currPos;
		EngineData.AnimEvent ev = null;
		if ( m_pathWalkerCharacterData.m_attackAnim.m_animEvents != null && m_pathWalkerCharacterData.m_attackAnim.m_animEvents.Count > 0 )
		{
			ev = m_pathWalkerCharacterData.m_attackAnim.m_animEvents[0];
		}
		EngineData.AnimEventWithPosition evp = ev as EngineData.AnimEventWithPosition;
		if ( evp != null )
		{
			bool isLeft;
			int facing = m_animSprite.DirectionToFacing( out isLeft );
			Int2 relPos = evp.m_positions[facing];
			relPos.c -= m_animSprite.spriteWidth/2;
			relPos.r = m_animSprite.spriteHeight/2 - relPos.r;

			// For mirrored facings.
			if ( isLeft )
			{
				relPos.c = -relPos.c;
			}
			relPos *= m_charScale.ToFloat();
			
			relPos.r += m_characterData.m_yAdjust;
			relPos *= m_charScale.ToFloat();
			launchPos.x += relPos.c;
			launchPos.y += relPos.r;
		}

		return launchPos;
	}
	
	/// <summary>
	/// Called when GetNextPoint hands the cursor over to a connected path. Unlike WarpToPath it
	/// keeps the cursor and position and only relinks the list node and clears shortcut data.
	/// </summary>
	void SwitchedPaths( RalveZo.CreepPath path )
	{
		m_path = path;
		
		if ( m_pathListNode.List != null )
		{
			m_pathListNode.List.Remove( m_pathListNode );
		}
		if ( ! m_pathWalkerCharacterData.m_isFlyer )
		{
			m_path.m_creepsList.AddFirst( m_pathListNode );
		}
		
		m_oldPath = null;
		m_oldSegmentT = FixedPoint.Zero;
		m_oldSegmentIndex = 0;
		m_activeShortcut = null;
	}
	
	public override float HealthDisplayTime
	{
		get
		{
			return 1.5f;
		}
	}
	
	/// <summary>
	/// Chooses the nearest same-side hero that CanBeShot, using squared distance strictly between
	/// m_rangeMinSq and m_rangeMaxSq. With ranges 100 and 400, that means more than 10000 and less
	/// than 160000. The strict &lt; makes the earliest hero in the list win ties. On a miss, all
	/// hero targets are cleared; in every case the friend is cleared.
	/// </summary>
	protected virtual void PickBestEnemy()
	{
		List<BridafenHero> heroes = BridafenGameBoard.s_gameBoard.m_activeHeroes;
		
		BridafenHero bestHero = null;
		Fixed32 bestDist = m_rangeMaxSq;
		
		for( int i = 0; i < heroes.Count; ++i )
		{
			BridafenHero checkHero = heroes[i];
			
			if ( !checkHero.CanBeShot() || checkHero.m_isLocal != m_isLocal )
				continue;
			
			Fixed32 dist = Fixed2.DistanceSq( m_currPos, checkHero.m_currPos );
			if ( ( dist < bestDist ) && ( dist > m_rangeMinSq ) )
			{
				bestHero = checkHero;
				bestDist = dist;
			}
		}
		
		if ( bestHero != null )
		{
			m_targetPoint = bestHero.m_currPos;
			m_enemy = bestHero;
			m_meleeEnemy = bestHero as BridafenMelee;
			m_rangedEnemy = bestHero as BridafenRanged;
			m_dummy = null;
		}
		else
		{
			m_enemy = null;
			m_meleeEnemy = null;
			m_rangedEnemy = null;
		}
		m_friend = null;
	}
	
	/// <summary>
	/// Same range search over dummies that report IsValidTarget, with no side filter. A hit clears
	/// the hero targets. A miss clears only m_dummy, and AttackIfCan then falls back to
	/// PickBestEnemy.
	/// </summary>
	void PickBestDummy()
	{
		List<RalveZo.MapDummy> dummies = BridafenGameBoard.s_gameBoard.m_mapDummies;
		
		RalveZo.MapDummy bestDummy = null;
		Fixed32 bestDist = m_rangeMaxSq;
		
		for( int i = 0; i < dummies.Count; ++i )
		{
			RalveZo.MapDummy checkDummy = dummies[i];
			if ( ! checkDummy.IsValidTarget() )
			{
				continue;
			}
			Fixed32 dist = Fixed2.DistanceSq( m_currPos, checkDummy.m_positionRadius.m_position );
			if ( ( dist < bestDist ) && ( dist > m_rangeMinSq ) )
			{
				bestDummy = checkDummy;
				bestDist = dist;
			}
		}
		if ( bestDummy != null )
		{
			m_targetPoint = bestDummy.m_positionRadius.m_position;
			m_dummy = bestDummy;
			m_enemy = null;
			m_meleeEnemy = null;
			m_rangedEnemy = null;
		}
		else
		{
			m_dummy = null;
		}
		m_friend = null;
	}
	
	/// <summary>
	/// Picks the lowest-health living, hurt creep on the same side within max range; there is no
	/// minimum range and the creep never picks itself. The 1000000 start acts as the health
	/// ceiling. Hero targets are cleared either way.
	/// </summary>
	protected virtual void PickBestFriend()
	{
		BridafenCreep bestCreep = null;
		Fixed32 bestHealth = Fixed32.FromInt( 1000000 );
		
		// Have to look at creeps too
		List<BridafenCreep> creeps = BridafenGameBoard.s_gameBoard.m_activeCreeps;
		for ( int i = 0; i < creeps.Count; ++i )
		{
			BridafenCreep creep = creeps[i];
			
			// Not yourself
			if ( creep == this )
			{
				continue;
			}
			// Or someone from the other player.
			if ( creep.m_isLocal != m_isLocal )
			{
				continue;
			}
			if ( creep.IsHurt() && creep.m_health < bestHealth && ! creep.IsDeadOrDying() )
			{
				Fixed32 dist = Fixed2.DistanceSq( m_currPos, creep.m_currPos );
				if ( dist < m_rangeMaxSq )
				{
					bestCreep = creep;
					bestHealth = creep.m_health;
				}
			}
		}

		// Unity's bool conversion of a UnityEngine.Object is also false for a destroyed object.
		if ( bestCreep )
		{
			m_friend = bestCreep;
		}
		else
		{
			m_friend = null;
		}
		m_enemy = null;
		m_meleeEnemy = null;
		m_rangedEnemy = null;
	}
	
	// Look for an enemy or friend and start an attack.
	bool AttackIfCan( bool checkTooClose = true )
	{
		if ( checkTooClose )
		{
			// Look before lunge.
			FixedPoint dist = GetClosestAttacker();
			if ( dist < c_tooCloseToAttack )
			{
				return false;
			}
		}
		
		m_launched = false;
		
		// When targeting enemies, look for dummies first.
		if ( m_characterData.m_charDef.m_targetType == TargetType.kEnemies )
		{
			PickBestDummy();
			if ( m_dummy == null )
			{
				PickBestEnemy();
			}
			if ( m_enemy != null || m_dummy != null )
			{
				m_state = BehaviorState.kRangedAttacking;
				m_animSprite.PlayAnimWithFacing( m_pathWalkerCharacterData.m_attackAnim, m_animDirection, FixedPoint.One );
				m_walking = false;
				m_attackRepeats = GetAttackRepeat();
				m_idleCount = FixedPoint.Zero;
				m_idleCountCredit = FixedPoint.Zero;
				m_rangedFighting = true;
				return true;
			}
		}
		else if ( m_characterData.m_charDef.m_targetType == TargetType.kFriends )
		{
			PickBestFriend();
			if ( m_friend )
			{
				m_state = BehaviorState.kHelping;
				m_animSprite.PlayAnimWithFacing( m_pathWalkerCharacterData.m_attackAnim, m_animDirection, FixedPoint.One );
				m_walking = false;
				m_attackRepeats = GetAttackRepeat();
				m_idleCount = FixedPoint.Zero;
				m_idleCountCredit = FixedPoint.Zero;
				m_rangedFighting = true;
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Finds the creep this one must space itself behind. Creeps ahead that never block and are not
	/// obstructed are skipped. A creep that never blocks itself yields only to an obstructed creep.
	/// A creep that never passes takes the first remaining creep. Others pass fighting creeps
	/// unless those always block or are obstructed.
	/// </summary>
	BridafenCreep GetLeader()
	{
		// Look ahead for the leader.
		LinkedListNode<BridafenCreep> checkNode = m_pathListNode.Next;

		// Skip walkers.
		for ( ; checkNode != null; checkNode = checkNode.Next )
		{
			for (
				;
				checkNode != null &&
				checkNode.Value != null &&
				checkNode.Value.m_pathWalkerCharacterData.m_trafficBlockerType == RalveZo.PathWalkerCharacterData.TrafficBlockerType.kBlockNever &&
				! checkNode.Value.IsObstructed;
				checkNode = checkNode.Next
				)
			{
			}
			if ( checkNode == null )
			{
				break;
			}
			if ( ( m_pathWalkerCharacterData.m_trafficBlockerType == RalveZo.PathWalkerCharacterData.TrafficBlockerType.kBlockNever ) && ( ! checkNode.Value.IsObstructed ) )
			{
				checkNode = null;
				break;
			}
			
			// Any creep will do if I never pass.
			if ( m_pathWalkerCharacterData.m_trafficPasserType == RalveZo.PathWalkerCharacterData.TrafficPasserType.kPassNever )
			{
				break;
			}
			
			// If it's not fighting, that's the leader
			if ( ! checkNode.Value.m_meleeFighting && ! checkNode.Value.m_rangedFighting )
			{
				break;
			}
			
			// If it's a blocker, that's the leader.
			if ( checkNode.Value.m_pathWalkerCharacterData.m_trafficBlockerType == RalveZo.PathWalkerCharacterData.TrafficBlockerType.kBlockAlways )
			{
				break;
			}
			if ( checkNode.Value.IsObstructed )
			{
				break;
			}
		}
		
		// An intersection filter. A creep queued after this one at the same intersection, or one
		// outside any intersection while this creep is in one, is ignored so queue order decides
		// who moves.
		if ( checkNode != null && checkNode.Value != null )
		{
			// If it's a blocker, then only pay attention if it's the same intersection as me.
			if (
				( checkNode.Value.m_currIntersection == m_currIntersection && checkNode.Value.m_intersectionValue > m_intersectionValue )
				||
				( checkNode.Value.m_currIntersection == null && m_currIntersection != null )
				)
			{
				checkNode = null;
			}
		}		
		if ( checkNode != null )
		{
			return checkNode.Value;
		}

		return null;
	}
	
	// Look at the nearest fighting creep in front and behind me.
	FixedPoint GetClosestAttacker()
	{
		FixedPoint dist = c_tooCloseToAttack;
		LinkedListNode<BridafenCreep> checkNode = m_pathListNode.Next;
		for ( ; checkNode != null; checkNode = checkNode.Next )
		{
			if ( checkNode.Value.m_meleeFighting || checkNode.Value.m_rangedFighting )
			{
				break;
			}
		}
		if ( checkNode != null )
		{
			FixedPoint checkDist = checkNode.Value.PathDistance - PathDistance;
			if ( checkDist < dist )
			{
				return FixedPoint.Zero;
			}
		}
		checkNode = m_pathListNode.Previous;
		for ( ; checkNode != null; checkNode = checkNode.Previous )
		{
			if ( checkNode.Value.m_meleeFighting || checkNode.Value.m_rangedFighting )
			{
				break;
			}
		}
		if ( checkNode != null )
		{
			FixedPoint checkDist = PathDistance - checkNode.Value.PathDistance;
			if ( checkDist < dist )
			{
				return FixedPoint.Zero;
			}
		}
		return dist;
	}
	
	/// <summary>
	/// Leaves the intersection queue and remembers it as m_prevIntersection.
	/// LinkedList.Remove(value) removes the first matching entry.
	/// </summary>
	public void TrafficDequeue()
	{
		if ( m_currIntersection != null )
		{
			m_prevIntersection = m_currIntersection;
			m_currIntersection = null;
			m_intersectionValue = 0;
			m_prevIntersection.m_trafficCreeps.Remove( this );
		}
	}
	
	/// <summary>
	/// One walking tick, in order: try an attack, report the threshold, queue at an intersection,
	/// take a shortcut or teleporter, stop for an obstruction, advance the target, then throttle
	/// speed behind the leader. Several of these steps return early and leave the rest for a later
	/// tick.
	/// </summary>
	void Creeping()
	{
		m_walking = true;
		m_obstructed = false;
		
		if ( m_isRanged )
		{
			// While walking, m_idleCount acts as the attack cooldown. EndFight sets it to the
			// repeat delay so a creep cannot re-engage at once.
			if ( m_idleCount > 0 )
			{
				m_idleCount -= TickManager.deltaTimeFP;
			}
			if ( m_idleCount <= 0 && AttackIfCan() )
			{
				return;
			}
		}
		else
		{
			if ( m_idleCount > 0 )
			{
				m_idleCount -= TickManager.deltaTimeFP;
			}
			// Melee creeps offer themselves to each dummy. A true result from FightCreep means a
			// fight has begun, so walking stops for this tick.
			if ( m_idleCount <= 0 )
			{
				List<RalveZo.MapDummy> dummies = BridafenGameBoard.s_gameBoard.m_mapDummies;
				for ( int index = 0; index < dummies.Count; ++index )
				{
					if ( dummies[index].FightCreep( this ) )
					{
						return;
					}
				}
			}
		}

		if ( ! m_registeredWithBoard )
		{
			if ( m_totalDistanceTraveled > c_thresholdDistance )
			{
				BridafenGameBoard.s_gameBoard.m_waves.CreepPassedThreshold();
				m_registeredWithBoard = true;
			}
		}
		
		// Time to enqueue in the intersection?
		if ( m_currIntersection == null && m_pathWalkerCharacterData.m_trafficBlockerType != RalveZo.PathWalkerCharacterData.TrafficBlockerType.kBlockNever )
		{
			RalveZo.MapIntersection walkInto = BridafenGameBoard.s_gameBoard.m_waves.EnterIntersection( m_currPos );
			if ( walkInto != null && walkInto != m_prevIntersection )
			{
				m_prevIntersection = null;
				m_currIntersection = walkInto;
				m_currIntersection.m_trafficCreeps.AddLast( this );
				m_intersectionValue = walkInto.m_trafficValue;
				// Increments after taking the ticket, so later arrivals get larger values.
				walkInto.m_trafficValue++;
			}
		}
		if ( m_currIntersection != null )
		{
			// Who's the next creep?
			bool checkTraffic = true;
			LinkedListNode<BridafenCreep> checkNode = m_currIntersection.m_trafficCreeps.First;
			BridafenCreep leader = null;
			if ( checkNode != null )
			{
				leader = checkNode.Value;
			}
			// The head of the queue may cross. It leaves the queue once its squared distance from
			// the centre exceeds radius² + 10; for radius 20 that is 410.
			if ( leader != null )
			{
				// Am I the boss creep?
				if ( leader == this )
				{
					// Am I out of the intersection?
					Fixed32 dist = Fixed2.DistanceSq( m_currPos, m_currIntersection.m_position.m_position );
					Fixed32 crushDist = (Fixed32)m_currIntersection.m_position.m_radius * (Fixed32)m_currIntersection.m_position.m_radius + Fixed32.FromInt( 10 );
					if ( dist > crushDist )
					{
						// Toss me from the intersection.
						TrafficDequeue();
					}
					checkTraffic = false;
				}
				else
				{
					// Same path and I'm next in line?
					if ( leader.m_path == m_path && checkNode.Next != null && checkNode.Next.Value == this )
					{
						// Toss my leader so I can cross.
						leader.TrafficDequeue();
						checkTraffic = false;
					}
				}
			}
			else
			{
				DebugConsole.Log( "Error with traffic queue" );
				checkTraffic = false;
			}
			
			// Waiting for my turn to cross the intersection.
			if ( checkTraffic )
			{
				if ( m_pathWalkerCharacterData.m_idleAnim != null )
				{
					m_animSprite.PlayAnimWithFacing( m_pathWalkerCharacterData.m_idleAnim, m_animDirection, 1 );
				}
				m_walking = false;
				return;
			}
		}
		// Check for a shortcut.
		RalveZo.MapShortcut shortcut = BridafenGameBoard.s_gameBoard.m_waves.SwitchToShortcut( this );
		if ( shortcut != null )
		{
			// Save the spot I left.
			RalveZo.CreepPath returnPath = m_path;
			FixedPoint returnT = m_pathingInfo.m_segmentT;
			int returnIndex = m_pathingInfo.m_currentSegmentIndex;
			
			SetNewPath( shortcut.m_alternativePath );
			m_oldPath = returnPath;
			m_oldSegmentT = returnT;
			m_oldSegmentIndex = returnIndex;
			m_activeShortcut = shortcut;
			shortcut.RemoveCreepFromWaitList( this );
			
			RalveZo.MapTeleporter teleporter = shortcut as RalveZo.MapTeleporter;
			// A teleporter warps at once to the alternative path start and enters kTeleporting;
			// this tick ends there.
			if ( teleporter != null )
			{
				m_jumpToPath = shortcut.m_alternativePath;
				if ( m_jumpToPath != null )
				{
					if ( teleporter.m_teleporterSound != null )
					{
						teleporter.m_teleporterSound.Play( -1 );
					}
					WarpToPath();
				}
				Teleport( Fixed2.Zero, teleporter.m_teleporterVFX );
				return;
			}
		}

		// Check for obstructions.
		RalveZo.MapObstruction obstruction = BridafenGameBoard.s_gameBoard.m_waves.ObstructPath( this );
		// With zero speed and an early return, the creep holds in place. m_obstructed is cleared
		// at the next tick's start and set again while the obstruction persists.
		if ( obstruction != null )
		{
			m_obstructed = true;
			if ( m_pathWalkerCharacterData.m_idleAnim != null )
			{
				m_animSprite.PlayAnimWithFacing( m_pathWalkerCharacterData.m_idleAnim, m_animDirection, 1 );
			}
			else
			{
				m_animSprite.m_animRate = FixedPoint.Point2;
			}
			m_walkSpeed = FixedPoint.Zero;
			return;
		}
		else
		{
			if ( debugPath && m_debugMsg0 == null )
			{
				m_debugMsg0 = BridafenGameboardUi.Singleton().DisplayDebugSpot( "X" );
				m_debugMsg1 = BridafenGameboardUi.Singleton().DisplayDebugSpot( "O" );
			}
			
			// close to target position?
			FixedPoint step = m_walkSpeed * TickManager.deltaTimeFP;
			if ( Fixed2.DistanceSq( m_currPos, m_targetPoint ) < (Fixed32)step * (Fixed32)step )
			{
				// A pending TakeAlternativePath warp happens here, on arrival at the current
				// target.
				if ( m_jumpToPath != null )
				{
					WarpToPath();
				}
				// Looks ten ticks ahead, with a floor of 50. For example, speed 100 at delta 0.033
				// gives 33, which is raised to 50.
				FixedPoint travel = m_walkSpeed * TickManager.deltaTimeFP * 10;
				if ( travel < 50 )
				{
					// Need a minimum travel distance, or we'll go faster than the GetNextPoint can handle.
					travel = 50;
				}
				RalveZo.CreepPath newPath = m_path.GetNextPoint( m_pathingInfo, travel ) as RalveZo.CreepPath;
				if ( newPath != m_path )
				{
					SwitchedPaths( newPath );
				}
				
				m_distanceTraveled = FixedPoint.Zero;
				
				// Arriving at the end of the path marks the creep dead, reports it to the board
				// and unlinks it. It is still counted for the threshold if it never was.
				if ( m_pathingInfo.m_endReached )
				{
					// Disappear!
					m_state = BehaviorState.kDead;
					BridafenGameBoard.s_gameBoard.CreepArrived( this );
					if ( m_pathListNode.List != null )
					{
						m_pathListNode.List.Remove( m_pathListNode );
					}
					
					// For anyone who might not have been counted before, get them.
					if ( ! m_registeredWithBoard )
					{
						BridafenGameBoard.s_gameBoard.m_waves.CreepPassedThreshold();
						m_registeredWithBoard = true;
					}
				}
				m_targetPoint = m_pathingInfo.m_point;
				
				// Adjust the path target for curvature of monster bases.
				Fixed2 pathNormal = m_pathingInfo.m_tangent.Normalized();
				Fixed2 perp = new Fixed2();
				perp.x = pathNormal.y;
				perp.y = -pathNormal.x;
				if ( m_curveOffset.rawValue >= 0 )
				{
					m_targetPoint += perp*m_curveOffset*m_pathingInfo.m_rightWidth;
				}
				else
				{
					m_targetPoint += perp*m_curveOffset*m_pathingInfo.m_leftWidth;
				}
			}
			
			if ( debugPath && m_debugMsg0 != null )
			{
				m_debugMsg0.transform.localPosition = m_currPos.ToVector3();
				m_debugMsg1.transform.localPosition = m_targetPoint.ToVector3();
			}
			
			// Adjust for any traffic jams.
			m_walkSpeed = GetWalkSpeed() * m_walkMultiplier;
			BridafenCreep leader = GetLeader();
			FixedPoint speedThrottler = FixedPoint.One;
			if ( leader != null )
			{
				FixedPoint leaderDist = leader.PathDistance - PathDistance;
				FixedPoint desiredDist = m_desiredDistance;
				FixedPoint leaderSpeed = leader.CurrentSpeed();
				if ( leaderSpeed == 0 )
				{
					desiredDist = c_closeDesiredDistance;
				}
				if ( leader.IsObstructed )
				{
					m_obstructed = true;
				}
				// Within half the desired gap behind a leader going under 25% of this creep's
				// speed, the creep enters a traffic jam. Otherwise it follows at 0.8 of the
				// leader's speed, with anything above 1 replaced by 0.5, lerped toward full speed
				// between half and full gap. For example: desired 350 gives half 175; a gap of
				// 262.5 gives a lerp of 0.5; a leader at 50 behind a creep at 100 gives 0.4, and
				// the lerp lifts it to 0.7.
				FixedPoint desiredMinDist = desiredDist * FixedPoint.Point5;
				if ( leaderDist < desiredDist )
				{
					if ( leaderDist < desiredMinDist && leaderSpeed < m_walkSpeed * FixedPoint.FromHundreths( 25 ) )
					{
						if ( m_pathWalkerCharacterData.m_idleAnim != null )
						{
							m_animSprite.PlayAnimWithFacing( m_pathWalkerCharacterData.m_idleAnim, m_animDirection, FixedPoint.One );
						}
						else
						{
							m_animSprite.m_animRate = FixedPoint.Point2;
						}
						m_randWait = SyncedRandom.Range( FixedPoint.Point2, FixedPoint.Point5 );
						m_state = BehaviorState.kTrafficJam;
						m_walking = false;
						if ( leader.IsObstructed )
						{
							m_obstructed = true;
						}
					}
					else
					{
						speedThrottler = leader.m_walkSpeed * FixedPoint.Point8 / m_walkSpeed;
						if ( m_walkSpeed == FixedPoint.Zero )
						{
							speedThrottler = FixedPoint.Zero;
						}
						if ( speedThrottler > FixedPoint.One )
						{
							speedThrottler = FixedPoint.Point5;
						}
			
						// Lerp between slow speed and max speed.
						if ( leaderDist > desiredMinDist )
						{
							FixedPoint lerpVal = ( leaderDist - desiredMinDist ) / desiredMinDist;
							speedThrottler = FixedPoint.Lerp( speedThrottler, FixedPoint.One, lerpVal );
						}
					}
				}
			}
			// Below 0.6 of normal speed the idle animation plays, or the walk animation slows to
			// 0.2 rate if there is none. A throttle of 0.7 keeps the normal walk.
			if ( m_walkMultiplier * speedThrottler < FixedPoint.Point6 )
			{
				// Speed change.
				if ( m_pathWalkerCharacterData.m_idleAnim != null )
				{
					m_animSprite.PlayAnimWithFacing( m_pathWalkerCharacterData.m_idleAnim, m_animDirection, FixedPoint.One );
				}
				else
				{
					m_animSprite.m_animRate = FixedPoint.Point2;
				}
			}
			else
			{
				// Speed change.
				m_animSprite.m_animRate = FixedPoint.One;
			}
			m_walkSpeed = GetWalkSpeed() * m_walkMultiplier * speedThrottler;
		}
	}
	
	/// <summary>
	/// Debug markers for the current position and target, created in Creeping only when debugPath
	/// is set and released by Removing.
	/// </summary>
	MessageRise m_debugMsg0 = null;
	MessageRise m_debugMsg1 = null;
	
	public void Removing()
	{
		if ( debugPath && m_debugMsg0 != null )
		{
			BridafenGameboardUi.Singleton().ReleaseDebugSpot( m_debugMsg0 );
			m_debugMsg0 = null;
		}
		if ( debugPath && m_debugMsg1 != null )
		{
			BridafenGameboardUi.Singleton().ReleaseDebugSpot( m_debugMsg1 );
			m_debugMsg1 = null;
		}
	}
	
	bool debugPath = false;
	
	/// <summary>
	/// Returns zero when not walking, so followers see a stopped, fighting or jammed creep as
	/// stationary.
	/// </summary>
	public FixedPoint CurrentSpeed()
	{
		if ( !m_walking )
		{
			return FixedPoint.Zero;
		}
		return m_walkSpeed;
	}

	/// <summary>
	/// Takes a pooled projectile and fires it at the hero or dummy with this creep's damage,
	/// strengths and status effect. The animation starts at the launch position.
	/// </summary>
	void LaunchAttack( Fixed2 launchPos )
	{
		// Start up the projectile.
		BridafenProjectile proj = BridafenGameBoard.s_gameBoard.m_projectileManager.GetNextObject( BridafenGlobalVariables.s_globalVariables.m_projectilePrefab.gameObject, true ).GetComponent<BridafenProjectile>();
		proj.m_damage = m_damage;
		proj.m_projScale = m_charScale;
		proj.m_hitSound = m_characterData.m_hitSound;
		Fixed2 dir = m_targetPoint-launchPos;
		dir.Normalize();
		Fixed2 animPoint = launchPos;
		proj.FireAtCharacter( m_pathWalkerCharacterData.m_projectile, m_currPos, m_strengths, m_statData.statusEffect, animPoint, m_enemy, m_dummy, false, FixedPoint.One );

		// Attack sound.
		if ( m_characterData.m_attackSound != null )
		{
			m_characterData.m_attackSound.Play( -1 );
		}
	}
	
	void LaunchAssist( Fixed2 launchPos )
	{
		// Start up the projectile.
		BridafenProjectile proj = BridafenGameBoard.s_gameBoard.m_projectileManager.GetNextObject( BridafenGlobalVariables.s_globalVariables.m_projectilePrefab.gameObject, true ).GetComponent<BridafenProjectile>();
		
		// Healing.
		proj.m_damage = -m_damage;
		proj.m_projScale = m_charScale;
		proj.m_hitSound = m_characterData.m_hitSound;
		Fixed2 dir = m_targetPoint-launchPos;
		dir.Normalize();
		Fixed2 animPoint = launchPos;
		proj.FireAtCharacter( m_pathWalkerCharacterData.m_projectile, this, animPoint, m_friend, true, FixedPoint.One );
		
		// Attack sound.
		if ( m_characterData.m_attackSound != null )
		{
			m_characterData.m_attackSound.Play( -1 );
		}
	}
	
	/// <summary>
	/// Ends the fight when neither the hero nor the dummy is still a valid target. The cooldown
	/// between volleys uses m_idleCount and restarts the attack animation when it runs out. The aim
	/// point follows the target each tick, and a dummy overrides a hero if both are set.
	/// </summary>
	void RangedAttacking()
	{
		if ( m_enemy == null || ( m_enemy != null && ! m_enemy.IsValidTarget( false ) ) )
		{
			if ( m_dummy == null || ( m_dummy != null && ! m_dummy.IsValidTarget() ) )
			{
				EndFight();
				return;
			}
		}
		if ( m_idleCount > 0 )
		{
			m_idleCount -= TickManager.deltaTimeFP;
			if ( m_idleCount <= 0 )
			{
				m_animSprite.PlayAnimWithFacing( m_pathWalkerCharacterData.m_attackAnim, m_animDirection, FixedPoint.One );
				m_idleCountCredit = FixedPoint.Zero;
			}
			else
			{
				return;
			}
		}
		if ( m_enemy != null )
		{
			m_targetPoint = m_enemy.m_currPos;
		}
		if ( m_dummy != null )
		{
			m_targetPoint = m_dummy.m_positionRadius.m_position;
		}
		int launchFrame = GetLaunchFrame();
		// Fires once when the animation reaches the launch frame. A full loop of the animation
		// then resets m_launched and decides between another volley and ending the fight.
		if ( ! m_launched && m_animSprite.FrameNum >= launchFrame )
		{
			Fixed2 launchPos = GetLaunchPos();
			LaunchAttack( launchPos );
			m_launched = true;
		}
		// Attack finish.
		else if ( m_animSprite.m_loopCount > 0 )
		{
			m_launched = false;

			if ( m_attackRepeats-- > 0 )
			{
				m_idleCount = m_attacksPerSec.m_invAps;
				m_idleCount -= m_idleCountCredit;
			}
			else
			{
				m_idleCount = GetAttackRepeatDelay();
				m_idleCount -= m_idleCountCredit;
				EndFight();
			}
		}
	}

	/// <summary>
	/// m_friend must be non-null on entry; AttackIfCan sets it before entering kHelping. The
	/// cooldown, launch and repeat rules match RangedAttacking.
	/// </summary>
	void RangedHelping()
	{
		if ( m_friend.IsDeadOrDying() )
		{
			m_friend = null;
			EndFight();
			return;
		}
		if ( m_idleCount > 0 )
		{
			m_idleCount -= TickManager.deltaTimeFP;
			if ( m_idleCount <= FixedPoint.Zero )
			{
				m_animSprite.PlayAnimWithFacing( m_pathWalkerCharacterData.m_attackAnim, m_animDirection, FixedPoint.One );
				m_idleCountCredit = FixedPoint.Zero;
			}
			else
			{
				return;
			}
		}
		if ( m_friend != null )
		{
			m_targetPoint = m_friend.m_currPos;
		}
		int launchFrame = GetLaunchFrame();
		if ( ! m_launched && m_animSprite.FrameNum >= launchFrame )
		{
			Fixed2 launchPos = GetLaunchPos();
			LaunchAssist( launchPos );
			m_launched = true;
		}
		// Attack finish.
		else if ( m_animSprite.m_loopCount > 0 )
		{
			m_launched = false;
			if ( m_attackRepeats-- > 0 )
			{
				m_idleCount = m_attacksPerSec.m_invAps;
				m_idleCount -= m_idleCountCredit;
			}
			else
			{
				m_idleCount = GetAttackRepeatDelay();
				m_idleCount -= m_idleCountCredit;
				EndFight();
			}
		}
	}
	
	/// <summary>
	/// The per-tick entry point. The health check comes first so a creep drained by any means dies
	/// this tick. A non-voxel death then runs Dying in the same switch.
	/// </summary>
	public override void UpdateTargetPoint()
	{
		if ( m_health <= 0 && m_state != BehaviorState.kDying && m_state != BehaviorState.kDead  )
		{
			DieAlready( Fixed2.up, FixedPoint.One, FixedPoint.One );
		}
		
		switch ( m_state )
		{
		case BehaviorState.kCreeping:
			Creeping();
			break;
		case BehaviorState.kAttacking:
			Attacking();
			break;
		case BehaviorState.kWaiting:
			Waiting();
			break;
		case BehaviorState.kTrafficJam:
			TrafficJam();
			break;
		case BehaviorState.kFighting:
			Fighting();
			break;
		case BehaviorState.kDying:
			Dying();
			break;
		case BehaviorState.kRangedAttacking:
			RangedAttacking();
			break;
		case BehaviorState.kHelping:
			RangedHelping();
			break;
		case BehaviorState.kStarting:
			Starting();
			break;
		case BehaviorState.kDead:
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// Refuses a second melee fight and any fight at zero health.
	/// </summary>
	public virtual bool CanFight()
	{
		if ( m_meleeFighting )
		{
			return false;
		}
		if ( m_health <= Fixed32.Zero )
		{
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Called from outside with a meeting position. The creep walks there in kAttacking with the
	/// attacker held in m_enemy, and leaves any intersection queue so it stops holding up traffic.
	/// </summary>
	public void StartFight( BridafenMelee enemy, Fixed2 position )
	{
		m_meleeFighting = true;
		m_enemy = enemy;
		m_dummy = null;
		m_meleeEnemy = null;
		m_rangedEnemy = null;
		m_targetPoint = position;
		m_state = BehaviorState.kAttacking;
		if ( ! m_walking )
		{
			m_animSprite.PlayAnimWithFacing( m_pathWalkerCharacterData.m_walkAnim, m_animDirection, FixedPoint.One );
			m_walking = true;
		}
		TrafficDequeue();
	}
	
	public void StartFight( RalveZo.MapDummy dummy, Fixed2 position )
	{
		m_meleeFighting = true;
		m_enemy = null;
		m_dummy = dummy;
		m_meleeEnemy = null;
		m_rangedEnemy = null;
		m_targetPoint = position;
		m_state = BehaviorState.kAttacking;
		if ( ! m_walking )
		{
			m_animSprite.PlayAnimWithFacing( m_pathWalkerCharacterData.m_walkAnim, m_animDirection, FixedPoint.One );
			m_walking = true;
		}
		TrafficDequeue();
	}
	
	/// <summary>
	/// Within 4 units of the meeting point (squared 16), the creep snaps onto it, stops and waits
	/// 0.3 before fighting, turning its aim to the opponent.
	/// </summary>
	void Attacking()
	{
		if ( Fixed2.DistanceSq( m_currPos, m_targetPoint ) < Fixed32.FromInt( 16 ) )
		{
			m_randWait = FixedPoint.Point3;
			m_state = BehaviorState.kWaiting;
			transform.localPosition = WorldToDisplayPosition( m_targetPoint );
			m_currPos = m_targetPoint;
			m_walking = false;
			if ( m_enemy != null )
			{
				m_targetPoint = m_enemy.m_currPos;
			}
			if ( m_dummy != null )
			{
				m_targetPoint = m_dummy.m_positionRadius.m_position;
			}
		}		
	}
	
	/// <summary>
	/// Returning to walking with the target at the current spot makes the Creeping call below pick
	/// the next path point at once, since a distance of zero is under the step. All fight flags and
	/// targets are cleared.
	/// </summary>
	protected void EndFight()
	{
		m_targetPoint = m_currPos;
		m_state = BehaviorState.kCreeping;
		m_animSprite.PlayAnimWithFacing( m_pathWalkerCharacterData.m_walkAnim, m_animDirection, FixedPoint.One );
		m_walking = true;
		m_enemy = null;
		m_dummy = null;
		m_meleeFighting = false;
		m_rangedFighting = false;
		m_idleCount = GetAttackRepeatDelay();
		Creeping();
	}
	
	/// <summary>
	/// Ranged creeps may still attack here, skipping the too-close check. Walking resumes with no
	/// leader or a gap above 0.8 of the desired distance, which is 280 for 350. This is wider than
	/// the half-gap that started the jam, so the creep does not flicker between states.
	/// </summary>
	void TrafficJam()
	{
		m_randWait -= TickManager.deltaTimeFP;
		if ( m_randWait > FixedPoint.Zero )
		{
			return;
		}
		// I can still go after the enemy if I'm ranged.
		if ( m_isRanged )
		{
			if ( AttackIfCan( false ) )
			{
				return;
			}
		}
		// See if we can go yet.
		bool resume = false;
		BridafenCreep leader = GetLeader();
		if ( leader == null )
		{
			resume = true;
		}
		else
		{
			FixedPoint desiredDist = m_desiredDistance;
			FixedPoint leaderSpeed = leader.CurrentSpeed();
			if ( leaderSpeed == 0 )
			{
				desiredDist = c_closeDesiredDistance;
			}
			FixedPoint leaderDist = leader.PathDistance - PathDistance;
			if ( leaderDist > desiredDist * FixedPoint.Point8 )
			{
				resume = true;
			}
		}
		if ( resume )
		{
			m_state = BehaviorState.kCreeping;
			m_animSprite.PlayAnimWithFacing( m_pathWalkerCharacterData.m_walkAnim, m_animDirection, FixedPoint.One );
			m_walking = true;
			Creeping();
		}
		else
		{
			if ( m_pathWalkerCharacterData.m_idleAnim != null )
			{
				m_animSprite.PlayAnimWithFacing( m_pathWalkerCharacterData.m_idleAnim, m_animDirection, FixedPoint.One );
			}
			else
			{
				m_animSprite.m_animRate = FixedPoint.Point2;
			}
		}
	}
	
	/// <summary>
	/// The first swing waits until both the 0.3 delay has passed and the opponent reports it is
	/// fighting. Zeroed idle counters then let Fighting swing on its first tick.
	/// </summary>
	void Waiting()
	{
		m_randWait -= TickManager.deltaTimeFP;
		if ( m_enemy != null )
		{
			if ( ! m_enemy.IsValidTarget( false ) )
			{
				EndFight();
				return;
			}
			if ( m_enemy.IsFighting() && m_randWait < FixedPoint.Zero )
			{
				m_animSprite.PlayAnimWithFacing( m_pathWalkerCharacterData.m_attackAnim, m_animDirection, FixedPoint.One );
				m_walking = false;
				m_targetPoint = m_enemy.m_currPos;
				m_state = BehaviorState.kFighting;
				m_idleCount = FixedPoint.Zero;
				m_idleCountCredit = FixedPoint.Zero;
			}
			else
			{
				m_targetPoint = m_enemy.m_currPos;
			}
		}
		else if ( m_dummy != null )
		{
			if ( ! m_dummy.IsValidTarget() )
			{
				EndFight();
				return;
			}
			if ( m_dummy.IsFighting() && m_randWait < FixedPoint.Zero )
			{
				m_animSprite.PlayAnimWithFacing( m_pathWalkerCharacterData.m_attackAnim, m_animDirection, FixedPoint.One );
				m_walking = false;
				m_targetPoint = m_dummy.m_positionRadius.m_position;
				m_state = BehaviorState.kFighting;
				m_idleCount = FixedPoint.Zero;
				m_idleCountCredit = FixedPoint.Zero;
			}
			else
			{
				m_targetPoint = m_dummy.m_positionRadius.m_position;
			}
		}
	}
	
	/// <summary>
	/// Counted down once per Starting tick; 400 holds the creep for 401 ticks.
	/// </summary>
	protected int m_startCounter = 400;
	/// <summary>
	/// Holds the creep on its target point and keeps the death fade full until the counter runs
	/// out, then switches to walking.
	/// </summary>
	void Starting()
	{
		m_deathFade = c_deathFadeTime;
		m_walking = false;
		--m_startCounter;
		if ( m_startCounter < 0 )
		{
			m_state = BehaviorState.kCreeping;
			m_walking = true;
		}
		transform.localPosition = WorldToDisplayPosition( m_targetPoint );
		m_currPos = m_targetPoint;
	}
		
	/// <summary>
	/// Releases the pooled health bar and timer, then finishes when the fade drops below zero or
	/// the death animation has looped once. Alpha tracks the fade only in its last unit, from 1
	/// down to 0.
	/// </summary>
	void Dying()
	{
		m_deathFade -= (TickManager.deltaTimeFP*c_deathFadeSpeed).ToFloat();
		if ( m_healthDisplay != null )
		{
			BridafenGameBoard.s_gameBoard.m_healthManager.ReleaseObject( m_healthDisplay.gameObject );
			m_healthDisplay = null;
		}
		if ( m_countDown != null )
		{
			BridafenGameBoard.s_gameBoard.m_minionTimerManager.ReleaseObject( m_countDown.gameObject );
			m_countDown = null;
		}
		if ( m_deathFade < 0 && ! m_voxelDeath )
		{
			DeadAndGone();
		}
		else if ( ! m_voxelDeath && m_animSprite.m_loopCount > 0 )
		{
			DeadAndGone();
		}
		// Fade it a little bit here.
		else if ( m_deathFade < 1.0f )
		{
			UnityEngine.Color colIt = m_displayColor;
			colIt.a = m_deathFade;
			m_animSprite.color = colIt;
		}
	}
	/// <summary>
	/// Also reached directly from a voxel death, which skips Dying, so the pooled UI is released
	/// here too before the creep goes back to the board.
	/// </summary>
	protected virtual void DeadAndGone()
	{
		if ( m_healthDisplay != null )
		{
			BridafenGameBoard.s_gameBoard.m_healthManager.ReleaseObject( m_healthDisplay.gameObject );
			m_healthDisplay = null;
		}
		if ( m_countDown != null )
		{
			BridafenGameBoard.s_gameBoard.m_minionTimerManager.ReleaseObject( m_countDown.gameObject );
			m_countDown = null;
		}
		m_state = BehaviorState.kDead;
		BridafenGameBoard.s_gameBoard.ReleaseCreep( this );
	}
	
	/// <summary>
	/// Resets the cursor to the current path's start and schedules a warp. The warp happens when
	/// Creeping next reaches its target.
	/// </summary>
	public void TakeAlternativePath( RalveZo.CreepPath path )
	{
		m_path.InitPathInfo( m_pathingInfo, FixedPoint.Zero );
		m_targetPoint = m_pathingInfo.m_point;
		m_jumpToPath = path;
	}
	
	/// <summary>
	/// Only living creeps take damage. Affinity is the number of damage strengths matching
	/// vulnerabilities minus those matching resistances: 2 vulnerabilities and 1 resistance give
	/// +1, which shows a crit, and a negative count shows a block.
	/// </summary>
	public override void Damaged( Fixed32 points, Fixed2 dir, StrengthVulnerability strengths, FixedPoint explodeScale, bool bonusScaling, bool showAffinity, FixedPoint moneyScale )
	{
		// Dying things take no damage.
		if ( m_health > 0 )
		{
			base.Damaged( points, dir, strengths, explodeScale, bonusScaling, showAffinity, moneyScale );
			if ( strengths != null )
			{
				int strff = strengths.NumIntersect( m_vulnerabilities );
				strff -= strengths.NumIntersect( m_resistances );
				if ( strff > 0 && showAffinity )
				{
					BridafenGameboardUi.Singleton().DisplayCrit( this );
				}
				else if ( strff < 0 && showAffinity )
				{
					BridafenGameboardUi.Singleton().DisplayBlock( this );
				}
			}
			
			// Is it time to die?
			if ( m_health <= 0 && m_state != BehaviorState.kDying && m_state != BehaviorState.kDead )
			{
				DieAlready( dir, explodeScale, moneyScale );
			}
		}
	}
	
	/// <summary>
	/// The state is set first so IsDead holds during the rest. The threshold report keeps wave
	/// counts complete, and unlinking stops followers from spacing behind a corpse. A voxel death
	/// releases the creep at once; otherwise the death animation drives Dying. The board is told of
	/// the death only outside multiplayer.
	/// </summary>
	protected virtual void DieAlready( Fixed2 dir, FixedPoint explodeAmount, FixedPoint moneyScale )
	{
		m_state = BehaviorState.kDying;
		m_enemy = null;
		m_sortFudge = -70;
		if ( ! m_registeredWithBoard )
		{
			BridafenGameBoard.s_gameBoard.m_waves.CreepPassedThreshold();
			m_registeredWithBoard = true;
		}
		if ( m_pathListNode.List != null )
		{
			m_pathListNode.List.Remove( m_pathListNode );
		}
		if ( m_pathWalkerCharacterData.m_voxelPositionsLow != null && m_pathWalkerCharacterData.m_voxelPositionsLow.Length > 0 )
		{
			Vector3 dirV = dir.ToVector3();
			VoxelManager.s_voxelManager.ExplodeCharacter( m_currPos + Fixed2.FromVector2( RalveZo.MapData.CalcDisplayOffset( m_isLocal ) ), dirV, m_pathWalkerCharacterData.m_voxelPositionsLow, m_pathWalkerCharacterData.m_voxelColorsLow, 2.0f, m_pathWalkerCharacterData.m_voxelDScaleLow, explodeAmount.ToFloat(), true );
			DeadAndGone();
			m_voxelDeath = true;
		}
		else
		{
			m_animSprite.PlayAnimWithFacing( m_pathWalkerCharacterData.m_deathAnim, m_animDirection, FixedPoint.One );
			m_voxelDeath = false;
		}
		TrafficDequeue();
		if (BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer)
		{
			BridafenGameBoard.s_gameBoard.CreepDied( this, moneyScale );
		}
		
		// Sound.
		if ( m_pathWalkerCharacterData.m_deathSound != null )
		{
			m_pathWalkerCharacterData.m_deathSound.Play( -1 );
		}
		m_walking = false;

		// Check achievements.
		string id = m_statData.ID;
		// Specific definition IDs feed their own counters, while the five counters at the end grow
		// on every kill.
		if ( id == "SPIDER_000" || id == "SPIDER_001" || id == "SPIDER_002" )
		{
			BridafenGlobalVariables.s_globalVariables.Player.IncrementAchievement( (int)BridafenPlayer.eInGameAchievement.kKillSpiders );
		}
		if ( id == "SKELETON_000" || id == "SKELETON_001" || id == "SKELETON_ARCHER_000" || id == "SKELETON_CASTER_000" || id == "SKELETON_CASTER_001" )
		{
			BridafenGlobalVariables.s_globalVariables.Player.IncrementAchievement( (int)BridafenPlayer.eInGameAchievement.kKillSkeletons );
		}
		if ( id == "LICH_000" )
		{
			BridafenGlobalVariables.s_globalVariables.Player.FlagAchievement( (int)BridafenPlayer.eInGameAchievement.kLich );
		}
		if ( id == "LICH_000" || id == "ROCK_BOSS_000" || id == "GOBLIN_BOSS_000" || id == "UNDEAD_BOSS_000" || id == "IMPERIAL_BOSS_000" )
		{
			BridafenGlobalVariables.s_globalVariables.Player.IncrementAchievement( (int)BridafenPlayer.eInGameAchievement.kDefeatBoss );
			BridafenGlobalVariables.s_globalVariables.Player.IncrementAchievement( (int)BridafenPlayer.eInGameAchievement.kBossDead );
		}
		BridafenGlobalVariables.s_globalVariables.Player.IncrementAchievement( (int)BridafenPlayer.eInGameAchievement.kObliterate );
		BridafenGlobalVariables.s_globalVariables.Player.IncrementAchievement( (int)BridafenPlayer.eInGameAchievement.kErase );
		BridafenGlobalVariables.s_globalVariables.Player.IncrementAchievement( (int)BridafenPlayer.eInGameAchievement.kDecimate );
		BridafenGlobalVariables.s_globalVariables.Player.IncrementAchievement( (int)BridafenPlayer.eInGameAchievement.kMassacre );
		BridafenGlobalVariables.s_globalVariables.Player.IncrementAchievement( (int)BridafenPlayer.eInGameAchievement.kCreepKiller );
	}
	
	/// <summary>
	/// The melee swing loop. Health and target checks come first. Damage lands when NewFrame
	/// reports the launch frame. After each non-looping swing completes, a cooldown of the inverse
	/// attack rate minus credit starts, and the swing replays at once if that is already spent.
	/// </summary>
	void Fighting()
	{
		int launchFrame = GetLaunchFrame();

		if ( m_health <= 0 )
		{
			DieAlready( Fixed2.Up, FixedPoint.Point2, FixedPoint.One );
		}

		else if (
			( m_enemy != null && ! m_enemy.IsValidTarget( false ) )
			||
			( m_dummy != null && ! m_dummy.IsValidTarget() )
			)
		{
			EndFight();
		}
		else if ( m_idleCount > 0 )
		{
			m_idleCount -= TickManager.deltaTimeFP;
			if ( m_idleCount > FixedPoint.Zero )
			{
				return;
			}
			m_animSprite.PlayAnimWithFacing( m_pathWalkerCharacterData.m_attackAnim, m_animDirection, FixedPoint.One );
			m_idleCountCredit = FixedPoint.Zero;
		}
		else
		{
			bool attacked = false;
			if (
				( m_enemy != null && m_enemy.IsValidTarget( false ) )
				||
				( m_dummy != null && m_dummy.IsValidTarget() )
				)
			{
				if ( NewFrame( launchFrame ) )
				{
					bool skip = false;
					
					// Apply damage.  Units with a primary status effect do no direct damage.
					if ( m_statData.statusEffect != null && m_statData.statusEffect.m_primaryStatusEffect )
					{
						skip = true;
					}

					if ( ! skip )
					{
						Fixed32 dmg = m_damage;
						
						// Projectile units do less direct damage.
						if ( m_isRanged )
						{
							// Dividing the raw fixed value by 4 deals a quarter of the damage; for
							// example, 40 becomes 10.
							dmg.rawValue /= 4;
						}
						
						if ( m_enemy != null )
						{
							// A reflecting enemy sends the damage back.
							if ( m_enemy.IsReflect() )
							{
								Damaged( dmg, Fixed2.Left, m_strengths, FixedPoint.One, false, true, FixedPoint.One );
							}
							else
							{
								m_enemy.Damaged( dmg, Fixed2.Right, m_strengths, FixedPoint.One, false, true, FixedPoint.One );
							}
						}
						if ( m_dummy != null )
						{
							m_dummy.Damaged( dmg, Fixed2.Right, m_strengths, FixedPoint.One, false );
						}
					}

					if ( m_enemy != null )
					{
						if ( m_enemy.IsReflect() )
						{
							StatusEffected( m_statData.statusEffect, m_damage, FixedPoint.One );
						}
						else
						{
							m_enemy.StatusEffected( m_statData.statusEffect, m_damage, FixedPoint.One );
						}
					}
					
					// Attack sound.
					if ( m_pathWalkerCharacterData.m_attackSound != null )
					{
						m_pathWalkerCharacterData.m_attackSound.Play( -1 );
					}
					attacked = true;
				}
			}
				
			if ( ! attacked && !m_animSprite.isLooping && m_animSprite.m_loopCount > 0 )
			{				
				m_idleCount = m_attacksPerSec.m_invAps;
				m_idleCount -= m_idleCountCredit;
				if ( m_idleCount <= 0 )
				{
					m_animSprite.PlayAnimWithFacing( m_pathWalkerCharacterData.m_attackAnim, m_animDirection, FixedPoint.One );
					m_idleCountCredit = FixedPoint.Zero;
				}
			}
		}
	}
	
	/// <summary>
	/// kTeleporting makes IsValidTarget false until PostSpawn returns the creep to walking after
	/// SpawnInCharacter.
	/// </summary>
	public override void Teleport( Fixed2 newPos, bool teleporterVFX = true )
	{
		m_state = BehaviorState.kTeleporting;
		if ( teleporterVFX && m_pathWalkerCharacterData.m_voxelPositionsLow != null && m_pathWalkerCharacterData.m_voxelPositionsLow.Length > 0 )
		{
		}
		SpawnInCharacter( teleporterVFX );
	}
	
	/// <summary>
	/// Jumps the cursor forward by distance with the same path-switch and end-of-path handling as
	/// Creeping. m_currPos lands on the centreline while the target carries the curve offset, then
	/// the spawn-in effect runs without teleporter VFX.
	/// </summary>
	public void Teleport( FixedPoint distance )
	{
		RalveZo.CreepPath newPath = m_path.GetNextPoint( m_pathingInfo, distance ) as RalveZo.CreepPath;
		if ( newPath != m_path )
		{
			SwitchedPaths( newPath );
		}
		
		m_distanceTraveled = FixedPoint.Zero;
		
		if ( m_pathingInfo.m_endReached )
		{
			// Disappear!
			m_state = BehaviorState.kDead;
			BridafenGameBoard.s_gameBoard.CreepArrived( this );
			if ( m_pathListNode.List != null )
			{
				m_pathListNode.List.Remove( m_pathListNode );
			}
		}
		m_targetPoint = m_pathingInfo.m_point;
		m_currPos = m_targetPoint;
		
		// Adjust the path target for curvature of monster bases.
		Fixed2 pathNormal = m_pathingInfo.m_tangent.Normalized();
		Fixed2 perp = new Fixed2();
		perp.x = pathNormal.y;
		perp.y = -pathNormal.x;
		if ( m_curveOffset.rawValue >= 0 )
		{
			m_targetPoint += perp*m_curveOffset*m_pathingInfo.m_rightWidth;
		}
		else
		{
			m_targetPoint += perp*m_curveOffset*m_pathingInfo.m_leftWidth;
		}
		
		Teleport( Fixed2.Zero, false );
	}
	
	protected override void PostSpawn()
	{
		if ( m_state == BehaviorState.kTeleporting )
		{
			m_state = BehaviorState.kCreeping;
		}
	}
	
	public override bool IsValidTarget( bool friend )
	{
		bool baseValid = base.IsValidTarget( friend );
		return ( baseValid && ! ( m_state == BehaviorState.kTeleporting ) );
	}
	
	/// <summary>
	/// Order matters here. Character data is set before base.Spawned. The difficulty scale is
	/// stored before ResetInstanceStats reads it, and health is copied after. SetPath must come
	/// before m_isLocal, which reads m_path. SetPath itself runs two state ticks.
	/// </summary>
	public void Spawned( RalveZo.CreepPosition cp, int creepNum, RalveZo.CreepCharacterData cd, FixedPoint baseDifficultyScale, FixedPoint difficultyScale )
	{
		m_pathWalkerCharacterData = cd;
		
		if ( cd.m_haveSeen != null )
		{
			if ( ! cd.m_haveSeen.GetBool() )
			{
				Debug.Log( "First sighting of new monster, maybe do something nice" );
			}
			cd.m_haveSeen.SetBool( true );
		}

		m_sortFudge = 0;
		base.Spawned();

		m_cp = cp;
		m_deathFade = c_deathFadeTime;
		m_difficultyScale = difficultyScale;
		m_baseDifficultyScale = baseDifficultyScale;
		m_creepNum = creepNum;
		ResetInstanceStats();
		m_health = m_baseHealth;
		m_enemy = null;
		m_dummy = null;
		m_state = BehaviorState.kCreeping;
		m_startCounter = 400;
		m_meleeFighting = false;
		m_rangedFighting = false;
		m_activeShortcut = null;
		m_registeredWithBoard = false;
		m_prevIntersection = null;
		m_currIntersection = null;
		m_intersectionValue = 0;
		m_curveOffset = cp.m_curveOffset;
		
		m_oldPath = null;
		m_oldSegmentT = FixedPoint.Zero;
		m_oldSegmentIndex = 0;
		m_activeShortcut = null;
		
		// Set the path.
		SetPath( cp.m_activePath );

		m_isLocal = m_path.m_isLocal;
		// Grey at 75% alpha only in multiplayer when m_isLocal equals the board's m_creepsStarted;
		// white otherwise.
		m_displayColor = ( m_isLocal != BridafenGameBoard.s_gameBoard.m_creepsStarted || BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer ) ? UnityEngine.Color.white : new UnityEngine.Color( 0.5f, 0.5f, 0.5f, 0.75f );
		m_animSprite.m_initialColor = m_displayColor;
		m_animSprite.PlayAnimWithFacingRandomStartFrame( m_pathWalkerCharacterData.m_walkAnim, m_animDirection, FixedPoint.One );
		m_walking = true;
		
		m_charScale = BridafenCharacter.s_testCreepScale;
		
		// Melee or ranged units?
		m_isRanged = ( cd.m_projectile != null );
		m_idleCount = m_attacksPerSec.m_invAps;
		m_idleCountCredit = FixedPoint.Zero;
		m_animSprite.color = m_displayColor;
		// After SetPath's AddFirst, Next is the previously newest creep on the path. Its
		// PathDistance becomes the spacing, capped at 350: a leader at 200 gives 200, and one at
		// 500 gives 350.
		if ( m_pathListNode.Next != null )
		{
			BridafenCreep leader = m_pathListNode.Next.Value;
			m_desiredDistance = leader.PathDistance;
			if ( m_desiredDistance > c_normalDesiredDistance )
			{
				m_desiredDistance = c_normalDesiredDistance;
			}
		}
		else
		{
			m_desiredDistance = c_normalDesiredDistance;
		}
		m_spawnTime = TickManager.SecondsToTicks( BridafenGameBoard.s_gameBoard.GameClock );
	}
	
	/// <summary>
	/// Damage and health are scaled by m_difficultyScale; for example, 20 health at 1.5 gives 30.
	/// Ranges are squared once so the Pick methods compare squared distances, so a range of 300 is
	/// stored as 90000.
	/// </summary>
	protected override void ResetInstanceStats()
	{
		m_damage = GetMinDamage();
		m_damage *= (Fixed32)m_difficultyScale;
		
		m_baseHealth = GetMinHealth();
		m_baseHealth *= (Fixed32)m_difficultyScale;
		
		// Status.
		m_obstructed = false;
		
		// Walk stuff.
		m_walkSpeed = GetWalkSpeed();
		m_walkMultiplier = FixedPoint.One;
		
		// Precalc the range in Fixed2 form.
		m_rangeMax = GetMaxRange();
		m_rangeMaxSq = (Fixed32)m_rangeMax * (Fixed32)m_rangeMax;
		m_rangeMin = GetMinRange();
		m_rangeMinSq = (Fixed32)m_rangeMin * (Fixed32)m_rangeMin;
		
		m_attacksPerSec.m_invAps = GetAttackDelay();
		m_strengths.m_valuesStr = m_statData.m_strengths.m_valuesStr;
		m_vulnerabilities.m_valuesStr = m_statData.m_vulnerabilities.m_valuesStr;
		m_resistances.m_valuesStr = m_statData.m_resistances.m_valuesStr;
	}
	
	/// <summary>
	/// Virtual stat hooks read straight from the creep definition. Subclasses override them, and
	/// ResetInstanceStats and the attack code call them, so changes apply at the next reset or
	/// attack.
	/// </summary>
	public virtual FixedPoint GetAttackDelay()
	{		
		return m_creepCharacterData.m_creepDefinition.m_attackDelay;
	}
	
	public virtual int GetAttackRepeat()
	{		
		return m_creepCharacterData.m_creepDefinition.m_attackRepeat;
	}
	
	public virtual FixedPoint GetAttackRepeatDelay()
	{		
		return m_creepCharacterData.m_creepDefinition.m_attackRepeatDelay;
	}
	
	public virtual FixedPoint GetWalkSpeed()
	{
		return m_creepCharacterData.m_creepDefinition.m_walkSpeed;
	}
	
	public virtual Fixed32 GetMinDamage()
	{
		return m_creepCharacterData.m_creepDefinition.m_minDamage;
	}
	
	public virtual Fixed32 GetMinHealth()
	{
		return (Fixed32)m_creepCharacterData.m_creepDefinition.m_minHealth;
	}
	
	public virtual FixedPoint GetMinRange()
	{
		return m_creepCharacterData.m_creepDefinition.m_minRange;
	}
	
	public virtual FixedPoint GetMaxRange()
	{
		return m_creepCharacterData.m_creepDefinition.m_maxRange;
	}
	
	public virtual int GetReward()
	{
		return m_creepCharacterData.m_creepDefinition.m_reward;
	}

	/// <summary>
	/// The base class does nothing here and reports no push power; subclasses override these hooks.
	/// </summary>
	public virtual void ActivePower( string power )
	{
	}
	
	public virtual void SendPushPower()
	{
		
	}
	
	public virtual bool HasPushPower()
	{
		return false;
	}

}
