/*
 * Defines the saved level map formats and a tracker for a level's goals. The serializable classes
 * nest: LevelData and LevelDataMultiLevel hold layers directly or through SubLevelData maps that
 * carry their own size, and each layer is a named list of TileParam entries giving a tag, row,
 * column and fall index. TARGETPARAMS pairs a progress count with a maximum for each goal kind.
 * Each add method raises progress or the maximum, pushes the progress count to
 * LevelDataMapUtil.instance.m_GameSceneUI while it has not passed the maximum, and logs when the
 * two become equal. BEAR, CACHEGAMEOBJECT and subBoardInfo are plain records holding grid, object
 * and board data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
    /// <summary>
    /// Being a struct, a copy of BEAR copies its fields, but useGrids is a reference, so every copy
    /// shares and edits the same list.
    /// </summary>
    public struct BEAR
    {
        public Grid grid;
        public int width;
        public int height;
        public List<Grid> useGrids;
        public bool bFindFlag;
        public bool bHorizontalFlag;
        public float fCenterCol;
        public float fCenterRow;
        /// <summary>
        /// Use this constructor rather than default(BEAR) or new BEAR(), which leave useGrids null
        /// so any Add call would throw; everything except the find flag starts at zero, false or
        /// the default Grid.
        /// </summary>
        public BEAR(bool _bFindFlag)
        {
            this.grid = default(Grid);
            this.width = 0;
            this.height = 0;
            this.useGrids = new List<Grid>();
            this.bFindFlag = _bFindFlag;
            this.bHorizontalFlag = false;
            this.fCenterCol = 0;
            this.fCenterRow = 0;
        }
    }

    [Serializable]
    public class TileParam
    {
        public string strTag;
        public int nRow;
        public int nCol;
        public int nFallIndex;  // 1이면 classic fall
    }

    [Serializable]
    public class LayerData
    {
        public string strLayerName;
        public List<TileParam> listTileParam;
    }

    [Serializable]
    public class SubLevelData
    {
        public string strMapName;
        public int nMapSizex;
        public int nMapSizey;
        public List<LayerData> listLayerData;
    }

    [Serializable]
    public class LevelData
    {
        public int nVersion;
        public int nLevelID;
        public int nMapSizex;
        public int nMapSizey;
        public List<LayerData> listLayerData;
    }

    // 여러개의 맵에 따라 TVDL 설치된 평면 맵
    [Serializable]
    public class LevelDataMultiLevel
    {
        public int nVersion;
        public int nLevelID;
        
        public List<SubLevelData> listSubLevelData;
    }

    // custom prob을 적당히 타일 넣은 후에 넣은 데이터
    [Serializable]
    public class LevelDataMultiLevelCustomProb
    {
        public int nVersion;
        public int nLevelID;

        /// <summary>
        /// Keys are strings mapped to integer values; nothing here fills or reads the map.
        /// </summary>
        public Dictionary<string, int> mapCustomProb;
        public List<SubLevelData> listSubLevelData;
    }

    /// <summary>
    /// Pairs one GameObject with a flag telling whether that object is currently taken.
    /// </summary>
    public class CACHEGAMEOBJECT
    {
        public bool bUsed;
        public GameObject go;
    }

    /// <summary>
    /// Every goal kind has a progress field and a matching nMax field; both start at zero, so the
    /// maximums must be set before the add methods mean anything.
    /// </summary>
    public class TARGETPARAMS
    {
        /// <summary>
        /// Progress counts upward from zero toward nMaxNet; the other goal pairs below follow the
        /// same scheme.
        /// </summary>
        public int nNet;
        public int nMaxNet;

        public int nNetTerrain;
        public int nMaxNetTerrain;

        public int nBear;
        public int nMaxBear;

        public int nElemBear;
        public int nMaxElemBear;

        public int nCocBlack;
        public int nMaxCocBlack;

        public int nCocWhite;
        public int nMaxCocWhite;

        public int nIce;
        public int nMaxIce;

        public int nCookie;
        public int nMaxCookie;

        public int nNut1;
        public int nMaxNut1;

        public int nNut2;
        public int nMaxNut2;

        public int nBalloon;
        public int nMaxBalloon;

        public int nRainbowCake;
        public int nMaxRainbowCake;

        public int nBubble;
        public int nMaxBubble;

        public int nJam;
        public int nMaxJam;

        public int nElem1;
        public int nMaxElem1;

        public int nElem2;
        public int nMaxElem2;

        public int nElem3;
        public int nMaxElem3;

        // 체커 하나당 1씩 추가
        public void addNet()
        {
            nNet++;
            // nValue is what is left to reach the maximum; the UI is only updated while this stays
            // zero or above, so counts past the maximum are never shown.
            int nValue = nMaxNet - nNet;
            if (nValue >= 0)
                LevelDataMapUtil.instance.m_GameSceneUI.SetRemainCount("net", nNet);

           

            // The check is an exact match, so the log fires only on the call that lands on the
            // maximum. With nMaxNet 3, the third call gives nNet 3, nValue 0, shows 3 and logs; a
            // fourth call gives nNet 4, nValue -1, with no update and no log.
            if (nNet == nMaxNet)
            {
                CookieLog.Log("net Target completed");
            }
        }

        // 넷 터레인은 넷을 몇개 터트렸는지를 인자로 던진다. 체커에서 몇개를 터트렸는지를 인자로 던진다.
        public void addNetTerrain(int nOffset)
        {
            // A positive offset adds to progress, while zero or a negative offset is subtracted
            // from the maximum, which raises it by its size. With max 5 and progress 2, passing -3
            // gives max 8, nValue 6, and the UI still shows 2. Passing 0 changes nothing but still
            // refreshes the UI and can log if the two already match.
            if (nOffset > 0)
            {
                nNetTerrain += nOffset;
            }
            else
            {
                nMaxNetTerrain -= nOffset;
            }

            int nValue = nMaxNetTerrain - nNetTerrain;
            if (nValue >= 0)
                LevelDataMapUtil.instance.m_GameSceneUI.SetRemainCount("netTerrain", nNetTerrain);


            // A positive offset can step over the maximum in one call: progress 4, max 5, offset 2
            // gives 6, nValue -1, so neither the UI update nor this log happens.
            if (nNetTerrain == nMaxNetTerrain)
            {
                CookieLog.Log("netTerrain Target completed");
            }
        }

        // 곰 하나당 1씩 추가
        public void addBear()
        {
            nBear++;
            int nValue = nMaxBear - nBear;
            if (nValue >= 0)
                LevelDataMapUtil.instance.m_GameSceneUI.SetRemainCount("bear", nBear);

            if (nBear == nMaxBear)
            {
                CookieLog.Log("Bear Target completed");
            }
        }

        // 엘리먼트 곰 하나당 1씩 추가
        public void addElemBear()
        {
            // Same count, show and log sequence as addBear, under the UI key "elemBear".
            nElemBear++;
            int nValue = nMaxElemBear - nElemBear;
            if (nValue >= 0)
                LevelDataMapUtil.instance.m_GameSceneUI.SetRemainCount("elemBear", nElemBear);

            if (nElemBear == nMaxElemBear)
            {
                CookieLog.Log("ElemBear Target completed");
            }
        }

        // 체커 이벤트이면 양수, 0 또는 음수에 의한 이벤트이면 음수를 적당한 숫자로 채우면 된다.
        public void addCocBlack(int nOffset)
        {
            // Follows the addNetTerrain rule: a positive offset raises nCocBlack, anything else
            // raises nMaxCocBlack by its magnitude; the UI key here is "blackcoc".
            if (nOffset > 0)
            {
                nCocBlack += nOffset;
            }
            else
            {
                nMaxCocBlack -= nOffset;
            }

            int nValue = nMaxCocBlack - nCocBlack;
            if (nValue >= 0)
                LevelDataMapUtil.instance.m_GameSceneUI.SetRemainCount("blackcoc",nCocBlack);
            // As with addNetTerrain, a large positive offset can jump past the maximum and skip
            // this log.
            if (nCocBlack == nMaxCocBlack)
            {
                CookieLog.Log("CocBlack Target completed");
            }
        }

        // 체커 이벤트이면 양수, 0 또는 음수에 의한 이벤트이면 음수를 적당한 숫자로 채우면 된다.
        public void addCocWhite(int nOffset)
        {
            // Same rule as addCocBlack, but it updates the white pair and sends it to the UI under
            // the key "coc".
            if (nOffset > 0)
            {
                nCocWhite += nOffset;              
            }
            else
            {
                nMaxCocWhite -= nOffset;
            }

            int nValue = nMaxCocWhite - nCocWhite;
            if (nValue >= 0)
                LevelDataMapUtil.instance.m_GameSceneUI.SetRemainCount("coc", nCocWhite);

            if (nCocWhite == nMaxCocWhite)
            {
                CookieLog.Log("CocWhite Target completed");
            }
        }

        // ice 하나당 1씩 추가
        public void addIce()
        {
            // Each one-step method from here on repeats addNet's pattern with its own counter and
            // UI key: show while not past the maximum, log on an exact match.
            nIce++;
            int nValue = nMaxIce - nIce;
            if (nValue >= 0)
                LevelDataMapUtil.instance.m_GameSceneUI.SetRemainCount("ice", nIce);


            if (nIce == nMaxIce)
            {
                CookieLog.Log("Ice Target completed");
            }
        }

        // cookie 하나당 1씩 추가
        public void addCookie()
        {
            nCookie++;
            int nValue = nMaxCookie - nCookie;
            if (nValue >= 0)
                LevelDataMapUtil.instance.m_GameSceneUI.SetRemainCount("cookie", nCookie);


            if (nCookie == nMaxCookie)
            {
                CookieLog.Log("Cookie Target completed");

            }
        }

        // balloon 하나당 1씩 추가
        public void addBalloon()
        {
            nBalloon++;
            int nValue = nMaxBalloon - nBalloon;
            if (nValue >= 0)
                LevelDataMapUtil.instance.m_GameSceneUI.SetRemainCount("balloon", nBalloon);

            if (nBalloon == nMaxBalloon)
            {
                CookieLog.Log("Balloon Target completed");
            }
        }

        // rainbowcake 하나당 1씩 추가
        public void addRainbowCake()
        {
            // The UI key is "rainbowcake", all lower case, while the log text uses RainbowCake.
            nRainbowCake++;
            int nValue = nMaxRainbowCake - nRainbowCake;
            if (nValue >= 0)
                LevelDataMapUtil.instance.m_GameSceneUI.SetRemainCount("rainbowcake", nRainbowCake);

            if (nRainbowCake == nMaxRainbowCake)
            {
                CookieLog.Log("RainbowCake Target completed");
            }
        }

        // bubble 하나당 1씩 추가
        public void addBubble()
        {
            nBubble++;
            int nValue = nMaxBubble - nBubble;
            if (nValue >= 0)
                LevelDataMapUtil.instance.m_GameSceneUI.SetRemainCount("bubble", nBubble);

            if (nBubble == nMaxBubble)
            {
                CookieLog.Log("Bubble Target completed");
            }
        }

        // jam 하나당 1씩 추가
        public void addJam()
        {
            nJam++;
            int nValue = nMaxJam - nJam;
            if (nValue >= 0)
                LevelDataMapUtil.instance.m_GameSceneUI.SetRemainCount("jam", nJam);

            if (nJam == nMaxJam)
            {
                CookieLog.Log("Jam Target completed");
            }
        }

        // nut1 하나당 1씩 추가
        public void addNut1()
        {
            // nut1 and nut2 are kept in separate pairs and sent under separate UI keys.
            nNut1++;
            int nValue = nMaxNut1 - nNut1;
            if (nValue >= 0)
                LevelDataMapUtil.instance.m_GameSceneUI.SetRemainCount("nut1", nNut1);


            if (nNut1 == nMaxNut1)
            {
                CookieLog.Log("Nut1 Target completed");

            }
        }

        // nut2 하나당 1씩 추가
        public void addNut2()
        {
            nNut2++;
            int nValue = nMaxNut2 - nNut2;
            if (nValue >= 0)
                LevelDataMapUtil.instance.m_GameSceneUI.SetRemainCount("nut2", nNut2);


            if (nNut2 == nMaxNut2)
            {
                CookieLog.Log("Nut2 Target completed");

            }
        }

        // elem1 하나당 1씩 추가
        public void addElem1()
        {
            // The elem1, elem2 and elem3 counters are independent of nElemBear even though their
            // names are alike.
            nElem1++;
            int nValue = nMaxElem1 - nElem1;
            if (nValue >= 0)
                LevelDataMapUtil.instance.m_GameSceneUI.SetRemainCount("elem1", nElem1);

            if (nElem1 == nMaxElem1)
            {
                CookieLog.Log("Elem1 Target completed");
            }
        }

        // elem2 하나당 1씩 추가
        public void addElem2()
        {
            nElem2++;
            int nValue = nMaxElem2 - nElem2;
            if (nValue >= 0)
                LevelDataMapUtil.instance.m_GameSceneUI.SetRemainCount("elem2", nElem2);

            if (nElem2 == nMaxElem2)
            {
                CookieLog.Log("Elem2 Target completed");
            }
        }

        // elem3 하나당 1씩 추가
        public void addElem3()
        {
            nElem3++;
            int nValue = nMaxElem3 - nElem3;
            if (nValue >= 0)
                LevelDataMapUtil.instance.m_GameSceneUI.SetRemainCount("elem3", nElem3);

            if (nElem3 == nMaxElem3)
            {
                CookieLog.Log("Elem3 Target completed");
            }
        }
    }

    /// <summary>
    /// Every field starts at zero except the size, which is 9 by 9 unless a caller sets m_nWidth or
    /// m_nHeight.
    /// </summary>
    public class subBoardInfo
    {
        public int m_nSubBoardIndex;
        public int m_nCentx;
        public int m_nCenty;
        public int m_nStartx;
        public int m_nStarty;
        public int m_nWidth = 9;
        public int m_nHeight = 9;
    }
}
