using UnityEngine;

namespace SODA
{
	/// <summary>
	/// The wheel's animation, as art: an object with a blank placeholder sprite that stands in for the
	/// hidden wheel piece. Each rotate turns it a quarter, as UpdateWheelElem moves the wheel's four
	/// pieces one place; it goes when the wheel piece is gone.
	/// </summary>
	public class WheelEffectObj : MonoBehaviour
	{
		Tile m_tile = null;

		public static WheelEffectObj CreateAndShow(Tile tile)
		{
			GameObject go = new GameObject("WheelEffect");
			go.transform.SetParent(LevelDataMapUtil.instance.m_objEffectDir.transform);
			go.transform.position = tile.transform.position;
			go.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("effects/wheel");
			WheelEffectObj fx = go.AddComponent<WheelEffectObj>();
			fx.m_tile = tile;
			return fx;
		}

		public void playWheelRotateEffect()
		{
			transform.Rotate(0f, 0f, 90f);
		}

		void Update()
		{
			if (!m_tile)
			{
				Destroy(gameObject);
			}
		}
	}
}
