// Stand-in for Unity's analytics service: a custom event is printed with its values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			string values = eventData == null ? "" : string.Join(", ", eventData.Select(kv => kv.Key + "=" + kv.Value));
			Console.Out.WriteLine("Analytics: " + customEventName + (values.Length > 0 ? " " + values : ""));
			return AnalyticsResult.Ok;
		}
	}
}
