// Stands in for the Flurry Analytics plug-in: a logged event is recorded as "flurry <event> k=v,...".
using System.Collections.Generic;
using UnityEngine;

namespace Analytics
{
	public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
	{
		static T s_instance;
		public static T Instance
		{
			get
			{
				if (s_instance == null) s_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				return s_instance;
			}
		}
	}

	public sealed class Flurry : MonoSingleton<Flurry>
	{
		public void LogEvent(string eventName, Dictionary<string, string> parameters)
		{
			List<string> kv = new List<string>();
			if (parameters != null) foreach (KeyValuePair<string, string> p in parameters) kv.Add(p.Key + "=" + p.Value);
			Host.Record(("flurry " + eventName + " " + string.Join(",", kv)).TrimEnd());
		}
	}
}
