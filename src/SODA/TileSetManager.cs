using System.Collections.Generic;
using UnityEngine;

namespace SODA
{
    /// <summary>
    /// The tile sets asset (Resources "TileSets"). The order of TileSets is fixed: [0] pieces,
    /// boosters and blockers, its first six the plain colours elem1..elem6; [1] dir; [2] bear;
    /// [3] conveyor; [4] board.
    /// </summary>
    public class TileSetManager : ScriptableObject
    {
        public List<TileSet> TileSets = new List<TileSet>();

        /// <summary>
        /// Drops the tile definitions whose sprite is gone.
        /// </summary>
        public void ClearDeletedTextures()
        {
            foreach (TileSet tileSet in TileSets)
            {
                tileSet.TileList.RemoveAll(td => td.Sprite == null);
            }
        }

        /// <summary>
        /// A plain colour elem1..elem7 drawn by the drop weights of LevelDropParamLoader.initBaseDropElemProp:
        /// the level's own weights when bRunTime is true, else the even 1/7 split. The weights are
        /// running totals on a 0 to 10000 scale.
        /// </summary>
        public TileData getRandomDropTileData(bool bRunTime)
        {
            LevelDropParamLoader loader = LevelDropParamLoader.getInstance();
            float[] range = bRunTime ? loader.m_runTimeBaseDropElemProbRange : loader.m_autoRunBaseDropElemProbRange;
            int nRand = Random.Range(0, 10000);
            int index = 0;
            while (index < 6 && nRand >= range[index])
            {
                index++;
            }

            string strTag = "elem" + (index + 1);
            foreach (TileData td in TileSets[0].TileList)
            {
                if (td.Tag == strTag)
                {
                    return td;
                }
            }
            return null;
        }
    }
}
