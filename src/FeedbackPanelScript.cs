/*
 * Runs a feedback popup made of several tabs plus a star rating. Start wires each star background
 * button to StarEventMethod, which lights every star up to the one tapped, and it shows only the
 * first tab. OnNextClicked hides the active tab and shows the next one. Moving onto the last tab
 * grants the feedback reward through DBHandler and posts two notifications. Rating sets
 * DBHandler.instance.rated, opens the store page and closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FeedbackPanelScript : PopPanel
{
    public delegate void EventDelegate(BaseEventData baseEvent);

    public Transform tabsContainer;
    public Transform starsbgContainer;
    public Transform starsContainer;

    public static void CreateAndShow(Transform parent)
    {
        GameObject instance = Instantiate(Resources.Load<GameObject>("prefabs/Panel/FeedbackPanel"));
        instance.transform.SetParent(parent, false);
        FeedbackPanelScript script = instance.GetComponent<FeedbackPanelScript>();
        script.InitAndShow();
    }

    void InitAndShow()
    {
        base.InitAndShow();

        AudioManager.instance.PlayPopWindowSoundWithDelay(0.1f);
    }

    public void Start()
    {
        for (int i = 0; i < starsbgContainer.childCount; i++)
        {
            Transform starbgTransform = starsbgContainer.GetChild(i);
            // starbgTransform is declared inside the loop body, so each listener captures its own
            // transform rather than one shared variable.
            starbgTransform.GetComponent<Button>().onClick.AddListener(() =>
            {
                StarEventMethod(starbgTransform);
            });
        }

        for (int i = 0; i < tabsContainer.childCount; i++)
        {
            tabsContainer.GetChild(i).gameObject.SetActive((i == 0));
        }
    }

    public void StarEventMethod(Transform selectedTransform)
    {
        for (int i = 0; i < starsbgContainer.childCount; i++)
        {
            Transform starBg = starsbgContainer.GetChild(i);
            if (starBg == selectedTransform)
            {
                Debug.Log(i);
                // Every star whose index is up to i is shown. Tapping the third background (i = 2)
                // shows stars 0, 1 and 2 and hides the rest.
                for (int j = 0; j < starsContainer.childCount; j++)
                {
                    Transform star = starsContainer.GetChild(j);
                    star.gameObject.SetActive((j <= i));
                }
                break;
            }
        }
    }

    public void OnCloseClicked()
    {
        HideAndDestroy();
        AudioManager.instance.PlayButtonSound();
    }

    public void OnNextClicked()
    {
        AudioManager.instance.PlayButtonSound();
        for (int i = 0; i < tabsContainer.childCount; i++)
        {
            Transform tab = tabsContainer.GetChild(i);
            // activeInHierarchy also needs every parent to be active, so this finds the current
            // tab only while the panel itself is active.
            if (tab.gameObject.activeInHierarchy)
            {
                tab.gameObject.SetActive(false);
                tabsContainer.GetChild(i + 1).gameObject.SetActive(true);

                // i == childCount - 2 means the tab just shown is the last one. With 4 tabs this
                // fires when moving from tab 2 to tab 3.
                if (i == tabsContainer.childCount - 2)
                {
                    DBHandler.instance.RewardFeedback();

                    // Both notifications are sent with this panel as sender, after RewardFeedback
                    // has returned.
                    NotificationCenter.defaultCenter.PostNotification(this, "OnPurchaseDoneNotifycation");
                    NotificationCenter.defaultCenter.PostNotification(this, "OnFeedbackRewardNotifycation");
                }

                // The break keeps the loop from reaching the tab it just activated and advancing a
                // second time.
                break;
            }
        }
    }

    public void OnRateBtnClicked()
    {
        AudioManager.instance.PlayButtonSound();
        DBHandler.instance.rated = true;

        Application.OpenURL("market://details?id=com.example.puzzle");

        HideAndDestroy();
    }
}
