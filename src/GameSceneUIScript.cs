using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The in-game HUD on the scene object "Canvas": moves left, the goals with their collected counts,
/// where the goal bar splits between sub-maps, and the settings button.
/// </summary>
public class GameSceneUIScript : MonoBehaviour
{
	public int moveCount;
	public List<TargetInfo> m_targetInfoList = new List<TargetInfo>();
	public List<int> m_listTargetDividePosition = new List<int>();
	public bool m_bSettingButtonEnable = false;
	public bool m_bTargetShown = false;

	/// <summary>
	/// Offset of the moves counter from the Canvas position, in world units.
	/// </summary>
	public Vector3 m_moveCountOffset = new Vector3(0f, 5f, 0f);

	void Start()
	{
		AudioManager.instance.PlayInGameMusic();
	}

	/// <summary>
	/// Keeps the level's goal list; the HUD shows the same TargetInfo objects the level holds.
	/// </summary>
	public void initTargetInfo(ref List<TargetInfo> targetInfoList)
	{
		m_targetInfoList = targetInfoList;
	}

	/// <summary>
	/// Running goal totals after each sub-map, where the goal bar is divided.
	/// </summary>
	public void InitTargetDividePosition(List<int> listAddUpMax)
	{
		m_listTargetDividePosition = listAddUpMax;
	}

	/// <summary>
	/// Sets the collected count of the goal with that key.
	/// </summary>
	public void SetRemainCount(string targetKey, int collectedCount)
	{
		foreach (TargetInfo info in m_targetInfoList)
		{
			if (info.key == targetKey)
			{
				info.collectCount = collectedCount;
			}
		}
	}

	public void setSettingButtonEnable(bool enable)
	{
		m_bSettingButtonEnable = enable;
	}

	/// <summary>
	/// Called when the level's goals are shown at the start of play.
	/// </summary>
	public void ShowTargetPreview()
	{
		m_bTargetShown = true;
	}

	/// <summary>
	/// World position of the moves counter, where the moves-to-booster effect starts.
	/// </summary>
	public Vector3 getMoveCountPosition()
	{
		return transform.position + m_moveCountOffset;
	}
}
