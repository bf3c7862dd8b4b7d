/*
 * Opens the game's pop-up panels on the Canvas of a freshly started board and drives them by
 * invoking their buttons' click handlers. Host.Records logs sounds, ads, scene loads, URLs and SDK
 * calls in order, and the tests match its tail. PopPanel.mPopPanels lists the open panels, and its
 * last entry is the panel in front. The notification and Facebook tests register shared state and
 * undo it in finally blocks so that later tests start clean.
 */
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PanelTests
{
	/// <summary>
	/// The hash is computed once, so each Animator lookup skips hashing the parameter name again.
	/// </summary>
	static readonly int IsShow = Animator.StringToHash("isShow");

	// The game scene of a small level, as the start builds it; the panels open on its Canvas.
	static Transform Canvas()
	{
		// Starts a small level, which builds the game scene; Find throws if no "Canvas" object
		// exists.
		AudioTests.StartBoard(270, 10, "0,0,0,5,0,0");
		return GameObject.Find("Canvas").transform;
	}

	static PopPanel Top()
	{
		// Last throws on an empty list, so a test must open a panel before calling this.
		return PopPanel.mPopPanels.Last();
	}

	static void Press(string handler)
	{
		// Finds the button by the name of its handler under the front panel and invokes onClick
		// directly, bypassing pointer input.
		Button button = Player.FindButton(Top().transform, handler);
		Assert.True(button != null, "no button " + handler);
		button.onClick.Invoke();
	}

	static bool Active(Transform container, int index)
	{
		return container.GetChild(index).gameObject.activeSelf;
	}

	[Fact]
	public void LevelCompleteShowsTheStarsOneByOneAndNextLeavesAfterAnAd()
	{
		Transform canvas = Canvas();
		RamData.level = 7;
		LevelCompleteScript.CreateAndShow(canvas, 2, 1234);
		LevelCompleteScript panel = Assert.IsType<LevelCompleteScript>(Top());
		Assert.Equal("Level 7", panel.levelTitle.text);
		Assert.Equal("1234", panel.scoreText.text);
		// Two stars were earned, so the first two star slots are active and the third is not.
		Assert.True(Active(panel.starsContainer, 0) && Active(panel.starsContainer, 1) && !Active(panel.starsContainer, 2));
		Assert.True(panel.GetComponent<Animator>().GetBool(IsShow));

		// After 1.1 seconds both earned stars have played their sounds, and the third never does.
		Host.Run(1.1f);
		Assert.Contains("sound ui_level_complete_popup_star_1", Host.Records);
		Assert.Contains("sound ui_level_complete_popup_star_2", Host.Records);
		Assert.DoesNotContain("sound ui_level_complete_popup_star_3", Host.Records);
		Assert.True(panel.starsContainer.GetChild(1).GetComponent<Animator>().GetBool(IsShow));

		Press("OnNextClicked");
		Host.Run(0.6f);
		// Next shows an interstitial ad first, then loads level select; the panel is already off
		// the list.
		Assert.Equal(new[] { "ad interstitial", "scene SelectLevelScene" }, Host.Records.Skip(Host.Records.Count - 2));
		Assert.Empty(PopPanel.mPopPanels);

		// share plays the level again, with no panel left open
		LevelCompleteScript.CreateAndShow(canvas, 2, 1234);
		Press("OnShareClicked");
		Assert.Equal("scene GameScene", Host.Records.Last());
		Assert.Empty(PopPanel.mPopPanels);
	}

	[Fact]
	public void FailedRetryAndCloseSetHowLevelSelectIsEntered()
	{
		Transform canvas = Canvas();
		RamData.level = 7;
		// 17 of 20 collected picks the close-call message; the life icon shows limited lives.
		FailedPanelScript.CreateAndShow(canvas, new List<TargetInfo> { new TargetInfo { key = "elem1", targetCount = 20, collectCount = 17 } });
		FailedPanelScript panel = Assert.IsType<FailedPanelScript>(Top());
		Assert.Equal("Level 7", panel.levelTitle.text);
		Assert.Equal("So close! You'll pass it next time!", panel.failedDescriptionText.text);
		Assert.True(panel.limitedLifeIcon.activeSelf && !panel.infinityLifeIcon.activeSelf);
		Assert.Contains("sound fail", Host.Records);

		Press("OnRetryClicked");
		Host.Run(0.6f);
		// Retry marks how level select is entered; Close, below, leaves it at None.
		Assert.Same(EnterSelectLevel.Retry, RamData.enterSelectLevel);
		Assert.Equal(new[] { "ad interstitial", "scene SelectLevelScene" }, Host.Records.Skip(Host.Records.Count - 2));
		Assert.Empty(PopPanel.mPopPanels);

		FailedPanelScript.CreateAndShow(canvas, new List<TargetInfo>());
		Press("OnCloseClicked");
		Host.Run(0.6f);
		Assert.Same(EnterSelectLevel.None, RamData.enterSelectLevel);
		Assert.Equal("scene SelectLevelScene", Host.Records.Last());
	}

	[Fact]
	public void FeedbackLightsTheChosenStarsRewardsOnTheLastTabAndRates()
	{
		Transform canvas = Canvas();
		Listener listener = new GameObject("Listener").AddComponent<Listener>();
		NotificationCenter.defaultCenter.AddObserver(listener, "OnPurchaseDoneNotifycation");
		NotificationCenter.defaultCenter.AddObserver(listener, "OnFeedbackRewardNotifycation");
		try {
			FeedbackPanelScript.CreateAndShow(canvas);
			Host.Run(0.1f);
			FeedbackPanelScript panel = Assert.IsType<FeedbackPanelScript>(Top());
			Press("Star3");
			// Pressing the third star lights the first three of five.
			Assert.Equal(new[] { true, true, true, false, false }, Enumerable.Range(0, 5).Select(i => Active(panel.starsContainer, i)));

			// The first Next only moves to the next tab: no gems and no notifications yet.
			Press("OnNextClicked");
			Assert.Equal(0, DBHandler.instance.GetGemCount());
			Assert.Empty(listener.heard);
			Press("OnNextClicked");
			Assert.True(Active(panel.tabsContainer, 2) && !Active(panel.tabsContainer, 1));
			// The second Next reaches the last tab, grants the rate bonus and posts purchase-done
			// before feedback-reward.
			Assert.Equal(Config.RATE_BONUS_GEM, DBHandler.instance.GetGemCount());
			Assert.Equal(new List<string> { "OnPurchaseDoneNotifycation", "OnFeedbackRewardNotifycation" }, listener.heard);
			// the last tab has no Next: the reward comes once a panel
			Assert.True(Player.FindButton(panel.transform, "OnNextClicked") == null);

			Press("OnRateBtnClicked");
			Assert.Equal("url market://details?id=com.example.puzzle", Host.Records.Last());
			Assert.True(DBHandler.instance.rated);
			// Rating opens the store page and sets the flag, but adds no gems beyond the bonus
			// already given.
			Assert.Equal(Config.RATE_BONUS_GEM, DBHandler.instance.GetGemCount());
			Assert.Empty(PopPanel.mPopPanels);
		} finally {
			// Removes the listener so it does not hear notifications posted by later tests.
			NotificationCenter.defaultCenter.RemoveObserver(listener);
		}
	}

	[Fact]
	public void InfoTogglesTheNotificationSettingLogsInAndOutAndMails()
	{
		Transform canvas = Canvas();
		try {
			InfoScript.CreateAndShow(canvas);
			Host.Run(0.2f);
			InfoScript panel = Assert.IsType<InfoScript>(Top());
			Assert.True(panel.notificationCheck.activeSelf);
			Press("OnCheckClicked");
			Assert.False(DBHandler.instance.notification);
			Assert.False(panel.notificationCheck.activeSelf);
			Press("OnCheckClicked");
			Assert.True(DBHandler.instance.notification);

			Assert.Equal("Connect", panel.fbButtonText.text);
			// Clears the records first so that the login can be matched as an exact sequence.
			Host.Records.Clear();
			Press("OnFBClicked");
			// A login logs the SDK call, then the tracking event, then the button sound, and the
			// label turns to Logout.
			Assert.Equal(new List<string> { "fb login", "adjust ADJUST_EVENT_TOKEN_FB_LOGIN", "sound button" }, Host.Records);
			Assert.Equal("Logout", panel.fbButtonText.text);
			Press("OnFBClicked");
			Assert.Contains("fb logout", Host.Records);
			Assert.Equal("Connect", panel.fbButtonText.text);

			Press("OnMailClicked");
			Assert.StartsWith("url mailto:support@mail.example?subject=", Host.Records.Last());

			// the panel leaves the list at once, and goes after the delay
			Press("OnCloseClicked");
			Assert.Empty(PopPanel.mPopPanels);
			Assert.False(panel.GetComponent<Animator>().GetBool(IsShow));
			// The panel leaves the list and its show flag drops at once, but it is destroyed only
			// after PANEL_DESTROY_DELAY. It survives until 0.1 s before that and is gone 0.1 s
			// after.
			Host.Run(Config.PANEL_DESTROY_DELAY - 0.1f);
			Assert.True(panel != null);
			Host.Run(0.2f);
			Assert.True(panel == null);
		} finally {
			// Logs out so the Facebook state does not carry into other tests.
			if (FB.IsLoggedIn) {
				FB.LogOut();
			}
		}
	}

	[Fact]
	public void TheFailedMessageFollowsTheFirstGoal()
	{
		Transform canvas = Canvas();
		System.Func<List<TargetInfo>, string> message = targets => {
			FailedPanelScript.CreateAndShow(canvas, targets);
			return ((FailedPanelScript)Top()).failedDescriptionText.text;
		};
		// The second goal is always complete, so only the first goal decides the message.
		System.Func<int, int, List<TargetInfo>> goals = (target, collected) => new List<TargetInfo> {
			new TargetInfo { targetCount = target, collectCount = collected }, new TargetInfo { targetCount = 5, collectCount = 5 } };

		// A share of the goal does not decide it: 2 of 3 (0.67) gets "So close" while 16 of 20
		// (0.8) does not. The shortfalls are 3, 1 and 4.
		Assert.Equal("So close! You'll pass it next time!", message(goals(20, 17)));
		Assert.Equal("So close! You'll pass it next time!", message(goals(3, 2)));
		Assert.Equal("Oh bad luck! Keep trying!", message(goals(20, 16)));
		// No goals, whether an empty list or null, gives the quit message.
		Assert.Equal("You pressed the quit button.", message(new List<TargetInfo>()));
		Assert.Equal("You pressed the quit button.", message(null));
	}

	[Fact]
	public void NotificationsReachEachObserverUntilItIsRemoved()
	{
		TestGame.Reset();
		Listener a = new GameObject("a").AddComponent<Listener>();
		Listener b = new GameObject("b").AddComponent<Listener>();
		NotificationCenter center = NotificationCenter.defaultCenter;
		try {
			center.AddObserver(a, "OnPing");
			// Adding a to the same name twice still delivers one call per post, as the single
			// "OnPing" shows.
			center.AddObserver(a, "OnPing");
			center.AddObserver(b, "OnPing");
			center.AddObserver(b, "OnPong");
			center.PostNotification(null, "OnPing");
			Assert.Equal(new List<string> { "OnPing" }, a.heard);
			Assert.Equal(new List<string> { "OnPing" }, b.heard);

			center.RemoveObserver(b);
			center.PostNotification(null, "OnPing");
			center.PostNotification(null, "OnPong");
			// Only the removed b observed OnPong, and nobody observes OnNobody, so both posts
			// reach no one and do not throw.
			center.PostNotification(null, "OnNobody");
			Assert.Equal(new List<string> { "OnPing", "OnPing" }, a.heard);
			Assert.Equal(new List<string> { "OnPing" }, b.heard);
		} finally {
			center.RemoveObserver(a);
			center.RemoveObserver(b);
		}
	}

	[Fact]
	public void TheTopListHoldsOnlyTheRowsFacebookAnswers()
	{
		Transform canvas = Canvas();
		// The fake graph answers by request path, so only level 7 has rows; level 8 gets none and
		// its list stays empty.
		FB.GraphAnswers["/app/scores?level=7"] = new Dictionary<string, object> { { "data", new List<object> {
			Row("111", 900L), Row("222", 500L) } } };
		try {
			RamData.level = 7;
			LevelCompleteScript.CreateAndShow(canvas, 3, 900);
			List<RankInfo> rows = Top().GetComponentInChildren<FBTopListScript>().rankInfos;
			// The rows keep the order of the answer and pair each user id with a score.
			Assert.Equal(new[] { "111:900", "222:500" }, rows.Select(r => r.fbid + ":" + r.score));

			RamData.level = 8;
			FailedPanelScript.CreateAndShow(canvas, null);
			Assert.Empty(Top().GetComponentInChildren<FBTopListScript>().rankInfos);
		} finally {
			// Clears the fake answers so later tests see no rows.
			FB.GraphAnswers.Clear();
		}
	}

	/// <summary>
	/// Builds one answer row: a "user" map holding the id, next to a long "score".
	/// </summary>
	static Dictionary<string, object> Row(string id, long score)
	{
		return new Dictionary<string, object> { { "user", new Dictionary<string, object> { { "id", id } } }, { "score", score } };
	}
}

// Hears the notifications it observes.
public class Listener : MonoBehaviour
{
	/// <summary>
	/// Logs each delivered notification by name, in the order it arrived.
	/// </summary>
	public List<string> heard = new List<string>();

	void OnPing() { heard.Add("OnPing"); }
	void OnPong() { heard.Add("OnPong"); }
	void OnPurchaseDoneNotifycation() { heard.Add("OnPurchaseDoneNotifycation"); }
	void OnFeedbackRewardNotifycation() { heard.Add("OnFeedbackRewardNotifycation"); }
}
