/*
 * Creep attack behavior that sets itself active whenever the inherited target lookup finds a
 * target.
 */
using P31;

public class RangedCreepAttackBehavior : CreepAttackBehavior
{
    public RangedCreepAttackBehavior()
    { }

    protected override bool AttackIfCan()
    {       
        bool haveTarget = base.AttackIfCan();
        if (haveTarget)
        {
            m_active = true;
        }

        return haveTarget;
    }
}
