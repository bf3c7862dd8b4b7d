using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Posts named notifications: every component observing a name has its method of that name called.
/// </summary>
public class NotificationCenter
{
	public static readonly NotificationCenter defaultCenter = new NotificationCenter();

	private Dictionary<string, List<Component>> m_dicObservers = new Dictionary<string, List<Component>>();

	public void AddObserver(Component observer, string name)
	{
		if (!m_dicObservers.ContainsKey(name))
			m_dicObservers.Add(name, new List<Component>());

		if (!m_dicObservers[name].Contains(observer))
			m_dicObservers[name].Add(observer);
	}

	/// <summary>
	/// Removes the observer from every name it observes.
	/// </summary>
	public void RemoveObserver(Component observer)
	{
		foreach (List<Component> observers in m_dicObservers.Values)
			observers.Remove(observer);
	}

	public void PostNotification(Component aSender, string aName)
	{
		if (!m_dicObservers.ContainsKey(aName))
			return;

		// A copy, so that an observer may remove itself while the notification is sent.
		foreach (Component observer in new List<Component>(m_dicObservers[aName]))
		{
			MethodInfo method = observer.GetType().GetMethod(aName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
			if (method != null)
				method.Invoke(observer, null);
		}
	}
}
