using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;

/// <summary>
/// Logs the player in to and out of Facebook, and tells the panels through NotificationCenter.
/// </summary>
public class FBHandler
{
	public static readonly FBHandler instance = new FBHandler();

	public void Login()
	{
		FB.LogInWithReadPermissions(new List<string>() { "public_profile", "user_friends" }, OnLoginResult);
	}

	void OnLoginResult(ILoginResult result)
	{
		if (!string.IsNullOrEmpty(result.Error) || !FB.IsLoggedIn)
			return;

		Util.AdjustTrackFBLogin();
		NotificationCenter.defaultCenter.PostNotification(null, "OnFBLoginNotifictation");
	}

	public void Logout()
	{
		FB.LogOut();
		NotificationCenter.defaultCenter.PostNotification(null, "OnFBLogoutNotifictation");
	}
}
