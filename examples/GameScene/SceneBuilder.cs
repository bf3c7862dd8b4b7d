// Builds in code what the game scene would hold when Unity loads it (after Host.Reset by the caller): the
// AudioManager the first scene leaves behind, the "Canvas" with the HUD script, and the board object with
// LevelDataMapUtil, its inspector fields and its "Tile Map", "Tile Map1", ... children; then the level to play
// and the prefabs the scene loads from Resources.
using UnityEngine;
using SODA;

public static class SceneBuilder
{
	// The most sub-maps a shipped level has (level 9).
	const int TileMapCount = 3;

	public static void Build(int level)
	{
		// A scene of a new process: the game's singletons start empty.
		AudioManager.instance = null;
		LevelDataMapUtil.instance = null;

		new GameObject("AudioManager").AddComponent<AudioManager>();

		GameObject canvas = new GameObject("Canvas");
		canvas.AddComponent<Canvas>();
		canvas.AddComponent<GameSceneUIScript>();

		// Built inactive so that the inspector fields are set before Awake, as Unity does.
		GameObject board = new GameObject("Board");
		board.SetActive(false);
		for (int i = 0; i < TileMapCount; i++) {
			GameObject map = new GameObject(i == 0 ? "Tile Map" : "Tile Map" + i);
			map.transform.SetParent(board.transform);
			map.AddComponent<TileMap>();
			// The code shows each map itself when its turn comes.
			map.SetActive(false);
		}
		LevelDataMapUtil util = board.AddComponent<LevelDataMapUtil>();
		util.m_cellMapSprites = LoadSprites("cellmap/", CellMapSpriteNames());
		util.m_elemLogoSprites = LoadSprites("boosterlogo_elem/", ElemLogoSpriteNames());

		GameObject soda = new GameObject("Soda");
		soda.transform.SetParent(board.transform);
		soda.AddComponent<Water2DScript>();
		soda.SetActive(false);
		util.m_goSoda1 = soda;

		GameObject mask = new GameObject("BigBoardMoveMask");
		mask.transform.SetParent(board.transform);
		mask.SetActive(false);
		util.m_goBigBoardMoveMask = mask;

		RamData.level = level;
		board.SetActive(true);

		PanelPrefabs.Register();
		GuidePrefabs.Register();
	}

	static Sprite[] LoadSprites(string folder, string[] names)
	{
		Sprite[] sprites = new Sprite[names.Length];
		for (int i = 0; i < names.Length; i++) {
			sprites[i] = Resources.Load<Sprite>(folder + names[i]);
		}
		return sprites;
	}

	// The 16 cell-map pieces, in the order of TileMap.InitMetaCellMap's neighbour mask.
	static string[] CellMapSpriteNames()
	{
		string[] names = new string[16];
		for (int i = 0; i < 16; i++) {
			names[i] = "cellmap" + i;
		}
		return names;
	}

	// elemN, elemN_ufo, elemN_bomb, elemN_rocket, elemN_plane for the seven colours (CandyBlastUtil.refreshElemLogoSprite).
	static string[] ElemLogoSpriteNames()
	{
		string[] suffixes = { "", "_ufo", "_bomb", "_rocket", "_plane" };
		string[] names = new string[35];
		for (int n = 0; n < 7; n++) {
			for (int s = 0; s < 5; s++) {
				names[n * 5 + s] = "elem" + (n + 1) + suffixes[s];
			}
		}
		return names;
	}
}
