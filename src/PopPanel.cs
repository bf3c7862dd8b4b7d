using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base of the pop-up panels. mPopPanels holds the open panels, the last opened at the end: a panel
/// joins when it is shown and leaves when it hides and goes (or when a scene change clears the list).
/// The panel's Animator shows it while its show parameter is true.
/// </summary>
public class PopPanel : MonoBehaviour
{
	public static List<PopPanel> mPopPanels = new List<PopPanel>();

	protected static readonly int mIsShowHash = Animator.StringToHash("isShow");

	protected Animator mAnimator;

	void Awake()
	{
		mAnimator = GetComponent<Animator>();
	}

	protected void InitAndShow()
	{
		mPopPanels.Add(this);
		mAnimator.SetBool(mIsShowHash, true);
	}

	protected void HideAndDestroy()
	{
		mPopPanels.Remove(this);
		mAnimator.SetBool(mIsShowHash, false);
		Destroy(gameObject, Config.PANEL_DESTROY_DELAY);
	}

	/// <summary>
	/// The back key closes the panel on top.
	/// </summary>
	public virtual void Back()
	{
		HideAndDestroy();
	}
}
