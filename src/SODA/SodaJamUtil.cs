using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SODA
{
	/// <summary>
	/// Jam rules. A cell has jam when the "jam" layer holds a tile there; a cell with a meta tile is
	/// off the board and takes none. Jam spreads from what starts on it: a cleared group with a jam
	/// cell spreads it to all its cells, a booster fired from a jam cell spreads it over the cells its
	/// blast reaches, and a fish or a bolt from jam carries it to its target. Each new jam cell counts
	/// once toward the jam goal.
	/// </summary>
	public class SodaJamUtil
	{
		static int getKey(Tile tile)
		{
			return (int)(TileMap.GetInstance().MapSize.x * tile.m_nRow + tile.m_nCol);
		}

		public static bool isJamGrid(int key)
		{
			TileLayer layerJam = SodaUtil.getLayerByName("jam");
			return null != layerJam && key >= 0 && key < layerJam.Tiles.Length && null != layerJam.Tiles[key];
		}

		public static bool isJamGridByTile(Tile tile)
		{
			return isJamGrid(getKey(tile));
		}

		/// <summary>
		/// A fish on a jam cell takes the jam with it.
		/// </summary>
		public static bool isCanInfectJamGrid(int key)
		{
			return isJamGrid(key);
		}

		public static bool isCanGrowJam(int key)
		{
			TileLayer layerJam = SodaUtil.getLayerByName("jam");
			if (null == layerJam || key < 0 || key >= layerJam.Tiles.Length || null != layerJam.Tiles[key])
			{
				return false;
			}
			TileLayer layerMeta = SodaUtil.getLayerByName("meta");
			return null == layerMeta || null == layerMeta.Tiles[key];
		}

		/// <summary>
		/// A group with a jam cell spreads jam to all its cells. In a group of props (bPropComb) the
		/// props also become jam bees, so a fish among them carries jam.
		/// </summary>
		public static void checkGrowJam(ref List<Tile> tiles, bool bPropComb = false)
		{
			bool bHasJam = false;
			for (int i = 0; i < tiles.Count && !bHasJam; i++)
			{
				bHasJam = isJamGridByTile(tiles[i]);
			}
			if (!bHasJam)
			{
				return;
			}
			for (int i = 0; i < tiles.Count; i++)
			{
				if (bPropComb)
				{
					tiles[i].m_bJamBeeFlag = true;
				}
				delayGrowJam(getKey(tiles[i]), 0f);
			}
		}

		/// <summary>
		/// The bomb's blast from a jam cell: 3x3, or 7x7 for two bombs (bSuper), as the blast.
		/// </summary>
		public static void checkJamGridPropT(int key, bool bSuper)
		{
			if (!isJamGrid(key))
			{
				return;
			}
			TileMap map = TileMap.GetInstance();
			int row = key / (int)map.MapSize.x;
			int col = key % (int)map.MapSize.x;
			int r = bSuper ? 3 : 1;
			for (int i = row - r; i <= row + r; i++)
			{
				for (int j = col - r; j <= col + r; j++)
				{
					if (TileMap.GetInstance().isInSubBoard(i, j))
					{
						delayGrowJam((int)(map.MapSize.x * i + j), 0f);
					}
				}
			}
		}

		public static void checkJamGridProp4V(int key)
		{
			if (isJamGrid(key))
			{
				growColumn(key, 0, true);
			}
		}

		public static void checkJamGridProp4H(int key)
		{
			if (isJamGrid(key))
			{
				growRow(key, 0, true);
			}
		}

		/// <summary>
		/// A rocket with a bomb: three columns and three rows, as SodaUtil.swap4VandT.
		/// </summary>
		public static void checkJamGridProp4HVandT(int key)
		{
			if (!isJamGrid(key))
			{
				return;
			}
			for (int i = -1; i <= 1; i++)
			{
				growColumn(key, i, false);
				growRow(key, i, false);
			}
		}

		/// <summary>
		/// Two rockets: the cross, as SodaUtil.swap4Vand4H.
		/// </summary>
		public static void checkJamGridProp4Vand4H(int key)
		{
			if (isJamGrid(key))
			{
				growColumn(key, 0, false);
				growRow(key, 0, false);
			}
		}

		/// <summary>
		/// A colour bomb (or its combo partner) on jam marks each struck piece; jam grows there when
		/// the bolt arrives (Tile.prop5LightningBoltArriveTarget).
		/// </summary>
		public static void checkProp5TargetJamEnable(Tile prop5, Tile propOther, Tile target)
		{
			if ((isJamGridByTile(prop5) || isJamGridByTile(propOther)) && isCanGrowJam(getKey(target)))
			{
				target.m_bNeedGrowJam = true;
			}
		}

		public static void delayGrowJam(int key, float delay)
		{
			if (delay <= 0f)
			{
				growJam(key);
				return;
			}
			LevelDataMapUtil.instance.StartCoroutine(growJamLater(key, delay));
		}

		static IEnumerator growJamLater(int key, float delay)
		{
			yield return new WaitForSeconds(delay);
			growJam(key);
		}

		/// <summary>
		/// Hangs a drop of jam on a flying fish's effect.
		/// </summary>
		public static void addBeeJamToTile(ParticleEffectObj fx)
		{
			GameObject go = fx.getEffectGO();
			GameObject bee = new GameObject("beeJam");
			bee.transform.SetParent(go.transform);
			bee.transform.position = go.transform.position;
			bee.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("effects/beeJam");
		}

		static void growJam(int key)
		{
			if (!isCanGrowJam(key))
			{
				return;
			}
			TileLayer layerJam = SodaUtil.getLayerByName("jam");
			Tile jam = SodaUtil.getTileByTag("jam");
			// made on the elem layer, as getTileByTag places every tag it doesn't know
			jam.transform.parent = layerJam.transform;
			jam.GetComponent<SpriteRenderer>().sortingLayerName = layerJam.SortingLayer;
			TileMap.GetInstance().placeTile(jam, layerJam, key, jam.m_dirTag);
			LevelDataMapUtil.instance.addCollectTargetNum("jam", 1, 0);
			LevelDataMapUtil.instance.m_targetParams.addJam();
		}

		// The column nOffset from the key's, up from the key's row and down from the next, as a
		// rocket clears it. bSingle: a lone rocket, stopped after a pretzel without a net
		// (SodaUtil.useProp); else a combo, stopped after any pretzel (SodaUtil.dealNeedRemoveElem).
		static void growColumn(int key, int nOffset, bool bSingle)
		{
			int width = (int)TileMap.GetInstance().MapSize.x;
			growLine(key / width, key % width + nOffset, -1, 0, bSingle);
			growLine(key / width + 1, key % width + nOffset, 1, 0, bSingle);
		}

		// The row nOffset from the key's: a lone rocket's starts at its own cell, a combo's beside
		// the column, which holds that cell.
		static void growRow(int key, int nOffset, bool bSingle)
		{
			int width = (int)TileMap.GetInstance().MapSize.x;
			growLine(key / width + nOffset, key % width - (bSingle ? 0 : 1), 0, -1, bSingle);
			growLine(key / width + nOffset, key % width + 1, 0, 1, bSingle);
		}

		static void growLine(int row, int col, int dRow, int dCol, bool bSingle)
		{
			int width = (int)TileMap.GetInstance().MapSize.x;
			while (TileMap.GetInstance().isInSubBoard(row, col))
			{
				int key = width * row + col;
				bool bStop = bSingle ? SodaPretzelUtil.isNoNetPretzelKey(key) : SodaPretzelUtil.isPretzelKey(key);
				delayGrowJam(key, 0f);
				if (bStop)
				{
					return;
				}
				row += dRow;
				col += dCol;
			}
		}
	}
}
