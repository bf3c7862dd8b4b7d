using UnityEngine;
using System.Collections;

namespace SODA
{
	/// <summary>
	/// The colour bomb's bolt, as art: an object with a blank placeholder sprite that travels from the
	/// bomb to a struck piece. It reaches the piece halfway through the bomb's time (SodaUtil.m_fProp5Time),
	/// so the piece is taken, or swapped for its replacement prop, before the bomb leaves the board.
	/// </summary>
	public class LightningBolt : MonoBehaviour
	{
		Tile m_target = null;

		public static LightningBolt CreateAndShow(Tile src, Tile target, Transform parent)
		{
			GameObject go = new GameObject("LightningBolt");
			go.transform.SetParent(parent);
			go.transform.position = src.transform.position;
			go.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("effects/LightningBolt");
			LightningBolt bolt = go.AddComponent<LightningBolt>();
			bolt.m_target = target;
			LeanTween.move(go, target.transform.position, SodaUtil.m_fProp5Time * 0.5f).setOnComplete(bolt.arriveTarget);
			return bolt;
		}

		void arriveTarget()
		{
			// A piece destroyed on the way is not struck.
			if (m_target)
			{
				m_target.prop5LightningBoltArriveTarget();
			}
		}

		public void delayRemoveEffect(float delay)
		{
			StartCoroutine(removeLater(delay));
		}

		IEnumerator removeLater(float delay)
		{
			yield return new WaitForSeconds(delay);
			Destroy(gameObject);
		}
	}
}
