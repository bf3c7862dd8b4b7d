/*
 * Loads per-sublevel goal counts from a comma-separated text asset through a lazy singleton, keyed
 * by a string made from the level id and sublevel index. Init parses six columns per row after two
 * header lines. getSubLevelTargetParam rebuilds the same key form to look a row up, and logs and
 * returns null when no row matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class SUBLEVELTARGET
{
    public int nLevelID;
    public int nSubLevelIndex;
    public int nNut1;
    public int nNut2;
    public int nElemBird;
    public int nElemMan;
}
public class SubLevelTargetParamLoader
{
    /// <summary>
    /// Keys take the form level_index, e.g. "12_3" for level 12, sublevel 3.
    /// </summary>
    public Dictionary<string, SUBLEVELTARGET> m_mapSubLevelTargetParams = new Dictionary<string, SUBLEVELTARGET>();
    private SubLevelTargetParamLoader()
    {
    }
    private static SubLevelTargetParamLoader s_Instance = null;
    public static SubLevelTargetParamLoader getInstance()
	{
		if (s_Instance != null)
		{
			return s_Instance;
		}

		s_Instance = new SubLevelTargetParamLoader();
		s_Instance.Init();
		return s_Instance;
	}

	public void Init()
	{	
        string strData = (Resources.Load("levels/subLevelTargetParam") as TextAsset).text;
        string[] values = strData.Split('\n');
        // Falls back to splitting on carriage returns when newline splitting gives fewer than three
        // entries.
        if (values.Length < 3)
            values = strData.Split('\r');
        int nTotalCount = values.Length;
        // Starting at 2 treats the first two lines as headers. Blank lines are skipped.
        for (int i = 2; i < nTotalCount; i++)
        {
           if(values[i].Trim() == string.Empty)
           {
               continue;
           }
           string[] rowValues = values[i].Split(',');
           int rowValLength = rowValues.Length;
           // A wrong field count is logged and the row is still parsed.
           if (rowValLength != 6)
           {
               CookieLog.Log("Init()--error??? (SubLevelTargetParamLoader)");
           }
           SUBLEVELTARGET subLevelTarget = new SUBLEVELTARGET();
           
           string keyName = string.Empty;

           string tempData = rowValues[0];
           subLevelTarget.nLevelID = int.Parse(tempData);
           // The key is built from the column text as written, but the lookup builds it with
           // int.ToString. Ids and indices must therefore be written plainly, e.g. "12" rather
           // than "012", to be found.
           keyName = tempData + "_";

           tempData = rowValues[1];
           subLevelTarget.nSubLevelIndex = int.Parse(tempData);
           keyName += tempData;

           tempData = rowValues[2];
           subLevelTarget.nNut1 = int.Parse(tempData);

           tempData = rowValues[3];
           subLevelTarget.nNut2 = int.Parse(tempData);

           tempData = rowValues[4];
           subLevelTarget.nElemBird = int.Parse(tempData);

           tempData = rowValues[5];
           subLevelTarget.nElemMan = int.Parse(tempData);
         
           // A repeated level and sublevel pair makes Dictionary.Add throw.
           m_mapSubLevelTargetParams.Add(keyName, subLevelTarget);
        }
    }

    public SUBLEVELTARGET getSubLevelTargetParam( int nLevelID, int nSubLevelIndex)
    {
        // Level 12, sublevel 3 gives the key "12_3", matching the form Init stores.
        string keyName = nLevelID.ToString() + "_" + nSubLevelIndex.ToString();
        bool bExist = m_mapSubLevelTargetParams.ContainsKey(keyName);
        if (!bExist)
        {
            CookieLog.Log("----error!--- getSubLevelTargetParam()---- ");
            return null;
        }
        return m_mapSubLevelTargetParams[keyName];
    }
}
