using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using SODA;
using UnityEngine;

// Small levels that the tests write with the game's own types, into a copy of Assets/Resources, with
// their rows in the copy's tables.
static class TestLevels
{
	static string s_root;

	// A layer as rows of space-separated tags, the top row first; "." leaves a cell empty.
	public static KeyValuePair<string, string[]> Layer(string name, params string[] rows)
	{
		return new KeyValuePair<string, string[]>(name, rows);
	}

	// Writes level `level` as one or more maps (LevelDataMultiLevel); each map is a list of layers.
	// Every column falls from its top cell down. Then the game reads the copy.
	public static void Write(int level, int moves, string weights, string goals, params KeyValuePair<string, string[]>[][] maps)
	{
		LevelDataMultiLevel data = new LevelDataMultiLevel { nVersion = 2, nLevelID = level, listSubLevelData = new List<SubLevelData>() };
		for (int m = 0; m < maps.Length; m++) {
			data.listSubLevelData.Add(Map(m == 0 ? "Tile Map" : "Tile Map" + m, maps[m]));
		}
		WriteData(level, data, moves + "," + weights + ",500,1000,1500,2000", goals);
	}

	public static void WriteData(int level, object data, string dropRow, string goals)
	{
		if (s_root == null) {
			s_root = Path.Combine(Path.GetTempPath(), "tests-resources-" + Environment.ProcessId);
			Copy(Path.Combine(TestGame.Root, "Assets/Resources"), s_root);
		}
		using (FileStream file = File.Create(Path.Combine(s_root, string.Format("levels/level_{0:000}.txt", level)))) {
			new BinaryFormatter().Serialize(file, data);
		}
		SetRow("levels/levelDropParam.txt", level, level + "," + dropRow);
		SetRow("levels/levelTargetInfo.txt", level, level + "," + goals);
		SetRow("levels/subLevelTargetParam.txt", level, level + ",0,0,0,0,0");
		foreach (Type loader in new[] { typeof(LevelDropParamLoader), typeof(LevelTargetInfoLoader), typeof(SubLevelTargetParamLoader) }) {
			loader.GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}
	}

	// Starts a written level as the start does, reading the copy.
	public static LevelDataMapUtil Start(int level, int seed = 1)
	{
		TestGame.Reset(seed);
		Host.ResourcesRoot = s_root;
		SceneBuilder.Build(level);
		Host.Run(Config.LOADINGTIME + 0.5f);
		Host.RunUntil(Player.IsStill, 30);
		return LevelDataMapUtil.instance;
	}

	public static SubLevelData Map(string name, KeyValuePair<string, string[]>[] layers)
	{
		string[] elem = layers.First(l => l.Key == "elem").Value;
		int height = elem.Length, width = elem[0].Split(' ', StringSplitOptions.RemoveEmptyEntries).Length;
		List<LayerData> list = new List<LayerData>();
		foreach (string required in new[] { "elem", "dir", "net", "netTerrain", "trans", "cookie", "coc", "ice", "elemBear", "bear" }) {
			list.Add(new LayerData { strLayerName = required, listTileParam = new List<TileParam>() });
		}
		foreach (KeyValuePair<string, string[]> layer in layers) {
			LayerData data = list.FirstOrDefault(l => l.strLayerName == layer.Key);
			if (data == null) {
				data = new LayerData { strLayerName = layer.Key, listTileParam = new List<TileParam>() };
				list.Add(data);
			}
			for (int r = 0; r < height; r++) {
				string[] tags = layer.Value[r].Split(' ', StringSplitOptions.RemoveEmptyEntries);
				for (int col = 0; col < width; col++) {
					if (tags[col] != ".") {
						data.listTileParam.Add(new TileParam { strTag = tags[col], nRow = height - 1 - r, nCol = col });
					}
				}
			}
		}
		LayerData dir = list.First(l => l.strLayerName == "dir");
		for (int row = 0; row < height; row++) {
			for (int col = 0; col < width; col++) {
				dir.listTileParam.Add(new TileParam { strTag = "dir" + (col + 1), nRow = row, nCol = col, nFallIndex = height - 1 - row });
			}
		}
		return new SubLevelData { strMapName = name, nMapSizex = width, nMapSizey = height, listLayerData = list };
	}

	static void SetRow(string table, int level, string row)
	{
		string path = Path.Combine(s_root, table);
		List<string> lines = File.ReadAllLines(path).Where(l => !l.StartsWith(level + ",")).ToList();
		lines.Add(row);
		File.WriteAllText(path, string.Join("\n", lines) + "\n");
	}

	static void Copy(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string file in Directory.GetFiles(from)) {
			File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
		}
		foreach (string dir in Directory.GetDirectories(from)) {
			Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
		}
	}
}
