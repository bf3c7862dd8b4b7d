/*
 * Holds game-wide constants as static fields read by other classes, plus GameItem, the record for
 * purchasable items. The readonly fields stay fixed for the run, while ScreenWidthUnit and
 * EDITOR_FLAG can be reassigned. Static initializers run in textual order, so a field built from
 * other fields must stay below them.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// GAMEITEMS builds one of these per entry, with key equal to its dictionary key.
/// </summary>
public class GameItem {
	public string key;
	public string name;
	public string description;
	public int cost;
}

public class Config
{
	public static readonly int CODEVERSION = 1;
	public static readonly float ELEMSCALE = 1.09f;

	public static readonly float LOADINGTIME = 3.0f;

	public static readonly bool SUPERFISHFLAG = false;	
	public static readonly bool EMILYFLAG = false;
	public static readonly bool EDITORELEMTAGFLAG = false;
	public static readonly int MAX_LEVEL_COUNT = 80;

	public static readonly bool RELEASE_VERSION = true;

	public static readonly int DEFAULT_AD_INTERVAL = 120;

	public static readonly int DEFAULT_RATE_STARTLEVEL = 1;
	
	public static readonly int DEFAULT_AD_STARTLEVEL = 10;
	
	/// <summary>
	/// Typed as List&lt;object&gt;, so readers get boxed ints and must cast them.
	/// </summary>
	public static readonly List<object> DEFAULT_DAILYBOUNS_LIST = new List<object> (){1,2,2,3,4};
	
	public static readonly int DEFAULT_VIDEO_GEM_BONUS = 2; 
	
	public static readonly int MAX_WATCHVIDEOCOUNT_ONEDAY = 10;
	
	public static readonly bool IAP_NO_VIDEO = true; 

	public static readonly int RATE_BONUS_GEM = 10;


	public static readonly bool SHOW_FPS = false;

	public static readonly bool DB_CRYPT = true;

	/// <summary>
	/// 1800 seconds is 30 minutes.
	/// </summary>
	public static readonly int LIFE_INCREASE_SEC = 1800;

	/// <summary>
	/// Initialized after RELEASE_VERSION because it is declared later; with RELEASE_VERSION true,
	/// this is false.
	/// </summary>
	public static readonly bool MULTISCREEN_ONUPDATE  = !RELEASE_VERSION;

	public static readonly float PANEL_DESTROY_DELAY = 0.6f; 

	public static readonly string APP_NAME = "Gummy Blast";

	public static readonly string FB_ASKHEART_KEY = "askheart";
	public static readonly string FB_SENDHEART_KEY = "sendheart";

	/// <summary>
	/// Tag list of probability tiles.
	/// </summary>
	public static readonly string[] PROBTILE_TAG = new string[] { 
		"pretzelProb",
		"fishProb",
		"hvProb",
		"bombProb",
		"cubeProb",
		"3in1Prob",
		"elem7Prob"
	};

	public static readonly string[] TARGET_KEY = new string[] { 
        "net", 
        "netTerrain", 
        "bear", 
        "elemBear", 
        "blackcoc",
        "coc",
        "ice", 
        "nut1",
        "elemBird",
        "elemMan"
        };

	/// <summary>
	/// Must stay above GAMEITEMS, which reads these entries by index while it initializes; if this
	/// array came later, it would still be null at that point and type initialization would fail.
	/// </summary>
	public static readonly string[] GAMEITEM_KEY = new string[] { 
        "item1",
        "item2",
        "item3"
    };

	/// <summary>
	/// Entries are keyed by GAMEITEM_KEY, so the array and the dictionary must stay in step.
	/// </summary>
	public static readonly Dictionary<string, GameItem> GAMEITEMS = new Dictionary<string, GameItem>() { 
		{GAMEITEM_KEY[0], new GameItem(){key=GAMEITEM_KEY[0], name="Lollipop",description="Smash any gummy or item!",cost=15}},
		{GAMEITEM_KEY[1], new GameItem(){key=GAMEITEM_KEY[1], name="Striped Lollipop",description="Smash any gummy and get a bonus cross blast!",cost=30}},
		{GAMEITEM_KEY[2], new GameItem(){key=GAMEITEM_KEY[2], name="Colorful Lollipop",description="Smash all the same gummies!",cost=45}}		
    };

    //测定小地图资源默认显示层级
    public static readonly Dictionary<string, string> SORTINGLAYERS = new Dictionary<string, string>() { 
        {"nutInfo","netTerrain"},
        {"noInit","elem"},
        {"portal","elem"},
        {"probability","bubble"},
        {"conveyor","wheel"},
        {"boardNum","netTerrain"},
        {"dir","Default"},
		{"gingerPos","Default"},
		{"guideLayer1","bubble"},
		{"guideLayer2","bubble"},
		{"guideLayer3","bubble"},
		{"guideLayer4","bubble"},
		{"guideLayer5","bubble"}
    };

	public static readonly int REFILL_HEART_GEM = 5;

	public static readonly int ADD5MOVES_GEM = 9;

	/// <summary>
	/// Not readonly, so other code may change it at runtime; 9.4 is only the starting value.
	/// </summary>
	public static float ScreenWidthUnit = 9.4f;

	public static bool EDITOR_FLAG = false;
}
