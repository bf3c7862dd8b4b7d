using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The gingerman's animation, as art: an object with a blank placeholder sprite that stands in for
	/// the hidden gingerman piece. It keeps the animation it plays, follows the piece while no tween
	/// moves it (a jump tweens it), and goes when the piece is gone.
	/// </summary>
	public class GingermanEffectObj : MonoBehaviour
	{
		public enumGingermanEffectType m_enumEffectType = enumGingermanEffectType.EnumGingermanEffectType_Blink;
		Tile m_tile = null;

		public static GingermanEffectObj CreateAndShow(Tile tile)
		{
			GameObject go = new GameObject("GingermanEffect");
			go.transform.SetParent(LevelDataMapUtil.instance.m_objEffectDir.transform);
			go.transform.position = tile.transform.position;
			go.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("effects/gingerman");
			GingermanEffectObj fx = go.AddComponent<GingermanEffectObj>();
			fx.m_tile = tile;
			return fx;
		}

		public GameObject getEffectGO()
		{
			return gameObject;
		}

		public void playGingermanEffect(enumGingermanEffectType type)
		{
			m_enumEffectType = type;
		}

		void Update()
		{
			if (!m_tile)
			{
				Destroy(gameObject);
				return;
			}
			if (!LeanTween.isTweening(gameObject))
			{
				transform.position = m_tile.transform.position;
			}
		}
	}
}
