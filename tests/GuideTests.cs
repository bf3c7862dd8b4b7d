/*
 * Plays the guided opening of several levels and checks how guide panels, masks, moves and the
 * settings button change with each tap. A level's guide blocks every cell but the guided one, and
 * a tap there costs a move and advances or ends the guide. Level 10 instead shows an info panel
 * that any tap closes at no cost. Level 8 has no guide, so play is blocked only until the goal
 * preview ends. Level 2 is written on the spot so that its two steps are known.
 */
using System.Collections.Generic;
using System.Linq;
using SODA;
using UnityEngine;
using Xunit;

public class GuideTests
{
	/// <summary>
	/// Looks up the mask tiles of one guide step by the key "guideMask" plus the step number. A
	/// missing key throws; a step with no tiles counts as both shown and hidden, since All is true
	/// on an empty list.
	/// </summary>
	static bool MaskShown(int step)
	{
		return LevelDataMapUtil.instance.m_mapGuideMaskTiles["guideMask" + step].All(t => t.gameObject.activeSelf);
	}

	static bool MaskHidden(int step)
	{
		return LevelDataMapUtil.instance.m_mapGuideMaskTiles["guideMask" + step].All(t => !t.gameObject.activeSelf);
	}

	/// <summary>
	/// Compares x and y to three decimal places and ignores z, so only the on-screen spot of the
	/// hand is checked.
	/// </summary>
	static void AssertHandOn(int level, int step)
	{
		Vector2 hand = Util.getGuideHandPos(level, step);
		Vector3 pos = Player.Guide().FindChild("hand").position;
		Assert.Equal(hand.x, pos.x, 3);
		Assert.Equal(hand.y, pos.y, 3);
	}

	// Level 1: elem1 at (3..5, row 3), the guide's hand on (4, 3).
	[Fact]
	public void Level1ShowsGoalsAndAGuideThatTakesOnlyItsCell()
	{
		LevelDataMapUtil util = TestGame.Start(1);
		TileMap map = TileMap.GetInstance();
		Assert.True(util.m_GameSceneUI.m_bTargetShown);
		Assert.Equal(enumGameStatus.STATUS_RUNNING, map.m_enumGameStatus);
		Assert.True(Host.RunUntil(() => Player.Guide() != null, 5));
		Assert.StartsWith("GuidInfo2Panel", Player.Guide().name);
		AssertHandOn(1, 1);
		Assert.True(MaskShown(1));
		Assert.False(util.m_GameSceneUI.m_bSettingButtonEnable);

		// a cell of the same group, but not the guided one
		Tile[] before = (Tile[])map.m_dictTileLayers["elem"].Tiles.Clone();
		// Tapping this cell costs no move and leaves the board as it was, because it is not the
		// guided cell.
		TestGame.Tap(3, 3);
		Assert.Equal(20, util.m_nCurMoves);
		Assert.Equal(before, map.m_dictTileLayers["elem"].Tiles);
		Assert.NotNull(Player.Guide());

		TestGame.Tap(4, 3);
		Assert.Equal(19, util.m_nCurMoves);
		// The indices are row * 9 + col, so (4, 3) is 31. The cleared tiles are destroyed, and
		// Unity's == reports destroyed objects as null.
		Assert.True(before[3 * 9 + 3] == null && before[3 * 9 + 4] == null && before[3 * 9 + 5] == null);
		Assert.Equal(3, util.m_targetInfoList[0].collectCount);
		Assert.False(map.m_bGuidTime);
		Assert.Null(Player.Guide());
		Assert.True(MaskHidden(1));
		Assert.True(util.m_GameSceneUI.m_bSettingButtonEnable);

		// Once the guide is gone, a tap away from the guided group costs a move like any other.
		int[] pair = BoardTests.Pair(0, 9);
		TestGame.Tap(pair[0], pair[1]);
		Assert.Equal(18, util.m_nCurMoves);
	}

	// A level 2 of two guide steps, both on (col 3, row 4): the elem1 pair at the top refills with elem1.
	[Fact]
	public void AGuideOfTwoStepsMovesOnAfterEachGuidedTap()
	{
		string[] none = { ". . . . .", ". . . . .", ". . . . .", ". . . . ." };
		// The first row string is the top row, row 4, so elem1 sits at columns 2 and 3 and each
		// step's mask covers column 3 alone.
		TestLevels.Write(2, 10, "1,0,0,0,0,0,0", "0,0,0,20,0,0", new[] {
			TestLevels.Layer("elem",
				"elem2 elem3 elem1 elem1 elem2",
				"elem3 elem2 elem3 elem2 elem3",
				"elem2 elem3 elem2 elem3 elem2",
				"elem3 elem2 elem3 elem2 elem3",
				"elem2 elem3 elem2 elem3 elem2"),
			TestLevels.Layer("guideLayer1", new[] { ". . . guideMask1 ." }.Concat(none).ToArray()),
			TestLevels.Layer("guideLayer2", new[] { ". . . guideMask2 ." }.Concat(none).ToArray()),
		});
		LevelDataMapUtil util = TestLevels.Start(2);
		TileMap map = TileMap.GetInstance();
		Assert.True(Host.RunUntil(() => Player.Guide() != null, 5));
		AssertHandOn(2, 1);
		Assert.True(MaskShown(1) && MaskHidden(2));

		// The other half of the pair is not the guided cell, so the move count stays at 10.
		TestGame.Tap(2, 4);
		Assert.Equal(10, util.m_nCurMoves);
		TestGame.Tap(3, 4);
		Assert.Equal(9, util.m_nCurMoves);
		// After the first guided tap, the step count has moved on and guide time is still on for
		// step 2.
		Assert.Equal(1, util.m_nOperateGuidNum);
		Assert.True(map.m_bGuidTime);
		Assert.True(Host.RunUntil(() => Player.Guide() != null, 5));
		AssertHandOn(2, 2);
		Assert.True(MaskHidden(1) && MaskShown(2));
		Assert.False(util.m_GameSceneUI.m_bSettingButtonEnable);

		TestGame.Tap(2, 4);
		Assert.Equal(9, util.m_nCurMoves);
		TestGame.Tap(3, 4);
		Assert.Equal(8, util.m_nCurMoves);
		Assert.False(map.m_bGuidTime);
		// The panel is gone only after a second, although guide time ends as soon as the last
		// guided tap lands.
		Host.Run(1);
		Assert.Null(Player.Guide());
		Assert.True(MaskHidden(2));
		Assert.True(util.m_GameSceneUI.m_bSettingButtonEnable);

		TestGame.Tap(2, 4);
		Assert.Equal(7, util.m_nCurMoves);
	}

	// Level 8 has no guide: nothing is taken before the goals are shown, then play is live.
	[Fact]
	public void ALevelWithoutAGuideGoesLiveAfterThePreview()
	{
		// The level is built by hand, with no start helper, so the test can act before the goal
		// preview ends.
		TestGame.Reset();
		SceneBuilder.Build(8);
		Host.Run(Config.LOADINGTIME + 0.2f);
		LevelDataMapUtil util = LevelDataMapUtil.instance;
		TileMap map = TileMap.GetInstance();
		Assert.NotEqual(enumGameStatus.STATUS_RUNNING, map.m_enumGameStatus);
		Assert.False(util.m_GameSceneUI.m_bTargetShown);
		int[] pair = BoardTests.Pair(0, 9);
		Tile tile = TestGame.TileAt("elem", pair[0], pair[1]);
		Vector2 pos = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(pair[0], pair[1]));
		// A click during the preview must not clear the tile, because the status is not yet
		// running.
		Host.Click(new Vector3(pos.x, pos.y, 0));
		Host.Run(0.1f);
		Assert.True(tile != null);

		// Waits up to 30 seconds for the preview to end and the board to settle.
		Assert.True(Host.RunUntil(Player.IsStill, 30));
		Assert.Equal(enumGameStatus.STATUS_RUNNING, map.m_enumGameStatus);
		Assert.True(util.m_GameSceneUI.m_bTargetShown);
		Assert.True(util.m_GameSceneUI.m_bSettingButtonEnable);
		Host.Run(3);
		Assert.Null(Player.Guide());
		Assert.False(map.m_bGuidTime);
		TestGame.Tap(pair[0], pair[1]);
		Assert.Equal(29, util.m_nCurMoves);
		Assert.True(tile == null);
	}

	[Fact]
	public void Level10GuideInfoClosesOnATapThatCostsNoMove()
	{
		LevelDataMapUtil util = TestGame.Start(10);
		TileMap map = TileMap.GetInstance();
		Assert.True(map.m_bGuidTime);
		Assert.True(Host.RunUntil(() => Player.Guide() != null, 5));
		Assert.StartsWith("GuidInfoPanel", Player.Guide().name);
		Assert.False(util.m_GameSceneUI.m_bSettingButtonEnable);

		// The first tap only closes the info panel: the move count stays at 25 and the tile is not
		// cleared.
		int[] pair = BoardTests.Pair(0, 9);
		Tile tile = TestGame.TileAt("elem", pair[0], pair[1]);
		TestGame.Tap(pair[0], pair[1]);
		Assert.Null(Player.Guide());
		Assert.False(map.m_bGuidTime);
		Assert.Equal(25, util.m_nCurMoves);
		Assert.True(tile != null);
		Assert.True(util.m_GameSceneUI.m_bSettingButtonEnable);

		TestGame.Tap(pair[0], pair[1]);
		Assert.Equal(24, util.m_nCurMoves);
	}
}
