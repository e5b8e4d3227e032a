/*
 * Moves the target along Fixed3.Forward onto the plane through the origin with normal
 * BridafenRanged.s_planeNormal. It takes the offset from the origin in the frame given by the
 * first two rows of BridafenRanged.m_rotMax and returns the length of the absolute offset, or -1
 * when the offset is outside the box.
 */
namespace RalveZo
{
	internal static class DistanceHelper
	{
		public static FixedPoint GetTargetDistance(Fixed2 originPos, Fixed2 targetPos, FixedPoint radiusMax)
		{
			Fixed3 forward = Fixed3.Forward;
			Fixed3 fIn = new Fixed3(originPos - targetPos);
			Fixed3 vec = new Fixed3(targetPos);
			FixedPoint d = Fixed3.Dot(BridafenRanged.s_planeNormal, forward);
			FixedPoint d2 = Fixed3.Dot(BridafenRanged.s_planeNormal, fIn);
			// The ratio of the two dot products sets how far along Forward the target moves so
			// that its offset from the origin lies in the plane.
			FixedPoint d3 = d2 / d;
			Fixed3 vec2 = vec + forward * d3;
			Fixed3 vec3 = Fixed3.Zero;
			Fixed3 vec4 = Fixed3.Zero;
			Fixed3 vec5 = new Fixed3(originPos);
			vec4.x = -Fixed3.Dot(BridafenRanged.m_rotMax[0], vec5);
			vec4.y = -Fixed3.Dot(BridafenRanged.m_rotMax[1], vec5);
			vec3.x = Fixed3.Dot(BridafenRanged.m_rotMax[0], vec2) + vec4.x;
			vec3.y = Fixed3.Dot(BridafenRanged.m_rotMax[1], vec2) + vec4.y;
			vec3.z = FixedPoint.Zero;
			vec3.x = FixedPoint.Abs(vec3.x);
			vec3.y = FixedPoint.Abs(vec3.y);
			// The test is a square, not a circle: both components must be strictly below
			// radiusMax. An offset of (3, 4) returns 5 when radiusMax is 5 and -1 when it is 4.
			if (vec3.x < radiusMax && vec3.y < radiusMax)
			{
				return vec3.Magnitude();
			}
			return FixedPoint.NegativeOne;
		}
	}
}
