/*
 * Remaps a float from one range to another, either clamped or unclamped, optionally passing the
 * 0–1 fraction through an easing function. Most of the easing functions here take t in 0..1 and
 * return 0 at t=0 and 1 at t=1.
 */
using UnityEngine;

public class MathUtils {
	/// <summary>
	/// Inputs at or below a return u, and inputs at or above b return v. For example, x=5, a=0,
	/// b=10, u=100, v=200 gives pct 0.5 and returns 150.
	/// </summary>
	public static float ClampedMap(float x, float a, float b, float u, float v) {
		if (x <= a) {
			return u;
		}
		else if (x >= b) {
			return v;
		}
		else {
			// first map 0-1
			float pct = (x-a)/(b-a);
			return u + pct*(v-u);
		}
	}

	public static float ClampedMap(float x, float a, float b, float u, float v, System.Func<float, float> interpolator) {
		if (x <= a) {
			return u;
		}
		else if (x >= b) {
			return v;
		}
		else {
			// first map 0-1
			float pct = (x-a)/(b-a);
			// Here the interpolator only ever receives pct strictly between 0 and 1.
			return u + interpolator(pct)*(v-u);
		}
	}	

	/// <summary>
	/// Unclamped, so x outside a..b extrapolates past u or v, and a equal to b divides by zero.
	/// </summary>
	public static float Map(float x, float a, float b, float u, float v) {
		// first map 0-1
		float pct = (x-a)/(b-a);
		return u + pct*(v-u);
	}

	public static float Map(float x, float a, float b, float u, float v, System.Func<float, float> interpolator) {
		// first map 0-1
		float pct = (x-a)/(b-a);
		return u + interpolator(pct)*(v-u);
	}	

	public static float Clamp(float x, float min, float max) {
		return Mathf.Max(min, Mathf.Min(x, max));
	}

	public static float SqrtInterpolator(float x) {
		// Negative input returns 0 rather than the NaN Mathf.Sqrt would give.
		if (x < 0) {
			return 0;
		}
		else {
			return Mathf.Sqrt(x);
		}
	}

	public static float SquareInterpolator(float x) {
		return x*x;
	}

	public static float QuarticInterpolator(float x) {
		return x*x*x*x;
	}

	/// <summary>
	/// Two quarter circles meet at the midpoint. t=0.25 doubles to 0.5 and returns about 0.067,
	/// while t=0.5 doubles to 1, takes the second branch and returns 0.5.
	/// </summary>
	public static float CircInOutInterpolator(float t) {
		t *= 2;
		if (t < 1) {
			return -.5f*(Mathf.Sqrt(1 - t*t) - 1);
		}
		else {
			t += -2f;
	   		return .5f*(Mathf.Sqrt(1 - t*t) + 1);
	   	}
	}

	public static float CubicInOutInterpolator(float  t) {
		t *= 2;
		if (t < 1) {
			return t*t*t/2;
		}
		else {
			t += -2;
			return (t*t*t + 2)/2;
		}
	}

	public static float CircInInterpolator(float t) {
		return -(Mathf.Sqrt(1 - t*t) - 1);
	}

	public static float CircOutInterpolator(float t) {
		// Shifting t down by one makes t=0 give 0 and t=1 give 1.
		t--;
		return Mathf.Sqrt(1 - t*t);
	}
}
