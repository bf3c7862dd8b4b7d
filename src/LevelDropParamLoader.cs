/*
 * Loads per-level drop settings from a comma-separated text asset into a dictionary keyed by level
 * id, built once by a lazy singleton. Each row gives moves, seven raw colour weights, three star
 * scores and a total score. initBaseDropElemProp turns one level's weights into cumulative
 * thresholds on a 0 to 10000 scale, next to an even seven-way set. The other queries read colour
 * counts, stars and score fractions from the stored row.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
/// <summary>
/// One row of the drop table: moves, the seven colour weights (scaled to a total of 1 by the
/// loader) and the star and total scores.
/// </summary>
public class LEVELDROPPARAM
{
    public int nLevelID;
    public int nMoves;
    public float[] fElemProb = new float[7];
    public float fStar1Score;
    public float fStar2Score;
    public float fStar3Score;
    public float fTotalScore;
}
public class LevelDropParamLoader
{
    /// <summary>
    /// Keyed by nLevelID. A level id repeated in the file makes Dictionary.Add throw during Init.
    /// </summary>
    public Dictionary<int, LEVELDROPPARAM> m_mapLevelDropParams = new Dictionary<int, LEVELDROPPARAM>();
    /// <summary>
    /// Cumulative thresholds for an even seven-way split. This array is null until
    /// initBaseDropElemProp runs, and it is rebuilt on every call.
    /// </summary>
    public float[] m_autoRunBaseDropElemProbRange;
    /// <summary>
    /// Cumulative thresholds from the level's own weights. The same array is reused and fully
    /// overwritten on each initBaseDropElemProp call.
    /// </summary>
    public float[] m_runTimeBaseDropElemProbRange = new float[7];
    private LevelDropParamLoader()
    {
    }
    private static LevelDropParamLoader s_Instance = null;
    /// <summary>
    /// The first call parses the asset; every later call returns the same instance without
    /// reparsing.
    /// </summary>
    public static LevelDropParamLoader getInstance()
	{
		if (s_Instance != null)
		{
			return s_Instance;
		}

		s_Instance = new LevelDropParamLoader();
		s_Instance.Init();
		return s_Instance;
	}
    public void Init()
    {
        string strData = (Resources.Load("levels/levelDropParam") as TextAsset).text;
        // Splits on newline and falls back to carriage return when that gives fewer than three
        // pieces, which covers files whose lines end only in '\r'.
        string[] values = strData.Split('\n');
        if (values.Length < 3)
            values = strData.Split('\r');
        int nTotalCount = values.Length;
        // Starting at 2 treats the first two lines as headers that are never parsed.
        for (int i = 2; i < nTotalCount; i++)
        {
            if (values[i].Trim() == string.Empty)
            {
                continue;
            }
            string[] rowValues = values[i].Split(',');
            int rowValLength = rowValues.Length;

            // A row without exactly 13 fields ends the whole load. Rows read before it stay in the
            // map, and later rows are never read.
            if (rowValLength != 13)
            {
                CookieLog.Log("Init()--error?? (LevelDropParamLoader)");
                return;
            }

            LEVELDROPPARAM levelDropParam = new LEVELDROPPARAM();
            string tempData = rowValues[0];
            levelDropParam.nLevelID = int.Parse(tempData);

            tempData = rowValues[1];
            levelDropParam.nMoves = int.Parse(tempData);

            float probSum = 0.0f;
            tempData = rowValues[2];
            levelDropParam.fElemProb[0] = float.Parse(tempData);
            probSum += levelDropParam.fElemProb[0];

            tempData = rowValues[3];
            levelDropParam.fElemProb[1] = float.Parse(tempData);
            probSum += levelDropParam.fElemProb[1];

            tempData = rowValues[4];
            levelDropParam.fElemProb[2] = float.Parse(tempData);
            probSum += levelDropParam.fElemProb[2];

            tempData = rowValues[5];
            levelDropParam.fElemProb[3] = float.Parse(tempData);
            probSum += levelDropParam.fElemProb[3];

            tempData = rowValues[6];
            levelDropParam.fElemProb[4] = float.Parse(tempData);
            probSum += levelDropParam.fElemProb[4];

            tempData = rowValues[7];
            levelDropParam.fElemProb[5] = float.Parse(tempData);
            probSum += levelDropParam.fElemProb[5];

            tempData = rowValues[8];
            levelDropParam.fElemProb[6] = float.Parse(tempData);
            probSum += levelDropParam.fElemProb[6];

            float newProbSum = 1;

            // Each weight is divided by the row sum, so the seven add up to about 1. For example,
            // 2,2,2,2,1,1,0 (sum 10) becomes 0.2,0.2,0.2,0.2,0.1,0.1,0. Multiplying by newProbSum
            // = 1 leaves those values unchanged.
            for (int w = 0; w < 7; w++)
            {
                levelDropParam.fElemProb[w] /= probSum;
                levelDropParam.fElemProb[w] *= newProbSum;
            }

            tempData = rowValues[9];
            levelDropParam.fStar1Score = float.Parse(tempData);

            tempData = rowValues[10];
            levelDropParam.fStar2Score = float.Parse(tempData);

            tempData = rowValues[11];
            levelDropParam.fStar3Score = float.Parse(tempData);

            tempData = rowValues[12];
            // With "\r\n" line endings a '\r' remains on this last field, and float.Parse accepts
            // it as trailing white space.
            levelDropParam.fTotalScore = float.Parse(tempData);

            m_mapLevelDropParams.Add(levelDropParam.nLevelID, levelDropParam);
        }
    }

    public void initBaseDropElemProp(int nLevelID)
    {
        // Each even share becomes about 1428.6 once scaled, so the cumulative values below run
        // roughly 1428.6, 2857.1 and so on up to 10000.
        m_autoRunBaseDropElemProbRange = new float[] { 1.0f / 7.0f, 1.0f / 7.0f, 1.0f / 7.0f, 1.0f / 7.0f, 1.0f / 7.0f, 1.0f / 7.0f, 1.0f / 7.0f };

        // The level must be present in the table for the copy below to have weights to read.
        LEVELDROPPARAM levelDropParam = LevelDropParamLoader.getInstance().getDropParamByLevelID(nLevelID);

        for (int i = 0; i < 7; i++)
        {
            m_runTimeBaseDropElemProbRange[i] = levelDropParam.fElemProb[i];
        }

        // Each weight is scaled and then summed into the previous entry in place. Weights
        // 0.2,0.2,0.2,0.2,0.1,0.1,0 become 2000,4000,6000,8000,9000,10000,10000, so the last entry
        // is 10000 (up to float rounding) when the weights sum to 1.
        for (int i = 0; i < 7; i++)
        {
            m_runTimeBaseDropElemProbRange[i] *= 10000.0f;

            if (i > 0)
                m_runTimeBaseDropElemProbRange[i] += m_runTimeBaseDropElemProbRange[i - 1];

            m_autoRunBaseDropElemProbRange[i] *= 10000.0f;

            if (i > 0)
                m_autoRunBaseDropElemProbRange[i] += m_autoRunBaseDropElemProbRange[i - 1];
        }
    }
    public int getDropElemNum(int nLevelID)
    {
        LEVELDROPPARAM levelDropParam = LevelDropParamLoader.getInstance().getDropParamByLevelID(nLevelID);
        int nNumElem = 0;

        for (int i = 0; i < 7; i++)
        {
            // Counts the colours whose normalized weight is above 0.01. With the weights in the
            // example above the result is 6.
            if (levelDropParam.fElemProb[i] > 0.01f)
                nNumElem++;
        }
        return nNumElem;
    }
    public LEVELDROPPARAM getDropParamByLevelID(int nLevelID)
    {
        bool bExist = m_mapLevelDropParams.ContainsKey(nLevelID);

        if (bExist)
        {
            return m_mapLevelDropParams[nLevelID];
        }
        else
        {
            return null;
        }
    }

    public int getLevelTotalScore(int nLevelID)
    {
        bool bExist = m_mapLevelDropParams.ContainsKey(nLevelID);

        if (bExist)
        {
            LEVELDROPPARAM levelDropParam = m_mapLevelDropParams[nLevelID];
            return (int)levelDropParam.fTotalScore;
        }
        else
        {
            return 0;
        }
    }

    public int getStarByScore(int nLevelID, int nScore)
    {
        bool bExist = m_mapLevelDropParams.ContainsKey(nLevelID);

        if (bExist)
        {
            LEVELDROPPARAM levelDropParam = m_mapLevelDropParams[nLevelID];
            // The comparisons are strict. With fStar2Score 1000 and fStar3Score 2000, a score of
            // 2001 gives 3, 2000 gives 2, 1 gives 1 and 0 gives 0. fStar1Score is not read, so any
            // positive score gives at least 1.
            if (nScore > levelDropParam.fStar3Score)//3 stars
                return 3;
            else if (nScore > levelDropParam.fStar2Score)//2 stars
                return 2;
            else if (nScore > 0)//1 stars
                return 1;
            else
                return 0;

        }
        else
        {
            return 0;
        }
    }
    public float getCurLevelScorePercent(int nLevelID, int nScore)
    {
        bool bExist = m_mapLevelDropParams.ContainsKey(nLevelID);
        if (bExist)
        {
            LEVELDROPPARAM levelDropParam = m_mapLevelDropParams[nLevelID];
            // Returns the score as a fraction of the total, e.g. 1500 of 3000 gives 0.5. The
            // result is not capped at 1.
            return (float)nScore / levelDropParam.fTotalScore;
        }
        else
        {
            return 0.0f;
        }
    }

    public float getCurLevelStarsPercent( int nLevelID, int nStar)
    {
        float fRet = 0.0f;
        bool bExist = m_mapLevelDropParams.ContainsKey(nLevelID);
        if (bExist)
        {
            LEVELDROPPARAM levelDropParam = m_mapLevelDropParams[nLevelID];
            // A star number outside 1 to 3 leaves fRet at 0, the same as an unknown level.
            switch (nStar)
            {
                case 1:
                    {
                        fRet = levelDropParam.fStar1Score / levelDropParam.fTotalScore;
                    }
                    break;
                case 2:
                    {
                        fRet = levelDropParam.fStar2Score / levelDropParam.fTotalScore;
                    }
                    break;
                case 3:
                    {
                        fRet = levelDropParam.fStar3Score / levelDropParam.fTotalScore;
                    }
                    break;
            }
        }
        return fRet;
    }
}
