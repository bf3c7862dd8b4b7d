using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SODA
{
	/// <summary>
	/// A particle effect, as art: an object under LevelDataMapUtil's "effectDir" with a blank
	/// placeholder sprite, shown at a cell or a point. The objects are cached per effect type
	/// (CACHEGAMEOBJECT): removing an effect hides it and frees its entry for the next CreateAndShow.
	/// An effect made on a piece stands in for it or decorates it, so it follows the piece while no
	/// tween moves the effect, and leaves with the piece unless a removal delay was set.
	/// </summary>
	public class ParticleEffectObj : MonoBehaviour
	{
		static Dictionary<enumParticleEffectType, List<CACHEGAMEOBJECT>> m_mapCache = new Dictionary<enumParticleEffectType, List<CACHEGAMEOBJECT>>();

		CACHEGAMEOBJECT m_cache = null;
		Tile m_tile = null;
		bool m_bOnTile = false;
		bool m_bTimed = false;
		// Counts the uses of this object, so a removal timer left from an earlier use does nothing.
		int m_nUse = 0;

		public static ParticleEffectObj CreateAndShow(Tile tile, enumParticleEffectType type)
		{
			ParticleEffectObj fx = show(tile.transform.position, type);
			fx.m_tile = tile;
			fx.m_bOnTile = true;
			return fx;
		}

		public static ParticleEffectObj CreateAndShow(Vector2 pos, enumParticleEffectType type)
		{
			return show(new Vector3(pos.x, pos.y, 0f), type);
		}

		static ParticleEffectObj show(Vector3 pos, enumParticleEffectType type)
		{
			List<CACHEGAMEOBJECT> list;
			if (!m_mapCache.TryGetValue(type, out list))
			{
				list = new List<CACHEGAMEOBJECT>();
				m_mapCache[type] = list;
			}
			// Objects of an earlier scene are gone with it.
			list.RemoveAll(c => !c.go);
			CACHEGAMEOBJECT cache = list.Find(c => !c.bUsed);
			if (cache == null)
			{
				cache = new CACHEGAMEOBJECT();
				cache.go = new GameObject("effect_" + type);
				cache.go.transform.SetParent(LevelDataMapUtil.instance.m_objEffectDir.transform);
				cache.go.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("effects/" + type);
				cache.go.AddComponent<ParticleEffectObj>().m_cache = cache;
				list.Add(cache);
			}
			cache.bUsed = true;
			cache.go.transform.position = pos;
			cache.go.SetActive(true);
			ParticleEffectObj fx = cache.go.GetComponent<ParticleEffectObj>();
			fx.m_tile = null;
			fx.m_bOnTile = false;
			fx.m_bTimed = false;
			return fx;
		}

		public GameObject getEffectGO()
		{
			return gameObject;
		}

		public void delayRemoveEffect(float delay)
		{
			m_bTimed = true;
			StartCoroutine(removeLater(delay, m_nUse));
		}

		IEnumerator removeLater(float delay, int nUse)
		{
			yield return new WaitForSeconds(delay);
			if (nUse == m_nUse)
			{
				reuseCacheEffect();
			}
		}

		/// <summary>
		/// Hides the effect and gives its object back to the cache; whatever was hung on it (a bee's
		/// jam) goes.
		/// </summary>
		public void reuseCacheEffect()
		{
			m_nUse++;
			m_tile = null;
			m_bOnTile = false;
			foreach (Transform child in transform)
			{
				Destroy(child.gameObject);
			}
			gameObject.SetActive(false);
			m_cache.bUsed = false;
		}

		void Update()
		{
			if (!m_bOnTile)
			{
				return;
			}
			if (!m_tile)
			{
				m_bOnTile = false;
				if (!m_bTimed)
				{
					reuseCacheEffect();
				}
				return;
			}
			if (!LeanTween.isTweening(gameObject))
			{
				transform.position = m_tile.transform.position;
			}
		}
	}
}
