/*
 * Builds a match-three level scene from a serialized level asset, then runs its opening animation
 * and keeps track of its targets. Start picks a level ID, and InitCreate deserializes one of that
 * level's map files into the child objects "Tile Map", "Tile Map1" and so on.
 * initLevelAllMapParams then fills each map's direction and element layers and sums the goals into
 * m_targetParams and m_targetInfoList. Next, either a big-board flight or a slide-through preview
 * of the sub-maps runs, and its tween callback makes a map playable through initRunTileMap or
 * initBigBoardRunInfo. The later public methods read and update the shared target list while the
 * level runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using SODA;

public partial class LevelDataMapUtil : MonoBehaviour
{
	public GameObject m_objEffectDir;

	/// <summary>
	/// Filled in the inspector. Start puts all 16 entries into m_dictCellMapSprites keyed by sprite
	/// name, so every slot must be set and the names must differ, because Dictionary.Add throws on
	/// a repeated key.
	/// </summary>
	public Sprite[] m_cellMapSprites = new Sprite[16];
	public Dictionary<string, Sprite> m_dictCellMapSprites = new Dictionary<string, Sprite>();

	/// <summary>
	/// Indexed by name in Start in the same way, over all 35 slots, into m_dictElemLogoSprites. The
	/// same rules on set slots and distinct names apply.
	/// </summary>
	public Sprite[] m_elemLogoSprites = new Sprite[35];
	public Dictionary<string, Sprite> m_dictElemLogoSprites = new Dictionary<string, Sprite>();

	/// <summary>
	/// Loaded from Resources and given their custom shaders in Start. initGuideMaskLayer puts the
	/// guide mask material on the tiles of each guide step.
	/// </summary>
	public Material m_customGuideMaskMaterial;
	public Material m_customSpriteMaterial;
	public Material m_customSpriteMaskMaterial;
	public Material m_customCellMapMaskMaterial;

	public Material m_spriteDefaultMaterial;

	public GameSceneUIScript m_GameSceneUI;
	public UnityEngine.Canvas m_CanvasRender;
	public TileSetManager m_tileSetManager;


	/// <summary>
	/// Set by ParseListSubLevelData when a level has a single sub-level wider or taller than 9
	/// cells. Start then runs the board flight instead of the sub-map preview.
	/// </summary>
	public bool m_bBigBoardFlag = false;
	public int m_nCurSubBoardIndex = 0;
	public GameObject m_goBigBoardMoveMask = null;
	public GameObject m_goSoda1 = null;

	public int m_nTotalScore = 0;
	public float m_fPlayingTime = 0.0f;
	public int m_nLevelID = 0;
	/// <summary>
	/// Map in play. initLevelAllMapParams reassigns it for each map, so after setup it points at
	/// the last map until initRunTileMap or initRunBigBoard selects the map to play.
	/// </summary>
	public TileMap m_curTileMap = null;
	/// <summary>
	/// Index of the sub-map in play. Child names are "Tile Map" for index 0 and "Tile Map" plus the
	/// index otherwise, so index 2 is "Tile Map2".
	/// </summary>
	public int m_nCurMapIndex = 0;
	/// <summary>
	/// Set from the level's drop parameters only when map 0 or a big board starts, so the remaining
	/// moves carry over when playNextSubLevel switches maps.
	/// </summary>
	public int m_nCurMoves = 0;
	public bool m_bWaitingPlayNextSubLevel = false;
	public int m_nTotalSubBoardNum = 1;// only for big board
	/// <summary>
	/// Number of sub-maps in the loaded level. It stays 1 for version-1 data and for a big board.
	/// </summary>
	public int m_nTotalSubLevelNum = 1;
	/// <summary>
	/// Raised while a preview or sub-map switch animation runs; initRunTileMap clears it once a map
	/// is playable.
	/// </summary>
	public bool m_bSwitchSubLevelFlag = false;
	/// <summary>
	/// Raised in Start for levels that are not big boards, and cleared when the preview reaches map
	/// 0.
	/// </summary>
	public bool m_bPreviewMultiMapFlag = false;
	public bool m_bFlyTargetTimeFlag = false;
	public int m_nOperateGuidNum = 0;

	/// <summary>
	/// One entry per target key, summed over all sub-maps. Entries are shared references, so
	/// changing the value that isTargetInfoInList hands back changes the list itself.
	/// </summary>
	public List<TargetInfo> m_targetInfoList = new List<TargetInfo>();
	/// <summary>
	/// Holds the per-type maximums summed by initTargetParams, and the collected counts that
	/// isTargetFinished compares against them.
	/// </summary>
	public TARGETPARAMS m_targetParams = new TARGETPARAMS();

	/// <summary>
	/// Replaced by the level's own probability table when the asset is in the custom-probability
	/// format; otherwise it keeps its empty default.
	/// </summary>
	public Dictionary<string, int> m_mapCustomProb = new Dictionary<string, int>();
	/// <summary>
	/// Maps each guide-mask tag to its tiles. ParseListSubLevelData fills it from sub-map 0 only,
	/// and initGuideMaskLayer reads it by "guideMask" plus a step number.
	/// </summary>
	public Dictionary<string, List<Tile>> m_mapGuideMaskTiles = new Dictionary<string, List<Tile>>();


	/// <summary>
	/// Set by the first instance to run Awake; later instances leave it pointing at that first one.
	/// </summary>
	public static LevelDataMapUtil instance = null;

	public void Awake()
	{
		if (instance == null) {
			instance = this;
		}
		// Clearing the editor flag lets initLevelAllMapParams send the target info to the game UI.
		Config.EDITOR_FLAG = false;
		// Reserves room for 2600 simultaneous tweens in LeanTween before the preview and board
		// tweens are created.
		LeanTween.init (2600);
	}

	/// <summary>
	/// Sum of both nut maximums. previewBigBoardMap_nut uses it to choose: exactly 1 gives the
	/// single-nut scroll, more than 1 gives the multi-nut path, and 0 makes it return early.
	/// </summary>
	public int getTotalCollectNuts(){
		return m_targetParams.nMaxNut1 + m_targetParams.nMaxNut2;
	}

	// Use this for initialization
	void Start ()
	{
		// Container object for effects, created as a child of this object and named effectDir.
		m_objEffectDir = new GameObject ();
		m_objEffectDir.transform.SetParent (this.transform);
		m_objEffectDir.name = "effectDir";
		// Each material is loaded from Resources and then given its custom shader by name at
		// runtime. The as cast yields null if the asset is not a Material.
		m_customGuideMaskMaterial = Resources.Load("Materials/desssMask") as Material;
		m_customGuideMaskMaterial.shader = Shader.Find ("Custom/DestinationOutMask");

		m_customSpriteMaterial = Resources.Load ("Materials/customSprite") as Material;
		m_customSpriteMaterial.shader = Shader.Find ("Custom/Sprite");
		m_customSpriteMaskMaterial = Resources.Load ("Materials/customSpriteMask") as Material;
		m_customSpriteMaskMaterial.shader = Shader.Find ("Custom/SpriteMask");
		m_customCellMapMaskMaterial = Resources.Load ("Materials/CellMapMask") as Material;
		m_customCellMapMaskMaterial.shader = Shader.Find ("Custom/CellMapMask");

		m_spriteDefaultMaterial = Resources.Load ("Materials/ui_default") as Material;

		// Runs before any level is parsed.
		LoadTileSetManager ();

		// The scene object named Canvas must carry both a GameSceneUIScript and a Canvas; the move
		// count is written into that UI at the end of Start.
		GameObject goCanvas = GameObject.Find("Canvas");
		m_GameSceneUI = goCanvas.GetComponent<GameSceneUIScript>();
		m_CanvasRender = goCanvas.GetComponent<UnityEngine.Canvas> ();

		for (int i = 0; i < 16; ++i) {
			m_dictCellMapSprites.Add (m_cellMapSprites[i].name, m_cellMapSprites [i]);
		}
		for (int i = 0; i < 35; ++i) {
			m_dictElemLogoSprites.Add (m_elemLogoSprites[i].name, m_elemLogoSprites [i]);
		}

		// Level choice with fallbacks. In a normal build with RamData.level 5, level 5 is tried
		// first, and level 1 if its asset is missing. With the non-release flag pair on, levels
		// 204, 5 and 1 are tried in that order.
		int levelid = RamData.level;

		if (Config.EMILYFLAG && !Config.RELEASE_VERSION) 
		{
			levelid += 199;
		}
		bool levelCreateFlag = InitCreate (levelid);

		if (!levelCreateFlag) 
		{
			if (Config.EMILYFLAG && !Config.RELEASE_VERSION) 
			{
				levelid -= 199;
			} 
			else 
			{
				levelid = 1;
			}
			levelCreateFlag = InitCreate (levelid);
			// A second miss on a level other than 1 falls back to level 1. The result of this last
			// attempt is not checked.
			if (!levelCreateFlag && levelid != 1)
			{
				levelid = 1;
				InitCreate (levelid);
			}
		}
		// Stored after the fallbacks, because each InitCreate attempt also writes m_nLevelID.
		m_nLevelID = levelid;
		// The chosen level's drop properties are set up before initLevelAllMapParams fills the
		// maps.
		LevelDropParamLoader.getInstance ().initBaseDropElemProp (levelid);

		// Has to come after InitCreate, because it walks the same Tile Map children that
		// InitCreate built.
		initLevelAllMapParams ();
		if (m_bBigBoardFlag) 
		{
			m_nCurSubBoardIndex = 0;
			// initRunBigBoard starts a tween and returns at once, so the two calls below run
			// before the board flight ends.
			initRunBigBoard ();
			m_curTileMap.initLevelCanDropNewElemFlag ();
			CandyBlastUtil.checkTileStatus ();
		}
		else {
			// The preview starts on the last sub-map. With 3 sub-levels "Tile Map2" is shown at
			// the origin; with 1 sub-level it is "Tile Map".
			m_nCurMapIndex = 0;
			m_bPreviewMultiMapFlag = true;
			string strMapName = "Tile Map";
			if (m_nTotalSubLevelNum > 1) 
			{
				strMapName = "Tile Map" + (m_nTotalSubLevelNum - 1).ToString ();
			}
			Transform tileMapTrans = this.transform.FindChild (strMapName);
			tileMapTrans.gameObject.SetActive (true);
			tileMapTrans.gameObject.transform.position = new Vector3 (0.0f, 0.0f, 0.0f);
			// The first slide waits for the loading time plus 0.3 seconds.
			StartCoroutine (delayPreviewMultiMapFun (Config.LOADINGTIME + 0.3f));
		}

		LEVELTARGETINFO levelInfo = null;
		bool isLevelExist = LevelTargetInfoLoader.getInstance ().m_mapLevelTargetInfos.ContainsKey (levelid);
		if (isLevelExist) {
			levelInfo = LevelTargetInfoLoader.getInstance ().m_mapLevelTargetInfos [levelid];
		}

		LEVELDROPPARAM levelDropParam = null;
		bool isDropLevelExist = LevelDropParamLoader.getInstance ().m_mapLevelDropParams.ContainsKey (levelid);
		if (isDropLevelExist) {
			levelDropParam = LevelDropParamLoader.getInstance ().m_mapLevelDropParams [levelid];
		}

		// The move count shown in the UI comes from the chosen level's drop parameters.
		m_GameSceneUI.moveCount = levelDropParam.nMoves;
	}

	/// <summary>
	/// Coroutine that waits ftime seconds and then starts the chained preview, counting down from
	/// the number of sub-levels.
	/// </summary>
	public IEnumerator delayPreviewMultiMapFun(float ftime){
		yield return new WaitForSeconds(ftime);
		previewMultiMap (m_nTotalSubLevelNum);
	}

	// Update is called once per frame
	void Update ()
	{

	}

	/// <summary>
	/// Picks one of the level's map files at random, loads it as a TextAsset and deserializes it,
	/// trying the three data formats in order. It also sends a startLevel_any analytics event and
	/// stores the level ID. A missing asset returns false, which is the case Start's fallbacks
	/// handle.
	/// </summary>
	bool InitCreate(int nLevelID)
	{
		Util.FLURRYPARAM fp = new Util.FLURRYPARAM ();
		fp.reset ();
		fp.nGameLevelID = nLevelID;
		Util.setFlurryInfo ("startLevel_any", fp);

		//random read one map data
		List<string> listLevelNames = Util.getLevelNamesByLevelID (nLevelID);
		int nTotalLevelCount = listLevelNames.Count;
		// Random.Range with int bounds excludes the upper bound, so with 3 names the index is 0, 1
		// or 2.
		int randomIndex = UnityEngine.Random.Range (0, nTotalLevelCount);
		string strLevelName = listLevelNames [randomIndex];
		// The parse below shows the guide masks of the level it reads.
		m_nLevelID = nLevelID;

		BinaryFormatter bf = new BinaryFormatter ();

		TextAsset ta = Resources.Load ("levels/" + strLevelName) as TextAsset;
		if (ta == null) {
			return false;
		}
		Stream streamLoadLevelData = new MemoryStream (ta.bytes);

		// The as cast gives null when the stored object has another type, and the next format is
		// then tried.
		LevelData data = bf.Deserialize (streamLoadLevelData) as LevelData;
		if (data != null) 
		{
			ParseLevelDataVersion1 (ref data);

			return true;
		}
		// The stream is rewound because the failed attempt has already read from it.
		streamLoadLevelData.Seek (0, SeekOrigin.Begin);

		LevelDataMultiLevel dataMultiLevel = bf.Deserialize (streamLoadLevelData) as LevelDataMultiLevel;
		if (dataMultiLevel != null) 
		{
			ParseLevelDataMultiLevel (ref dataMultiLevel);

			return true;
		}

		streamLoadLevelData.Seek (0, SeekOrigin.Begin);

		LevelDataMultiLevelCustomProb dataMultiLevelCustomProb = bf.Deserialize (streamLoadLevelData) as LevelDataMultiLevelCustomProb;
		if (dataMultiLevelCustomProb != null) 
		{
			ParseLevelDataMultiLevelCustomProb (ref dataMultiLevelCustomProb);

			return true;
		}
		return true;

	}

	/// <summary>
	/// Version-1 data holds one map, built into the child "Tile Map". This path collects no guide
	/// masks and does not call initBears.
	/// </summary>
	private void ParseLevelDataVersion1 (ref LevelData data)
	{
		m_nTotalSubLevelNum = 1;
		Transform transMap = this.transform.FindChild ("Tile Map");
		if (transMap == null) {
			CookieLog.Log ("--- error! --- ParseLevelDataVersion1() -- transform.FindChild(Tile Map)==null");
			return;
		}
		TileMap tileMap = transMap.gameObject.GetComponent<TileMap> ();
		SodaUtil.InitTileMapInstance (tileMap);
		tileMap.MapSize = new Vector2 (data.nMapSizex, data.nMapSizey);
		tileMap.TileSize = new Vector2 (1, 1);
		tileMap.TileLayers = new List<TileLayer> ();

		for (int layerIndex = 0; layerIndex < data.listLayerData.Count; layerIndex++) {
			string strLayerType = data.listLayerData [layerIndex].strLayerName;
			TileLayer layer = SodaUtil.CreateLayer (tileMap);
			layer.gameObject.hideFlags = HideFlags.HideInHierarchy;
			layer.gameObject.name = strLayerType;

			tileMap.TileLayers.Add (layer);
			// Layer names are the keys of m_dictTileLayers, so a layer name repeated in the data
			// makes Dictionary.Add throw.
			tileMap.m_dictTileLayers.Add (strLayerType, layer);

			List<TileParam> tileParams = data.listLayerData [layerIndex].listTileParam;
			for (int i = 0; i < tileParams.Count; i++) {
				TileParam tileParam = tileParams [i];
				int row = tileParam.nRow;
				int col = tileParam.nCol;
				string tag = tileParam.strTag;
				// Cells are stored row by row. On a 9-wide map, row 2, col 3 goes to slot 2*9+3 =
				// 21.
				int currentIndex = (int)(row * tileMap.MapSize.x + col);

				// create tile
				Tile tile = SodaUtil.getTileByTag (tag);
				if (tile == null) {
					CookieLog.Log ("-------InitCreate--error!!-------");
				}
				tile.gameObject.name = "Tile_" + col + "_" + row;
				tile.m_nFallIndex = tileParam.nFallIndex;
				tile.m_nRow = row;
				tile.m_nCol = col;
				tile.m_dirTag = string.Empty;

				Vector2 vIndex = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2(col, row));
				tile.gameObject.transform.position = new Vector3 (vIndex.x, vIndex.y, 0);

				layer.Tiles [currentIndex] = tile;

				// nut1 tiles are counted per map as they are placed.
				if (tag == "nut1") {
					tileMap.m_nCurLevelNut1++;
				}
			}

			// Layers named in Config.SORTINGLAYERS get the mapped sorting layer; any other layer
			// uses its own name as its sorting layer.
			bool containsKey = Config.SORTINGLAYERS.ContainsKey (strLayerType);
			if (containsKey) {
				layer.SortingLayer = Config.SORTINGLAYERS [strLayerType];
			} else {
				layer.SortingLayer = strLayerType;
			}


		}
	}



	/// <summary>
	/// Builds each sub-level into its own Tile Map child, or sends a lone oversized sub-level to
	/// the big-board parser. After building, every collected guide-mask tile is hidden and then
	/// guide step 1 is shown.
	/// </summary>
	private void ParseListSubLevelData(ref List<SubLevelData> listSubLevelData){

		int nTotalSubLevelNum = listSubLevelData.Count;
		m_nTotalSubLevelNum = nTotalSubLevelNum;

		if (nTotalSubLevelNum == 1) {
			SubLevelData newsubData = listSubLevelData [0];
			int w = newsubData.nMapSizex;
			int h = newsubData.nMapSizey;
			// A single sub-level wider or taller than 9 cells is a big board. A 9x18 or 12x9 map
			// goes to ParseBigBoardLevelData, while a 9x9 map stays on this path.
			if (w > 9 || h > 9) {
				m_bBigBoardFlag = true;
				m_nCurSubBoardIndex = 0;
				ParseBigBoardLevelData (ref newsubData);
				return;
			}
		}

		for (int tileMapIndex = 0; tileMapIndex < nTotalSubLevelNum; tileMapIndex++)
		{
			SubLevelData subData = listSubLevelData [tileMapIndex];
			string strMapName = "Tile Map";
			// Index 0 is "Tile Map" and index 1 is "Tile Map1". If a child is missing, the method
			// stops here, so later maps stay unbuilt and guide masks are not set up.
			if (tileMapIndex > 0) {
				strMapName += tileMapIndex.ToString ();
			}
			Transform transMap = this.transform.FindChild (strMapName);
			if (transMap == null) {
				CookieLog.Log ("--- error! --- ParseLevelDataMultiLevel() -- transform.FindChild(Tile Map)==null");
				return;
			}
			TileMap tileMap = transMap.gameObject.GetComponent<TileMap> ();
			SodaUtil.InitTileMapInstance (tileMap);
			tileMap.m_nSubLevelIndex = tileMapIndex;
			tileMap.MapSize = new Vector2 (subData.nMapSizex, subData.nMapSizey);
			tileMap.TileSize = new Vector2 (1, 1);
			tileMap.TileLayers = new List<TileLayer> ();

			for (int layerIndex = 0; layerIndex < subData.listLayerData.Count; layerIndex++) {
				string strLayerType = subData.listLayerData [layerIndex].strLayerName;
				TileLayer layer = SodaUtil.CreateLayer (tileMap);
				layer.gameObject.hideFlags = HideFlags.HideInHierarchy;
				layer.gameObject.name = strLayerType;

				tileMap.TileLayers.Add (layer);
				tileMap.m_dictTileLayers.Add (strLayerType, layer);

				List<TileParam> tileParams = subData.listLayerData [layerIndex].listTileParam;
				for (int i = 0; i < tileParams.Count; i++) {
					TileParam tileParam = tileParams [i];
					int row = tileParam.nRow;
					int col = tileParam.nCol;
					string tag = tileParam.strTag;
					int currentIndex = (int)(row * tileMap.MapSize.x + col);

					// create tile
					Tile tile = SodaUtil.getTileByTag (tag);
					if (tile == null) {
						CookieLog.Log ("-------InitCreate--error!!-------" + tag+ ": " + col + ", " + row);
					}
					tile.gameObject.name = "Tile_" + col + "_" + row;
					tile.m_nFallIndex = tileParam.nFallIndex;
					tile.m_nRow = row;
					tile.m_nCol = col;
					tile.m_dirTag = string.Empty;
				
					Vector2 vIndex = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2(col, row));
					tile.gameObject.transform.position = new Vector3 (vIndex.x, vIndex.y, 0);

					layer.Tiles [currentIndex] = tile;

					if (tag == "nut1") {
						tileMap.m_nCurLevelNut1++;
					}


					// Guide masks come from the first sub-level only and are grouped by their full
					// tag.
					if (tag.Contains ("guideMask") && tileMapIndex == 0) {
						bool guideContainsKey = m_mapGuideMaskTiles.ContainsKey (tag);
						if (guideContainsKey) {
							m_mapGuideMaskTiles [tag].Add (tile);
						} else {
							List<Tile> listGuideMaskTiles = new List<Tile> ();
							listGuideMaskTiles.Add (tile);
							m_mapGuideMaskTiles.Add (tag, listGuideMaskTiles);
						}
					}
				}
				bool containsKey = Config.SORTINGLAYERS.ContainsKey (strLayerType);
				if (containsKey) {
					layer.SortingLayer = Config.SORTINGLAYERS [strLayerType];
				} else {
					layer.SortingLayer = strLayerType;
				}

			}
			// Runs once all layers of this map exist.
			tileMap.initBears ();
		}
		// Everything collected is hidden first, so that initGuideMaskLayer shows only step 1.
		HideAllGuideLayers ();
		initGuideMaskLayer (1);

		// With the non-release flag pair on, level 1 also switches on the m_goSoda1 object.
		if (Config.EMILYFLAG && !Config.RELEASE_VERSION && RamData.level == 1) {
			m_goSoda1.SetActive (true);
		}

	}

	/// <summary>
	/// Passes the new water top to the Water2DScript on m_goSoda1.
	/// </summary>
	public void waterRise(float fTop){
		Water2DScript waterScript = m_goSoda1.GetComponent<Water2DScript> ();
		waterScript.setWaterTop (fTop);
	}

	private void HideAllGuideLayers(){
		foreach (string key in m_mapGuideMaskTiles.Keys) {
			List<Tile> list = m_mapGuideMaskTiles [key];
			int nGuideCount = list.Count;
			for (int gi = 0; gi < nGuideCount; gi++) {
				Tile tile = list [gi];
				tile.gameObject.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Shows guide step nGuideIndex. It hides the tiles of step n-1, then shows the tiles of step n
	/// with the guide mask sprite, on the bubble sorting layer at order -1, with the guide mask
	/// material. It runs only when the level needs guide info and its ID is 7 or less. The
	/// dictionary indexer throws KeyNotFoundException if the needed "guideMask" tag was never
	/// collected.
	/// </summary>
	public void initGuideMaskLayer(int nGuideIndex)
	{
		int nLevelID = m_nLevelID;
		bool isNeedGuideInfo = Util.isNeedGuideInfo (nLevelID);
		if (!isNeedGuideInfo) {
			return;
		}

		if (nLevelID > 7) {
			return;
		}
		if (nGuideIndex > 1) {
			int nPreGuideIndex = nGuideIndex - 1;
			string strPreGuideTag = "guideMask" + nPreGuideIndex.ToString ();
			List<Tile> listPreTiles = m_mapGuideMaskTiles [strPreGuideTag];
			int nPreGuideCount = listPreTiles.Count;
			for (int gi = 0; gi < nPreGuideCount; gi++) {
				Tile tile = listPreTiles [gi];
				tile.gameObject.SetActive (false);
			}
		}
		string strGuideTag = "guideMask" + nGuideIndex.ToString ();
		List<Tile> listTiles = m_mapGuideMaskTiles [strGuideTag];
		int nGuideCount = listTiles.Count;
		for (int gi = 0; gi < nGuideCount; gi++) {
			Tile tile = listTiles [gi];

			tile.gameObject.SetActive (true);
			
			SpriteRenderer sr = tile.GetComponent<SpriteRenderer> ();
			Sprite sp = Resources.Load<Sprite> ("animation_resource/guideMask");
			sr.sprite = sp;
			sr.sortingLayerName = "bubble";
			sr.sortingOrder = -1;
			sr.material = instance.m_customGuideMaskMaterial;
		}
	}

	/// <summary>
	/// The custom-probability format replaces m_mapCustomProb, then parses its sub-levels like the
	/// plain multi-level format.
	/// </summary>
	private void ParseLevelDataMultiLevelCustomProb (ref LevelDataMultiLevelCustomProb data)
	{
		m_mapCustomProb = data.mapCustomProb;
		List<SubLevelData> listSubLevelData = data.listSubLevelData;
		ParseListSubLevelData (ref listSubLevelData);
	}

	private void ParseLevelDataMultiLevel (ref LevelDataMultiLevel data)
	{
		List<SubLevelData> listSubLevelData = data.listSubLevelData;
		ParseListSubLevelData (ref listSubLevelData);
	}

	/// <summary>
	/// Builds a lone oversized sub-level into "Tile Map" as one large grid, then derives its 9x9
	/// sub-boards from the boardNum layer.
	/// </summary>
	private void ParseBigBoardLevelData(ref SubLevelData subData){
		string strMapName = "Tile Map";
		Transform transMap = this.transform.FindChild (strMapName);
		if (transMap == null)
		{
			CookieLog.Log ("--- error! --- ParseLevelDataMultiLevel() -- transform.FindChild(Tile Map)==null");
			return;
		}
		TileMap tileMap = transMap.gameObject.GetComponent<TileMap> ();
		SodaUtil.InitTileMapInstance (tileMap);
		tileMap.m_nSubLevelIndex = 0;

		tileMap.m_bBigBoardFlag = true;
		tileMap.m_nTotalMapWidth = subData.nMapSizex;
		tileMap.m_nTotalMapHeight = subData.nMapSizey;
		tileMap.m_nCurSubBoardIndex = 0;

		tileMap.MapSize = new Vector2 (subData.nMapSizex, subData.nMapSizey);
		tileMap.TileSize = new Vector2 (1, 1);
		tileMap.TileLayers = new List<TileLayer> ();

		for (int layerIndex = 0; layerIndex < subData.listLayerData.Count; layerIndex++) {
			string strLayerType = subData.listLayerData [layerIndex].strLayerName;
			TileLayer layer = SodaUtil.CreateLayer (tileMap);
			layer.gameObject.hideFlags = HideFlags.HideInHierarchy;
			layer.gameObject.name = strLayerType;

			tileMap.TileLayers.Add (layer);
			tileMap.m_dictTileLayers.Add (strLayerType, layer);

			List<TileParam> tileParams = subData.listLayerData [layerIndex].listTileParam;
			for (int i = 0; i < tileParams.Count; i++) {
				TileParam tileParam = tileParams [i];
				int row = tileParam.nRow;
				int col = tileParam.nCol;
				string tag = tileParam.strTag;
				// The index uses the full board width, which MapSize.x equals here. With width 12,
				// row 3, col 5 is slot 3*12+5 = 41.
				int currentIndex = row * tileMap.m_nTotalMapWidth + col;

				// create tile
				Tile tile = SodaUtil.getTileByTag (tag);
				if (tile == null) {
					CookieLog.Log ("-------InitCreate--error!!-------" + tag);
				}
				tile.gameObject.name = "Tile_" + col + "_" + row;
				tile.m_nFallIndex = tileParam.nFallIndex;
				tile.m_nRow = row;
				tile.m_nCol = col;
				tile.m_dirTag = string.Empty;

				Vector2 vIndex = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2(col, row));
				tile.gameObject.transform.position = new Vector3 (vIndex.x, vIndex.y, 0);

				layer.Tiles [currentIndex] = tile;

				if (tag == "nut1") {
					tileMap.m_nCurLevelNut1++;
				}
			}

			bool containsKey = Config.SORTINGLAYERS.ContainsKey (strLayerType);
			if (containsKey) {
				layer.SortingLayer = Config.SORTINGLAYERS [strLayerType];
			} else {
				layer.SortingLayer = strLayerType;
			}
		}
		tileMap.initBears ();
		// Each non-empty cell of the boardNum layer marks the center of one sub-board.
		TileLayer boardLayer = SodaUtil.getLayerByName ("boardNum");
		if (boardLayer == null) {
			CookieLog.Log ("------error!------");
			return;
		}
		int nBoardIndex = 0;
		for (int row = 0; row < tileMap.m_nTotalMapHeight; row++) {
			for (int col = 0; col < tileMap.m_nTotalMapWidth; col++) {
				int index = tileMap.m_nTotalMapWidth * row + col;
				Tile boardTile = boardLayer.Tiles [index];
				if (boardTile == null) {
					continue;
				}
				// The character at position 5 of the marker's tag is parsed as the board index, so
				// only single digits from 0 to 9 are read. A non-digit there makes int.Parse
				// throw.
				string strNum = boardTile.m_strTag.Substring (5, 1);
				nBoardIndex = int.Parse (strNum);

				subBoardInfo newInfo = new subBoardInfo ();
				newInfo.m_nSubBoardIndex = nBoardIndex;
				newInfo.m_nCentx = boardTile.m_nCol;
				newInfo.m_nCenty = boardTile.m_nRow;
				// Each sub-board is a 9x9 window centered on its marker. A marker at col 13, row 4
				// gives a start of col 9, row 0.
				newInfo.m_nStartx = boardTile.m_nCol - 4;
				newInfo.m_nStarty = boardTile.m_nRow - 4;
				newInfo.m_nWidth = 9;
				newInfo.m_nHeight = 9;

				tileMap.m_listSubBoardInfos.Add (newInfo);
			}
		}
		m_nTotalSubBoardNum = tileMap.m_listSubBoardInfos.Count;
		// Sorted by board index so that board 0 comes first; previewBigBoardMap flies from the
		// last entry back to the first.
		tileMap.m_listSubBoardInfos.Sort (delegate(subBoardInfo p1, subBoardInfo p2) {
			return p1.m_nSubBoardIndex.CompareTo(p2.m_nSubBoardIndex);
		});
	}

	/// <summary>
	/// Moves on to the next sub-map. The previous map slides to x -15 and the next one to the
	/// origin over 2 seconds, and then the next map is made playable. Nothing happens on single-map
	/// levels or when the last map is already in play.
	/// </summary>
	public void playNextSubLevel()
	{
		if (m_nTotalSubLevelNum < 2)
			return;
		if (m_nCurMapIndex == m_nTotalSubLevelNum - 1)
			return;

		m_nCurMapIndex++;
		m_bSwitchSubLevelFlag = true;

		// After the increment, index 1 slides out "Tile Map" and brings in "Tile Map1"; index 3
		// slides out "Tile Map2" and brings in "Tile Map3".
		string strNextMapName = "Tile Map" + m_nCurMapIndex.ToString ();
		string strPreMapName = "Tile Map";
		if (m_nCurMapIndex > 1) 
		{
			strPreMapName += (m_nCurMapIndex - 1).ToString ();
		}
		Transform transPre = this.transform.FindChild (strPreMapName);
		Transform transNext = this.transform.FindChild (strNextMapName);

		// The next map is passed to InitTileMapInstance as soon as the slide starts, not when it
		// ends.
		m_curTileMap = transNext.gameObject.GetComponent<TileMap> ();
		SodaUtil.InitTileMapInstance (m_curTileMap);

		transNext.gameObject.SetActive (true);

		LeanTween.move (transPre.gameObject, new Vector2 (-15.0f, 0.0f), 2.0f).setEase (LeanTweenType.easeInOutSine);
		LTDescr tween1_1 = LeanTween.move (transNext.gameObject, new Vector2 (0.0f, 0.0f), 2.0f).setEase (LeanTweenType.easeInOutSine);
		tween1_1.setOnComplete (delegate() {
			initRunTileMap (m_nCurMapIndex);
			CandyBlastUtil.checkTileStatus ();
		});

	}

	/// <summary>
	/// Walks the maps in index order up to nCurMapIndex. The map just before it loses its elemBear
	/// objects and is deactivated. The current map is placed at the origin, activated and
	/// initialised, and then the loop returns. Maps further back are left as they are.
	/// </summary>
	private void initRunTileMap (int nCurMapIndex)
	{
		m_bSwitchSubLevelFlag = false;
		for (int tileMapIndex = 0; tileMapIndex < m_nTotalSubLevelNum; tileMapIndex++) {
			string strMapName = "Tile Map";
			if (tileMapIndex > 0) {
				strMapName += tileMapIndex.ToString ();
			}
			Transform transMap = this.transform.FindChild (strMapName);
			if (transMap == null) {
				CookieLog.Log ("--- error! --- setRunTileMap() -- transform.FindChild(Tile Map)==null");
				return;
			}
			TileMap tileMap = transMap.gameObject.GetComponent<TileMap> ();

			if (tileMapIndex == nCurMapIndex) {
				transMap.gameObject.transform.position = new Vector3 (0.0f, 0.0f, 0.0f);
				m_curTileMap = tileMap;
				SodaUtil.InitTileMapInstance (m_curTileMap);
				transMap.gameObject.SetActive (true);
				tileMap.m_nSubLevelIndex= tileMapIndex;
				tileMap.initTileMap ();

				// Moves are set only for the first map, so later sub-maps continue with the
				// remaining count.
				if (nCurMapIndex == 0) {
					LEVELDROPPARAM levelDropParam = LevelDropParamLoader.getInstance ().getDropParamByLevelID (m_nLevelID);
					m_nCurMoves = levelDropParam.nMoves;
				}

				tileMap.initLevelCanDropNewElemFlag ();
				return;
			} else if (tileMapIndex == nCurMapIndex - 1) {
				SodaUtil.InitTileMapInstance (tileMap);
				TileLayer layerTileBear = SodaUtil.getLayerByName ("elemBear");
				// Visits every cell from the last index down; on a 9x9 map that is slots 80 to 0.
				for (int i = (int)(tileMap.MapSize.x * tileMap.MapSize.y - 1.0f); i >= 0; i--) {
					Tile tileBear = layerTileBear.Tiles [i];
					if (tileBear == null) {
						continue;
					} else {
						GameObject.DestroyObject (tileBear.gameObject);
						tileBear = null;
					}
				}
				transMap.gameObject.SetActive (false);
				tileMap.gameObject.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Chained preview. Each call slides map nPreviewMapIndex-1 out to x 10 and the map before it
	/// in from x -10 to the origin, then calls itself with one less. With 3 sub-levels the calls
	/// show "Tile Map2", then "Tile Map1", then "Tile Map"; the call with 1 starts play on map 0.
	/// </summary>
	private void previewMultiMap(int nPreviewMapIndex)
	{
		m_bSwitchSubLevelFlag = true;

		// End of the chain, or a level with one map: play starts on m_nCurMapIndex, then either
		// the guide is shown or the settings button is enabled.
		if (nPreviewMapIndex < 2) { 
			m_bPreviewMultiMapFlag = false;
			initRunTileMap (m_nCurMapIndex);
			CandyBlastUtil.checkTileStatus ();
			m_curTileMap.delayShowPreviewTarget (0.2f);


			bool isNeedGuideInfo = Util.isNeedGuideInfo (m_nLevelID);
			if (isNeedGuideInfo) {
				// Levels 10 and 13 use the first guide form and set guide time on the map. Other
				// guided levels show step 1 of the second form after 2.2 seconds.
				if (m_nLevelID == 10 || m_nLevelID == 13) {
					m_curTileMap.m_bGuidTime = true;
					m_curTileMap.delayShowGuideInfo (2.2f);
				} else {
					m_curTileMap.delayShowGuide2Info (2.2f, 1);
				}
			} else {
				// Without a guide, the settings button is enabled at once.
				m_GameSceneUI.setSettingButtonEnable(true);
			}
			return;
		}
		if (m_nTotalSubLevelNum < 2)
			return;



		int nCurPreMapIndex = nPreviewMapIndex-1;
		string strKeepMapName = "Tile Map" + nCurPreMapIndex.ToString ();
		string strPreMapName = "Tile Map";
		if (nCurPreMapIndex > 1) 
		{
			strPreMapName += (nCurPreMapIndex - 1).ToString ();
		}
		Transform curPreviewMapTrans = this.transform.FindChild (strKeepMapName);
		Transform transPre = this.transform.FindChild (strPreMapName);

		transPre.gameObject.SetActive (true);

		curPreviewMapTrans.gameObject.transform.position = new Vector3 (0.0f, 0.0f, 0.0f);
		transPre.gameObject.transform.position = new Vector3 (-10.0f, 0.0f, 0.0f);

		// Slide time drops by 0.4 seconds for each sub-level beyond 3: 4 sub-levels give 1.6
		// seconds and 5 give 1.2.
		float fTime = 2.0f;
		if (m_nTotalSubLevelNum > 3) {
			fTime = fTime - (m_nTotalSubLevelNum-3)*0.4f;
		}

		LeanTween.move (curPreviewMapTrans.gameObject, new Vector2 (10.0f, 0.0f), fTime).setEase (LeanTweenType.easeInOutSine);
		LTDescr tween1_1 = LeanTween.move (transPre.gameObject, new Vector2 (0.0f, 0.0f), fTime).setEase (LeanTweenType.easeInOutSine);
		// The next step starts only when the incoming map has arrived, which runs the slides one
		// after another.
		tween1_1.setOnComplete (delegate() {
			curPreviewMapTrans.gameObject.SetActive (false);
			previewMultiMap (nPreviewMapIndex-1);
		});
	}

	/// <summary>
	/// Alternative preview that runs all slides at once instead of in a chain. Each middle map
	/// starts at x -10*i and leaves to x 10 over 2.2*(i+1) seconds. "Tile Map" starts furthest left
	/// and reaches the origin over 2.2*(N-1) seconds, and the last map leaves over 2 seconds. The
	/// guide checks here read RamData.level.
	/// </summary>
	private void previewMultiMap_new()
	{
		m_bSwitchSubLevelFlag = true;

		if (m_nTotalSubLevelNum < 2) { 
			m_bPreviewMultiMapFlag = false;
			initRunTileMap (m_nCurMapIndex);
			CandyBlastUtil.checkTileStatus ();
			m_curTileMap.delayShowPreviewTarget (0.2f);
			bool isNeedGuideInfo = Util.isNeedGuideInfo (RamData.level);
			if (isNeedGuideInfo) {
				if (RamData.level == 10 || RamData.level == 13) {
					m_curTileMap.m_bGuidTime = true;
					m_curTileMap.delayShowGuideInfo (2.2f);
				} else {
					m_curTileMap.delayShowGuide2Info (2.2f, 1);
				}
			}
			return;
		}

		// With 3 sub-levels only map 1 is a middle map: it starts at x -10 and moves for 4.4
		// seconds. "Tile Map" starts at x -20 and also takes 4.4 seconds.
		for (int i = 1; i < m_nTotalSubLevelNum - 1; i++) {
			int nMapIndex = i;
			string strMapName = "Tile Map" + nMapIndex.ToString ();
			Transform mapTrans = this.transform.FindChild (strMapName);
			mapTrans.gameObject.SetActive (true);
			mapTrans.gameObject.transform.position = new Vector3 (-10.0f*i, 0.0f, 0.0f);
			float fMoveTime = 2.2f * (i+1);
			LTDescr tweenMove = LeanTween.move (mapTrans.gameObject, new Vector2 (10.0f, 0.0f), fMoveTime).setEase (LeanTweenType.easeInOutSine);
			// mapTrans is declared inside the loop, so each callback hides its own map.
			tweenMove.setOnComplete(delegate(){
				mapTrans.gameObject.SetActive(false);
			});
		}

		int nCurPreMapIndex = m_nTotalSubLevelNum - 1;
		string strKeepMapName = "Tile Map" + nCurPreMapIndex.ToString ();
		string strPreMapName = "Tile Map";
		Transform curPreviewMapTrans = this.transform.FindChild (strKeepMapName);
		Transform transPre = this.transform.FindChild (strPreMapName);

		transPre.gameObject.SetActive (true);

		curPreviewMapTrans.gameObject.transform.position = new Vector3 (0.0f, 0.0f, 0.0f);
		transPre.gameObject.transform.position = new Vector3 (-10.0f*nCurPreMapIndex, 0.0f, 0.0f);

		float fTime = 2.2f * nCurPreMapIndex;

		LeanTween.move (curPreviewMapTrans.gameObject, new Vector2 (10.0f, 0.0f), 2.0f).setEase (LeanTweenType.easeInOutSine);
		LTDescr tween1_1 = LeanTween.move (transPre.gameObject, new Vector2 (0.0f, 0.0f), fTime).setEase (LeanTweenType.easeInOutSine);
		tween1_1.setOnComplete (delegate() {
			curPreviewMapTrans.gameObject.SetActive (false);

			m_bPreviewMultiMapFlag = false;
			initRunTileMap (m_nCurMapIndex);
			CandyBlastUtil.checkTileStatus ();
			m_curTileMap.delayShowPreviewTarget (0.2f);
			bool isNeedGuideInfo = Util.isNeedGuideInfo (RamData.level);
			if (isNeedGuideInfo) {
				if (RamData.level == 10 || RamData.level == 13) {
					m_curTileMap.m_bGuidTime = true;
					m_curTileMap.delayShowGuideInfo (2.2f);
				} else {
					m_curTileMap.delayShowGuide2Info (2.2f, 1);
				}
			}
		});
	}

	/// <summary>
	/// Activates "Tile Map" as the big board, marks it as moving so that play waits, and starts the
	/// preview flight.
	/// </summary>
	private void initRunBigBoard ()
	{
		string strMapName = "Tile Map";
		Transform transMap = this.transform.FindChild (strMapName);
		if (transMap == null) {
			CookieLog.Log ("--- error! --- setRunTileMap() -- transform.FindChild(Tile Map)==null");
			return;
		}
		transMap.gameObject.SetActive (true);
		TileMap tileMap = transMap.gameObject.GetComponent<TileMap> ();
		m_curTileMap = tileMap;
		m_curTileMap.m_bBigBoardMovingFlag = true;
		previewBigBoardMap ();
	}

	/// <summary>
	/// Flies the big board from the highest-numbered sub-board back to board 0 along straight legs,
	/// then starts play. A big board with no board markers uses the nut scroll instead.
	/// </summary>
	private void previewBigBoardMap(){
		int nTotalBoardNum = m_curTileMap.m_listSubBoardInfos.Count;
		if (nTotalBoardNum == 0) {
			previewBigBoardMap_nut ();
			return;
		}
		subBoardInfo info = m_curTileMap.m_listSubBoardInfos [nTotalBoardNum - 1];

		float x = info.m_nCentx;
		float y = info.m_nCenty;
		int totalMapWidth = m_curTileMap.m_nTotalMapWidth;
		int totalMapHeight = m_curTileMap.m_nTotalMapHeight;

		// Offset that moves the map against the board center. For a width of 18 and a center
		// column of 13, x is 9 - 13 - 0.5 = -4.5.
		m_curTileMap.gameObject.transform.position =new Vector3 (
			totalMapWidth / 2.0f - x - 0.5f, 
			totalMapHeight / 2.0f - y - 0.5f,
			0.0f
		);
		// A single board has no flight: play starts on it at once.
		if (nTotalBoardNum == 1) {
			m_curTileMap.m_bBigBoardMovingFlag = false;
			initBigBoardRunInfo ();
			return;
		}

		// use the last board ,not the first
		int nPathPointCount = 4*(nTotalBoardNum-1);
		Vector3[] ptsScale = new Vector3[nPathPointCount];
		int nDesIndex = 0;
		for (int i = nTotalBoardNum-1; i > 0; i--) {
			info = m_curTileMap.m_listSubBoardInfos [i];
			float x1 = info.m_nCentx;
			float y1 = info.m_nCenty;
			x1 = totalMapWidth / 2.0f - x1 - 0.5f;
			y1 = totalMapHeight / 2.0f - y1 - 0.5f;

			info = m_curTileMap.m_listSubBoardInfos [i - 1];
			float x2 = info.m_nCentx;
			float y2 = info.m_nCenty;
			x2 = totalMapWidth / 2.0f - x2 - 0.5f;
			y2 = totalMapHeight / 2.0f - y2 - 0.5f;
			// The control points equal the leg ends, so each Bezier leg is a straight segment from
			// board i to board i-1, at z -5.
			ptsScale [4*nDesIndex] = new Vector3 (x1, y1, -5.0f);
			ptsScale [4*nDesIndex + 1] = new Vector3 (x1, y1, -5.0f);
			ptsScale [4*nDesIndex + 2] = new Vector3 (x2, y2, -5.0f);
			ptsScale [4*nDesIndex + 3] = new Vector3 (x2, y2, -5.0f);
			nDesIndex++;
		}
		LTBezierPath pathScale = new LTBezierPath(ptsScale);
		// The flight takes 1.5 seconds per board, so 3 boards take 4.5 seconds.
		float fTotalTime = nTotalBoardNum * 1.5f;
		LTDescr tween1_0 = LeanTween.move (
			                   m_curTileMap.gameObject,
			                   pathScale.pts, 
			                   fTotalTime
		                   ).setEase (LeanTweenType.easeInOutSine).setOrientToPath2d(false);
		// Play starts only after the flight ends.
		tween1_0.setOnComplete (delegate() {
			m_curTileMap.m_bBigBoardMovingFlag = false;
			initBigBoardRunInfo ();
		});
	}

	/// <summary>
	/// Makes the big board playable from sub-board 0, sets the move count from the level's drop
	/// parameters, and shows the target preview after 0.65 seconds.
	/// </summary>
	private void initBigBoardRunInfo(){
		SodaUtil.InitTileMapInstance (m_curTileMap);
		m_curTileMap.m_nCurSubBoardIndex = 0;
		m_curTileMap.initTileMap ();
		m_curTileMap.InitBigBoardCellMap ();

		LEVELDROPPARAM levelDropParam = LevelDropParamLoader.getInstance ().getDropParamByLevelID (m_nLevelID);
		m_nCurMoves = levelDropParam.nMoves;

		m_curTileMap.delayShowPreviewTarget (0.65f);
	}

	/// <summary>
	/// For a big board without markers, scrolls once from near the top down to the bottom window.
	/// More than one nut uses getPreviewOrderPos instead. Zero nuts only logs and returns, so the
	/// map stays marked as moving.
	/// </summary>
	private void previewBigBoardMap_nut()
	{
		int nTotalNuts = getTotalCollectNuts ();
		if (nTotalNuts > 1) {
			previewBigBoardMap_MultiNut ();
			return;
		}
		if (nTotalNuts == 0) {
			Debug.Log ("-------error!!--------");
			return;
		}

		float x = 4.0f;
		float y = 4.0f;
		int totalMapWidth = m_curTileMap.m_nTotalMapWidth;
		int totalMapHeight = m_curTileMap.m_nTotalMapHeight;
		// For a board 9 wide and 18 tall, the map starts at (0, 5) and ends at (0, -4.5); x is 4.5
		// - 4 - 0.5 = 0.
		Vector3 pos1 = new Vector3 (
			totalMapWidth / 2.0f - x - 0.5f, 
			totalMapHeight / 2.0f - y ,
			0.0f
		);
		Vector3 pos2 = new Vector3 (
			totalMapWidth / 2.0f - x - 0.5f, 
			totalMapHeight / 2.0f - (totalMapHeight-4.5f),
			0.0f
		);
		m_curTileMap.gameObject.transform.position = pos1;
		// The scroll takes 0.15 seconds per row, so 18 rows take 2.7 seconds.
		float fTotalTime = totalMapHeight*0.15f;
		LTDescr tween1_0 = LeanTween.move (
			                   m_curTileMap.gameObject,
			                   pos2, 
			                   fTotalTime
		                   ).setEase (LeanTweenType.easeInOutSine);
		tween1_0.setOnComplete (delegate() {
			m_curTileMap.m_bBigBoardMovingFlag = false;
			// The sub-board start is built from (totalMapHeight - 9, 0), giving (9, 0) for 18
			// rows. It is set before initBigBoardRunInfo runs.
			m_curTileMap.m_gridSubBoardStart=new Grid(totalMapHeight-9,0);
			initBigBoardRunInfo ();
			CandyBlastUtil.checkTileStatus ();
			m_curTileMap.m_followNutTile = getFollowNutTile();
		});
	}

	/// <summary>
	/// Same scroll as the single-nut case. The start and end positions come from
	/// getPreviewOrderPos, and the sub-board start is not set here.
	/// </summary>
	private void previewBigBoardMap_MultiNut(){
		Vector3 pos1, pos2;
		getPreviewOrderPos (out pos1, out pos2);
		m_curTileMap.gameObject.transform.position = pos1;
		int totalMapHeight = m_curTileMap.m_nTotalMapHeight;
		float fTotalTime = totalMapHeight*0.15f;
		LTDescr tween1_0 = LeanTween.move (
			m_curTileMap.gameObject,
			pos2, 
			fTotalTime
		).setEase (LeanTweenType.easeInOutSine);
		tween1_0.setOnComplete (delegate() {
			m_curTileMap.m_bBigBoardMovingFlag = false;
			initBigBoardRunInfo ();
			CandyBlastUtil.checkTileStatus ();
			m_curTileMap.m_followNutTile = getFollowNutTile();
		});
	}

	/// <summary>
	/// Scans the elem layer row by row from row 0, left to right, and returns the first tile whose
	/// tag contains "nut", or null if there is none.
	/// </summary>
	public Tile getFollowNutTile(){
		TileLayer layerElem = SodaUtil.getLayerByName("elem");
		for (int row = 0; row < m_curTileMap.MapSize.y; row++) 
		{
			for (int col = 0; col < m_curTileMap.MapSize.x; col++) 
			{
				int index = (int)(m_curTileMap.MapSize.x * row + col);	
				Tile tile = layerElem.Tiles [index];
				if (tile == null) 
				{
					continue;
				}
				if (tile.m_strTag.Contains ("nut")) {
					return tile;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Prepares each sub-map in index order and records a target total per map. Each map is passed
	/// to InitTileMapInstance and made current before initTileMapElem and initTargetParams, whose
	/// layer lookups take no map argument.
	/// </summary>
	private void initLevelAllMapParams(){
		List<int> listAddUpMax = new List<int> ();
		for (int tileMapIndex = 0; tileMapIndex < m_nTotalSubLevelNum; tileMapIndex++)
		{
			string strMapName = "Tile Map";
			if (tileMapIndex > 0) {
				strMapName += tileMapIndex.ToString ();
			}
			Transform transMap = this.transform.FindChild (strMapName);
			if (transMap == null) {
				CookieLog.Log ("--- error! --- initLevelAllMapElems() -- transform.FindChild(Tile Map)==null");
				return;
			}
			TileMap tileMap = transMap.gameObject.GetComponent<TileMap> ();
			SodaUtil.InitTileMapInstance (tileMap);
			m_curTileMap = tileMap;

			initTileMapElem (ref tileMap);

			// 获取地图相关的各个关卡参数
			int nAddUpMax = initTargetParams(ref tileMap, tileMapIndex);
			// For summed target types this is the running total after this map: nets of 4, 5 and 6
			// over three maps give 4, 9 and 15. The UI uses the list to place its dividers.
			listAddUpMax.Add (nAddUpMax);
		}

		if (!Config.EDITOR_FLAG) {
			instance.m_GameSceneUI.initTargetInfo (ref m_targetInfoList);
			m_GameSceneUI.InitTargetDividePosition (listAddUpMax);
		}
	}

	/// <summary>
	/// Completes one map: fills the dir layer, groups cells by direction, fills empty element cells
	/// at random, sets prop types, starts idle animations, gives plain five-tiles a random colour,
	/// and finishes the meta and dir layers. Returns early if the map has no dir or elem layer.
	/// </summary>
	private void initTileMapElem (ref TileMap tileMap){
		TileLayer layer = SodaUtil.getLayerByName("dir");
		if (layer == null) {
			return;
		}

		TileLayer layerElem = SodaUtil.getLayerByName("elem");
		if (layerElem == null) {
			return;
		}


		// 标记各个方块管理区域
		for (int i = 0; i < tileMap.MapSize.x; i++) 
		{
			for (int j = 0; j < tileMap.MapSize.y; j++) 
			{
				int index = (int)(tileMap.MapSize.x * j + i);	
				Tile tile = layer.Tiles [index];
				string strTag = string.Empty;
				if (tile == null) {
				
					// A cell with no dir tile gets one tagged with its column counted from 1:
					// column 0 gets "dir1" and column 4 gets "dir5".
					strTag = string.Format ("dir{0}", i + 1);
					tile = SodaUtil.getTileByTag(strTag);
					tile.m_nRow = j;
					tile.m_nCol = i;
					tile.m_dirTag = strTag;

					Vector2 vIndex = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (i, j));
					tile.gameObject.transform.position = new Vector3 (vIndex.x, vIndex.y, 0);

					layer.Tiles [index] = tile;
				}
				// The direction group comes from the GameObject tag, and the element tile above
				// copies it, so both share one group key.
				tile.m_dirTag = tile.gameObject.tag;
				Tile tileElem = layerElem.Tiles [index];
				if (tileElem != null) {
					tileElem.m_dirTag = tile.m_dirTag;
				}

				if (tileMap.m_dictTilesDir.ContainsKey (tile.m_dirTag)) {
					tileMap.m_dictTilesDir [tile.m_dirTag].Add (tile);
				} else {
					List<Tile> list = new List<Tile> ();
					list.Add (tile);
					tileMap.m_dictTilesDir.Add (tile.m_strTag, list);
				}
			}
		}
		foreach (string key in tileMap.m_dictTilesDir.Keys) {
			List<Tile> list = tileMap.m_dictTilesDir [key];

			// Each group is sorted by fall index, lowest first. On a tie the higher column comes
			// first, so columns 5 and 2 sort as 5 then 2.
			list.Sort (delegate(Tile p1, Tile p2) {
				int result = p1.m_nFallIndex.CompareTo(p2.m_nFallIndex);
				if (result == 0) {
					return p2.m_nCol.CompareTo(p1.m_nCol);
				}else {
					return result;
				}
			});
		}

		// Runs only after the dir layer is complete, because the fill reads a dir tile at every
		// cell it fills.
		AutoFillElemGrid(ref tileMap);

		for (int i = 0; i < tileMap.MapSize.x; i++) 
		{
			for (int j = 0; j < tileMap.MapSize.y; j++) 
			{
				int index = (int)(tileMap.MapSize.x * j + i);	
				Tile tile = layerElem.Tiles [index];
				if (tile != null) {
					tile.m_nRow = j;
					tile.m_nCol = i;

					string strObjTag = tile.gameObject.tag;
					// The checks run in this order and the first match wins, so a tag containing
					// both "_fish" and "_H" becomes a fish.
					if (strObjTag.Contains ("_fish")) {
						tile.m_enumPropType = enumPROPTYPE.PropType_FISH;
					} else if (strObjTag.Contains ("_V")) {
						tile.m_enumPropType = enumPROPTYPE.PropType_V;
					} else if (strObjTag.Contains ("_H")) {
						tile.m_enumPropType = enumPROPTYPE.PropType_H;
					} else if (strObjTag.Contains ("_T")) {
						tile.m_enumPropType = enumPROPTYPE.PropType_T;
					} else if (strObjTag.Contains ("_5")) {
						tile.m_enumPropType = enumPROPTYPE.PropType_5;
					} else {
						tile.m_enumPropType = enumPROPTYPE.PropType_NULL;
					}
				}

				Tile dirTile = layer.Tiles [index];
				if (dirTile != null) {
					dirTile.m_nRow = j;
					dirTile.m_nCol = i;
				}
			}
		}
		// 播放生姜人和生姜人果冻效果
		for (int i = 0; i < tileMap.MapSize.x; i++) 
		{
			for (int j = 0; j < tileMap.MapSize.y; j++) 
			{
				int index = (int)(tileMap.MapSize.x * j + i);	
				Tile tile = layerElem.Tiles [index];
				if (tile == null) {
					continue;
				}
				if (tile.isGingerman()) {
					tile.playGingermanBreath ();
				} else if(tile.isBottleElem()){
					tile.playBottleBreathAnim ();
				}


			}
		}
		// play 5 breath effects

		int nDropNum = LevelDropParamLoader.getInstance ().getDropElemNum (m_nLevelID);
		for (int i = 0; i < tileMap.MapSize.x; i++) 
		{
			for (int j = 0; j < tileMap.MapSize.y; j++) 
			{
				int index = (int)(tileMap.MapSize.x * j + i);	
				Tile tile = layerElem.Tiles [index];
				if (tile == null) {
					continue;
				}
				if (!tile.m_strTag.Contains ("_5")) {
					continue;
				}
				// A plain elem_5 gets a random colour from 1 up to the level's drop count; with 4
				// drop types it becomes one of elem1_5 to elem4_5. The old tile's tags are set to
				// the new tag after the replacement.
				if (tile.m_strTag == "elem_5") {
					int nElem = UnityEngine.Random.Range (1, nDropNum + 1);
					string strNewTag = "elem" + nElem.ToString ();
					strNewTag += "_5";
					Tile t5Tile = SodaUtil.getTileByTag (strNewTag);
					t5Tile.m_enumPropType = enumPROPTYPE.PropType_5;
					SodaUtil.replaceTileSrcToDes (tile, ref t5Tile);
					tile.tag = strNewTag;
					tile.m_strTag = strNewTag;

					t5Tile.play5Elementbreath ();
				} else {
					tile.play5Elementbreath ();
				}
			}
		}
		// play elembear  effects
		TileLayer layerBear = SodaUtil.getLayerByName("elemBear");
		for (int i = 0; i < tileMap.MapSize.x; i++) 
		{
			for (int j = 0; j < tileMap.MapSize.y; j++) 
			{
				int index = (int)(tileMap.MapSize.x * j + i);	
				Tile tile = layerBear.Tiles [index];
				if (tile == null) {
					continue;
				}
				tile.playElemBearbreath ();

			}
		}

		// 初始化meta block的位置
		tileMap.InitMetaCellMap();
		// 隐藏dir和meta层的三消对象
		tileMap.hideMetaAndDirLayer();

		// A GridDirObj component is added to this object when the level needs the direction tip.
		bool bNeedDirTip = Util.isNeedDirTip (m_nLevelID);
		if (bNeedDirTip) {
			this.gameObject.AddComponent<GridDirObj>();
		}
	}

	/// <summary>
	/// Puts a random element into each cell that SodaUtil.isNeedFillGrid accepts, passing row then
	/// column, and skips cells marked in the noInit layer. The new tile takes the tag of the dir
	/// tile at that cell.
	/// </summary>
	private void AutoFillElemGrid(ref TileMap tileMap){
		TileLayer layerElem = SodaUtil.getLayerByName("elem");
		TileLayer layerDir = SodaUtil.getLayerByName("dir");
		TileLayer layerMeta = SodaUtil.getLayerByName("meta");
		TileLayer layerNoInitFlag = SodaUtil.getLayerByName("noInit");

		for (int i = 0; i < tileMap.MapSize.x; i++) 
		{
			for (int j = 0; j < tileMap.MapSize.y; j++) 
			{
				int index = (int)(tileMap.MapSize.x * j + i);
				if (layerNoInitFlag != null && layerNoInitFlag.Tiles [index] != null) {
					continue;
				}
				bool bNeedFillFlag = SodaUtil.isNeedFillGrid (j, i);
				if (!bNeedFillFlag) {
					continue;
				}
				string strDir = layerDir.Tiles [index].tag;
				string strProbTag;
				Tile tile = SodaUtil.getRandomTile (out strProbTag);
				int currentIndex = (int)(tileMap.MapSize.x * j + i);
				tile.m_nRow = j;
				tile.m_nCol = i;
				tile.m_dirTag = strDir;

				Vector2 vIndex = SodaUtil.GetGridIndexPosInWorldSpace (new Vector2 (i, j));
				tile.gameObject.transform.position = new Vector3(vIndex.x, vIndex.y, 0);

				layerElem.Tiles [currentIndex] = tile;
			}
		}
	}

	/// <summary>
	/// Adds this map's goal tiles for the level's target type into m_targetParams and
	/// m_targetInfoList. Because of the else-if chain, only the first enabled type counts, in the
	/// order shown. It returns the running maximum for counted types, the fixed level value for
	/// elem targets, and 0 when the level has no target info or no type matches.
	/// </summary>
	private int initTargetParams(ref TileMap tileMap, int nSubLevelIndex){

		bool isLevelExist = LevelTargetInfoLoader.getInstance ().m_mapLevelTargetInfos.ContainsKey (m_nLevelID);
		if (isLevelExist) {
			LEVELTARGETINFO levelInfo = LevelTargetInfoLoader.getInstance ().m_mapLevelTargetInfos [m_nLevelID];

			if (levelInfo.bNet) {
				TileLayer layer = SodaUtil.getLayerByName("net");
				// This map's count is added both to the summed maximum and to the shared list
				// entry. The first map creates the entry, and later maps add to it.
				int nNum = tileMap.getTargetNums(layer, "net");
				m_targetParams.nMaxNet += nNum;

				TargetInfo info = new TargetInfo ();
				// TargetInfo is a reference type, so for an existing key the ref value is the
				// list's own entry, and the += below updates it directly.
				bool isContain = isTargetInfoInList("net", ref info);
				if (isContain) {
					info.targetCount += nNum;
				} else {
					info.key = "net";
					info.targetImagePath = "ui/icon/irontrap_target";
					info.targetCount = nNum;
					info.collectCount = 0;
					m_targetInfoList.Add (info);
				}

				return m_targetParams.nMaxNet;
			} else if (levelInfo.bNetTerrain) {
				TileLayer layer = SodaUtil.getLayerByName("netTerrain");
				int nNum = tileMap.getTargetNums(layer, "netTerrain");
				m_targetParams.nMaxNetTerrain += nNum;
				TargetInfo info = new TargetInfo ();
				bool isContain = isTargetInfoInList("netTerrain", ref info);
				if (isContain) {
					info.targetCount += nNum;
				} else {
					info.key = "netTerrain";
					info.targetImagePath = "ui/icon/bubblegum_target";
					info.targetCount = nNum;
					info.collectCount = 0;
					m_targetInfoList.Add (info);
				}
				return m_targetParams.nMaxNetTerrain;
			} else if (levelInfo.bBear) {
				TileLayer layer = SodaUtil.getLayerByName("bear");
				int nNum = tileMap.getTargetNums(layer, "bear");
				m_targetParams.nMaxBear += nNum;
				TargetInfo info = new TargetInfo ();
				bool isContain = isTargetInfoInList("bear", ref info);
				if (isContain) {
					info.targetCount += nNum;
				} else {
					info.key = "bear";
					info.targetImagePath = "ui/icon/rabbit_target";
					info.targetCount = nNum;
					info.collectCount = 0;
					m_targetInfoList.Add (info);
				}
				return m_targetParams.nMaxBear;
			} else if (levelInfo.bElembear) {
				TileLayer layer = SodaUtil.getLayerByName("elemBear");
				int nNum = tileMap.getTargetNums(layer, "elemBear");
				m_targetParams.nMaxElemBear += nNum;
				TargetInfo info = new TargetInfo ();
				bool isContain = isTargetInfoInList("elemBear", ref info);
				if (isContain) {
					info.targetCount += nNum;
				} else {
					info.key = "elemBear";
					info.targetImagePath = "ui/icon/elembear_target";
					info.targetCount = nNum;
					info.collectCount = 0;
					m_targetInfoList.Add (info);
				}
				return m_targetParams.nMaxElemBear;
			} else if (levelInfo.bCocBlack) {
				TileLayer layer = SodaUtil.getLayerByName("coc");
				int nNum = tileMap.getTargetNums(layer, "blackcoc");
				m_targetParams.nMaxCocBlack += nNum;

				TargetInfo info = new TargetInfo ();
				bool isContain = isTargetInfoInList("blackcoc", ref info);
				if (isContain) {
					info.targetCount += nNum;
				} else {
					info.key = "blackcoc";
					info.targetImagePath = "ui/icon/blackcoc_target";
					info.targetCount = nNum;
					info.collectCount = 0;
					m_targetInfoList.Add (info);
				}
				return m_targetParams.nMaxCocBlack;
			} else if (levelInfo.bCocWhite) {
				TileLayer layer = SodaUtil.getLayerByName("coc");
				int nNum = tileMap.getTargetNums(layer, "coc");
				m_targetParams.nMaxCocWhite += nNum;
				TargetInfo info = new TargetInfo ();
				bool isContain = isTargetInfoInList("coc", ref info);
				if (isContain) {
					info.targetCount += nNum;
				} else {
					info.key = "coc";
					info.targetImagePath = "ui/icon/whitecoc_target";
					info.targetCount = nNum;
					info.collectCount = 0;
					m_targetInfoList.Add (info);
				}
				return m_targetParams.nMaxCocWhite;
			} 
			else if (levelInfo.bIce) 
			{
				TileLayer layer = SodaUtil.getLayerByName("ice");
				int nNum = tileMap.getTargetNums(layer, "ice");
				m_targetParams.nMaxIce += nNum;
				TargetInfo info = new TargetInfo ();
				bool isContain = isTargetInfoInList("ice", ref info);
				if (isContain) {
					info.targetCount += nNum;
				} else {
					info.key = "ice";
					info.targetImagePath = "ui/icon/ice_target";
					info.targetCount = nNum;
					info.collectCount = 0;
					m_targetInfoList.Add (info);
				}
				return m_targetParams.nMaxIce;
			} 
			else if (levelInfo.bCookie) 
			{
				TileLayer layer = SodaUtil.getLayerByName("cookie");
				int nNum = tileMap.getTargetNums(layer, "cookie");
				m_targetParams.nMaxCookie += nNum;
				TargetInfo info = new TargetInfo ();
				bool isContain = isTargetInfoInList("cookie", ref info);
				if (isContain) {
					info.targetCount += nNum;
				} else {
					info.key = "cookie";
					info.targetImagePath = "ui/icon/box_target";
					info.targetCount = nNum;
					info.collectCount = 0;
					m_targetInfoList.Add (info);
				}
				return m_targetParams.nMaxCookie;
			} else if (levelInfo.bBalloon) {
				TileLayer layer = SodaUtil.getLayerByName("elem");
				int nNum = tileMap.getTargetNums(layer, "balloon");
				m_targetParams.nMaxBalloon += nNum;
				TargetInfo info = new TargetInfo ();
				bool isContain = isTargetInfoInList("balloon", ref info);
				if (isContain) {
					info.targetCount += nNum;
				} else {
					info.key = "balloon";
					info.targetImagePath = "ui/icon/balloon_target";
					info.targetCount = nNum;
					info.collectCount = 0;
					m_targetInfoList.Add (info);
				}
				return m_targetParams.nMaxBalloon;
			} 
			else if (levelInfo.bRainbowCake) 
			{
				TileLayer layer = SodaUtil.getLayerByName("elem");
				int nNum = tileMap.getTargetNums(layer, "rainbowcake");
				m_targetParams.nMaxRainbowCake += nNum;
				TargetInfo info = new TargetInfo ();
				bool isContain = isTargetInfoInList("rainbowcake", ref info);
				if (isContain) {
					info.targetCount += nNum;
				} else {
					info.key = "rainbowcake";
					info.targetImagePath = "ui/icon/rainbowcake_target";
					info.targetCount = nNum;
					info.collectCount = 0;
					m_targetInfoList.Add (info);
				}
				return m_targetParams.nMaxRainbowCake;
			} 
			else if (levelInfo.bBubble) 
			{
				TileLayer layer = SodaUtil.getLayerByName("bubble");
				int nNum = tileMap.getTargetNums(layer, "bubble");
				m_targetParams.nMaxBubble += nNum;
				TargetInfo info = new TargetInfo ();
				bool isContain = isTargetInfoInList("bubble", ref info);
				if (isContain) {
					info.targetCount += nNum;
				} else {
					info.key = "bubble";
					info.targetImagePath = "ui/icon/bubble_target";
					info.targetCount = nNum;
					info.collectCount = 0;
					m_targetInfoList.Add (info);
				}
				return m_targetParams.nMaxBubble;
			} 
			else if (levelInfo.bJam) 
			{
				TileLayer layer = SodaUtil.getLayerByName("jam");
				int nNum = tileMap.getTargetNums(layer, "jam");
				m_targetParams.nMaxJam += nNum;
				TargetInfo info = new TargetInfo ();
				bool isContain = isTargetInfoInList("jam", ref info);
				if (isContain) {
					info.targetCount += nNum;
				} else {
					info.key = "jam";
					info.targetImagePath = "ui/icon/jam_target";
					info.targetCount = nNum;
					info.collectCount = 0;
					m_targetInfoList.Add (info);
				}
				return m_targetParams.nMaxJam;
			}
			else if (levelInfo.nNut1 > 0) 
			{
				TileLayer layer = SodaUtil.getLayerByName("elem");
				int nNum = tileMap.getTargetNums(layer, "nut1");
				m_targetParams.nMaxNut1 += nNum;
				TargetInfo info = new TargetInfo ();
				bool isContain = isTargetInfoInList("nut1", ref info);
				if (isContain) {
					info.targetCount += nNum;
				} else {
					info.key = "nut1";
					info.targetImagePath = "ui/icon/nut1_target";
					info.targetCount = nNum;
					info.collectCount = 0;
					m_targetInfoList.Add (info);
				}
				return m_targetParams.nMaxNut1;
			}

			else if (levelInfo.nElem1 > 0) 
			{
				// Elem targets use the fixed count from the level info instead of a per-map count,
				// and are added to the list once, however many maps there are.
				m_targetParams.nMaxElem1 = levelInfo.nElem1;
				TargetInfo info = new TargetInfo ();
				bool isContain = isTargetInfoInList("elem1", ref info);
				if (!isContain) {
					info.key = "elem1";
					info.targetImagePath = "ui/icon/elem1_target";
					info.targetCount = levelInfo.nElem1;
					info.collectCount = 0;
					m_targetInfoList.Add (info);
				}
				return levelInfo.nElem1;
			}
			else if (levelInfo.nElem2 > 0) 
			{
				m_targetParams.nMaxElem2 = levelInfo.nElem2;
				TargetInfo info = new TargetInfo ();
				bool isContain = isTargetInfoInList("elem2", ref info);
				if (!isContain) {
					info.key = "elem2";
					info.targetImagePath = "ui/icon/elem2_target";
					info.targetCount = levelInfo.nElem2;
					info.collectCount = 0;
					m_targetInfoList.Add (info);
				}
				return levelInfo.nElem2;
			}
			else if (levelInfo.nElem3 > 0) 
			{
				m_targetParams.nMaxElem3 = levelInfo.nElem3;
				TargetInfo info = new TargetInfo ();
				bool isContain = isTargetInfoInList("elem3", ref info);
				if (!isContain) {
					info.key = "elem3";
					info.targetImagePath = "ui/icon/elem3_target";
					info.targetCount = levelInfo.nElem3;
					info.collectCount = 0;
					m_targetInfoList.Add (info);
				}
				return levelInfo.nElem3;
			}
		}
		return 0;
	}

	/// <summary>
	/// Always false on a level with one map, unless it is a big board of several boards. Only the
	/// cells in the window in play are checked. A map is cleared only when no nut1 is left on it,
	/// no bear tile remains, and, for jam levels, every cell has jam or a meta tile.
	/// </summary>
	public bool isSubLevelTargetCompleted(){
		if (m_nTotalSubLevelNum < 2 && m_nTotalSubBoardNum < 2) {
			return false;
		}
		TileLayer layerElem = SodaUtil.getLayerByName("elem");
		TileLayer layerMeta = SodaUtil.getLayerByName("meta");
		TileLayer layerBear = SodaUtil.getLayerByName("bear");
		TileLayer layerJam = SodaUtil.getLayerByName("jam");

		bool jamContainsKey = LevelTargetInfoLoader.getInstance().isLevelTargetType (m_nLevelID, "jam");
		bool nutContainsKey = LevelTargetInfoLoader.getInstance().isLevelTargetType (m_nLevelID, "nut1");

		// Cells are visited from the last index down and split into row and column: with width 9,
		// i = 20 is row 2, col 2.
		int nLastIndex = (int)(m_curTileMap.MapSize.x * m_curTileMap.MapSize.y - 1.0f);
		for (int i = nLastIndex; i >= 0; i--) {
			if (!m_curTileMap.isInSubBoard (i / (int)m_curTileMap.MapSize.x, i % (int)m_curTileMap.MapSize.x)) {
				continue;
			}
			Tile tileBear = layerBear.Tiles [i];
			Tile tileElem = layerElem.Tiles [i];
			if (nutContainsKey) {
				if (tileElem != null && tileElem.m_strTag == "nut1") {
					return false;
				}
			}
			if (jamContainsKey) {
				Tile tileJam = layerJam.Tiles [i];
				Tile tileMeta = layerMeta.Tiles [i];
				if (tileMeta == null && tileJam == null) {
					return false;
				}
			}
			if (tileBear != null) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Searches the list by key, in order. On a hit, info is replaced by the list's own entry.
	/// </summary>
	private bool isTargetInfoInList(string strTargetKey, ref TargetInfo info){
		int listCount = m_targetInfoList.Count;
		for (int i = 0; i < listCount; i++) {
			if (m_targetInfoList [i].key == strTargetKey) {
				info = m_targetInfoList [i];
				return true;
			}
		}
		return false;		
	}

	/// <summary>
	/// Each type with a positive maximum must reach it. Types with a maximum of 0 are skipped, so a
	/// level with no maximums counts as finished.
	/// </summary>
	public bool isTargetFinished(){

		if (m_targetParams.nMaxBear > 0 && m_targetParams.nBear < m_targetParams.nMaxBear) {
			 return false;
		}
		if (m_targetParams.nMaxCocBlack > 0 && m_targetParams.nCocBlack < m_targetParams.nMaxCocBlack) {
			return false;
		}
		if (m_targetParams.nMaxCocWhite > 0 && m_targetParams.nCocWhite < m_targetParams.nMaxCocWhite) {
			return false;
		}
		if (m_targetParams.nMaxElemBear > 0 && m_targetParams.nElemBear < m_targetParams.nMaxElemBear) {
			return false;
		}
		if (m_targetParams.nMaxIce > 0 && m_targetParams.nIce < m_targetParams.nMaxIce) {
			return false;
		}
		if (m_targetParams.nMaxNet > 0 && m_targetParams.nNet < m_targetParams.nMaxNet) {
			return false;
		}
		if (m_targetParams.nMaxNetTerrain > 0 && m_targetParams.nNetTerrain < m_targetParams.nMaxNetTerrain) {
			return false;
		}
		if (m_targetParams.nMaxNut1 > 0 && m_targetParams.nNut1 < m_targetParams.nMaxNut1) {
			return false;
		}
		if (m_targetParams.nMaxCookie > 0 && m_targetParams.nCookie < m_targetParams.nMaxCookie) {
			return false;
		}
		if (m_targetParams.nMaxJam > 0 && m_targetParams.nJam < m_targetParams.nMaxJam) {
			return false;
		}
		if (m_targetParams.nMaxElem1 > 0 && m_targetParams.nElem1 < m_targetParams.nMaxElem1) {
			return false;
		}
		if (m_targetParams.nMaxElem2 > 0 && m_targetParams.nElem2 < m_targetParams.nMaxElem2) {
			return false;
		}
		if (m_targetParams.nMaxElem3 > 0 && m_targetParams.nElem3 < m_targetParams.nMaxElem3) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Overwrites the collected and target counts on each entry with that key.
	/// </summary>
	public void setCurCollectTargetNum(string strKey, int num, int max){

		int listCount = m_targetInfoList.Count;
		for (int i = 0;  i < listCount; i++) {
			string key = m_targetInfoList [i].key;
			if (key != strKey) {
				continue;
			}
			m_targetInfoList [i].collectCount = num;
			m_targetInfoList [i].targetCount = max;

		}
	}

	/// <summary>
	/// Turns the tile tag into its target key and shifts the first matching entry by the two
	/// offsets. An unknown key changes nothing.
	/// </summary>
	public void addCollectTargetNum(string strTileTag, int collectOffset, int maxOffset){

		string strTargetKey = LevelTargetInfoLoader.getInstance ().getTargetKeyByTag (strTileTag);

		int listCount = m_targetInfoList.Count;
		for (int i = 0;  i < listCount; i++) {
			string key = m_targetInfoList [i].key;
			if (key != strTargetKey) {
				continue;
			}
			m_targetInfoList [i].collectCount += collectOffset;
			m_targetInfoList [i].targetCount += maxOffset;

			break;
		}
	}


	/// <summary>
	/// Checks only the keys listed for the level. A key with no entry in m_targetInfoList does not
	/// block completion.
	/// </summary>
	public bool isLevelTargetFinished(){
		List<string> listKeys = LevelTargetInfoLoader.getInstance ().getTargetKeysByLevelID (instance.m_nLevelID);
		int ltiCount = listKeys.Count;
		for (int lti = 0; lti < ltiCount; lti++) {
			string keyStr = listKeys [lti];

			int listCount = m_targetInfoList.Count;
			for (int i = 0; i < listCount; i++) {
				string key = m_targetInfoList [i].key;
				if (key != keyStr) {
					continue;
				}
				if (m_targetInfoList [i].collectCount < m_targetInfoList [i].targetCount) {
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Remaining count of the first entry with the key, or 0 if there is none. Collecting more than
	/// the target gives a negative value: a target of 10 with 12 collected gives -2.
	/// </summary>
	public int getRestTargetNum(string strkey){
		int nRest = 0;
		int listCount = m_targetInfoList.Count;
		for (int i = 0; i < listCount; i++) {
			string key = m_targetInfoList [i].key;
			if (key == strkey) {
				nRest = m_targetInfoList [i].targetCount - m_targetInfoList [i].collectCount;
				break;
			}
		}
		return nRest;
	}

	/// <summary>
	/// True when the tag is a target type of the level and its entry still needs more; false once
	/// the collected count reaches the target. A target type with no list entry counts as still
	/// needed.
	/// </summary>
	public bool isTargetType(string strTag){
		bool b = LevelTargetInfoLoader.getInstance ().isLevelTargetType (instance.m_nLevelID, strTag);
		if (!b) {
			return false;
		}
		string strTargetKey = LevelTargetInfoLoader.getInstance ().getTargetKeyByTag (strTag);
		int listCount = m_targetInfoList.Count;
		for (int i = 0;  i < listCount; i++) {
			string key = m_targetInfoList [i].key;
			if (key != strTargetKey) {
				continue;
			}
			int cm = m_targetInfoList [i].collectCount;
			int tm = m_targetInfoList [i].targetCount;
			if (cm >= tm) {
				return false;
			}
			return true;
		}
		return true;
	}

	/// <summary>
	/// Loads the TileSets asset and clears its deleted textures; Start runs this before any level
	/// is parsed.
	/// </summary>
	private void LoadTileSetManager ()
	{
		m_tileSetManager = Resources.Load ("TileSets", typeof(TileSetManager)) as TileSetManager;
		m_tileSetManager.ClearDeletedTextures ();
	}
}
