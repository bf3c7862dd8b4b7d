// The start: does the host's part that Unity does for the game scene, and no more. It builds the
// scene (SceneBuilder), steps the simulated clock, turns typed commands into taps and button presses,
// and prints what a player would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SODA;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	public static int Main(string[] args)
	{
		// The invariant culture is set for new threads and for this one, so parsed numbers and
		// printed scores read the same on every machine; under a comma-decimal culture, "wait 0.5"
		// would otherwise fail to parse.
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		int level;
		// A missing or non-numeric level prints the usage and exits with 2 before anything is
		// built.
		if (args.Length < 1 || !int.TryParse(args[0], out level)) {
			Console.WriteLine("usage: dotnet run --project examples/GameScene -- LEVEL [--seed N]");
			return 2;
		}
		Host.Reset();
		int seedAt = Array.IndexOf(args, "--seed");
		// The seed is read only when a value follows "--seed"; a non-numeric value throws here,
		// outside the loop's FormatException handler.
		if (seedAt >= 0 && seedAt + 1 < args.Length) {
			UnityEngine.Random.seed = int.Parse(args[seedAt + 1]);
		}
		SceneBuilder.Build(level);
		Host.Run(Config.LOADINGTIME + 0.5f);
		// play is live, and a level with a guide shows it
		Host.RunUntil(() => Player.IsStill() && TileMap.GetInstance().m_enumGameStatus == enumGameStatus.STATUS_RUNNING && (!TileMap.GetInstance().m_bGuidTime || Player.Guide() != null), 30);
		Print();
		string line;
		// The loop runs until end of input or until Execute returns false; blank lines are
		// skipped, and a malformed number prints the line after "?" without ending the session.
		while ((line = Console.ReadLine()) != null) {
			string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) {
				continue;
			}
			try {
				if (!Execute(words)) {
					break;
				}
			} catch (FormatException) {
				Console.WriteLine("? " + line);
			}
		}
		return 0;
	}

	/// <summary>
	/// Returns false only for quit. Each state-changing command lets a tenth of a second of
	/// simulated time pass and then prints; an unknown command or a missing button prints a message
	/// and skips Print.
	/// </summary>
	static bool Execute(string[] words)
	{
		switch (words[0]) {
		case "tap":
			Player.Tap(int.Parse(words[1]), int.Parse(words[2]));
			Host.Run(0.1f);
			break;
		case "wait":
			if (words.Length > 1) {
				Host.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
			} else {
				// With no seconds given, the clock runs until the board is still, with a limit of
				// 60.
				Host.RunUntil(Player.IsStill, 60);
			}
			break;
		case "press":
			// Only the topmost open panel is searched, by the handler's method name that
			// PanelPrefabs.NewButton gives each button; FindButton skips inactive ones.
			Button button = OpenPanel() == null ? null : Player.FindButton(OpenPanel().transform, words[1]);
			if (button == null) {
				Console.WriteLine("no button " + words[1] + " on the open panel");
				return true;
			}
			button.onClick.Invoke();
			Host.Run(0.1f);
			break;
		case "info":
			InfoScript.CreateAndShow(GameObject.Find("Canvas").transform);
			Host.Run(0.1f);
			break;
		case "feedback":
			FeedbackPanelScript.CreateAndShow(GameObject.Find("Canvas").transform);
			Host.Run(0.1f);
			break;
		case "quit":
			return false;
		default:
			Console.WriteLine("commands: tap COL ROW | wait [SECONDS] | press HANDLER | info | feedback | quit");
			return true;
		}
		Print();
		return true;
	}

	// The cell the guide's hand points at (Util.getGuideHandPos puts it 0.25 right of and 0.6 below the cell's centre).
	static string HandCell(Vector3 position)
	{
		// Undoes the hand's offset before mapping to a grid index: a hand at world (3.25, 1.4)
		// gives the centre (3, 2).
		Vector2 cell = SodaUtil.TransformPositionToGridIndex(new Vector2(position.x - 0.25f, position.y + 0.6f));
		return cell.x + " " + cell.y;
	}

	static PopPanel OpenPanel()
	{
		// The most recently shown panel still listed; destroyed panels compare equal to null and
		// are passed over, and with none open the result is null.
		return PopPanel.mPopPanels.LastOrDefault(p => p != null);
	}

	static void Print()
	{
		LevelDataMapUtil util = LevelDataMapUtil.instance;
		TileMap map = TileMap.GetInstance();
		if (util != null && map != null) {
			Console.WriteLine(string.Format("level {0}  map {1}  moves {2}  score {3}  gems {4}", util.m_nLevelID, map.name, util.m_nCurMoves, util.m_nTotalScore, DBHandler.instance.GetGemCount()));
			if (map.m_bBigBoardFlag) {
				// The end getters are exclusive, so one is subtracted: a start of 0 and an end of
				// 9 print "cols 0-8".
				Console.WriteLine(string.Format("window: cols {0}-{1} rows {2}-{3}{4}", map.getSubBoardStartX(), map.getSubBoardEndX() - 1, map.getSubBoardStartY(), map.getSubBoardEndY() - 1, map.m_bBigBoardMovingFlag ? " (moving)" : ""));
			}
			Console.WriteLine("goals: " + string.Join("  ", util.m_targetInfoList.Select(t => t.key + " " + t.collectCount + "/" + t.targetCount)));
			PrintBoard(map);
		}
		Transform guide = Player.Guide();
		if (guide != null) {
			Transform hand = guide.FindChild("hand");
			Console.WriteLine("guide " + guide.name.Replace("(Clone)", "") + (hand == null ? "" : ": tap " + HandCell(hand.position)));
		}
		PopPanel panel = OpenPanel();
		if (panel != null) {
			Console.WriteLine("panel " + panel.name + ":");
			PrintPanel(panel.transform, "  ");
		}
		foreach (string record in Host.Records) {
			Console.WriteLine(record);
		}
		// Clearing after printing means each Print shows only what was recorded since the previous
		// one.
		Host.Records.Clear();
	}

	// One line a row, the top row first; a cell shows its piece, and what covers it before a colon.
	static void PrintBoard(TileMap map)
	{
		int width = (int)map.MapSize.x, height = (int)map.MapSize.y;
		string[,] cells = new string[height, width];
		foreach (TileLayer layer in map.TileLayers) {
			string layerName = layer.name;
			if (layerName == "dir" || layerName == "meta" || layerName == "noInit" || layerName == "nutInfo" || layerName == "boardNum" || layerName == "probability" || layerName == "gingerPos" || layerName.StartsWith("guideLayer")) {
				continue;
			}
			// Tiles are row-major: with width 9, index 20 is row 2, column 2.
			for (int i = 0; i < layer.Tiles.Length && i < width * height; ++i) {
				Tile tile = layer.Tiles[i];
				if (tile == null) {
					continue;
				}
				string cell = cells[i / width, i % width];
				// If the "elem" layer comes first with tag red, a later layer with tag ice makes
				// the cell read "ice:red".
				cells[i / width, i % width] = layerName == "elem" ? (cell == null ? tile.m_strTag : cell + ":" + tile.m_strTag) : (cell == null ? tile.m_strTag + ":" : tile.m_strTag + ":" + cell);
			}
		}
		int cellWidth = 4;
		foreach (string cell in cells) {
			// Each column is as wide as the longest cell plus one, and at least 4.
			cellWidth = Math.Max(cellWidth, cell == null ? 0 : cell.Length + 1);
		}
		StringBuilder text = new StringBuilder("    ");
		for (int col = 0; col < width; ++col) {
			text.Append(col.ToString().PadRight(cellWidth));
		}
		Console.WriteLine(text.ToString().TrimEnd());
		// Rows print from the top down, so row 0 is the last line; empty cells show ".".
		for (int row = height - 1; row >= 0; --row) {
			text.Clear().Append(row.ToString().PadLeft(2) + "  ");
			for (int col = 0; col < width; ++col) {
				text.Append((cells[row, col] ?? ".").PadRight(cellWidth));
			}
			Console.WriteLine(text.ToString().TrimEnd());
		}
	}

	static void PrintPanel(Transform parent, string indent)
	{
		foreach (Transform child in parent) {
			// An inactive child hides its whole subtree; the indent does not grow with depth, so
			// nested entries print flat.
			if (!child.gameObject.activeSelf) {
				continue;
			}
			Text text = child.GetComponent<Text>();
			if (text != null && !string.IsNullOrEmpty(text.text)) {
				Console.WriteLine(indent + child.name + ": " + text.text);
			}
			if (child.GetComponent<Button>() != null) {
				Console.WriteLine(indent + "[" + child.name + "]");
			}
			PrintPanel(child, indent);
		}
	}
}
