/*
 * Smoothstep easing: clamps t to [0, 1] and returns 3t² − 2t³, so 0.5 maps to 0.5.
 */
using UnityEngine;

public class AnimationUtils
{
    public static float EaseInEaseOut(float t)
    {
        t = Mathf.Clamp(t, 0, 1);
		return t * t * (3 - 2 * t);
    }
}
