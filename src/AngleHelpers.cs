/*
 * Computes signed degree differences wrapped into [-180, 180]; for example, 350 minus 10 gives
 * 340, which wraps to -20.
 */
using UnityEngine;

public class AngleHelpers
{
	public static float AngleDiffAbs(float angle1, float angle2)
	{
		return Mathf.Abs(AngleDiff(angle1, angle2));
	}

	public static float AngleDiff(float angle1, float angle2)
	{
		var diff = angle1 - angle2;
		while (diff < -180)
			diff += 360;
		
		while (diff > 180)
			diff -= 360;
		
		return diff;
	}
}
