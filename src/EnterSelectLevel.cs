using UnityEngine;

/// <summary>
/// How the level select scene is entered after a level: as usual, or to play the same level again.
/// </summary>
public class EnterSelectLevel
{
	public static readonly EnterSelectLevel None = new EnterSelectLevel("None");
	public static readonly EnterSelectLevel Retry = new EnterSelectLevel("Retry");

	private string m_strName;

	private EnterSelectLevel(string name)
	{
		m_strName = name;
	}

	public override string ToString()
	{
		return m_strName;
	}
}
