/*
 * Controls a board unit's simulation and presentation. TickUpdate is the per-tick driver: it walks
 * the unit toward m_targetPoint, syncs the manually updated sprite, positions and depth-sorts the
 * transform, runs the pooled health bar and countdown, and updates status effects. Damaged scales
 * incoming points by shared vulnerabilities and resistances, clamps health and triggers
 * ShowDamage, which starts a colour flash coroutine. Status effects live in m_statusEffects;
 * derived stats are rebuilt by ResetInstanceStats followed by reapplying every remaining effect.
 * Spawned, and optionally SpawnInCharacter, prepare a pooled unit for use; Despawn returns its
 * effects, health bar and countdown so reuse starts clean.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// A BridafenCharacter is a unit on the game board.
public class BridafenCharacter : MonoBehaviour
{
	public const float c_spawnAlpha = 0.25f;
	private const float c_healthDisplayTime = 8.0f;
	private const float c_wobbleScale = 10.0f;
	
	public static FixedPoint s_testCharacterScale = FixedPoint.one;
	public static FixedPoint s_testCreepScale = FixedPoint.one;
	public static FixedPoint s_testMinionScale = FixedPoint.one;
	
	public int				m_ID;
	public IMAnimatedSprite	m_animSprite;

	protected Fixed2		m_targetPoint;
	
	public GameObjectPoolObject m_gopo;
	
	protected Fixed2		m_animDirection;
	public bool				m_walking;
	public Fixed2			m_currPos;
	public Fixed2			m_nextPos;
	public float			m_sortFudge;

	public RalveZo.CharacterData m_characterData;
	protected FixedPoint	m_idleCount;
	public Fixed32			m_health;
	public Fixed32			m_baseHealth;
	public Fixed32			m_damage;

	public FixedPoint m_walkSpeed = FixedPoint.FromInt(20);
	
	public FixedPoint m_walkMultiplier = FixedPoint.FromInt(1);
	protected FixedPoint m_idleCountCredit = FixedPoint.Zero;
	
	protected FixedPoint	m_distanceTraveled = FixedPoint.Zero;
	protected FixedPoint	m_totalDistanceTraveled = FixedPoint.Zero;
	public FixedPoint		m_rangeMax;
	public Fixed32			m_rangeMaxSq;
	public FixedPoint		m_rangeMin;
	public Fixed32			m_rangeMinSq;
	public StrengthVulnerability	m_strengths			= new StrengthVulnerability();
	public StrengthVulnerability	m_vulnerabilities	= new StrengthVulnerability();
	public StrengthVulnerability	m_resistances 		= new StrengthVulnerability();
	public CAttackPerSec m_attacksPerSec;
	public int	m_assemblingPiecesCount;
	protected List<StatusEffect> m_statusEffects = new List<StatusEffect>();

	public Color			m_displayColor;
	[HideInInspector] public bool m_alwaysShowHealth = false;
	public bool				m_isLocal;

	
	protected BridafenHealth m_healthDisplay = null;

	
	public FixedPoint m_charScale = FixedPoint.One;
	
	protected bool			m_initialized = false;
	
	/// <summary>
	/// Damage per second, e.g. 2 attacks per second times 15 damage gives 30.
	/// </summary>
	public Fixed32 m_dps
	{
		get
		{
			return (Fixed32)m_attacksPerSec.m_aps * m_damage;
		}
	}

	/// <summary>
	/// Feeds the raw fixed-point bits of position, next position, health and idle count into the
	/// CRC, so the hash depends on exact values rather than float conversions.
	/// </summary>
	public virtual void Hash (IdolCrc32 hash)
	{
		hash.Add(m_currPos.x.rawValue);
		hash.Add(m_currPos.y.rawValue);
		hash.Add(m_nextPos.x.rawValue);
		hash.Add(m_nextPos.y.rawValue);
		hash.Add(m_health.rawValue);
		hash.Add(m_idleCount.rawValue);
	}

	private void Awake()
	{
	}
	
	// Use this for initialization
	void Start()
	{
		Init();
	}

	public bool NewFrame(int frameNum)
	{
		return m_animSprite.NewFrame(frameNum);
	}
	
	public bool IsHurt()
	{
		return m_baseHealth > m_health;
	}
	
	public bool CanBeShot()
	{
		return IsValidTarget(false);	
	}
	
	public virtual bool IsFighting()
	{
		return false;	
	}
	
	public virtual bool IsReflect()
	{
		return false;	
	}
	
	public virtual BridafenCharacter ReflectNewTarget()
	{
		return null;
	}

	//
	// Initialize the character
	//
	public virtual void Init()
	{
		// Start and Spawned both call Init, so this guard keeps the sprite setup from running
		// twice.
		if (m_initialized)
		{
			return;
		}
		
		m_animSprite = gameObject.GetComponent<IMAnimatedSprite>();

		if (m_animSprite == null)
		{
			m_animSprite = gameObject.AddComponent<IMAnimatedSprite>();
		}
			
		// Manual update means the sprite advances only when TickUpdate calls UpdateTick.
		m_animSprite.m_ManualUpdate = true;
		m_animSprite.m_useOtherPos = true;
		
		m_initialized = true;
		
		m_gopo = gameObject.GetComponent<GameObjectPoolObject>();
	}

	public virtual bool IsDeadOrDying()
	{
		return m_health <= Fixed32.Zero;
	}

	public virtual bool IsValidTarget(bool friend)
	{
		if (friend)
		{
			return true;
		}

		return !IsDeadOrDying();
	}

	/// <summary>
	/// Resets per-life counters and the health bar anchor; the bar sits at m_healthPos above the
	/// unit's origin when character data exists.
	/// </summary>
	public virtual void Spawned()
	{
		Init();
		m_idleCount = FixedPoint.zero;
		m_sortFudge = 0.0f;
		m_distanceTraveled = FixedPoint.Zero;
		m_totalDistanceTraveled = FixedPoint.zero;
		
		if (m_animSprite != null)
			m_animSprite.color = m_displayColor;
		
		m_animSprite.AutoSort = true;
		m_healthScale = transform.localScale;
		m_healthLoc = Vector3.zero;
		if (m_characterData != null)
			m_healthLoc.y = m_characterData.m_healthPos;
	}
	
	protected virtual void SpawnInCharacter(bool useParticles = true)
	{
		if (useParticles)
		{
			Vector3 position = transform.localPosition;
			position.y -= m_characterData.m_yAdjust * m_charScale.ToFloat();
			ParticleSystem2DManager.s_particleSystem2DManager.CreateSystem(BridafenGlobalVariables.s_globalVariables.m_globalAnimData.m_spawnHeroParticleSystem, null, null, position);
		}
		
		CoroutineScheduler.Singleton.StartCoroutine(CR_SpawnInCharacter(useParticles));
	}
	
	protected virtual void PostSpawn()
	{
	}
	
	public virtual void Teleport(Fixed2 newPos, bool teleporterVFX = true)
	{
	}
	
	/// <summary>
	/// Fades the sprite in from c_spawnAlpha to full opacity. Alpha rises by twice the tick delta,
	/// so going from 0.25 to 1 takes about 0.375 seconds; the frame delta is used when the tick
	/// delta is zero. PostSpawn runs only after the fade ends.
	/// </summary>
	IEnumerator CR_SpawnInCharacter(bool useParticles)
	{
		Color color = m_displayColor;
		color.a = c_spawnAlpha;
		if (m_animSprite != null)
		{
			m_animSprite.color = color;
		}
		
		if (m_animSprite != null)
		{
			yield return 15;
			
			while (color.a < 1.0f)
			{
				m_animSprite.color = color;
				
				yield return 0;
				if (TickManager.deltaTime > 0)
					color.a += TickManager.deltaTime * 2.0f;
				else
					color.a += Time.deltaTime * 2.0f;
			}
		}
		
		// Restores the display colour's own alpha, which may be below 1, instead of leaving the
		// overshoot from the loop.
		color.a = m_displayColor.a;
		if (m_animSprite != null)
			m_animSprite.color = color;
		
		PostSpawn();
	}
	
	//
	// Convert a board position to a display position
	//
	public Vector3 WorldToDisplayPosition(Fixed2 pos)
	{
		// The visual y is raised by m_yAdjust scaled by m_charScale, and z is derived from that
		// raised y so depth follows the drawn position.
		Vector3 displayPosition = pos.ToVector3();
		if (m_characterData != null)
			displayPosition.y += m_characterData.m_yAdjust * m_charScale.ToFloat();
		
		displayPosition.z = BridafenGameBoard.BoardYtoZ(displayPosition.y);
		
		return displayPosition;
	}
	
	public Vector3 DisplayToWorldPosition(Vector3 pos)
	{
		Debug.LogError("Shouldn't happen");
		// Removes only the y offset; z is left as given.
		if (m_characterData != null)
			pos.y -= m_characterData.m_yAdjust * m_charScale.ToFloat();

		return pos;
	}
	
	public virtual void SetCharacterAlpha()
	{
		// The current colour is overwritten only when it already showed the display colour, so a
		// running flash or spawn fade is not cut off.
		bool wasAtDisplayColor = m_animSprite.color == m_displayColor;
		
		// Grey translucent only in multiplayer when m_isLocal equals m_creepsStarted; every other
		// case is white.
		if (m_isLocal != BridafenGameBoard.s_gameBoard.m_creepsStarted || BridafenGameBoard.s_gameBoard.m_levelMode != eLevelMode.kMultiplayer)
			m_displayColor = Color.white;
		else
			m_displayColor = new Color( 0.5f,0.5f,0.5f,0.75f );
		
		m_animSprite.m_initialColor = m_displayColor;
		if (wasAtDisplayColor)
			m_animSprite.color = m_displayColor;
	}

	public virtual void UpdateTargetPoint()
	{
	}
	
	public virtual float HealthDisplayTime
	{
		get
		{
			return c_healthDisplayTime;
		}
	}
	
	/// <summary>
	/// Takes a pooled health bar on first use, shows the health fraction (30 of 120 gives 0.25),
	/// restarts the display timer and starts the colour flash.
	/// </summary>
	public void ShowDamage(Fixed32 damage, Fixed2 dir)
	{
		if (m_healthDisplay == null)
		{
			GameObject go = BridafenGameBoard.s_gameBoard.m_healthManager.GetNextObject(BridafenGlobalVariables.s_globalVariables.m_healthPrefab.gameObject, true);
			m_healthDisplay = go.GetComponent<BridafenHealth>();
			m_healthDisplay.SetParent( transform, m_healthLoc );
			
			// Compares the exact runtime type name, so only that type gets a red bar and every
			// other type, subclasses included, gets green.
			if (GetType().Name.Equals("BridafenCreep"))
			{
				m_healthDisplay.m_health.color = Color.red;
			}
			else
			{
				m_healthDisplay.m_health.color = Color.green;
			}
		}
		
		m_healthDisplay.SetHealth((m_health / m_baseHealth).ToFloat());
		m_healthDisplayTimer = HealthDisplayTime;
		StartCoroutine(CR_Damage(dir, damage));
	}
	
	
	private void UpdateCountDown()
	{
		if (m_countDown != null)
			m_countDown.TickUpdate();
	}
	
	//
	// Update the damaged state display
	//
	private void UpdateHealthDisplay()
	{
		// With m_alwaysShowHealth the bar is created on demand and its alpha follows the sprite's,
		// so it fades in with the spawn effect.
		if (m_alwaysShowHealth)
		{
			if (m_healthDisplay == null)
			{
				GameObject go = BridafenGameBoard.s_gameBoard.m_healthManager.GetNextObject(BridafenGlobalVariables.s_globalVariables.m_healthPrefab.gameObject, true);
				m_healthDisplay = go.GetComponent<BridafenHealth>();
				m_healthDisplay.SetParent( transform, m_healthLoc );
				
				if (GetType().Name.Equals("BridafenCreep"))
				{
					m_healthDisplay.m_health.color = Color.red;
				}
				else
				{
					m_healthDisplay.m_health.color = Color.green;
				}
			}
			m_healthDisplay.SetHealth((m_health / m_baseHealth).ToFloat());
			Color color = m_healthDisplay.m_health.color;
			color.a = m_animSprite.color.a;
			m_healthDisplay.m_health.color = color;
		}
		else
		{
			if (m_healthDisplay == null)
				return;
			
			// A dead unit hands its bar back to the pool at once.
			if (m_health <= Fixed32.Zero)
			{
				BridafenGameBoard.s_gameBoard.m_healthManager.ReleaseObject(m_healthDisplay.gameObject);
				m_healthDisplay = null;
				return;
			}
			
			if (m_healthDisplayTimer <= 0.0f)
			{
				BridafenGameBoard.s_gameBoard.m_healthManager.ReleaseObject(m_healthDisplay.gameObject);
				m_healthDisplay = null;
			}
			else
			{
				float alpha = 1.0f;
				
				// The bar fades over the final second: a timer of 0.4 gives alpha 0.4.
				if (m_healthDisplayTimer < 1.0f)
					alpha = 1.0f * m_healthDisplayTimer;
				
				m_healthDisplay.SetFade(alpha);
	
				m_healthDisplayTimer -= TickManager.deltaTime;
			}
		}
	}
	
	/// <summary>
	/// Incoming points grow with the count of attacker strengths in m_vulnerabilities and shrink
	/// with the count in m_resistances. Example: 10 points, one match each, multiplier 0.5 and
	/// resistance percentage 0.5 give 10 + 5 - 2.5 = 12.5. Negative points heal.
	/// </summary>
	public virtual void Damaged(Fixed32 points, Fixed2 dir, StrengthVulnerability strengths, FixedPoint explodeScale, bool bonusScaling, bool showAffinity, FixedPoint moneyScale)
	{
		if (strengths != null)
		{
			FixedPoint strengthCount = FixedPoint.FromInt(strengths.NumIntersect(m_vulnerabilities));
			FixedPoint resistCount = FixedPoint.FromInt(strengths.NumIntersect(m_resistances));
			
			int levelID = BridafenGameBoard.s_gameBoard.m_waves.m_levelReward.m_levelID;
			
			Fixed32 strengthMulti = Fixed32.Zero;
			if (bonusScaling)
				strengthMulti = (Fixed32)BridafenGameBoard.s_gameBoard.m_waves.BonusVulnerabilityPercentage;
			else
				strengthMulti = (Fixed32)BridafenGameBoard.s_gameBoard.m_waves.VulnerabilityPercentage;
			
			Fixed32 resistMulti = (Fixed32)BridafenGlobalVariables.s_globalVariables.m_gameSettings.m_resistancePercentage * strengthMulti;
			
			Fixed32 strengthDmg = points * ((Fixed32)strengthCount * strengthMulti);
			Fixed32 resistDmg = points * ((Fixed32)resistCount * resistMulti);
			
			Fixed32 sign = Fixed32.Sign(points);
			points = points + strengthDmg;
			points = points - resistDmg;
			// If the resistance adjustment flips the sign, the hit becomes zero, so resistance
			// never turns damage into healing or healing into damage.
			if (sign.rawValue != Fixed32.Sign(points).rawValue)
			{
				points = Fixed32.Zero;
			}
		}
			
		
		// Units at zero health ignore further damage or healing; otherwise health is clamped to
		// the range from zero to m_baseHealth.
		if (m_health > Fixed32.Zero)
		{
			m_health = m_health - points;
			if (m_health < Fixed32.Zero)
			{
				m_health = Fixed32.Zero;
			}
			
			if (m_health > m_baseHealth)
			{
				m_health = m_baseHealth;
			}
			
			if (!m_alwaysShowHealth)
			{
				ShowDamage(points, dir);
			}
		}
	}
	
	/// <summary>
	/// Walks the chained effect data through m_nextStatusEffect. A non-stacking entry is skipped
	/// when an effect with the same ID is already active; otherwise a pooled effect is reserved,
	/// initialised, applied and tracked.
	/// </summary>
	public virtual void StatusEffected(StatusEffectData m_data, Fixed32 m_value, FixedPoint moneyScale)
	{
		for (StatusEffectData walkStatusEffect = m_data; walkStatusEffect != null; walkStatusEffect = walkStatusEffect.m_nextStatusEffect)
		{
			if (walkStatusEffect.statusType == StatusType.kNone)
			{
				continue;
			}
			
			bool inflict = true;
			if (walkStatusEffect.m_nonStacking)
			{
				foreach (StatusEffect testStatus in m_statusEffects)
				{
					if (testStatus.statusEffectData.ID == walkStatusEffect.ID)
					{
						inflict = false;
						break;
					}
				}
			}
			
			if (inflict)
			{
				StatusEffect effect = BridafenGameBoard.s_gameBoard.m_statusManager.ReserveObject();
				effect.InitEffect(walkStatusEffect, m_value);
				
				effect.ApplyEffect(this);
				m_statusEffects.Add(effect);
			}
		}
	}
	
	/// <summary>
	/// Removes effects whose goodness equals removeGood, then rebuilds stats from scratch with the
	/// survivors, because effects modify stats that have to be reset before being reapplied.
	/// </summary>
	public virtual void RemoveStatusEffects( bool removeGood )
	{
		int removeCount = m_statusEffects.RemoveAll(delegate (StatusEffect status)
		{
			return (removeGood == status.IsGoodStatusEffect());
		});
		
		if (removeCount > 0)
		{
			ResetInstanceStats();
			foreach (StatusEffect effect in m_statusEffects)
			{
				effect.ApplyEffect(this);
			}
		}
	}
	
	public bool ContainsStatusEffect(StatusEffectData status)
	{
		return m_statusEffects.Exists( delegate(StatusEffect se) { return se.statusEffectData == status; } );
	}
	
	protected CountDown m_countDown = null;
	
	private float m_healthDisplayTimer;
	
	/// <summary>
	/// Eases from the display colour to red, or green for negative damage, and back. The step grows
	/// by 4π per second of tick time up to 2π, so one flash lasts about half a second; the cosine
	/// curve gives 0 at both ends and 1 at the middle.
	/// </summary>
	IEnumerator CR_Damage(Fixed2 dir, Fixed32 damage)
	{
		float step = 0.0f;
		Color dest = Color.red;
		if (damage.rawValue < 0)
		{
			dest = Color.green;
		}
		
		while (step < Mathf.PI * 2.0f)
		{
			step += TickManager.deltaTime * Mathf.PI * 4.0f;
			float interp = -(Mathf.Cos(step)-1.0f)/2.0f;
			Color c = Color.Lerp(m_displayColor, dest, interp);
			
			// Keeps the display alpha so a translucent unit stays translucent during the flash.
			c.a = m_displayColor.a;
			m_animSprite.color = c;
			yield return null;
		}
		
		m_animSprite.color = m_displayColor;
	}
	
	private int m_lastWalkFrame;
	
	private Fixed2 m_lastDirection;
	
	/// <summary>
	/// The order matters: the target point is refreshed before the direction is taken from it, and
	/// the sprite is placed and updated before health display and countdown. When paused, the
	/// target, movement and status effects are skipped but visuals still update.
	/// </summary>
	public void TickUpdate(bool gamePaused = false)
	{
		if (!gamePaused)
			UpdateTargetPoint();
		
		// Only the x scale is compared; both axes are written from m_charScale.
		if (m_animSprite.Scale.x.rawValue != m_charScale.rawValue)
		{
			m_animSprite.Scale = new Fixed2(m_charScale, m_charScale);
		}
		
		m_animSprite.m_localPos = m_currPos.ToVector3();
		m_animSprite.UpdateTick(TickManager.deltaTimeAnimFP);
		UpdateHealthDisplay();
		UpdateCountDown();
		
		m_animDirection = m_targetPoint - m_currPos;
		m_animSprite.m_facingDir = m_animDirection;
		
		if (m_walking && !gamePaused)
		{
			
			// Movement is speed times tick delta along the unit direction: 20 units per second at
			// 0.05 seconds moves 1 unit and adds 1 to both distance counters.
			m_animDirection.Normalize();
			m_currPos += m_animDirection * (m_walkSpeed * TickManager.deltaTimeFP);
			m_distanceTraveled += m_walkSpeed * TickManager.deltaTimeFP;
			m_totalDistanceTraveled += m_walkSpeed * TickManager.deltaTimeFP;
		}


		// Depth is the negated board z of the unit's y plus m_sortFudge, which offsets units
		// standing on the same row.
		m_animSprite.m_sortDepth = -BridafenGameBoard.BoardYtoZ(m_currPos.y.ToFloat()) + m_sortFudge;

		transform.localPosition = WorldToDisplayPosition(m_currPos) + RalveZo.MapData.CalcDisplayOffset(m_isLocal);
		
		if (m_animSprite.m_frameUpdated || (bool) m_animSprite)
		{
			m_lastDirection = m_animDirection;
		}
		else
		{
			m_animDirection = m_lastDirection;
		}
		
		if (!gamePaused)
		{
			bool needResets = false;
			// A false return from UpdateEffect flags a rebuild; effects whose m_initialized is
			// false are then dropped and the rest are reapplied to freshly reset stats.
			foreach (StatusEffect status in m_statusEffects)
			{
				bool statusOver = status.UpdateEffect(this);
				needResets = needResets || !statusOver;
			}
			if (needResets)
			{
				m_statusEffects.RemoveAll(delegate (StatusEffect status) {return !status.m_initialized;});
				ResetInstanceStats();
				foreach (StatusEffect effect in m_statusEffects)
				{
					effect.ApplyEffect(this);
				}
			}
		}
	}
	
	protected virtual void ResetInstanceStats()
	{
	}

	Vector3 m_healthLoc;
	Vector3 m_healthScale;

	/// <summary>
	/// Ends every effect and returns the health bar and countdown to their managers; the references
	/// are cleared so a reused pooled unit does not release them a second time.
	/// </summary>
	public void Despawn()
	{
		m_animSprite.AutoSort = false;
			
		foreach (StatusEffect effect in m_statusEffects)
		{
			effect.EndEffect();
		}
		m_statusEffects.Clear();

		if (m_healthDisplay)
		{
			BridafenGameBoard.s_gameBoard.m_healthManager.ReleaseObject(m_healthDisplay.gameObject);
		}
		if (m_countDown)
		{
			BridafenGameBoard.s_gameBoard.m_minionTimerManager.ReleaseObject(m_countDown.gameObject);
		}

		m_healthDisplay = null;
		m_countDown = null;
	}
}
