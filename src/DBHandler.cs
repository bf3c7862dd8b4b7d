using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The player's saved data, kept in PlayerPrefs.
/// </summary>
public class DBHandler
{
	public static readonly DBHandler instance = new DBHandler();

	private const string KEY_NOTIFICATION = "notification";
	private const string KEY_RATED = "rated";
	private const string KEY_DAILYBONUS_DATES = "dailyBonusDates";
	private const string KEY_UNLIMITED_LIFE_END = "unlimitedLifeEnd";
	private const string KEY_MAX_PASSED_LEVEL = "maxPassedLevel";
	private const string KEY_GEM_COUNT = "gemCount";

	/// <summary>
	/// Whether the player wants notifications; on until turned off.
	/// </summary>
	public bool notification
	{
		get { return PlayerPrefs.GetInt(KEY_NOTIFICATION, 1) == 1; }
		set { PlayerPrefs.SetInt(KEY_NOTIFICATION, value ? 1 : 0); PlayerPrefs.Save(); }
	}

	public bool rated
	{
		get { return PlayerPrefs.GetInt(KEY_RATED, 0) == 1; }
		set { PlayerPrefs.SetInt(KEY_RATED, value ? 1 : 0); PlayerPrefs.Save(); }
	}

	/// <summary>
	/// The dates the daily bonus was taken on, kept as one comma-separated string.
	/// </summary>
	public List<string> dailyBonusDateStringList
	{
		get
		{
			string dates = PlayerPrefs.GetString(KEY_DAILYBONUS_DATES, "");
			return new List<string>(dates.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
		}
	}

	/// <summary>
	/// True while an unlimited-life period runs: its end is kept as UTC ticks.
	/// </summary>
	public bool CheckUnlimitedLife()
	{
		long endTicks;
		if (!long.TryParse(PlayerPrefs.GetString(KEY_UNLIMITED_LIFE_END, ""), out endTicks))
			return false;
		return DateTime.UtcNow.Ticks < endTicks;
	}

	public int GetMaxPassedLevel()
	{
		return PlayerPrefs.GetInt(KEY_MAX_PASSED_LEVEL, 0);
	}

	/// <summary>
	/// Called when a level is passed; the highest one is kept.
	/// </summary>
	public void SetMaxPassedLevel(int level)
	{
		if (level <= GetMaxPassedLevel())
			return;
		PlayerPrefs.SetInt(KEY_MAX_PASSED_LEVEL, level);
		PlayerPrefs.Save();
	}

	public int GetGemCount()
	{
		return PlayerPrefs.GetInt(KEY_GEM_COUNT, 0);
	}

	/// <summary>
	/// The reward for giving feedback.
	/// </summary>
	public void RewardFeedback()
	{
		PlayerPrefs.SetInt(KEY_GEM_COUNT, GetGemCount() + Config.RATE_BONUS_GEM);
		PlayerPrefs.Save();
	}
}
