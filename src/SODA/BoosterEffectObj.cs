using UnityEngine;
using System.Collections;

namespace SODA
{
	/// <summary>
	/// A booster item's effect where it is used, as art: an object with a blank placeholder sprite
	/// named after the item (Config.GAMEITEM_KEY), shown for m_fShowTime and then gone.
	/// </summary>
	public class BoosterEffectObj : MonoBehaviour
	{
		public static float m_fShowTime = 1f;

		public static BoosterEffectObj CreateAndShow(Vector3 pos, string gameItemKey)
		{
			GameObject go = new GameObject("BoosterEffect_" + gameItemKey);
			go.transform.SetParent(LevelDataMapUtil.instance.m_objEffectDir.transform);
			go.transform.position = pos;
			go.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("effects/" + gameItemKey);
			BoosterEffectObj fx = go.AddComponent<BoosterEffectObj>();
			fx.StartCoroutine(fx.removeLater());
			return fx;
		}

		IEnumerator removeLater()
		{
			yield return new WaitForSeconds(m_fShowTime);
			Destroy(gameObject);
		}
	}
}
