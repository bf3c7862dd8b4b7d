using UnityEngine;
using Ads;

/// <summary>
/// Shows the interstitial ads.
/// </summary>
public class AdManager
{
	public static readonly AdManager instance = new AdManager();

	public void ShowAD()
	{
		Interstitial.Show();
	}
}
