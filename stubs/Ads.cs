// Stands in for the ad network plug-in the game shows its interstitial ads through. Nothing is shown and nothing is
// paid; each interstitial asked for is recorded ("ad interstitial").
using UnityEngine;

namespace Ads
{
	public static class Interstitial
	{
		public static void Show()
		{
			Host.Record("ad interstitial");
		}
	}
}
