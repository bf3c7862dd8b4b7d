using UnityEngine;

/// <summary>
/// How the level select scene is entered after a level: as usual, or to play the same level again.
/// </summary>
public class EnterSelectLevel
{
	public static readonly EnterSelectLevel None = new EnterSelectLevel();
	public static readonly EnterSelectLevel Retry = new EnterSelectLevel();
}
