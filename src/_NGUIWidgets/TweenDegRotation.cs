using UnityEngine;

/** Turns the object from one set of angles to another, in degrees, so that it may turn more than half a turn. */
public class TweenDegRotation : UITweener {

	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate( float factor, bool isFinished )
	{
		transform.localRotation = Quaternion.Euler( from + ( to - from ) * factor );
	}
}
