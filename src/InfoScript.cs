/*
 * Settings popup. A check mark mirrors DBHandler.instance.notification, and the Facebook button
 * reads Logout or Connect depending on FB.IsLoggedIn. The panel registers for the login and logout
 * notifications when shown, updates the button text when they arrive, and unregisters in
 * OnDestroy. The Facebook button only starts login or logout through FBHandler; the text changes
 * when the matching notification comes back.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
public class InfoScript : PopPanel
{
    public GameObject notificationCheck;
    public Text fbButtonText;

    public static void CreateAndShow(Transform parent)
    {
        GameObject instance = Instantiate(Resources.Load<GameObject>("prefabs/Panel/InfoPanel"));
        instance.transform.SetParent(parent, false);
        InfoScript script = instance.GetComponent<InfoScript>();
        script.InitAndShow();
    }

    void InitAndShow()
    {
        base.InitAndShow();

        AudioManager.instance.PlayPopWindowSoundWithDelay(0.1f);

		notificationCheck.SetActive ( DBHandler.instance.notification);
		fbButtonText
			.text = FB.IsLoggedIn ? "Logout" : "Connect";

        // The notification strings match the handler method names below, including their spelling.
        NotificationCenter.defaultCenter.AddObserver(this, "OnFBLoginNotifictation");
        NotificationCenter.defaultCenter.AddObserver(this, "OnFBLogoutNotifictation");
    }

    public void OnCloseClicked()
    {
        HideAndDestroy();
        AudioManager.instance.PlayButtonSound();
    }

    public void OnNotificationClicked()
    {
        // This method flips the stored flag and redraws the mark from it. OnCheckClicked flips the
        // mark and stores the flag from it. Either way the mark and the flag end up in step.
        DBHandler.instance.notification = !DBHandler.instance.notification;
        notificationCheck.SetActive(DBHandler.instance.notification);
    }

    public void OnMailClicked()
    {
        AudioManager.instance.PlayButtonSound();
        string email = "support@mail.example";

        string subject = "Gummy Blast Of Android Support";
        Application.OpenURL("mailto:" + email + "?subject=" + subject);
    }

    public void OnFBClicked()
    {
        if (FB.IsLoggedIn)
            FBHandler.instance.Logout();
        else
            FBHandler.instance.Login();

        AudioManager.instance.PlayButtonSound();
    }

    public void OnCheckClicked()
    {
        AudioManager.instance.PlayButtonSound();
        // activeInHierarchy is read right after SetActive, so the stored flag takes the new state
        // of the mark.
        notificationCheck.SetActive(!notificationCheck.activeInHierarchy);

        DBHandler.instance.notification = notificationCheck.activeInHierarchy;
    }

    public void OnFBLoginNotifictation()
    {
		fbButtonText.text = FB.IsLoggedIn ? "Logout" : "Connect";
    }

    public void OnFBLogoutNotifictation()
    {
        // Logout always shows Connect without checking FB.IsLoggedIn, unlike the login handler
        // above.
        fbButtonText.text = "Connect";
    }

    void OnDestroy()
    {
        NotificationCenter.defaultCenter.RemoveObserver(this);
    }
}
