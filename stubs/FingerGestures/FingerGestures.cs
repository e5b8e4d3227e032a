// Stands in for FingerGestures: the gesture events the game's OnTap / OnPinch handlers receive.
using System.Collections.Generic;
using UnityEngine;

public class FingerGestures
{
	public class Finger
	{
		public Vector2 Position;

		public Finger(Vector2 position)
		{
			Position = position;
		}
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
	public TapGesture(Vector2 position)
	{
		Position = position;
		Fingers.Add(new FingerGestures.Finger(position));
	}
}

public class PinchGesture : Gesture
{
	public ContinuousGesturePhase Phase;
	public float Delta;

	// Two fingers; Delta is how much closer (negative) or further apart they moved since the last event.
	public PinchGesture(Vector2 fingerOne, Vector2 fingerTwo, float delta, ContinuousGesturePhase phase)
	{
		Fingers.Add(new FingerGestures.Finger(fingerOne));
		Fingers.Add(new FingerGestures.Finger(fingerTwo));
		Position = (fingerOne + fingerTwo) * 0.5f;
		Delta = delta;
		Phase = phase;
	}
}
