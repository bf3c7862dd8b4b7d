using UnityEngine;

/// <summary>
/// Registers the guide panels TileMap opens: "prefabs/Panel/GuidInfo2Panel" (the guide steps of
/// levels 1 to 7, with its child "hand" that points at the guided cell) and
/// "prefabs/Panel/GuidInfoPanel" (the guide info of levels 10 and 13).
/// </summary>
public static class GuidePrefabs
{
	public static void Register()
	{
		register("prefabs/Panel/GuidInfo2Panel", true);
		register("prefabs/Panel/GuidInfoPanel", false);
	}

	private static void register(string strPath, bool bHand)
	{
		GameObject go = new GameObject(strPath.Substring(strPath.LastIndexOf('/') + 1));
		go.SetActive(false);
		if (bHand)
		{
			GameObject hand = new GameObject("hand");
			hand.transform.SetParent(go.transform);
		}
		Host.RegisterPrefab(strPath, go);
	}
}
