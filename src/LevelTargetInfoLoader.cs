/*
 * Loads per-level goal settings from a comma-separated text asset into a dictionary keyed by level
 * id, through a lazy singleton. Init reads seven columns: id, jam and bear flags, and counts for
 * nut1 and the three elem goals. For each goal that is set it records an icon key, in column
 * order. The tag lookups map in-game tags to those keys. getLevelTargetParams builds the goal list
 * for the UI, with a fixed icon path per goal and a count only for the elem goals.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
/// <summary>
/// One row of the goal table. Init sets only nLevelID, bJam, bBear, nNut1 and the three elem
/// counts.
/// </summary>
public class LEVELTARGETINFO
{
    public int nLevelID;
    public bool bJam;
    public bool bBear;
    public int nNut1;
    public int nElem1;
    public int nElem2;
    public int nElem3;
    public bool bNet;
    public bool bNetTerrain;
    public bool bElembear;
    public bool bCocBlack;
    public bool bCocWhite;
    public bool bIce;
    public int nNut2;
    public bool bCookie;
    public bool bBalloon;
    public bool bBubble;
    public bool bRainbowCake;

    /// <summary>
    /// Goal keys added by Init in column order: jam, bear, nut1, elem1, elem2, elem3.
    /// getTargetKeysByLevelID hands out this list itself, not a copy.
    /// </summary>
    public List<string> m_listTargetIcons = new List<string>();

    public LEVELTARGETINFO()
    {

    }
}
public class LevelTargetInfoLoader
{
    /// <summary>
    /// Keyed by nLevelID. An id repeated in the file makes Dictionary.Add throw during Init.
    /// </summary>
    public Dictionary<int, LEVELTARGETINFO> m_mapLevelTargetInfos = new Dictionary<int, LEVELTARGETINFO>();

    private LevelTargetInfoLoader()
    {
    }
    private static LevelTargetInfoLoader s_Instance = null;

    /// <summary>
    /// The first call parses the asset; every later call returns the same instance.
    /// </summary>
    public static LevelTargetInfoLoader getInstance()
    {
        if (s_Instance != null)
        {
            return s_Instance;
        }

        s_Instance = new LevelTargetInfoLoader();
        s_Instance.Init();
        return s_Instance;
    }
    public void Init()
    {
        string strData = (Resources.Load("levels/levelTargetInfo") as TextAsset).text;
        // Splits on newline and falls back to carriage return when that gives fewer than three
        // pieces.
        string[] values = strData.Split('\n');
        if (values.Length < 3)
            values = strData.Split('\r');
        int nTotalCount = values.Length;
        // Starting at 2 treats the first two lines as headers. Blank lines are skipped.
        for (int i = 2; i < nTotalCount; i++)
        {
            if (values[i].Trim() == string.Empty)
            {
                continue;
            }
            string[] rowValues = values[i].Split(',');
            int rowValLength = rowValues.Length;

            // A wrong field count is logged and the row is still parsed.
            if (rowValLength != 7)
            {
                CookieLog.Log("-----------Init()--error??? (LevelTargetInfoLoader)-----");
            }

            LEVELTARGETINFO levelTargetInfo = new LEVELTARGETINFO();
            string tempData = rowValues[0];
            levelTargetInfo.nLevelID = int.Parse(tempData);

            tempData = rowValues[1];
			// Flag columns hold integers, and any nonzero value counts as true. For example, 2
			// sets bJam and adds the "jam" key.
			levelTargetInfo.bJam = int.Parse(tempData) != 0;
			if (levelTargetInfo.bJam)
				levelTargetInfo.m_listTargetIcons.Add("jam");

			tempData = rowValues[2];
			levelTargetInfo.bBear = int.Parse(tempData) != 0;
			if (levelTargetInfo.bBear)
				levelTargetInfo.m_listTargetIcons.Add("bear");

            tempData = rowValues[3];
            levelTargetInfo.nNut1 = int.Parse(tempData);
			// A count column adds its key only when positive, so 0 or a negative count adds no
			// icon key.
			if (levelTargetInfo.nNut1 > 0)
				levelTargetInfo.m_listTargetIcons.Add("nut1");

            tempData = rowValues[4];
            levelTargetInfo.nElem1 = int.Parse(tempData);
			if (levelTargetInfo.nElem1 > 0)
				levelTargetInfo.m_listTargetIcons.Add("elem1");

            tempData = rowValues[5];
            levelTargetInfo.nElem2 = int.Parse(tempData);
			if (levelTargetInfo.nElem2 > 0)
				levelTargetInfo.m_listTargetIcons.Add("elem2");

            tempData = rowValues[6];
            levelTargetInfo.nElem3 = int.Parse(tempData);
			if (levelTargetInfo.nElem3 > 0)
				levelTargetInfo.m_listTargetIcons.Add("elem3");

            m_mapLevelTargetInfos.Add(levelTargetInfo.nLevelID, levelTargetInfo);
        }
    }
    public List<string> getTargetKeysByLevelID(int nLevelID)
    {
        bool bExist = m_mapLevelTargetInfos.ContainsKey(nLevelID);

        if (bExist)
        {
            // Returns the stored list, so a caller that changes it changes that level's goal keys.
            // An unknown level gives null.
            return m_mapLevelTargetInfos[nLevelID].m_listTargetIcons;
        }
        return null;
    }
    /// <summary>
    /// Maps the tag to a goal key and then searches that level's goal list. An unknown level has
    /// no goals.
    /// </summary>
    public bool isLevelTargetType(int nLevelID, string strTag)
    {
        // An unmatched tag gives an empty key, which no stored key equals, so the result is false.
        string strKey = getTargetKeyByTag(strTag);
        List<string> list = getTargetKeysByLevelID(nLevelID);
        for (int i = 0; list != null && i < list.Count; i++)
        {
            if (strKey == list[i])
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Returns true when the level asks for any of the three elem goals. An unknown level has
    /// none, as in the method above.
    /// </summary>
    public bool hasElemLayerTarget(int nLevelID)
    {
        List<string> list = getTargetKeysByLevelID(nLevelID);
        if (list != null && (list.Contains("elem1") || list.Contains("elem2") || list.Contains("elem3")))
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Maps an in-game tag to a goal key. Any tag containing "bear" (lower case) maps to "bear"; "elemBear"
    /// does not contain it and maps to "elemBear". Unmatched tags return an empty string.
    /// </summary>
    public string getTargetKeyByTag(string strTag)
    {
        if (strTag == "jam")
            return "jam";
        if (strTag == "nut1")
            return "nut1";
        // This check runs before the later exact matches, so a tag containing lower-case "bear"
        // never reaches them.
        if (strTag.Contains("bear"))
            return "bear";
        if (strTag == "elem1")
            return "elem1";
        if (strTag == "elem2")
            return "elem2";
        if (strTag == "elem3")
            return "elem3";
        if (strTag == "net")
            return "net";
		if (strTag == "netTerrain")
			return "netTerrain";
        if (strTag == "blackcoc")
            return "blackcoc";
        // Some tags map to a different key: "coc1" to "coc", "ice1" to "ice" and "cookie1" to
        // "cookie". A tag such as "coc2" matches nothing and gives the empty string.
        if (strTag == "coc1")
            return "coc";
        if (strTag == "ice1")
            return "ice";
        if (strTag == "nut2")
            return "nut2";
        if (strTag == "elemBear")
            return "elemBear";
		if (strTag == "balloon")
			return "balloon";
		if (strTag == "bubble")
			return "bubble";
		if (strTag == "rainbowcake")
			return "rainbowcake";
        if (strTag == "cookie1")
            return "cookie";
        return string.Empty;
    }
	
    public List<TargetInfo> getLevelTargetParams(int nLevelID)
    {
        List<TargetInfo> retList = new List<TargetInfo>();
        // getInstance() is called even though this is an instance method. Because the constructor
        // is private, only one instance exists, so it is the same map.
        bool bExist = getInstance().m_mapLevelTargetInfos.ContainsKey(nLevelID);
        if (bExist)
        {
            LEVELTARGETINFO levelInfo = getInstance().m_mapLevelTargetInfos[nLevelID];

			// Entries are added in a fixed order: net, netTerrain, bear, elemBear, blackcoc, coc,
			// ice, cookie, nut1, nut2, balloon, bubble, jam, rainbowcake, then elem1 to elem3.
			// This differs from the column order Init uses for m_listTargetIcons.
			if(levelInfo.bNet)
			{
				TargetInfo info = new TargetInfo();
				info.key = "net";
				info.targetImagePath = "ui/icon/irontrap_target";
				// These goals get -1 for both counts. Only the elem entries further down set
				// targetCount from the table.
				info.targetCount = -1;
				info.collectCount = -1;
				retList.Add(info);
			}

			if(levelInfo.bNetTerrain)
			{
				TargetInfo info = new TargetInfo();
				info.key = "netTerrain";
				info.targetImagePath = "ui/icon/bubblegum_target"; 
				info.targetCount = -1;
				info.collectCount = -1;
				retList.Add(info);
			}

				if(levelInfo.bBear)
            	{
                	TargetInfo info = new TargetInfo();
                	info.key = "bear";
                	info.targetImagePath = "ui/icon/rabbit_target";
                	info.targetCount = -1;
                	info.collectCount = -1;
                	retList.Add(info);
				}

                if(levelInfo.bElembear)
                {
                    TargetInfo info = new TargetInfo();
                    info.key = "elemBear";
                    info.targetImagePath = "ui/icon/elembear_target";
                    info.targetCount = -1;
                    info.collectCount = -1;
                    retList.Add(info);
                }

				if(levelInfo.bCocBlack)
            	{
                	TargetInfo info = new TargetInfo();
                	info.key = "blackcoc";
                	info.targetImagePath = "ui/icon/blackcoc_target";
                	info.targetCount = -1;
                	info.collectCount = -1;
                	retList.Add(info);
				}
				
				if(levelInfo.bCocWhite)
            	{
                	TargetInfo info = new TargetInfo();
                	info.key = "coc";
                	info.targetImagePath = "ui/icon/whitecoc_target";
                	info.targetCount = -1;
                	info.collectCount = -1;
                	retList.Add(info);
				}
				
				if(levelInfo.bIce)
            	{
                	TargetInfo info = new TargetInfo();
                	info.key = "ice";
                	info.targetImagePath = "ui/icon/ice_target";
                	info.targetCount = -1;
                	info.collectCount = -1;
                	retList.Add(info);
				}

            if (levelInfo.bCookie)
            {
                TargetInfo info = new TargetInfo();
                info.key = "cookie";
                info.targetImagePath = "ui/icon/box_target";
                info.targetCount = -1;
                info.collectCount = -1;
                retList.Add(info);
            }

			if(levelInfo.nNut1 > 0)
            {
                TargetInfo info = new TargetInfo();
                info.key = "nut1";
                info.targetImagePath = "ui/icon/nut1_target";
                info.targetCount = -1;
                info.collectCount = -1;
                retList.Add(info);
            }

            if (levelInfo.nNut2 > 0)
            {
                TargetInfo info = new TargetInfo();
                info.key = "nut2";
                info.targetImagePath = "ui/icon/nut2_target";
                info.targetCount = -1;
                info.collectCount = -1;
                retList.Add(info);
            }

			if(levelInfo.bBalloon)
			{
                TargetInfo info = new TargetInfo();
                info.key = "balloon";
                info.targetImagePath = "ui/icon/balloon_target";
                info.targetCount = -1;
                info.collectCount = -1;
                retList.Add(info);
			}

			if(levelInfo.bBubble)
			{
				TargetInfo info = new TargetInfo();
				info.key = "bubble";
				info.targetImagePath = "ui/icon/bubble_target";
				info.targetCount = -1;
				info.collectCount = -1;
				retList.Add(info);
			}

            if(levelInfo.bJam)
            {
                TargetInfo info = new TargetInfo();
                info.key = "jam";
                info.targetImagePath = "ui/icon/jam_target";   
                info.targetCount = -1;
                info.collectCount = -1;
                retList.Add(info);
            }

			if(levelInfo.bRainbowCake)
			{
				TargetInfo info = new TargetInfo();
				info.key = "rainbowcake";
				info.targetImagePath = "ui/icon/rainbowcake_target";   
				info.targetCount = -1;
				info.collectCount = -1;
				retList.Add(info);
			}

            if (levelInfo.nElem1 > 0)
            {
                TargetInfo info = new TargetInfo();
                info.key = "elem1";
                info.targetImagePath = "ui/icon/elem1_target";
                // The table count becomes targetCount, e.g. nElem1 = 30 gives targetCount 30,
                // while collectCount still starts at -1.
                info.targetCount = levelInfo.nElem1;
                info.collectCount = -1;
                retList.Add(info);
            }
            if (levelInfo.nElem2 > 0)
            {
                TargetInfo info = new TargetInfo();
                info.key = "elem2";
                info.targetImagePath = "ui/icon/elem2_target";
                info.targetCount = levelInfo.nElem2;
                info.collectCount = -1;
                retList.Add(info);
            }
            if (levelInfo.nElem3 > 0)
            {
                TargetInfo info = new TargetInfo();
                info.key = "elem3";
                info.targetImagePath = "ui/icon/elem3_target";
                info.targetCount = levelInfo.nElem3;
                info.collectCount = -1;
                retList.Add(info);
            }
        }
        // An unknown level gives an empty list, not null, unlike getTargetKeysByLevelID.
        return retList;
    }

    /// <summary>
    /// Returns true only for a level present in the table whose jam column was nonzero.
    /// </summary>
    public bool isJamLevel(int nLevelID)
    {
        bool bExist = getInstance().m_mapLevelTargetInfos.ContainsKey(nLevelID);
        if (bExist)
        {
            LEVELTARGETINFO levelInfo = getInstance().m_mapLevelTargetInfos[nLevelID];
            if (levelInfo.bJam == true)
            {
                return true;
            }
        }
        return false;
    }
}
