// Stands in for the Adjust attribution SDK (its old static Unity API): logs what it is sent.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Adjust
{
	public static void trackEvent(string eventToken, Dictionary<string, string> parameters = null)
	{
		Debug.Log("[Adjust] event " + eventToken + Describe(parameters));
	}

	public static void trackRevenue(double cents, string eventToken = null, Dictionary<string, string> parameters = null)
	{
		Debug.Log("[Adjust] revenue " + cents + " cents, event " + eventToken + Describe(parameters));
	}

	private static string Describe(Dictionary<string, string> parameters)
	{
		return parameters == null ? string.Empty : " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}";
	}
}
