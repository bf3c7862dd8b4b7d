using System;
using System.IO;
using System.Runtime.CompilerServices;
using SODA;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the game as the start does: from the repository's root, on a fresh scene and a seeded clock.
static class TestGame
{
	public static readonly string Root = FindRoot();

	static string FindRoot([CallerFilePath] string source = "")
	{
		string dir = Path.GetDirectoryName(Path.GetDirectoryName(source));
		Directory.SetCurrentDirectory(dir);
		return dir;
	}

	// A new scene with nothing saved.
	public static void Reset(int seed = 1)
	{
		Directory.SetCurrentDirectory(Root);
		Host.ResourcesRoot = "Assets/Resources";
		Host.PlayerPrefsPath = Path.Combine(Path.GetTempPath(), "tests-PlayerPrefs.txt");
		File.Delete(Host.PlayerPrefsPath);
		PopPanel.mPopPanels.Clear();
		Host.Reset();
		UnityEngine.Random.seed = seed;
	}

	// Builds the game scene for the level and lets it run until play is live and the board is still.
	public static LevelDataMapUtil Start(int level, int seed = 1)
	{
		Reset(seed);
		SceneBuilder.Build(level);
		Host.Run(Config.LOADINGTIME + 0.5f);
		Assert.True(Host.RunUntil(Player.IsStill, 30), "the board never settled");
		return LevelDataMapUtil.instance;
	}

	public static void Tap(int col, int row)
	{
		Player.Tap(col, row);
		Host.Run(0.1f);
		Assert.True(Host.RunUntil(Player.IsStill, 30), "the board never settled");
	}

	public static Tile TileAt(string layer, int col, int row)
	{
		TileMap map = TileMap.GetInstance();
		return map.m_dictTileLayers[layer].Tiles[row * (int)map.MapSize.x + col];
	}
}
