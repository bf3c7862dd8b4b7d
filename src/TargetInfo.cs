/*
 * Plain record of a target key, image path and counts.
 */
using UnityEngine;

public class TargetInfo {
	public string key;
	public string targetImagePath;
	public int targetCount;
	public int collectCount;
}
