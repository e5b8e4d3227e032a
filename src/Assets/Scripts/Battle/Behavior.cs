/*
 * Abstract base for character behaviors, advanced by overriding Update.
 */
using UnityEngine;
using P31;

public abstract class Behavior {
    protected BridafenCharacter m_character;
    protected bool m_active;

    public abstract void Update();
}
