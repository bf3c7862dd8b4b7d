// Stands in for the Adjust SDK (4.x): a tracked event is recorded as "adjust <token>".
using UnityEngine;

namespace com.adjust.sdk
{
	public class AdjustEvent
	{
		internal string m_token;
		public AdjustEvent(string eventToken) { m_token = eventToken; }
	}

	public class Adjust : MonoBehaviour
	{
		public static void trackEvent(AdjustEvent adjustEvent) { Host.Record("adjust " + adjustEvent.m_token); }
	}
}
