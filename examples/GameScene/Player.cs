// What the start does as the player, shared with the tests: a tap on a cell, the button on a panel
// that a `press` finds, the guide on the Canvas, and whether the board is still.
using SODA;
using UnityEngine;
using UnityEngine.UI;

public static class Player
{
	// A tap at the cell's centre (the camera maps screen to world one to one).
	public static void Tap(int col, int row)
	{
		Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(col, row));
		Host.Click(new Vector3(pos.x, pos.y, 0));
	}

	// The board is still when no piece is moving or waiting to be cleared.
	public static bool IsStill()
	{
		TileMap map = TileMap.GetInstance();
		if (map == null || !map.m_bGridStableFlag || LeanTween.isTweening()) {
			return false;
		}
		foreach (TileLayer layer in map.TileLayers) {
			foreach (Tile tile in layer.Tiles) {
				if (tile != null && (!tile.m_bStableFlag || tile.m_bIsNeedRemove)) {
					return false;
				}
			}
		}
		return true;
	}

	// The active Button named after its handler, under the panel.
	public static Button FindButton(Transform parent, string name)
	{
		foreach (Transform child in parent) {
			Button button = child.GetComponent<Button>();
			if (child.name == name && button != null && child.gameObject.activeInHierarchy) {
				return button;
			}
			button = FindButton(child, name);
			if (button != null) {
				return button;
			}
		}
		return null;
	}

	// The guide panel on the Canvas, if one is open.
	public static Transform Guide()
	{
		foreach (Transform child in GameObject.Find("Canvas").transform) {
			if (child.name.StartsWith("GuidInfo")) {
				return child;
			}
		}
		return null;
	}
}
