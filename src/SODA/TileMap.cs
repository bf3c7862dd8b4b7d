using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SODA
{
	/// <summary>
	/// The board on "Tile Map", "Tile Map1", ...: its layers, drop paths and features, and the play
	/// loop of the current map: taps, the removal of marked tiles, drop and refill, settling, the
	/// turn-end updates, goals and moves, the end of the level, the timers the rules call, and the
	/// level's opening (goals preview and guide). Only the current map (SodaUtil.m_tileMapInstance)
	/// runs its loop.
	/// </summary>
	public class TileMap : MonoBehaviour
	{
		public Vector2 MapSize;
		public Vector2 TileSize;
		public List<TileLayer> TileLayers = new List<TileLayer>();

		public Dictionary<string, TileLayer> m_dictTileLayers = new Dictionary<string, TileLayer>();
		public Dictionary<string, List<Tile>> m_dictTilesDir = new Dictionary<string, List<Tile>>();
		public List<Across> m_acrossVector = new List<Across>();
		public List<BEAR> m_bears = new List<BEAR>();
		public List<WHEEL> m_wheels = new List<WHEEL>();
		public List<Tile> m_listActiveProp5s = new List<Tile>();
		public List<subBoardInfo> m_listSubBoardInfos = new List<subBoardInfo>();

		public enumGameStatus m_enumGameStatus = enumGameStatus.STATUS_NULL;
		/// <summary>
		/// Seconds the board has been still; events that change it set it back to 0.
		/// </summary>
		public float m_fStableTime = 0f;

		// big board: the whole map is MapSize; play happens in a 9x9 window
		public bool m_bBigBoardFlag = false;
		public bool m_bBigBoardMovingFlag = false;
		public int m_nTotalMapWidth = 0;
		public int m_nTotalMapHeight = 0;
		public int m_nCurSubBoardIndex = 0;
		public Grid m_gridSubBoardStart = new Grid(0, 0);
		public Tile m_followNutTile = null;

		public int m_nSubLevelIndex = 0;
		public int m_nCurLevelNut1 = 0;
		private int m_nCurLevelNut2 = 0;

		public bool m_bGuidTime = false;
		public bool m_bGridStableFlag = false;
		public bool m_bNeedCheckTileStatus = false;
		public bool m_bLevelCanDropNewElem = false;
		public bool m_bPlayLandedSound = false;
		public bool m_bUseFishPropTime = false;
		public bool m_bCheckUseProp5 = false;
		public bool m_bTwoProp5Time = false;
		public bool m_bSwapJamProp5 = false;
		public bool m_bSwapTwoProp6Flag = false;
		public bool m_bAutoRowProp = false;
		public bool m_bUseAutoPropFinished = false;
		// set when a blocker of that kind is hit this turn; the kind grows at turn end otherwise
		public bool m_bDelWhiteCocFlag = false;
		public bool m_bDelBlackCocFlag = false;
		public bool m_bRemoveNetTerrainFlag = false;

		private int m_nBusyTimers = 0;
		private bool m_bNeedDrop = false;
		private bool m_bTurnEnd = false;
		// 0 play, 1 moves left turn into boosters, 2 the boosters fire, 3 a panel is open
		private int m_nEndState = 0;
		private int m_nWinRestMoves = 0;
		private GameObject m_goGuide = null;
		private List<GameObject> m_listCells = new List<GameObject>();
		private List<int> m_listCellKeys = new List<int>();

		public static TileMap GetInstance()
		{
			return SodaUtil.m_tileMapInstance;
		}

		// ---------------- set-up ----------------

		/// <summary>
		/// A bear is a group of touching cells with the same tag in the "bear" layer.
		/// </summary>
		public void initBears()
		{
			m_bears.Clear();
			TileLayer layer;
			m_dictTileLayers.TryGetValue("bear", out layer);
			int w = (int)MapSize.x;
			foreach (List<int> group in getTileGroups(layer))
			{
				BEAR bear = new BEAR(false);
				int minRow = int.MaxValue, minCol = int.MaxValue, maxRow = 0, maxCol = 0;
				foreach (int key in group)
				{
					int row = key / w, col = key % w;
					bear.useGrids.Add(new Grid(row, col));
					minRow = System.Math.Min(minRow, row); maxRow = System.Math.Max(maxRow, row);
					minCol = System.Math.Min(minCol, col); maxCol = System.Math.Max(maxCol, col);
				}
				bear.grid = new Grid(minRow, minCol);
				bear.width = maxCol - minCol + 1;
				bear.height = maxRow - minRow + 1;
				bear.bHorizontalFlag = bear.width > bear.height;
				bear.fCenterCol = (minCol + maxCol) / 2f;
				bear.fCenterRow = (minRow + maxRow) / 2f;
				m_bears.Add(bear);
			}
		}

		private List<List<int>> getTileGroups(TileLayer layer)
		{
			List<List<int>> groups = new List<List<int>>();
			if (layer == null)
			{
				return groups;
			}
			int w = (int)MapSize.x;
			Tile[] tiles = layer.Tiles;
			bool[] seen = new bool[tiles.Length];
			for (int k = 0; k < tiles.Length; k++)
			{
				if (seen[k] || tiles[k] == null)
					continue;
				List<int> group = new List<int>();
				group.Add(k);
				seen[k] = true;
				for (int g = 0; g < group.Count; g++)
				{
					int c = group[g];
					int[] next = { c % w > 0 ? c - 1 : -1, c % w < w - 1 ? c + 1 : -1, c - w, c + w };
					foreach (int n in next)
					{
						if (n < 0 || n >= tiles.Length || seen[n] || tiles[n] == null || tiles[n].m_strTag != tiles[c].m_strTag)
							continue;
						seen[n] = true;
						group.Add(n);
					}
				}
				groups.Add(group);
			}
			return groups;
		}

		/// <summary>
		/// Called when the map becomes the one in play: builds its wheels. A later sub-map goes live at
		/// once, since the goals were shown on the first.
		/// </summary>
		public void initTileMap()
		{
			m_wheels.Clear();
			TileLayer layerWheel;
			if (m_dictTileLayers.TryGetValue("wheel", out layerWheel))
			{
				foreach (Tile t in layerWheel.Tiles)
				{
					if (t == null)
						continue;
					t.playWheelDefaultAction();
					// a wheel turns the 2x2 block of its cell, the cell to its left and the two above
					WHEEL wheel = new WHEEL();
					wheel.useGrids.Add(new Grid(t.m_nRow, t.m_nCol));
					wheel.useGrids.Add(new Grid(t.m_nRow, t.m_nCol - 1));
					wheel.useGrids.Add(new Grid(t.m_nRow + 1, t.m_nCol));
					wheel.useGrids.Add(new Grid(t.m_nRow + 1, t.m_nCol - 1));
					m_wheels.Add(wheel);
				}
			}
			if (m_nSubLevelIndex > 0)
			{
				m_enumGameStatus = enumGameStatus.STATUS_RUNNING;
			}
		}

		/// <summary>
		/// New pieces can come in when the head cell of some drop path can take one.
		/// </summary>
		public void initLevelCanDropNewElemFlag()
		{
			m_bLevelCanDropNewElem = false;
			foreach (List<Tile> dirTiles in m_dictTilesDir.Values)
			{
				if (SodaUtil.isCanDropGrid(dirTiles[0].m_nRow, dirTiles[0].m_nCol))
				{
					m_bLevelCanDropNewElem = true;
				}
			}
		}

		/// <summary>
		/// Lays the board's cell background: one sprite per playable (non-meta) cell, picked from
		/// the 16 cell-map sprites by which of its four neighbours (left 1, right 2, down 4, up 8) are
		/// playable too.
		/// </summary>
		public void InitMetaCellMap()
		{
			Sprite[] sprites = LevelDataMapUtil.instance.m_cellMapSprites;
			for (int row = 0; row < MapSize.y; row++)
			{
				for (int col = 0; col < MapSize.x; col++)
				{
					if (!isCellOn(row, col))
						continue;
					int mask = (isCellOn(row, col - 1) ? 1 : 0) | (isCellOn(row, col + 1) ? 2 : 0)
						| (isCellOn(row - 1, col) ? 4 : 0) | (isCellOn(row + 1, col) ? 8 : 0);
					GameObject go = new GameObject("Cell_" + col + "_" + row);
					go.transform.parent = transform;
					go.transform.position = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(col, row));
					SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
					sr.sprite = sprites[mask];
					sr.material = LevelDataMapUtil.instance.m_customCellMapMaskMaterial;
					m_listCells.Add(go);
					m_listCellKeys.Add((int)(MapSize.x * row + col));
				}
			}
		}

		private bool isCellOn(int row, int col)
		{
			return row >= 0 && col >= 0 && row < MapSize.y && col < MapSize.x && !SodaUtil.isMetaGrid(row, col);
		}

		/// <summary>
		/// On a big board only the cells of the window in play are shown.
		/// </summary>
		public void InitBigBoardCellMap()
		{
			for (int i = 0; i < m_listCells.Count; i++)
			{
				int row = m_listCellKeys[i] / (int)MapSize.x, col = m_listCellKeys[i] % (int)MapSize.x;
				m_listCells[i].SetActive(isInSubBoard(row, col));
			}
		}

		public void hideMetaAndDirLayer()
		{
			foreach (string strName in new string[] { "meta", "dir" })
			{
				TileLayer layer;
				if (!m_dictTileLayers.TryGetValue(strName, out layer))
					continue;
				foreach (Tile t in layer.Tiles)
				{
					if (t != null)
						t.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// How many of a goal's pieces the layer holds: tiles whose tag starts with strTag (so "coc"
		/// counts coc1 and coc2, "ice" ice1 and ice2), for "bear" the number of bears, and for "jam"
		/// the cells jam has still to cover (a map is done when jam or meta fills every cell).
		/// </summary>
		public int getTargetNums(TileLayer layer, string strTag)
		{
			if (layer == null)
				return 0;
			if (strTag == "bear")
				return getTileGroups(layer).Count;
			int n = 0;
			for (int k = 0; k < layer.Tiles.Length; k++)
			{
				Tile t = layer.Tiles[k];
				if (strTag == "jam" ? t == null && !SodaUtil.isMetaGrid(k / (int)MapSize.x, k % (int)MapSize.x) : t != null && t.m_strTag.StartsWith(strTag))
					n++;
			}
			return n;
		}

		public int getCurLevelNuts(string strNutTag)
		{
			return strNutTag == "nut1" ? m_nCurLevelNut1 : m_nCurLevelNut2;
		}

		public void addCurLevelNuts(string strNutTag)
		{
			if (strNutTag == "nut1")
				m_nCurLevelNut1++;
			else
				m_nCurLevelNut2++;
		}

		// the 9x9 window in play on a big board (by board marker, or from m_gridSubBoardStart on a
		// board without markers); null on a normal board, whose window is the whole map
		private subBoardInfo getCurSubBoard()
		{
			if (!m_bBigBoardFlag)
				return null;
			if (m_listSubBoardInfos.Count > 0)
				return m_listSubBoardInfos[m_nCurSubBoardIndex];
			subBoardInfo info = new subBoardInfo();
			info.m_nStartx = m_gridSubBoardStart.nCol;
			info.m_nStarty = m_gridSubBoardStart.nRow;
			return info;
		}

		public int getSubBoardStartX()
		{
			subBoardInfo info = getCurSubBoard();
			return info == null ? 0 : info.m_nStartx;
		}

		public int getSubBoardStartY()
		{
			subBoardInfo info = getCurSubBoard();
			return info == null ? 0 : info.m_nStarty;
		}

		// end exclusive
		public int getSubBoardEndX()
		{
			subBoardInfo info = getCurSubBoard();
			return info == null ? (int)MapSize.x : info.m_nStartx + info.m_nWidth;
		}

		public int getSubBoardEndY()
		{
			subBoardInfo info = getCurSubBoard();
			return info == null ? (int)MapSize.y : info.m_nStarty + info.m_nHeight;
		}

		public bool isInSubBoard(int row, int col)
		{
			return row >= getSubBoardStartY() && row < getSubBoardEndY() && col >= getSubBoardStartX() && col < getSubBoardEndX();
		}

		// ---------------- the big board's window ----------------

		// a big board without board markers: the window follows the nut down the map
		private bool isNutScroll()
		{
			return m_bBigBoardFlag && m_listSubBoardInfos.Count == 0;
		}

		/// <summary>
		/// The window of the nut scroll that holds the followed nut on its middle row, within the map.
		/// </summary>
		public Grid getNutWindowStart()
		{
			return new Grid(System.Math.Max(0, System.Math.Min(m_followNutTile.m_nRow - 4, m_nTotalMapHeight - 9)), m_gridSubBoardStart.nCol);
		}

		/// <summary>
		/// The map's position that centres the 9x9 window starting at gridStart on the origin, as
		/// the opening puts each board.
		/// </summary>
		public Vector3 getWindowPos(Grid gridStart)
		{
			return new Vector3(m_nTotalMapWidth / 2f - (gridStart.nCol + 4) - 0.5f, m_nTotalMapHeight / 2f - (gridStart.nRow + 4) - 0.5f, transform.position.z);
		}

		// where the window goes next, if it moves: on to the next board once this one's share of
		// the goals is done, or, in the nut scroll, down until the followed nut, below its middle
		// row, is on that row
		private bool getNextWindow(LevelDataMapUtil util, out int nBoard, out Grid gridStart)
		{
			nBoard = m_nCurSubBoardIndex;
			gridStart = m_gridSubBoardStart;
			if (isNutScroll())
			{
				if (m_followNutTile == null || m_followNutTile.m_nRow >= getSubBoardStartY() + 4 || getSubBoardStartY() == 0)
					return false;
				gridStart = getNutWindowStart();
				return true;
			}
			if (!m_bBigBoardFlag || ++nBoard >= m_listSubBoardInfos.Count || !util.isSubLevelTargetCompleted())
				return false;
			gridStart = new Grid(m_listSubBoardInfos[nBoard].m_nStarty, m_listSubBoardInfos[nBoard].m_nStartx);
			return true;
		}

		// play waits while the map slides the next window to the origin (1.5 s), then goes on there
		// with the moves left
		private void moveWindow(LevelDataMapUtil util, int nBoard, Grid gridStart)
		{
			m_bBigBoardMovingFlag = true;
			m_bGridStableFlag = false;
			util.m_goBigBoardMoveMask.SetActive(true);
			LeanTween.move(gameObject, getWindowPos(gridStart), 1.5f).setEase(LeanTweenType.easeInOutSine).setOnComplete(delegate()
			{
				m_nCurSubBoardIndex = nBoard;
				m_gridSubBoardStart = gridStart;
				InitBigBoardCellMap();
				util.m_goBigBoardMoveMask.SetActive(false);
				m_bBigBoardMovingFlag = false;
			});
		}

		// ---------------- the play loop ----------------

		void Update()
		{
			LevelDataMapUtil util = LevelDataMapUtil.instance;
			if (SodaUtil.m_tileMapInstance != this || m_nEndState == 3
				|| util.m_bSwitchSubLevelFlag || util.m_bPreviewMultiMapFlag || m_bBigBoardMovingFlag)
			{
				return;
			}
			if (m_enumGameStatus == enumGameStatus.STATUS_OVER_MICERUNAWAY)
			{
				showFailed(util);
				return;
			}
			if (m_enumGameStatus != enumGameStatus.STATUS_RUNNING)
				return;

			if (Input.GetMouseButtonDown(0))
			{
				handleClick(util, Camera.main.ScreenToWorldPoint(Input.mousePosition));
			}
			updateBoard(util);
		}

		private void handleClick(LevelDataMapUtil util, Vector3 pos)
		{
			// the guide follows the level that loaded, so a missing level's fallback to level 1
			// gets level 1's guide
			int nLevel = LevelDataMapUtil.instance.m_nLevelID;
			// the guide info of levels 10 and 13: a tap closes it
			if (m_bGuidTime && Util.getGuidCount(nLevel) == 0)
			{
				if (m_goGuide != null)
				{
					Destroy(m_goGuide);
					m_goGuide = null;
					m_bGuidTime = false;
					util.m_GameSceneUI.setSettingButtonEnable(true);
				}
				return;
			}
			if (!m_bGridStableFlag || m_bUseFishPropTime || m_bCheckUseProp5 || m_bTwoProp5Time || m_nEndState != 0)
				return;
			if (!SodaUtil.IsInTileMap(pos))
				return;
			Vector2 grid = SodaUtil.TransformPositionToGridIndex(pos);
			int col = (int)grid.x, row = (int)grid.y;
			if (!isInSubBoard(row, col))
				return;
			// during a guide step only the guided cell takes a tap
			if (m_bGuidTime)
			{
				Grid guideGrid = Util.getGuideHandGrid(nLevel, util.m_nOperateGuidNum + 1);
				if (m_goGuide == null || guideGrid.nRow != row || guideGrid.nCol != col)
					return;
			}

			Tile tile = SodaUtil.getLayerByName("elem").Tiles[(int)(MapSize.x * row + col)];
			if (!CandyBlastUtil.isRightClick(ref tile))
			{
				AudioManager.instance.PlayClickWrongSound();
				return;
			}
			m_bDelWhiteCocFlag = false;
			m_bDelBlackCocFlag = false;
			m_bRemoveNetTerrainFlag = false;
			if (!CandyBlastUtil.operateClick(ref tile))
			{
				AudioManager.instance.PlayClickWrongSound();
				return;
			}
			AudioManager.instance.PlayClickSound();
			util.m_nCurMoves--;
			util.m_GameSceneUI.moveCount = util.m_nCurMoves;
			m_bTurnEnd = true;
			m_bGridStableFlag = false;
			m_fStableTime = 0f;

			if (m_bGuidTime)
			{
				Destroy(m_goGuide);
				m_goGuide = null;
				util.m_nOperateGuidNum++;
				if (util.m_nOperateGuidNum < Util.getGuidCount(nLevel))
				{
					delayShowGuide2Info(0.5f, util.m_nOperateGuidNum + 1);
				}
				else
				{
					m_bGuidTime = false;
					List<Tile> masks;
					if (util.m_mapGuideMaskTiles.TryGetValue("guideMask" + util.m_nOperateGuidNum, out masks))
					{
						foreach (Tile mask in masks)
							mask.gameObject.SetActive(false);
					}
					util.m_GameSceneUI.setSettingButtonEnable(true);
				}
			}
		}

		/// <summary>
		/// One frame of the board: armed colour bombs, removal of marked tiles, then, once nothing
		/// moves or waits, drop and refill, and when all is still the settle (groups marked again,
		/// turn-end updates, goals, the end) and the end bonus.
		/// </summary>
		private void updateBoard(LevelDataMapUtil util)
		{
			finishProp5();
			fireActiveProp5();
			removeNeedRemoveTiles();
			if (isBoardBusy())
			{
				m_bGridStableFlag = false;
				m_fStableTime = 0f;
				m_bNeedDrop = true;
				return;
			}
			if (m_bNeedDrop)
			{
				m_bNeedDrop = false;
				m_bPlayLandedSound = false;
				SodaUtil.dropOldElement_newFunc();
				if (SodaUtil.m_bElemCrossFlag)
				{
					SodaUtil.dropOldCrossElement_newFunc();
				}
				SodaUtil.dropNewElement();
				SodaUtil.sodaNewElement();
				if (isBoardBusy())
					return;
			}
			m_fStableTime += Time.deltaTime;
			if (m_nEndState == 0)
			{
				if (!m_bGridStableFlag)
				{
					m_bGridStableFlag = true;
					onSettle(util);
					return;
				}
				SodaUtil.NutRandomAni();
				SodaUtil.gingerManRandomBlink();
				return;
			}
			// the end of the level goes on while the board is still, so it does not count as settled
			m_bGridStableFlag = false;
			if (m_nEndState == 1)
			{
				// the moves left have turned into boosters: now they fire, top row first
				m_nEndState = 2;
				m_bAutoRowProp = true;
				m_bUseAutoPropFinished = false;
			}
			else if (m_nEndState == 2)
			{
				SodaUtil.useAutoProp();
				if (m_bUseAutoPropFinished)
				{
					if (!startMovesToProp(util))
						showWin(util);
				}
			}
		}

		private bool isBoardBusy()
		{
			if (m_nBusyTimers > 0 || m_bUseFishPropTime || m_bCheckUseProp5 || m_bTwoProp5Time || m_listActiveProp5s.Count > 0)
				return true;
			foreach (TileLayer layer in TileLayers)
			{
				foreach (Tile t in layer.Tiles)
				{
					if (t != null && (t.m_bIsNeedRemove || !t.m_bStableFlag))
						return true;
				}
			}
			return false;
		}

		private void onSettle(LevelDataMapUtil util)
		{
			m_bNeedCheckTileStatus = false;
			CandyBlastUtil.checkTileStatus();
			if (m_bTurnEnd)
			{
				m_bTurnEnd = false;
				turnEnd();
				m_bGridStableFlag = false;
				return;
			}
			if (collectNutsAndBears())
			{
				m_bGridStableFlag = false;
				m_bNeedDrop = true;
				return;
			}
			if (m_nEndState != 0)
				return;
			int nBoard;
			Grid gridStart;
			if (util.isLevelTargetFinished())
			{
				AudioManager.instance.PlayTobeWinSound();
				m_nEndState = 1;
				m_nWinRestMoves = util.m_nCurMoves;
				m_bGridStableFlag = false;
				startMovesToProp(util);
			}
			else if (util.m_nCurMapIndex < util.m_nTotalSubLevelNum - 1 && util.isSubLevelTargetCompleted())
			{
				util.playNextSubLevel();
			}
			else if (getNextWindow(util, out nBoard, out gridStart))
			{
				moveWindow(util, nBoard, gridStart);
			}
			else if (util.m_nCurMoves <= 0)
			{
				showFailed(util);
			}
			else if (!CandyBlastUtil.isCanMatchOperate())
			{
				shuffle();
			}
		}

		/// <summary>
		/// After a clearing tap, once the board is still: blockers not hit this turn grow, gingermen
		/// climb and the missing ones come back, wheels turn.
		/// </summary>
		private void turnEnd()
		{
			if (!m_bDelWhiteCocFlag)
				SodaUtil.growWhiteCoc();
			if (!m_bDelBlackCocFlag)
				SodaUtil.growBlackCoc();
			if (!m_bRemoveNetTerrainFlag)
				SodaUtil.growNetTerrain();
			SodaUtil.resetGingermanFlag();
			int nGingermen = SodaUtil.getCurLevelGingerMans();
			for (int i = 0; i < nGingermen && m_enumGameStatus == enumGameStatus.STATUS_RUNNING; i++)
			{
				SodaUtil.updateGingerman();
			}
			if (m_enumGameStatus == enumGameStatus.STATUS_RUNNING)
				refreshGingermen();
			SodaUtil.UpdateWheelElem();
		}

		// the level keeps Util.getRefreshGingerManValue gingermen: a missing one comes back on a
		// "gingerPos" cell in place of its plain piece; a new one's update flag is set, so it
		// climbs from the next turn
		private void refreshGingermen()
		{
			TileLayer layerPos = SodaUtil.getLayerByName("gingerPos");
			if (layerPos == null)
				return;
			TileLayer layerElem = SodaUtil.getLayerByName("elem");
			int nMissing = Util.getRefreshGingerManValue(LevelDataMapUtil.instance.m_nLevelID) - SodaUtil.getCurLevelGingerMans();
			for (int row = getSubBoardStartY(); row < getSubBoardEndY() && nMissing > 0; row++)
			{
				for (int col = getSubBoardStartX(); col < getSubBoardEndX() && nMissing > 0; col++)
				{
					int key = (int)(MapSize.x * row + col);
					Tile t = layerElem.Tiles[key];
					if (layerPos.Tiles[key] == null || t == null || !Util.isNeedScaleElem(t.m_strTag) || !t.isCanMove())
						continue;
					Tile man = SodaUtil.getTileByTag(SodaUtil.getRandomGingermanTag());
					if (man == null)
						return;
					SodaUtil.replaceTileSrcToDes(t, ref man);
					man.playGingermanBreath();
					nMissing--;
				}
			}
		}

		// nuts on an exit cell ("nutOut" in the nutInfo layer, else the window's bottom row; in the
		// nut scroll a window above the map's bottom moves first) and freed bears are collected; a
		// followed nut that is out hands on to the next
		private bool collectNutsAndBears()
		{
			bool bFound = false;
			TileLayer layerElem = SodaUtil.getLayerByName("elem");
			TileLayer layerNutInfo = SodaUtil.getLayerByName("nutInfo");
			for (int key = 0; key < layerElem.Tiles.Length; key++)
			{
				Tile tile = layerElem.Tiles[key];
				if (tile == null || !tile.m_strTag.Contains("nut"))
					continue;
				Tile info = layerNutInfo != null ? layerNutInfo.Tiles[key] : null;
				if (info != null ? info.m_strTag != "nutOut" : tile.m_nRow != getSubBoardStartY() || isNutScroll() && getSubBoardStartY() > 0)
					continue;
				layerElem.Tiles[key] = null;
				if (tile == m_followNutTile)
					m_followNutTile = LevelDataMapUtil.instance.getFollowNutTile();
				collectTile(tile);
				AudioManager.instance.PlayTargetCollectedSound();
				bFound = true;
			}

			SodaUtil.CheckBearFlag();
			TileLayer layerBear = SodaUtil.getLayerByName("bear");
			foreach (BEAR bear in m_bears)
			{
				if (!bear.bFindFlag || layerBear == null)
					continue;
				Tile first = null;
				foreach (Grid grid in bear.useGrids)
				{
					int key = (int)(MapSize.x * grid.nRow + grid.nCol);
					Tile t = layerBear.Tiles[key];
					if (t == null)
						continue;
					layerBear.Tiles[key] = null;
					if (first == null)
						first = t;
					else
						Destroy(t.gameObject);
				}
				if (first != null)
				{
					collectTile(first);
					AudioManager.instance.PlayRabbit2Sound();
					bFound = true;
				}
			}
			return bFound;
		}

		// ---------------- removal ----------------

		/// <summary>
		/// Every tile marked m_bIsNeedRemove leaves its layer once it is still; a multi-hit blocker
		/// (ice2, coc2, cookie2, trans2, ...) steps down to the tag one lower instead.
		/// </summary>
		private void removeNeedRemoveTiles()
		{
			foreach (TileLayer layer in TileLayers)
			{
				for (int key = 0; key < layer.Tiles.Length; key++)
				{
					Tile tile = layer.Tiles[key];
					if (tile != null && tile.m_bIsNeedRemove && tile.m_bStableFlag)
						removeOneTile(tile, layer, key, true);
				}
			}
		}

		private void removeOneTile(Tile tile, TileLayer layer, int key, bool bSound)
		{
			string strLayer = layer.gameObject.name;
			string strTag = tile.m_strTag;
			layer.Tiles[key] = null;
			m_fStableTime = 0f;
			m_bNeedDrop = true;
			if (bSound)
				playBreakSound(strLayer, strTag);
			if (strLayer == "coc")
			{
				if (strTag == "blackcoc")
					m_bDelBlackCocFlag = true;
				else
					m_bDelWhiteCocFlag = true;
			}
			if (strLayer == "netTerrain")
				m_bRemoveNetTerrainFlag = true;

			int nLevel = strTag[strTag.Length - 1] - '0';
			if (strLayer != "elem" && nLevel > 1 && nLevel <= 9)
			{
				Tile lower = SodaUtil.getTileByTag(strTag.Substring(0, strTag.Length - 1) + (nLevel - 1));
				if (lower != null)
				{
					addScore(SodaUtil.getScore(strTag));
					placeTile(lower, layer, key, tile.m_dirTag);
					Destroy(tile.gameObject);
					return;
				}
			}
			if (strLayer == "elem")
			{
				if (tile.isBottleElem())
				{
					SodaUtil.useSodaBottle(tile);
				}
				if (tile.m_enumRewardPropType != enumPROPTYPE.PropType_NULL)
				{
					Tile prop = SodaUtil.getTileByTag(tile.getRewardPropTag());
					prop.m_enumPropType = tile.m_enumRewardPropType;
					placeTile(prop, layer, key, tile.m_dirTag);
					prop.play5Elementbreath();
				}
			}
			collectTile(tile);
		}

		public void placeTile(Tile tile, TileLayer layer, int key, string strDirTag)
		{
			int row = key / (int)MapSize.x, col = key % (int)MapSize.x;
			tile.m_nRow = row;
			tile.m_nCol = col;
			tile.m_dirTag = strDirTag;
			tile.gameObject.name = "Tile_" + col + "_" + row;
			tile.transform.position = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(col, row));
			layer.Tiles[key] = tile;
		}

		/// <summary>
		/// A tile that has left its layer: it counts toward its goal in both trackers, scores, and
		/// shrinks away.
		/// </summary>
		private void collectTile(Tile tile)
		{
			string strTag = tile.m_strTag;
			addScore(SodaUtil.getScore(strTag));
			string strKey = LevelTargetInfoLoader.getInstance().getTargetKeyByTag(strTag);
			if (strKey != string.Empty)
			{
				LevelDataMapUtil.instance.addCollectTargetNum(strTag, 1, 0);
				TARGETPARAMS tp = LevelDataMapUtil.instance.m_targetParams;
				switch (strKey)
				{
					case "net": tp.addNet(); break;
					case "netTerrain": tp.addNetTerrain(1); break;
					case "bear": tp.addBear(); break;
					case "elemBear": tp.addElemBear(); break;
					case "blackcoc": tp.addCocBlack(1); break;
					case "coc": tp.addCocWhite(1); break;
					case "ice": tp.addIce(); break;
					case "cookie": tp.addCookie(); break;
					case "balloon": tp.addBalloon(); break;
					case "rainbowcake": tp.addRainbowCake(); break;
					case "bubble": tp.addBubble(); break;
					case "jam": tp.addJam(); break;
					case "nut1": tp.addNut1(); break;
					case "nut2": tp.addNut2(); break;
					case "elem1": tp.addElem1(); break;
					case "elem2": tp.addElem2(); break;
					case "elem3": tp.addElem3(); break;
				}
			}
			if (tile.m_bEnableDelScale && tile.gameObject.activeSelf)
			{
				LeanTween.scale(tile.gameObject, Vector3.zero, 0.2f);
				Destroy(tile.gameObject, 0.2f);
			}
			else
			{
				Destroy(tile.gameObject);
			}
		}

		private void playBreakSound(string strLayer, string strTag)
		{
			switch (strLayer)
			{
				case "ice": AudioManager.instance.PlayIceBreakSound(strTag == "ice2" ? 2 : 1); break;
				case "bubble": AudioManager.instance.PlayIceBreakSound(1); break;
				case "coc": AudioManager.instance.PlayChocolateBreakSound(); break;
				case "net": case "netTerrain": AudioManager.instance.PlayNetBreakSound(); break;
				case "trans": AudioManager.instance.PlayBeeGlueSound(); break;
				// cookie2 loses its loop, cookie1 (the box) breaks
				case "cookie":
					if (strTag == "cookie2")
						AudioManager.instance.PlayCookieLoopBreakSound();
					else
						AudioManager.instance.PlayBoxBreakSound();
					break;
				case "elem":
					if (strTag == "rainbowcake")
						AudioManager.instance.PlayCakeBreakSound();
					break;
			}
		}

		/// <summary>
		/// Removes a tile at once (a booster's hit); the caller has played its sound.
		/// </summary>
		public void removeTile(GameObject go)
		{
			Tile tile = go.GetComponent<Tile>();
			int key = (int)(MapSize.x * tile.m_nRow + tile.m_nCol);
			foreach (TileLayer layer in TileLayers)
			{
				if (layer.Tiles[key] == tile)
				{
					removeOneTile(tile, layer, key, false);
					return;
				}
			}
		}

		/// <summary>
		/// A piece struck by the colour bomb's lightning: a plain one shrinks away, a booster that
		/// replaces one pops in.
		/// </summary>
		public void scaleTileAnimation(GameObject go)
		{
			Tile tile = go.GetComponent<Tile>();
			if (tile != null && tile.m_enumPropType == enumPROPTYPE.PropType_NULL)
			{
				SodaUtil.markTileNeedRemove(ref tile);
				return;
			}
			Vector3 scale = go.transform.localScale;
			go.transform.localScale = scale * 0.5f;
			LeanTween.scale(go, scale, 0.2f);
		}

		// the colour bomb's strikes have all arrived and the net and netTerrain they broke have
		// gone: the boosters that replaced struck pieces fire (a fish still under its net could
		// not fly and would stay unstable)
		private void finishProp5()
		{
			if (!m_bCheckUseProp5)
				return;
			TileLayer layerElem = SodaUtil.getLayerByName("elem");
			foreach (Tile t in layerElem.Tiles)
			{
				if (t != null && (!t.m_bUseProp5Complete || t.m_bUsedProp5Flag && !t.isCanMove()))
					return;
			}
			m_bCheckUseProp5 = false;
			foreach (Tile t in layerElem.Tiles)
			{
				if (t == null || !t.m_bUsedProp5Flag)
					continue;
				t.m_bUsedProp5Flag = false;
				if (t.m_enumPropType != enumPROPTYPE.PropType_NULL)
					SodaUtil.useProp(t);
			}
		}

		// colour bombs armed by another booster's hit go off one at a time
		private void fireActiveProp5()
		{
			if (m_bCheckUseProp5 || m_listActiveProp5s.Count == 0)
				return;
			Tile tile = m_listActiveProp5s[0];
			if (tile != null && !tile.m_bStableFlag)
				return;
			m_listActiveProp5s.RemoveAt(0);
			// a bomb armed twice has already gone off the first time
			if (tile != null && !tile.m_bIsNeedRemove && tile.m_enumPropType == enumPROPTYPE.PropType_5)
				SodaUtil.useProp(tile);
		}

		private void shuffle()
		{
			List<Tile> tiles = new List<Tile>();
			getAllBasicTiles(ref tiles);
			AudioManager.instance.PlayShuffleSound();
			while (tiles.Count > 0)
			{
				Tile t1 = takeRandom(tiles);
				if (tiles.Count == 0)
				{
					SodaUtil.SuffleSingleTile(ref t1);
					break;
				}
				Tile t2 = takeRandom(tiles);
				SodaUtil.SuffleSwapTwoTile(ref t1, ref t2);
			}
		}

		private Tile takeRandom(List<Tile> tiles)
		{
			int i = Random.Range(0, tiles.Count);
			Tile t = tiles[i];
			tiles.RemoveAt(i);
			return t;
		}

		/// <summary>
		/// The plain pieces (elem1..elem7) in play that nothing covers.
		/// </summary>
		public void getAllBasicTiles(ref List<Tile> tiles)
		{
			TileLayer layerElem = SodaUtil.getLayerByName("elem");
			for (int row = getSubBoardStartY(); row < getSubBoardEndY(); row++)
			{
				for (int col = getSubBoardStartX(); col < getSubBoardEndX(); col++)
				{
					Tile t = layerElem.Tiles[(int)(MapSize.x * row + col)];
					if (t != null && Util.isNeedScaleElem(t.m_strTag) && !t.m_bIsNeedRemove && t.isCanMove())
						tiles.Add(t);
				}
			}
		}

		public void addScore(int nScore)
		{
			LevelDataMapUtil.instance.m_nTotalScore += nScore;
		}

		// ---------------- growth ----------------

		/// <summary>
		/// Coc grows on the cell: coc1 over a piece (the piece goes), coc2 over a coc1, blackcoc
		/// over a piece or a white coc. A new coc raises its goal.
		/// </summary>
		public void handleGrowCOC(int nKey, string strCocTag)
		{
			TileLayer layerCoc = SodaUtil.getLayerByName("coc");
			TileLayer layerElem = SodaUtil.getLayerByName("elem");
			Tile old = layerCoc.Tiles[nKey] != null ? layerCoc.Tiles[nKey] : layerElem.Tiles[nKey];
			string strDirTag = SodaUtil.getDirTagByGrid(nKey / (int)MapSize.x, nKey % (int)MapSize.x);
			if (old != null)
			{
				if (old == layerElem.Tiles[nKey])
					layerElem.Tiles[nKey] = null;
				Destroy(old.gameObject);
			}
			placeTile(SodaUtil.getTileByTag(strCocTag), layerCoc, nKey, strDirTag);
			if (strCocTag == "coc1")
				LevelDataMapUtil.instance.m_targetParams.addCocWhite(-1);
			else if (strCocTag == "blackcoc")
				LevelDataMapUtil.instance.m_targetParams.addCocBlack(-1);
			AudioManager.instance.PlayChocolateGrowSound();
		}

		/// <summary>
		/// NetTerrain spreads over the cell's piece and raises its goal.
		/// </summary>
		public void handleGrowNetTerrain(int nKey)
		{
			TileLayer layer = SodaUtil.getLayerByName("netTerrain");
			string strDirTag = SodaUtil.getDirTagByGrid(nKey / (int)MapSize.x, nKey % (int)MapSize.x);
			placeTile(SodaUtil.getTileByTag("netTerrain"), layer, nKey, strDirTag);
			LevelDataMapUtil.instance.m_targetParams.addNetTerrain(-1);
		}

		// ---------------- the end ----------------

		// the moves left turn into boosters; false when there is nothing to turn
		private bool startMovesToProp(LevelDataMapUtil util)
		{
			List<Tile> tiles = new List<Tile>();
			getAllBasicTiles(ref tiles);
			if (util.m_nCurMoves <= 0 || tiles.Count < 2 || !SodaUtil.restMoveToProp())
				return false;
			m_nEndState = 1;
			return true;
		}

		private void showWin(LevelDataMapUtil util)
		{
			m_nEndState = 3;
			m_bGridStableFlag = true;
			int nLevel = util.m_nLevelID;
			int nScore = util.m_nTotalScore;
			int nStars = LevelDropParamLoader.getInstance().getStarByScore(nLevel, nScore);
			DBHandler.instance.SetMaxPassedLevel(nLevel);
			Util.FLURRYPARAM fp = new Util.FLURRYPARAM();
			fp.reset();
			fp.nGameLevelID = nLevel;
			fp.nStars = nStars;
			fp.nWinGameRestMoves = m_nWinRestMoves;
			Util.setFlurryInfo("win", fp);
			Util.AdjustTrackLevelEvent(nLevel);
			LevelCompleteScript.CreateAndShow(util.m_GameSceneUI.transform, nStars, nScore);
		}

		private void showFailed(LevelDataMapUtil util)
		{
			AudioManager.instance.PlayTobeFailSound();
			m_nEndState = 3;
			m_bGridStableFlag = true;
			Util.FLURRYPARAM fp = new Util.FLURRYPARAM();
			fp.reset();
			fp.nGameLevelID = util.m_nLevelID;
			Util.setFlurryInfo("fail", fp);
			FailedPanelScript.CreateAndShow(util.m_GameSceneUI.transform, util.m_targetInfoList);
		}

		// ---------------- timers and tween targets ----------------

		// calls action after the delay; a busy timer holds the board unsettled until it fires
		private void delayDo(float fDelay, System.Action action, bool bBusy)
		{
			if (bBusy)
				m_nBusyTimers++;
			StartCoroutine(delayRun(fDelay, action, bBusy));
		}

		private IEnumerator delayRun(float fDelay, System.Action action, bool bBusy)
		{
			yield return new WaitForSeconds(fDelay);
			if (bBusy)
				m_nBusyTimers--;
			action();
		}

		public void delayRemoveElem(Tile tile, float fDelay)
		{
			delayDo(fDelay, delegate
			{
				if (tile != null)
					SodaUtil.markTileNeedRemove(ref tile);
			}, true);
		}

		public void delaySetElemStableFlag(float fDelay, Tile tile)
		{
			delayDo(fDelay, delegate
			{
				if (tile != null)
					tile.m_bStableFlag = true;
			}, true);
		}

		/// <summary>
		/// The end of a wheel turn: obj is object[]{Tile, TILEPOINT}; the piece rests on the point at
		/// its normal scale.
		/// </summary>
		public void delayResetScale(object obj)
		{
			object[] array = obj as object[];
			Tile tile = array[0] as Tile;
			TILEPOINT point = array[1] as TILEPOINT;
			if (tile == null)
				return;
			float fScale = Util.isNeedScaleElem(tile.m_strTag) ? Config.ELEMSCALE : 1f;
			tile.transform.position = point.pos;
			tile.transform.localScale = new Vector3(fScale, fScale, 1f);
			tile.m_bStableFlag = true;
		}

		/// <summary>
		/// The colour bomb's tile (obj, its GameObject) goes off and leaves the board when its scale
		/// tween ends.
		/// </summary>
		public void removeProp5(object obj)
		{
			GameObject go = obj as GameObject;
			Tile tile = go != null ? go.GetComponent<Tile>() : null;
			AudioManager.instance.PlayColorBombSound();
			if (tile != null)
				SodaUtil.markTileNeedRemove(ref tile);
		}

		/// <summary>
		/// A shuffled piece waits at the centre, then flies to its cell (obj is
		/// object[]{Tile, TILEPOINT centre, TILEPOINT cell}).
		/// </summary>
		public void delayShuffle(object obj, float fDelay)
		{
			object[] array = obj as object[];
			Tile tile = array[0] as Tile;
			TILEPOINT target = array[1] as TILEPOINT;
			TILEPOINT current = array[2] as TILEPOINT;
			delayDo(fDelay, delegate
			{
				if (tile == null)
					return;
				float fTime = SodaUtil.getShuffleTime2(Vector3.Distance(target.pos, current.pos));
				LeanTween.move(tile.gameObject, current.pos, fTime).setEase(LeanTweenType.easeInQuad)
					.setOnComplete(SodaUtil.resetSuffleTileFlag).setOnCompleteParam(tile.gameObject);
			}, true);
		}

		public void handleProp55Timer(float fDelay, int nRadius, int nCol, int nRow)
		{
			delayDo(fDelay, delegate { SodaUtil.handleCircleRemoveElem(nRadius, nCol, nRow); }, true);
		}

		public void handleMovesToPropTimer(float fDelay, List<Tile> allBasicTiles, List<int> randomIndexs, int nIndex)
		{
			if (nIndex >= randomIndexs.Count)
				return;
			delayDo(fDelay, delegate { SodaUtil.handleMovesToProp(allBasicTiles, randomIndexs, nIndex); }, true);
		}

		public void delayPlayCreateItemSound(float fDelay)
		{
			delayDo(fDelay, delegate { AudioManager.instance.PlayCreateItemSound(); }, false);
		}

		public void delayPlayMergeItemSound(float fDelay)
		{
			delayDo(fDelay, delegate { AudioManager.instance.PlayMergeItemSound(); }, false);
		}

		public void delayPlayTwoUFOBlastSound(float fDelay)
		{
			delayDo(fDelay, delegate { AudioManager.instance.PlayTwoUFOBlastSound(); }, false);
		}

		// ---------------- the opening ----------------

		/// <summary>
		/// After the delay the level's goals are shown with the intro sound and play goes live.
		/// </summary>
		public void delayShowPreviewTarget(float fDelay)
		{
			delayDo(fDelay, delegate
			{
				LevelDataMapUtil.instance.m_GameSceneUI.ShowTargetPreview();
				AudioManager.instance.PlayIntroSound();
				m_enumGameStatus = enumGameStatus.STATUS_RUNNING;
			}, false);
		}

		/// <summary>
		/// The guide info of levels 10 and 13, shown after the delay; a tap closes it.
		/// </summary>
		public void delayShowGuideInfo(float fDelay)
		{
			delayDo(fDelay, delegate { m_goGuide = createGuidePanel("prefabs/Panel/GuidInfoPanel", LevelDataMapUtil.instance.m_GameSceneUI.transform.position); }, false);
		}

		/// <summary>
		/// Guide step nGuideIndex of levels 1 to 7: after the delay, once the board is still, the
		/// step's mask and the guide panel (its hand on the guided cell) are shown; until the guided
		/// cell is tapped no other tap is taken.
		/// </summary>
		public void delayShowGuide2Info(float fDelay, int nGuideIndex)
		{
			m_bGuidTime = true;
			StartCoroutine(showGuide2Info(fDelay, nGuideIndex));
		}

		private IEnumerator showGuide2Info(float fDelay, int nGuideIndex)
		{
			yield return new WaitForSeconds(fDelay);
			while (!m_bGridStableFlag)
				yield return null;
			int nLevel = LevelDataMapUtil.instance.m_nLevelID;
			if (nGuideIndex > 1)
				LevelDataMapUtil.instance.initGuideMaskLayer(nGuideIndex);
			m_goGuide = createGuidePanel(Util.getGuide2PanelPath(nLevel, nGuideIndex), Util.getGuideInfoPos(nLevel, nGuideIndex));
			m_goGuide.transform.FindChild("hand").position = Util.getGuideHandPos(nLevel, nGuideIndex);
		}

		private GameObject createGuidePanel(string strPath, Vector3 pos)
		{
			GameObject go = Instantiate(Resources.Load(strPath) as GameObject);
			go.transform.SetParent(LevelDataMapUtil.instance.m_GameSceneUI.transform);
			go.transform.position = pos;
			return go;
		}
	}
}
