using UnityEngine;

// The base of the game's small tooltip widgets (status effect icons and the like).
public class BridafenTooltip : MonoBehaviour
{
}

// Told when a tooltip widget is pressed (true) and released (false).
public delegate void PressCallback(bool isDown);
