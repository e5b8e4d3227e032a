// Which sides of the placed hero the detail menu opens on.
public enum eDetailRadialPos
{
	kBothSides,
	kBothLeft,
	kBothRight,
}

// Asks the menu whether an item can be used now (greyed out when not).
public delegate bool CheckIsEnabled(RadialItem item);
