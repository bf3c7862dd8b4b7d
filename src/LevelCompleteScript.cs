/*
 * Shows the level-complete popup. The factory plays the win sound, creates the prefab and passes
 * the star count and score to InitAndShow. InitAndShow shows the leaderboard for RamData.level,
 * fills in the title and score, activates one star object per earned star and starts a delayed
 * coroutine per star to play its sound and animation. Back and Next close the animation and run
 * DelayNext, which shows an ad, waits half a second, empties the PopPanel stack and loads the
 * level-select scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class LevelCompleteScript : PopPanel
{
    public Transform starsContainer;
    public Text levelTitle;
    public Text scoreText;

    private FBTopListScript mFBTopListScript;
    private int mStarCount;

    public static void CreateAndShow(Transform parent, int starCount, int score)
    {
		AudioManager.instance.PlayWinSound();
	
        GameObject instance = Instantiate(Resources.Load<GameObject>("prefabs/Panel/LevelCompletePanel"));
        instance.transform.SetParent(parent, false);
        LevelCompleteScript script = instance.GetComponent<LevelCompleteScript>();
        script.InitAndShow(starCount, score);
    }

    void InitAndShow(int starCount, int score)
    {
        base.InitAndShow();

        mFBTopListScript = GetComponentInChildren<FBTopListScript>();
        mFBTopListScript.Show(RamData.level);

        levelTitle.text = string.Format("Level {0}", RamData.level);
        SetStarsCount(starCount);
        scoreText.text = score.ToString();

        // mStarCount has to be set before PlayStarsAnimation, which reads it.
        mStarCount = starCount;

        PlayStarsAnimation();
    }

    void PlayStarsAnimation()
    {
        for (int i = 0; i < starsContainer.childCount; i++)
        {
            // Stars past the earned count get no coroutine. A count larger than the number of star
            // children is capped by the loop bound.
            if (i < mStarCount)
            {
                StartCoroutine(DelayShowStar(i));
            }
        }
    }

    IEnumerator DelayShowStar(int index)
    {
        // The delays are staggered: star 0 at 0.3 s, star 1 at 0.65 s and star 2 at 1.0 s. The
        // sound call gets the 1-based star number.
        yield return new WaitForSeconds(index * 0.35f + 0.3f);

        AudioManager.instance.PlayLevelCompleteStar(index + 1);

        RectTransform starTransform = (RectTransform)starsContainer.GetChild(index);
        Animator animator = starTransform.GetComponent<Animator>();
        animator.SetBool(mIsShowHash, true);
    }

    public override void Back()
    {
        mAnimator.SetBool(mIsShowHash, false);
        StartCoroutine(DelayNext());
    }

    public void OnNextClicked()
    {
        AudioManager.instance.PlayButtonSound();

        mAnimator.SetBool(mIsShowHash, false);
        StartCoroutine(DelayNext());
    }

    /// <summary>
    /// Share skips the closing animation and the ad. It empties the PopPanel stack and reloads the
    /// game scene at once.
    /// </summary>
    public void OnShareClicked()
    {
        PopPanel.mPopPanels.Clear();
        Application.LoadLevel("GameScene");
    }

    public void SetStarsCount(int count)
    {
        for (int i = 0; i < starsContainer.childCount; i++)
        {
            Transform child = starsContainer.GetChild(i);
            // Children with an index below count are shown. A count of 2 with three children shows
            // the first two.
            child.gameObject.SetActive(i < count);
        }
    }

    IEnumerator DelayNext()
    {
        AdManager.instance.ShowAD();
        yield return new WaitForSeconds(0.5f);

        PopPanel.mPopPanels.Clear();

        Application.LoadLevel("SelectLevelScene");
    }
}
