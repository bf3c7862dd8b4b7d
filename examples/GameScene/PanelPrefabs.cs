// Builds in code the four panel prefabs the game's Resources would hold (prefabs/Panel/...), wired as their
// inspectors would wire them: each script's fields, the panel's Animator, the FBTopListScript child of the two
// result panels, and every Button named after the handler its onClick calls (what `press HANDLER` looks for).
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class PanelPrefabs
{
	public static void Register()
	{
		Host.RegisterPrefab("prefabs/Panel/FailedPanel", BuildFailedPanel());
		Host.RegisterPrefab("prefabs/Panel/LevelCompletePanel", BuildLevelCompletePanel());
		Host.RegisterPrefab("prefabs/Panel/FeedbackPanel", BuildFeedbackPanel());
		Host.RegisterPrefab("prefabs/Panel/InfoPanel", BuildInfoPanel());
	}

	static GameObject BuildFailedPanel()
	{
		GameObject panel = NewPanel("FailedPanel");
		FailedPanelScript script = panel.AddComponent<FailedPanelScript>();

		// The goal item the panel was laid out with: an asset of its own.
		GameObject singleTarget = new GameObject("SingleTarget", typeof(RectTransform));
		singleTarget.SetActive(false);
		Host.RegisterPrefab("prefabs/Panel/SingleTarget", singleTarget);
		script.singleTargetPrefab = (RectTransform)singleTarget.transform;

		script.levelTitle = NewText(panel.transform, "LevelTitle", "");
		script.failedDescriptionText = NewText(panel.transform, "FailedDescription", "");
		script.targetContainer = (RectTransform)NewChild(panel.transform, "TargetContainer").transform;
		script.infinityLifeIcon = NewText(panel.transform, "InfinityLifeIcon", "\u221e").gameObject;
		script.limitedLifeIcon = NewText(panel.transform, "LimitedLifeIcon", "\u2665").gameObject;
		NewChild(panel.transform, "FBTopList").AddComponent<FBTopListScript>();
		NewButton(panel.transform, script.OnCloseClicked);
		NewButton(panel.transform, script.OnRetryClicked);
		return panel;
	}

	static GameObject BuildLevelCompletePanel()
	{
		GameObject panel = NewPanel("LevelCompletePanel");
		LevelCompleteScript script = panel.AddComponent<LevelCompleteScript>();

		script.levelTitle = NewText(panel.transform, "LevelTitle", "");
		script.starsContainer = NewChild(panel.transform, "Stars").transform;
		for (int i = 1; i <= 3; i++)
		{
			NewText(script.starsContainer, "Star" + i, "*").gameObject.AddComponent<Animator>();
		}
		script.scoreText = NewText(panel.transform, "Score", "");
		NewChild(panel.transform, "FBTopList").AddComponent<FBTopListScript>();
		NewButton(panel.transform, script.OnNextClicked);
		NewButton(panel.transform, script.OnShareClicked);
		return panel;
	}

	// Three tabs: the rating (stars to choose from), a thank-you, and the reward with the store link.
	static GameObject BuildFeedbackPanel()
	{
		GameObject panel = NewPanel("FeedbackPanel");
		FeedbackPanelScript script = panel.AddComponent<FeedbackPanelScript>();

		script.tabsContainer = NewChild(panel.transform, "Tabs").transform;

		Transform rateTab = NewChild(script.tabsContainer, "RateTab").transform;
		NewText(rateTab, "Question", "How do you like the game?");
		script.starsbgContainer = NewChild(rateTab, "StarsBg").transform;
		script.starsContainer = NewChild(rateTab, "Stars").transform;
		for (int i = 1; i <= 5; i++)
		{
			NewChild(script.starsbgContainer, "Star" + i).AddComponent<Button>();
			NewText(script.starsContainer, "LitStar" + i, "*").gameObject.SetActive(false);
		}
		NewButton(rateTab, script.OnNextClicked);

		Transform thanksTab = NewChild(script.tabsContainer, "ThanksTab").transform;
		NewText(thanksTab, "Thanks", "Thank you for your feedback!");
		NewButton(thanksTab, script.OnNextClicked);

		Transform rewardTab = NewChild(script.tabsContainer, "RewardTab").transform;
		NewText(rewardTab, "Reward", string.Format("You got {0} gems! Rate us in the store?", Config.RATE_BONUS_GEM));
		NewButton(rewardTab, script.OnRateBtnClicked);

		NewButton(panel.transform, script.OnCloseClicked);
		return panel;
	}

	static GameObject BuildInfoPanel()
	{
		GameObject panel = NewPanel("InfoPanel");
		InfoScript script = panel.AddComponent<InfoScript>();

		NewButton(panel.transform, script.OnNotificationClicked);
		script.notificationCheck = NewText(NewButton(panel.transform, script.OnCheckClicked).transform, "NotificationCheck", "\u2713").gameObject;
		script.fbButtonText = NewText(NewButton(panel.transform, script.OnFBClicked).transform, "FBButtonText", "Connect");
		NewButton(panel.transform, script.OnMailClicked);
		NewButton(panel.transform, script.OnCloseClicked);
		return panel;
	}

	// The prefab's root: inactive before anything is added, so no Awake runs on the asset.
	static GameObject NewPanel(string name)
	{
		GameObject panel = new GameObject(name, typeof(RectTransform));
		panel.SetActive(false);
		panel.AddComponent<Animator>();
		return panel;
	}

	// Parented first, so that components added to it later see the inactive root.
	static GameObject NewChild(Transform parent, string name)
	{
		GameObject child = new GameObject(name, typeof(RectTransform));
		child.transform.SetParent(parent, false);
		return child;
	}

	static Text NewText(Transform parent, string name, string text)
	{
		Text label = NewChild(parent, name).AddComponent<Text>();
		label.text = text;
		return label;
	}

	static Button NewButton(Transform parent, UnityAction handler)
	{
		Button button = NewChild(parent, handler.Method.Name).AddComponent<Button>();
		button.onClick.AddListener(handler);
		return button;
	}
}
