/*
 * Builds the drop, target and sub-level tables from text files, then checks the values they give.
 * Each loader keeps one instance in a private static field, so the tests clear that field through
 * reflection to make the next getInstance read the current files again. WithTables writes the
 * three files to a fresh temp folder and points Host.ResourcesRoot at it. Afterwards it restores
 * the shipped root and clears the loaders again, even when the check fails. The files are read
 * from the third line on, as the two-line headers show.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class LoaderTests
{
	static void Forget(Type loader)
	{
		// Setting the field to null makes the next getInstance build the loader again. If the
		// field is missing, GetField returns null and this line throws.
		loader.GetField("s_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	// Loads the three tables from files written for the test, then forgets them again.
	static void WithTables(string drop, string target, string sub, Action check)
	{
		TestGame.Reset();
		// The Guid in "N" form is 32 hex digits with no hyphens, so tests never share a folder.
		string dir = Path.Combine(Path.GetTempPath(), "tables-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(dir, "levels"));
		File.WriteAllText(Path.Combine(dir, "levels/levelDropParam.txt"), drop);
		File.WriteAllText(Path.Combine(dir, "levels/levelTargetInfo.txt"), target);
		File.WriteAllText(Path.Combine(dir, "levels/subLevelTargetParam.txt"), sub);
		Host.ResourcesRoot = dir;
		Forget(typeof(LevelDropParamLoader));
		Forget(typeof(LevelTargetInfoLoader));
		Forget(typeof(SubLevelTargetParamLoader));
		try {
			check();
		} finally {
			Forget(typeof(LevelDropParamLoader));
			Forget(typeof(LevelTargetInfoLoader));
			Forget(typeof(SubLevelTargetParamLoader));
			Host.ResourcesRoot = "Assets/Resources";
			Directory.Delete(dir, true);
		}
	}

	[Fact]
	public void ShippedTablesAnswerForEveryShippedLevel()
	{
		TestGame.Reset();
		foreach (string file in Directory.GetFiles("Assets/Resources/levels", "level_*.txt")) {
			// Takes the three characters after "level_", so "level_012" gives 12. A shorter or
			// non-numeric name throws.
			int level = int.Parse(Path.GetFileNameWithoutExtension(file).Substring(6, 3));
			LEVELDROPPARAM drop = LevelDropParamLoader.getInstance().getDropParamByLevelID(level);
			Assert.True(drop.nMoves > 0, file);
			float sum = 0;
			foreach (float p in drop.fElemProb) {
				sum += p;
			}
			// The drop weights of each level must add up to 1 within three decimals.
			Assert.Equal(1f, sum, 3);
			Assert.NotNull(LevelTargetInfoLoader.getInstance().getTargetKeysByLevelID(level));
		}
		Assert.NotNull(SubLevelTargetParamLoader.getInstance().getSubLevelTargetParam(9, 2));
		Assert.Null(SubLevelTargetParamLoader.getInstance().getSubLevelTargetParam(9, 7));
	}

	[Fact]
	public void DropTableRowsGiveWeightsStarsAndRanges()
	{
		// In the row, 8 is the level and 20 the moves. Weights 1,1,1,1,1,0,0 give five drop kinds
		// of 0.2 each, and the last value, 2000, is the total score.
		WithTables("h\nh\n8,20,1,1,1,1,1,0,0,500,1000,1500,2000\n", "h\nh\n8,0,0,0,15,0,0\n", "h\nh\n", () => {
			LevelDropParamLoader loader = LevelDropParamLoader.getInstance();
			Assert.Equal(20, loader.getDropParamByLevelID(8).nMoves);
			Assert.Equal(0.2f, loader.getDropParamByLevelID(8).fElemProb[0], 4);
			Assert.Equal(5, loader.getDropElemNum(8));
			Assert.Equal(3, loader.getStarByScore(8, 1501));
			// The boundary is strict: 1500 still gives 2 stars, and only 1501 gives 3.
			Assert.Equal(2, loader.getStarByScore(8, 1500));
			Assert.Equal(1, loader.getStarByScore(8, 1));
			Assert.Equal(0, loader.getStarByScore(8, 0));
			Assert.Equal(0, loader.getStarByScore(99, 5000));
			Assert.Equal(2000, loader.getLevelTotalScore(8));
			// 1000 of the 2000 total is 0.5. Three stars give 0.75 (3 of 4), and four give 0.
			Assert.Equal(0.5f, loader.getCurLevelScorePercent(8, 1000), 4);
			Assert.Equal(0.75f, loader.getCurLevelStarsPercent(8, 3), 4);
			Assert.Equal(0f, loader.getCurLevelStarsPercent(8, 4));
		});
	}

	[Fact]
	public void ARowOfTheWrongLengthStopsTheDropTable()
	{
		// The row for level 9 has only 3 fields, so level 8 loads and reading stops there: level
		// 10, after it, is absent.
		WithTables("h\nh\n8,20,1,1,1,1,1,0,0,500,1000,1500,2000\n9,20,1\n10,20,1,1,1,1,1,0,0,500,1000,1500,2000\n", "h\nh\n", "h\nh\n", () => {
			Assert.True(LevelDropParamLoader.getInstance().m_mapLevelDropParams.ContainsKey(8));
			Assert.False(LevelDropParamLoader.getInstance().m_mapLevelDropParams.ContainsKey(10));
		});
	}

	[Fact]
	public void TargetTableGivesGoalsAndTagKeys()
	{
		WithTables("h\nh\n", "h\nh\n8,1,0,2,15,0,0\n", "h\nh\n", () => {
			LevelTargetInfoLoader loader = LevelTargetInfoLoader.getInstance();
			// The keys come back in this order: jam, nut1, elem1. A level with no row gives null,
			// not an empty list.
			Assert.Equal(new System.Collections.Generic.List<string> { "jam", "nut1", "elem1" }, loader.getTargetKeysByLevelID(8));
			Assert.True(loader.isLevelTargetType(8, "elem1"));
			Assert.False(loader.isLevelTargetType(8, "elem2"));
			Assert.Equal("coc", loader.getTargetKeyByTag("coc1"));
			Assert.Null(loader.getTargetKeysByLevelID(9));
			Assert.False(loader.isLevelTargetType(9, "elem1"));
		});
		// CR-LF lines, a blank one among them
		WithTables("h\r\nh\r\n\r\n8,20,1,1,1,1,1,0,0,500,1000,1500,2000\r\n", "h\r\nh\r\n\r\n8,1,0,2,15,0,0\r\n", "h\r\nh\r\n\r\n9,1,2,0,0,0\r\n", () => {
			Assert.Equal(20, LevelDropParamLoader.getInstance().getDropParamByLevelID(8).nMoves);
			Assert.True(LevelTargetInfoLoader.getInstance().isLevelTargetType(8, "nut1"));
			Assert.Equal(2, SubLevelTargetParamLoader.getInstance().getSubLevelTargetParam(9, 1).nNut1);
		});
	}

	[Fact]
	public void ShortSubLevelTablesAreReadByCarriageReturns()
	{
		// Lines end in bare carriage returns, and the last has no line end at all.
		WithTables("h\nh\n", "h\nh\n", "h\rh\r9,1,2,0,0,0\r9,2,0,0,0,3", () => {
			SubLevelTargetParamLoader loader = SubLevelTargetParamLoader.getInstance();
			Assert.Equal(2, loader.getSubLevelTargetParam(9, 1).nNut1);
			Assert.Equal(3, loader.getSubLevelTargetParam(9, 2).nElemMan);
		});
	}
}
