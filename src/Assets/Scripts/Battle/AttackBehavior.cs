using UnityEngine;
using P31;

/// <summary>
/// Holds the last target the targeter produced for this character.
/// </summary>
public class AttackBehavior: Behavior
{
    private Targeter m_targeter;
    private Target m_target;

    public override void Update()
    {
    }

    //returns true if the targeter found a target
    protected virtual bool AttackIfCan()
    {
        // m_target is overwritten on every call, so a null result also clears the previous target.
        m_target = m_targeter.GetTarget(m_character);
        if (m_target != null)
            return true;
        else
            return false;
    }
}
