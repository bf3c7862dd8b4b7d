/*
 * Plain record pairing an fbid string with an integer score.
 */
using UnityEngine;

public class RankInfo {
	public string fbid;
	public int score;
}
