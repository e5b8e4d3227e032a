using System.Collections.Generic;


//targeter will have the information about whther target is acceptable or not based upon the distance and target from the characters
public class Targeter
{
    protected List<Target> m_targets;

    /// <summary>
    /// First entry of m_targets, or null when the list is empty; m_targets must not be null.
    /// </summary>
    public virtual Target target
    {
        get {
            if (m_targets.Count > 0)
                return m_targets[0];
            else
                return null;
        
        }
    }

    public virtual Target GetTarget(BridafenCharacter me)
    {
        return null;
        
    }
}

/// <summary>
/// Distance is the only value this class exposes.
/// </summary>
public class Target
{
    private BridafenCharacter m_character;
    private FixedPoint m_distance;
    private Fixed2 m_direction;

    public FixedPoint Distance
    {
        get { return m_distance; }
    }

}
