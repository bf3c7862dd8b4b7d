/*
 * Static helpers used across the game. They compute a seconds timestamp and an order ID, and find
 * level resource names through Resources. They answer per-level tutorial questions, turning a
 * guide grid cell into world positions for the hand and info box. They also choose a reward prop
 * from an element count, round values into buckets, and build analytics events for Flurry and
 * Adjust. The guide position methods chain together: getGuideInfoPos calls getGuideHandPos, which
 * calls getGuideHandGrid.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Analytics;
using SODA;

public class Util
{
	/// <summary>
	/// Holds the last generated order ID between calls; a call with false returns it unchanged, or
	/// noInit if none has been made yet.
	/// </summary>
	static string m_strTalkingDataOrderID = "noInit";
	
	/// <summary>
	/// AdjustTrackLevelEvent sends only for levels listed here: 1 to 5, then every fifth level up
	/// to 30.
	/// </summary>
	static Dictionary<int, string> mLevelEvent = new Dictionary<int, string>() {
		{1, "ADJUST_EVENT_TOKEN_LEVEL_1"},
		{2, "ADJUST_EVENT_TOKEN_LEVEL_2"},
		{3, "ADJUST_EVENT_TOKEN_LEVEL_3"},
		{4, "ADJUST_EVENT_TOKEN_LEVEL_4"},
		{5, "ADJUST_EVENT_TOKEN_LEVEL_5"}
		,{10, "ADJUST_EVENT_TOKEN_LEVEL_10"}
	,{15, "ADJUST_EVENT_TOKEN_LEVEL_15"}
	,{20, "ADJUST_EVENT_TOKEN_LEVEL_20"}
	,{25, "ADJUST_EVENT_TOKEN_LEVEL_25"}
	,{30, "ADJUST_EVENT_TOKEN_LEVEL_30"}
	};

	/// <summary>
	/// Whole seconds elapsed from a fixed local-time epoch to now, truncated by the int cast.
	/// </summary>
	public static int GetSecondNow ()
	{
		System.DateTime Now = System.DateTime.Now;
		System.DateTime start = new System.DateTime (2015, 6, 1);
		return (int)(Now - start).TotalSeconds;
	}

	public static string getTalkingDataOrderID (bool bChargeRequest)
	{
		if (bChargeRequest) {
			int nseconds = Util.GetSecondNow ();
			// Reseeds Unity's global random generator, so every later Random call in the game
			// follows from this seed.
			UnityEngine.Random.seed = nseconds;
			int nrandom = UnityEngine.Random.Range (0, 10000000);
			// The seconds and the random value are joined as text; for example, 12345 and 678 give
			// 12345678. The int Range excludes its upper bound, so the random part is 0 to
			// 9999999.
			m_strTalkingDataOrderID = nseconds.ToString () + nrandom.ToString ();
		}

		CookieLog.Log ("-------m_strTalkingDataOrderID-------  " + m_strTalkingDataOrderID);
		return m_strTalkingDataOrderID;
	}

	public static List<string> getLevelNamesByLevelID (int nLevelID)
	{
		List<string> strLevelNames = new List<string> ();

		// The base name is always added; numbered variants _1 to _9 are only added if they are
		// among the resources.
		string strLevelName = string.Format ("level_{0:000}", nLevelID);
		// The ID is zero-padded to three digits, so level 7 gives level_007 and level 1234 gives
		// level_1234; if only level_007_2 exists, the result is level_007 and level_007_2.
		strLevelNames.Add (strLevelName);

		for (int n = 1; n < 10; n ++) {
			strLevelName = string.Format ("level_{0:000}_{1}", nLevelID, n);
			string strResPath = "levels/" + strLevelName;
			// Each candidate is loaded through Resources to test whether it exists, so one call
			// can load up to nine assets.
			if (Resources.Load (strResPath) != null) {
				strLevelNames.Add (strLevelName);
			}
		}

		return strLevelNames;
	}

	public static string getInGameBackImage (int nLevelID)
	{
		// Returns the same path for every level; the argument is not used.
		return "ui/maps/ingamebg_01";
	}

	public static string getLevelTipImage ()
	{
			string strFileName = "ui/loading_1";
		
			// The int Range excludes its upper bound, so nValue is 1 to 4, the check always
			// passes, and the result is one of ui/loading_1 to ui/loading_4.
			int nValue = UnityEngine.Random.Range (1, 5);
			if (nValue <= 4) {
				strFileName = "ui/loading_" + nValue;
			}
		
			return strFileName;

	}

	public static bool isBoosterItemEnable (int nlevel)
	{
		// This override applies only to non-release builds with the flag set; with RELEASE_VERSION
		// true, it never applies.
		if (!Config.RELEASE_VERSION && Config.EMILYFLAG) {
			return true;
		}

		if (nlevel < 8) {
			return false;
		}

		return true;
	}

	public static bool isNeedScaleElem (string strTag)
	{
		// Exact, case-sensitive comparison against elem1 to elem7; any other tag, including null,
		// returns false.
		if (strTag == "elem1" || strTag == "elem2" || strTag == "elem3" || strTag == "elem4" || strTag == "elem5" || strTag == "elem6" || strTag == "elem7") {
			return true;
		}

		return false;
	}

	public static int getRefreshGingerManValue (int nlevel)
	{
		// Unlisted levels fall through to this default, and cases 41, 9 and 148 set the same value
		// explicitly. For example, level 60 gives 7 and level 10 gives 2.
		int nValue = 1;
		switch (nlevel) {
		case 41:
		case 9:
		case 148:
			{
				nValue = 1;
			}
			break;
		case 60:
			{
				nValue = 7;
			}
			break;
		case 42:
		case 44:
		case 48:
		case 50:
		case 10:
			{
				nValue = 2;
			}
			break;
		case 67:
		case 76:
		case 89:
			{
				nValue = 3;
			}
			break;
		case 45:
			{
				nValue = 4;
			}
			break;
		}

		return nValue;
	}

	public static int getRefreshNutValue (int nlevel, string strTag)
	{
		return -1;
	}

	public static bool isNeedDirTip (int nlevel)
	{
		return false;
	}

	public static int getGuidCount (int nlevel)
	{
		if (Config.EMILYFLAG) {
			return 0;
		}
		// Order matters: levels 1 and 6 are matched before the below-6 branch. So level 1 gives 1;
		// levels 2 to 5, and also 0 or negatives, give 2; level 7 gives 1; everything else gives
		// 0.
		if (nlevel == 1 || nlevel == 6) {
			return 1;
		} else if (nlevel < 6) {
			return 2;
		} else if (nlevel == 7) {
			return 1;
		}

		return 0;
	}

	public static bool isNeedGuideInfo (int nlevel)
	{
		if (Config.EMILYFLAG) {
			return false;
		}
		// Covers every level below 8, including 0 and negatives, plus levels 10 and 13.
		if (nlevel < 8) {
			return true;
		} else if (nlevel == 10 || nlevel == 13) {
			return true;
		}
	
		return false;
	}

	
	public static Grid getGuideHandGrid (int nLevelID, int nGuideIndex)
	{
		// Levels other than 1 to 7, and guide indexes other than 1 or 2 on levels 2 to 5, keep
		// this (0, 0) default.
		Grid grid = new Grid (0, 0);

		switch (nLevelID) {
		case 1:
			{
				grid = new Grid (3, 4);
				break;
			}
		case 2:
			{
				if (nGuideIndex == 1) {
					grid = new Grid (4, 3);
				} else if (nGuideIndex == 2) {
					grid = new Grid (4, 3);
				}
				break;
			}
		case 3:
			{
				if (nGuideIndex == 1) {
					grid = new Grid (3, 3);
				} else if (nGuideIndex == 2) {
					grid = new Grid (3, 3);
				}
				break;
			}
		case 4:
			{
				if (nGuideIndex == 1) {
					grid = new Grid (3, 3);
				} else if (nGuideIndex == 2) {
					grid = new Grid (3, 3);
				}
				break;
			}
		case 5:
			{
				if (nGuideIndex == 1) {
					grid = new Grid (4, 4);
				} else if (nGuideIndex == 2) {
					grid = new Grid (4, 4);
				}
				break;
			}
		case 6:
			{
				grid = new Grid (4, 4);
				break;
			}
		case 7:
			{
				grid = new Grid (7, 3);
				break;
			}
		}

		return grid;
	}

	public static Vector2 getGuideHandPos (int nLevelID, int nGuideIndex)
	{
		Grid grid = getGuideHandGrid (nLevelID, nGuideIndex);
		// The grid column becomes x and the row becomes y before conversion to world space.
		Vector2 v2 = new Vector2 (grid.nCol, grid.nRow);
		Vector2 posHand = SodaUtil.GetGridIndexPosInWorldSpace (v2);
		// Fixed world-space shift of 0.25 on x and -0.6 on y from the converted cell position.
		posHand += new Vector2 (0.25f, -0.6f);

		return posHand;
	}

	public static Vector2 getGuideInfoPos (int nLevelID, int nGuideIndex)
	{
		Vector2 posHand = getGuideHandPos (nLevelID, nGuideIndex);
	
		Vector2 posInfo = posHand;
		// The info box sits 2.5 units lower on y than the hand for the same level and guide index.
		posInfo += new Vector2 (0f, -2.5f);
	
		return posInfo;
	}

	public static string getGuide2PanelPath (int nLevelID, int nGuide2Index)
	{
		// Returns the same prefab path whatever the arguments.
		return "prefabs/Panel/GuidInfo2Panel";
	}

	//add for restmove
	public static enumPROPTYPE getRewardPropType (int nElems)
	{
		enumPROPTYPE enumProType = enumPROPTYPE.PropType_NULL;
		// Thresholds are checked from the largest down: 9 or more gives PropType_5, 7 or 8 gives
		// PropType_T, 5 or 6 gives a random V or H, 4 gives PropType_FISH, and 3 or fewer gives
		// PropType_NULL.
		if (nElems > 8) {
			enumProType = enumPROPTYPE.PropType_5;
		} else if (nElems > 6) {
			enumProType = enumPROPTYPE.PropType_T;
		} else if (nElems > 4) {
			enumProType = enumPROPTYPE.PropType_V;
			// Range(0, 100) yields 0 to 99, and only 51 to 99 pick H, so H comes up 49 times in
			// 100 and V 51 times.
			int nValue = UnityEngine.Random.Range (0, 100);
			if (nValue > 50) {
				enumProType = enumPROPTYPE.PropType_H;
			}
		
		} else if (nElems > 3) {
			enumProType = enumPROPTYPE.PropType_FISH;
		}

		return enumProType;
	}

	public static int flurryNormalize (int nValue, int starting_normalizer, int threshold_normalizer)
	{
		// Buckets grow by their own size until that size reaches threshold_normalizer, then by the
		// threshold; the result is the largest bucket start not above nValue. For example, nValue
		// 25, start 10 and threshold 20 give buckets 10, 20 and 40, so the result is 20. Values
		// below the start give 0. Both normalizers must be positive, or the bucket never advances.
		int nBucketStart = starting_normalizer;
		int nStep = starting_normalizer;
		int nResult = 0;
		while (nValue >= nBucketStart) {
			nResult = nBucketStart;
			nStep = Mathf.Min (nBucketStart, threshold_normalizer);
			nBucketStart += nStep;
		}

		return nResult;
	}

	
	public static void setFlurryInfo (string strEventID, FLURRYPARAM structParam)
	{
		Dictionary<string,string> dic = new Dictionary<string, string> ();
		Dictionary<string,object> dicParams = new Dictionary<string, object> ();
		
		// Needs DBHandler.instance to exist; every event carries the highest passed level and the
		// current game level.
		int nMaxPassLevel = DBHandler.instance.GetMaxPassedLevel ();
		dic.Add ("max_passed_levelID", nMaxPassLevel.ToString ());
		dic.Add ("gameLevelID", structParam.nGameLevelID.ToString ());
		dicParams.Add ("max_passed_levelID", nMaxPassLevel);
		dicParams.Add ("gameLevelID", structParam.nGameLevelID);
		
		// These are substring matches, so any event ID containing fail, win or startLevel_any gets
		// these fields; level_fail_num is always sent as 0.
		bool bLevelFail = strEventID.Contains ("fail");
		bool bLevelWin = strEventID.Contains ("win");
		bool bStart = strEventID.Contains ("startLevel_any");
		if (bLevelFail || bLevelWin || bStart) {
			int levelfail = 0;
			dic.Add ("level_fail_num", levelfail.ToString ());
			dicParams.Add ("level_fail_num", levelfail);
		}
		
		if (bLevelWin) {
			dic.Add ("level_stars", structParam.nStars.ToString ());
			dic.Add ("level_restMoves", structParam.nWinGameRestMoves.ToString ());
			dicParams.Add ("level_stars", structParam.nStars);
			dicParams.Add ("level_restMoves", structParam.nWinGameRestMoves);
		}
		
		// These three event IDs must match exactly, unlike the substring checks above.
		if (strEventID == "buyProp") {
			dic.Add ("buy_PropKey", structParam.strBuyPropKey);
			dicParams.Add ("buy_PropKey", structParam.strBuyPropKey);
		}
		
		if (strEventID == "buyGem") {
			dic.Add ("buy_gem_num", structParam.nBuyGems.ToString ());
			dicParams.Add ("buy_gem_num", structParam.nBuyGems);
		}
		
		if (strEventID == "rewardBonus_event") {
			int nRewardDays = DBHandler.instance.dailyBonusDateStringList.Count;
			int nCurGems = DBHandler.instance.GetGemCount ();
			dic.Add ("rewardDays", nRewardDays.ToString ());
			dic.Add ("nCurGems", nCurGems.ToString ());
			dicParams.Add ("rewardDays", nRewardDays);
			dicParams.Add ("nCurGems", nCurGems);
		}

		// Only the string dictionary is sent.
		MonoSingleton<Flurry>.Instance.LogEvent (strEventID, dic);
	}

	public static void AdjustTrackFBLogin() {
		com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent ("ADJUST_EVENT_TOKEN_FB_LOGIN");
		com.adjust.sdk.Adjust.trackEvent (adjustEvent);
	}

	public static void AdjustTrackLevelEvent(int level) {
		// Levels with no entry in mLevelEvent send nothing.
		if (mLevelEvent.ContainsKey (level)) {
			string eventToken = mLevelEvent[level];

			com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent (eventToken);
			com.adjust.sdk.Adjust.trackEvent (adjustEvent);
		}
	}
	
	/// <summary>
	/// Carries optional values for setFlurryInfo; the event ID decides which fields are read.
	/// </summary>
	public struct FLURRYPARAM
	{
		public int nGameLevelID;
		public int nStars;
		public int nWinGameRestMoves;
		public string strBuyPropKey;
		public int nBuyGems;
		
		public void reset ()
		{
			// After reset, fields an event does not fill show as -1 or an empty string instead of
			// the struct defaults 0 and null.
			nGameLevelID = -1;
			nStars = -1;
			nWinGameRestMoves = -1;
			strBuyPropKey = string.Empty;
			nBuyGems = -1;
		}
	}
}
