/*
 * Holds stateless easing helpers: a cubic Hermite curve run per axis for 2D points,
 * frame-rate-scaled steps that move a value toward a target and snap once close, and a cosine ease
 * between two values.
 */
using System;
using UnityEngine;

public static class InterpolationUtility {
	public static Vector2 InterpolateVector2(Vector2 start, Vector2 startTangent, Vector2 end, Vector2 endTangent, float t) {
		return new Vector2(CubicHermite(start.x, startTangent.x, end.x, endTangent.x, t), CubicHermite(start.y, startTangent.y, end.y, endTangent.y, t));
	}
	
	public static float CubicHermite(float start, float startTangent, float end, float endTangent, float t) {
		double p0 = start;
		double p1 = end;
		double m0 = startTangent;
		double m1 = endTangent;
		double s = t;
		double result;
		double s3 = s * s * s;
		double s2 = s * s;
		if (t == 0f) {
			result = start;
		} else if (t == 1f) {
			result = end;
		} else {
			// Cubic Hermite polynomial computed in double. For example, start 0, end 1, both
			// tangents 0 and t 0.5 give -2*0.125 + 3*0.25 = 0.5. The endpoints are returned
			// exactly.
			result = (2d * p0 - 2d * p1 + m1 + m0) * s3 + (3d * p1 - 3d * p0 - 2d * m0 - m1) * s2 + m0 * s + p0;
		}
		return (float)result;
	}
	
	/// <summary>
	/// Returns null when already equal, so callers can tell that nothing changed. Within 0.5 it
	/// snaps to the target; otherwise it covers 16 × smoothDeltaTime of the gap.
	/// </summary>
	public static float? ApproachTargetNullable(float current, float target) {
		if (current == target) {
			return null;
		}
		if (Math.Abs(current - target) < 0.5f) {
			return target;
		}
		return (current + (target - current) * Time.smoothDeltaTime * 16f);
	}
	
	public static float ApproachTargetFast(float current, float target) {
		if (Math.Abs(current - target) < 0.02f) {
			return target;
		}
		return (current + (target - current) * Time.smoothDeltaTime * 16f);
	}
	
	public static float ApproachTargetSlow(float current, float target) {
		if (Math.Abs(current - target) < 0.5f) {
			return target;
		}
		return (current + (target - current) * Time.smoothDeltaTime * 8f);
	}
	
	/// <summary>
	/// Half a cosine turn maps t 0 to from and t 1 to to, with zero slope at both ends.
	/// </summary>
	public static float EaseInOutCosine(float from, float to, float t) {
		return Mathf.Lerp(from, to, -0.5f * Mathf.Cos(t * 3.141592741f) + 0.5f);
	}
}
