using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;

/// <summary>
/// The Facebook friends' top list of a level, inside the result panels.
/// </summary>
public class FBTopListScript : MonoBehaviour
{
	public List<RankInfo> rankInfos = new List<RankInfo>();

	/// <summary>
	/// Asks for the level's scores; the answer is a Graph API list under "data" of
	/// {"user": {"id": ...}, "score": ...}.
	/// </summary>
	public void Show(int level)
	{
		rankInfos.Clear();
		FB.API(string.Format("/app/scores?level={0}", level), HttpMethod.GET, OnScoresResult);
	}

	void OnScoresResult(IGraphResult result)
	{
		if (!string.IsNullOrEmpty(result.Error) || result.ResultDictionary == null || !result.ResultDictionary.ContainsKey("data"))
			return;

		foreach (object row in (IEnumerable<object>)result.ResultDictionary["data"])
		{
			IDictionary<string, object> entry = (IDictionary<string, object>)row;
			IDictionary<string, object> user = (IDictionary<string, object>)entry["user"];

			RankInfo info = new RankInfo();
			info.fbid = (string)user["id"];
			info.score = System.Convert.ToInt32(entry["score"]);
			rankInfos.Add(info);
		}
	}
}
