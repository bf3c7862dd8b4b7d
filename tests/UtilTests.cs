using System;
using System.Collections.Generic;
using System.IO;
using SODA;
using UnityEngine;
using Xunit;

public class UtilTests
{
	[Fact]
	public void LevelNamesTakeTheVariantsFoundInTheResources()
	{
		// as on a device: no project folder, only the resources
		TestGame.Reset();
		string dir = Path.Combine(Path.GetTempPath(), "levelnames-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(dir, "levels"));
		File.WriteAllText(Path.Combine(dir, "levels/level_007_2.txt"), "");
		Host.ResourcesRoot = dir;
		Directory.SetCurrentDirectory(Path.GetTempPath());
		try {
			Assert.Equal(new List<string> { "level_007", "level_007_2" }, Util.getLevelNamesByLevelID(7));
			Assert.Equal(new List<string> { "level_012" }, Util.getLevelNamesByLevelID(12));
		} finally {
			Directory.SetCurrentDirectory(TestGame.Root);
			Directory.Delete(dir, true);
		}
	}

	[Fact]
	public void FlurryNormalizeRoundsDownToABucket()
	{
		Assert.Equal(8, Util.flurryNormalize(10, 1, 4));
		Assert.Equal(0, Util.flurryNormalize(0, 1, 4));
	}

	[Fact]
	public void GuideAndBoosterRulesFollowTheLevel()
	{
		Assert.Equal(1, Util.getGuidCount(1));
		Assert.Equal(2, Util.getGuidCount(3));
		Assert.Equal(0, Util.getGuidCount(8));
		Assert.True(Util.isNeedGuideInfo(13));
		Assert.False(Util.isNeedGuideInfo(11));
		Assert.Equal(new Grid(7, 3), Util.getGuideHandGrid(7, 1));
		Assert.False(Util.isBoosterItemEnable(7));
		Assert.True(Util.isBoosterItemEnable(8));
		Assert.Equal(2, Util.getRefreshGingerManValue(10));
		Assert.Equal(1, Util.getRefreshGingerManValue(11));
	}

	[Fact]
	public void OrderIdIsMadeOnlyForACharge()
	{
		string before = Util.GetSecondNow().ToString();
		string id = Util.getTalkingDataOrderID(true);
		string after = Util.GetSecondNow().ToString();
		Assert.True(id.StartsWith(before) || id.StartsWith(after), id);
		Assert.Equal(id, Util.getTalkingDataOrderID(false));
	}

	[Fact]
	public void AnalyticsEventsAreLogged()
	{
		TestGame.Reset();
		DBHandler.instance.SetMaxPassedLevel(4);
		Util.FLURRYPARAM param = new Util.FLURRYPARAM();
		param.reset();
		param.nGameLevelID = 5;
		param.nStars = 2;
		param.nWinGameRestMoves = 3;
		Util.setFlurryInfo("level_win", param);
		Util.AdjustTrackLevelEvent(5);
		Util.AdjustTrackLevelEvent(6);
		Util.AdjustTrackFBLogin();
		Assert.Equal(new List<string> {
			"flurry level_win max_passed_levelID=4,gameLevelID=5,level_fail_num=0,level_stars=2,level_restMoves=3",
			"adjust ADJUST_EVENT_TOKEN_LEVEL_5",
			"adjust ADJUST_EVENT_TOKEN_FB_LOGIN" }, Host.Records);
	}

	[Fact]
	public void CookieLogPrintsNothingInARelease()
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try {
			CookieLog.Log("x");
			CookieLog.LogError("x");
			CookieLog.LogWarning("x");
		} finally {
			Console.SetOut(console);
		}
		Assert.Equal("", output.ToString());
	}
}
