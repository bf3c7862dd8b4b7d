/*
 * Static fields keep level-selection state across scene loads.
 */
using UnityEngine;

public class RamData
{
	public static int level;
	public static EnterSelectLevel enterSelectLevel = null;
	public static int lastBestStarCount = 1;//玩家上一次得到的星星这个数据从生成到用完为之，只供界面使用，通讯一概用db里的数据
}
