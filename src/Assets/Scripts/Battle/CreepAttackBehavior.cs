using UnityEngine;
using P31;

public class CreepAttackBehavior : AttackBehavior
{
    /// <summary>
    /// Kept in fixed point so range checks stay deterministic across machines.
    /// </summary>
    private FixedPoint c_overLapDist = FixedPoint.One * 10;     // 10 is the max rangge of an attack, melee or ranged

    public CreepAttackBehavior()
    {}
    private BridafenCreep creep
    {
        // The as-cast yields null when m_character is not a BridafenCreep, rather than throwing.
        get { return m_character as BridafenCreep; }
    }

    protected override bool AttackIfCan()
    {
        bool haveTarget = base.AttackIfCan();

        return haveTarget;
    }
}
