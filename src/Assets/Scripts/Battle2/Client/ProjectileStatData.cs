using UnityEngine;
using System;

// A projectile's definition: a row of a projectile table, pointed at by the data project's ProjectileData.
public class ProjectileStatData : DatabaseObject
{
	public FixedPoint m_speed;
}
