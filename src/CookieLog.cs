/*
 * Wraps Unity's Debug logging behind Config.RELEASE_VERSION: each method returns before logging
 * when the flag is true, as it is set here, so these calls print nothing.
 */
using UnityEngine;

public class CookieLog : MonoBehaviour {

	/// <summary>
	/// The overloads mirror Debug.Log, with and without a context object.
	/// </summary>
	public static void Log(object message) {
		if (Config.RELEASE_VERSION) {return;}
		Debug.Log(message);
	}

	public static void Log(object message, Object context) {
		if (Config.RELEASE_VERSION) {return;}
		Debug.Log(message, context);
	}

	public static void LogError(object message) {
		if (Config.RELEASE_VERSION) {return;}
		Debug.LogError(message);
	}

	public static void LogError(object message, Object context) {
		if (Config.RELEASE_VERSION) {return;}
		Debug.LogError(message, context);
	}

	public static void LogWarning(object message) {
		if (Config.RELEASE_VERSION) {return;}
		Debug.LogWarning(message);
	}
	
	public static void LogWarning(object message, Object context) {
		if (Config.RELEASE_VERSION) {return;}
		Debug.LogWarning(message, context);
	}

	public static void Assert(bool condition) {
		if (Config.RELEASE_VERSION) {return;}
	}
	
	public static void Assert(bool condition, string message) {
		if (Config.RELEASE_VERSION) {return;}
	}

	void Start() {
	}

	void Update() {
	}
}
