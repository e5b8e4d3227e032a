/*
 * Moves a homing projectile toward a character or map dummy in fixed-point steps and applies
 * damage or a status effect on arrival. FireAtCharacter sets it up, adds it to the game board's
 * active projectile list and marks it active. UpdateTick then re-reads the target position on each
 * call and moves by speed times the tick delta. It releases the projectile to the board once it
 * hits or has no target left.
 */
using UnityEngine;

public class BridafenProjectile : MonoBehaviour
{
	private enum Status
	{
		kFlying,
		kExploding
	}

	protected IMAnimatedSprite m_animSprite;

	public RalveZo.ProjectileData m_data;

	private Fixed2 m_targetPos;

	private BridafenCharacter m_targetChar;

	private RalveZo.MapDummy m_targetDummy;

	public bool m_assist;

	public FixedPoint m_speed;

	public Fixed2 m_currPos;

	private static FixedPoint c_fizzleTicks = (FixedPoint)20;

	private static FixedPoint c_hitDist = (FixedPoint)10;

	public Fixed32 m_damage = (Fixed32)20;

	public bool m_active;

	private Fixed2 m_direction;

	private FixedPoint m_moneyScale = FixedPoint.One;

	public EditorSoundSelect m_hitSound;

	private StatusEffectData m_statusData;

	public float m_sortFudge = -2f;

	public FixedPoint m_projScale = FixedPoint.One;

	private StrengthVulnerability m_strengths;

	private Status m_status;

	private bool m_initialized;

	/// <summary>
	/// Runs its body once per object; the sprite is set to manual update so UpdateTick advances its
	/// animation explicitly.
	/// </summary>
	private void Init()
	{
		if (!m_initialized)
		{
			m_initialized = true;
			m_animSprite = base.gameObject.GetComponent<IMAnimatedSprite>();
			if (m_animSprite == null)
			{
				m_animSprite = base.gameObject.AddComponent<IMAnimatedSprite>();
			}
			m_animSprite.m_ManualUpdate = true;
		}
	}

	/// <summary>
	/// Only position, speed and damage are hashed; targets and status are not.
	/// </summary>
	public void Hash(IdolCrc32 hash)
	{
		hash.Add(m_currPos.x.rawValue);
		hash.Add(m_currPos.y.rawValue);
		hash.Add(m_speed.rawValue);
		hash.Add(m_damage.rawValue);
	}

	public void FireAtCharacter(RalveZo.ProjectileData data, BridafenCharacter thrower, Fixed2 startPos, BridafenCharacter targetChar, bool assist, FixedPoint moneyScale)
	{
		// Takes launcher position, strengths and status effect from the thrower, with no dummy
		// target.
		FireAtCharacter(data, thrower.m_currPos, thrower.m_strengths, thrower.m_characterData.m_charDef.statusEffect, startPos, targetChar, null, assist, moneyScale);
	}

	public void FireAtCharacter(RalveZo.ProjectileData data, Fixed2 launcherPos, StrengthVulnerability strengths, StatusEffectData statusEffect, Fixed2 startPos, BridafenCharacter targetChar, bool assist)
	{
		FireAtCharacter(data, launcherPos, strengths, statusEffect, startPos, targetChar, null, assist, FixedPoint.One);
	}

	public void FireAtCharacter(RalveZo.ProjectileData data, Fixed2 launcherPos, StrengthVulnerability strengths, StatusEffectData statusEffect, Fixed2 startPos, BridafenCharacter targetChar, RalveZo.MapDummy targetDummy, bool assist, FixedPoint moneyScale)
	{
		// With no target it returns before Init or registration, leaving the projectile inactive.
		if (targetChar == null && targetDummy == null)
		{
			return;
		}
		Init();
		m_assist = assist;
		m_data = data;
		m_moneyScale = moneyScale;
		m_speed = m_data.m_projectileData.m_speed;
		m_status = Status.kFlying;
		// A missing fly animation is only logged; setup continues without playing one.
		if (m_data.m_flyAnim == null)
		{
			DebugConsole.LogError("Error, bad projectile data");
		}
		else
		{
			m_animSprite.PlayAnim(m_data.m_flyAnim, FixedPoint.One);
		}
		m_animSprite.AutoSort = true;
		Vector3 vector = startPos.ToVector3();
		m_currPos = startPos;
		m_animSprite.m_sortDepth = (float)(-BridafenGameBoard.BoardYtoZ(vector.y) + m_sortFudge);
		base.transform.localPosition = vector;
		m_targetChar = targetChar;
		m_targetDummy = targetDummy;
		BridafenGameBoard.s_gameBoard.m_activeProjectiles.Add(this);
		m_active = true;
		GetTargetPos();
		// Overwrites the position GetTargetPos just set with the start pushed along the
		// launcher-to-start direction by 20 ticks of travel, e.g. 6 units for speed 6 and a 0.05
		// tick delta. It stays the destination only if a dummy is still set but no valid target is
		// found.
		Fixed2 fizzleOffset = startPos - launcherPos;
		fizzleOffset.Normalize();
		fizzleOffset *= m_data.m_projectileData.m_speed * c_fizzleTicks * TickManager.deltaTimeFP;
		m_targetPos = startPos + fizzleOffset;
		m_strengths = strengths;
		m_statusData = statusEffect;
	}

	public void AreaDamage()
	{
		for (int i = 0; i < BridafenGameBoard.s_gameBoard.m_activeCreeps.Count; i++)
		{
			BridafenCreep bridafenCreep = BridafenGameBoard.s_gameBoard.m_activeCreeps[i];
			if (bridafenCreep.m_health <= 0)
			{
				continue;
			}
			Fixed32 distSq = Fixed2.DistanceSq(bridafenCreep.m_currPos, m_currPos);
			if (distSq < Fixed32.FromInt(3600))
			{
			}
		}
	}

	private void GetTargetPos()
	{
		// A character that stops being a valid target or goes inactive is cleared for good, while
		// a dummy is kept; a valid dummy's position overrides the character's.
		if (m_targetChar != null && m_targetChar.IsValidTarget(m_assist) && m_targetChar.gameObject.activeInHierarchy)
		{
			m_targetPos = m_targetChar.m_currPos;
		}
		else
		{
			m_targetChar = null;
		}
		if (m_targetDummy != null && m_targetDummy.IsValidTarget())
		{
			m_targetPos = m_targetDummy.m_positionRadius.m_position;
		}
	}

	public void UpdateTick()
	{
		if (!m_active)
		{
			return;
		}
		// No target left: the projectile is released without applying any effect.
		if (m_targetChar == null && m_targetDummy == null)
		{
			m_animSprite.AutoSort = false;
			BridafenGameBoard.s_gameBoard.ReleaseProjectile(this);
			m_active = false;
			return;
		}
		Fixed2 scale = m_animSprite.Scale;
		// Only the x scale is compared; both axes are then set from m_projScale.
		if (scale.x.rawValue != m_projScale.rawValue)
		{
			m_animSprite.Scale = new Fixed2(m_projScale, m_projScale);
		}
		m_animSprite.UpdateTick(TickManager.deltaTimeAnimFP);
		GetTargetPos();
		m_direction = m_targetPos - m_currPos;
		FixedPoint distance = m_direction.Magnitude();
		FixedPoint step = m_speed * TickManager.deltaTimeFP;
		m_direction.Normalize();
		// Hit test: e.g. speed 200 and delta 0.05 give a step of 10, so a hit occurs within 20
		// units of the target.
		if (distance <= step + c_hitDist)
		{
			if (m_targetChar != null)
			{
				bool onlyDoEffect = false;
				// A primary status effect replaces the damage; StatusEffected still runs for
				// characters, but a dummy then gets only the sound.
				if (m_statusData != null && m_statusData.m_primaryStatusEffect)
				{
					onlyDoEffect = true;
				}
				if (!onlyDoEffect)
				{
					m_targetChar.Damaged(m_damage, m_direction, m_strengths, FixedPoint.Point2, false, true, m_moneyScale);
				}
				m_targetChar.StatusEffected(m_statusData, m_damage, m_moneyScale);
				if (m_hitSound != null)
				{
					m_hitSound.Play(-1);
				}
			}
			if (m_targetDummy != null)
			{
				bool onlyDoEffect = false;
				if (m_statusData != null && m_statusData.m_primaryStatusEffect)
				{
					onlyDoEffect = true;
				}
				if (!onlyDoEffect)
				{
					m_targetDummy.Damaged(m_damage, m_direction, m_strengths, FixedPoint.Point2, false);
				}
				if (m_hitSound != null)
				{
					m_hitSound.Play(-1);
				}
			}
			m_animSprite.AutoSort = false;
			BridafenGameBoard.s_gameBoard.ReleaseProjectile(this);
			m_active = false;
			return;
		}
		// Since no hit was detected, this step leaves the projectile more than c_hitDist short of
		// the target.
		Fixed2 move = m_direction * step;
		m_currPos += move;
		Vector3 vector = (Vector3)m_currPos.ToVector2();
		m_animSprite.m_sortDepth = (float)(-BridafenGameBoard.BoardYtoZ(vector.y) + m_sortFudge);
		// The display offset shifts only the transform, leaving m_currPos in board coordinates.
		base.transform.localPosition = vector + ((m_targetChar == null) ? Vector3.zero : RalveZo.MapData.CalcDisplayOffset(m_targetChar.m_isLocal));
		if (m_status == Status.kFlying)
		{
			base.transform.right = m_direction.ToVector3();
		}
		else
		{
			base.transform.right = Vector3.right;
		}
	}
}
