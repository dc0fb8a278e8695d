/*
 * Extension helpers that scale, blend and clamp TimeSpan and DateTime values through their tick
 * counts, truncating toward zero with a long cast.
 */
using System;

public static class TimeSpanExtensions {
	public static TimeSpan Scale(this TimeSpan timeSpan, double d) {
		return TimeSpan.FromTicks((long)(timeSpan.Ticks*d));
	}

	public static DateTime LerpDateTime (this DateTime self, DateTime other, double ratioOfSelf=0.5)
	{
		double ratioOfOther = 1.0 - ratioOfSelf;
		// Example: ratioOfSelf 0.25 gives a quarter of self plus three quarters of other; the
		// result's DateTimeKind is Unspecified.
		return new DateTime ((long)(ratioOfSelf*self.Ticks + ratioOfOther*other.Ticks));
	}

	public static TimeSpan LerpTimeSpan (this TimeSpan self, TimeSpan other, double ratioOfSelf=0.5)
	{
		double ratioOfOther = 1.0 - ratioOfSelf;
		return TimeSpan.FromTicks((long)(ratioOfSelf*self.Ticks + ratioOfOther*other.Ticks));
	}

	public static TimeSpan ClampToZero(this TimeSpan self)
	{
		return self > TimeSpan.Zero ? self : TimeSpan.Zero;
	}
}
