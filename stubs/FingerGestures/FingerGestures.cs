// Stands in for FingerGestures: the gesture events the game's OnTap / OnPinch handlers receive.
using System.Collections.Generic;
using UnityEngine;

public class FingerGestures
{
	public class Finger
	{
		public Vector2 Position;
	}
}

public enum ContinuousGesturePhase
{
	Started,
	Updated,
	Ended,
}

public class Gesture
{
	public Vector2 Position;
	public List<FingerGestures.Finger> Fingers = new List<FingerGestures.Finger>();
}

public class TapGesture : Gesture
{
}

public class PinchGesture : Gesture
{
	public ContinuousGesturePhase Phase;
	public float Delta;			// how much closer (negative) or further apart the two fingers moved since the last event
}
