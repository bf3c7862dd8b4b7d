/*
 * Shows the level-failed popup. The static factory plays the fail sound, creates the panel prefab
 * under the given parent and passes the goal list to InitAndShow. InitAndShow sets the title,
 * clears the goal container, picks an encouragement line from the first goal, toggles the life
 * icons and opens the panel animation. Every exit (Back, close, retry) sets
 * RamData.enterSelectLevel, closes the animation and runs Delay. Delay shows an ad, waits half a
 * second, empties the shared PopPanel stack and loads the level-select scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class FailedPanelScript : PopPanel
{
    public RectTransform singleTargetPrefab;
    public RectTransform targetContainer;
    public GameObject infinityLifeIcon;
    public GameObject limitedLifeIcon;
    public Text levelTitle;
    public Text failedDescriptionText;
    private FBTopListScript mFBTopListScript;

    public int targetWidth = 100;

    public static void CreateAndShow(Transform parent, List<TargetInfo> targets)
    {
		AudioManager.instance.PlayFailSound();

        GameObject instance = Instantiate(Resources.Load<GameObject>("prefabs/Panel/FailedPanel"));
        instance.transform.SetParent(parent, false);
        FailedPanelScript script = instance.GetComponent<FailedPanelScript>();
        script.InitAndShow(targets);
    }

    void InitAndShow(List<TargetInfo> targets)
    {
        base.InitAndShow();

        mFBTopListScript = GetComponentInChildren<FBTopListScript>();

        levelTitle.text = string.Format("Level {0}", RamData.level);

        // Enumerating a Transform visits its direct children. Destroy only takes effect at the end
        // of the frame, so removing children inside this loop does not disturb the enumeration.
        foreach (RectTransform child in targetContainer)
        {
            Destroy(child.gameObject);
        }

		if(targets == null || targets.Count == 0)
		{
			failedDescriptionText.text = "You pressed the quit button.";
		}
		else
		{
			// Only the first goal is read. For example, a target of 20 with 17 collected gives
			// remainCount 3 and ratio 0.85, so the "So close" line is shown. A target of 20 with
			// 10 collected gives 10 and 0.5, so the "bad luck" line is shown.
			int remainCount = targets[0].targetCount-targets[0].collectCount;
			float ratio = (float)targets[0].collectCount/targets[0].targetCount;

			if(remainCount<=1 || ratio>=0.85f)			
				failedDescriptionText.text = "So close! You'll pass it next time!";
			else
				failedDescriptionText.text = "Oh bad luck! Keep trying!";
		}

        // The two icons take opposite values from the same check, so one is shown and the other
        // hidden.
        infinityLifeIcon.SetActive(DBHandler.instance.CheckUnlimitedLife());
        limitedLifeIcon.SetActive(!DBHandler.instance.CheckUnlimitedLife());

        mAnimator.SetBool(mIsShowHash, true);

        mFBTopListScript.Show(RamData.level);
    }

    public override void Back()
    {		RamData.enterSelectLevel = EnterSelectLevel.None;
        mAnimator.SetBool(mIsShowHash, false);
        StartCoroutine(Delay());
    }

    public void OnCloseClicked()
    {
        AudioManager.instance.PlayButtonSound();
        RamData.enterSelectLevel = EnterSelectLevel.None;
        mAnimator.SetBool(mIsShowHash, false);
        StartCoroutine(Delay());
    }

    public void OnRetryClicked()
    {
        AudioManager.instance.PlayButtonSound();
        // Retry is the only exit that stores a value other than None before the scene changes.
        RamData.enterSelectLevel = EnterSelectLevel.Retry;
        mAnimator.SetBool(mIsShowHash, false);
        StartCoroutine(Delay());
    }

    private IEnumerator Delay()
    {
        AdManager.instance.ShowAD();

        yield return new WaitForSeconds(0.5f);

        // Static fields survive a scene load, so the shared panel stack is emptied before leaving
        // the scene.
        PopPanel.mPopPanels.Clear();
        Application.LoadLevel("SelectLevelScene");
    }
}
