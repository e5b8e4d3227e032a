/** Sides of the screen: the opposite side is the negated value. */
public enum eUIDirection
{
	kLeft = -1,
	kRight = 1,
	kDown = -2,
	kUp = 2,
}

/** The stages of a drag, in order. */
public enum eDragDropState
{
	kNone,
	kPressed,
	kHeld,
	kDragging,
}

public enum eFont
{
	kTitle,
	kBig,
	kMed,
	kSmall,
	kPlain,
}
