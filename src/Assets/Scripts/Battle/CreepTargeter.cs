/// <summary>
/// Targeter whose GetTarget ignores the character and always returns null.
/// </summary>
public class CreepTargeter : Targeter
{
    public override Target GetTarget(BridafenCharacter me)
    {
        return null;
    }
}
