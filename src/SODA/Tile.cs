/*
 * Each board piece carries its grid cell, its tag string, its prop type and many per-piece flags.
 * It looks up other layers (net, netTerrain, trans, cookie, coc, elem) at the key
 * MapSize.x*row+col to decide whether it may move, drop or match. A fall starts when initDropPath
 * walks cell by cell and fills m_dropPath with world points. drop then plays that path with
 * LeanTween, either as one move or, after parseDropPath splits it into m_mapSegMovePaths, as
 * chained segments through dropSegMovePath. setDropPathComplete ends every fall by marking the
 * piece stable, snapping it to the final point, clearing both path stores and bouncing or
 * rescaling it. The remaining methods start particle, spine and squash animations, and handle the
 * lightning prop's replacement of a piece.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SODA{
    /// <summary>
    /// A component on one board piece. Its row and column must match the slot it holds in the
    /// "elem" layer, because the drop code moves it between slots with those values.
    /// </summary>
    public class Tile : MonoBehaviour {
        /// <summary>
        /// Set true by showCombPropEffect and false by hideCombPropEffect, together with the effect
        /// stored in m_combPropTipEffect.
        /// </summary>
        public bool m_bHasCombPropEffect = false;
        private ParticleEffectObj m_combPropTipEffect=null;

        public int m_nNeighborNo = -1;
        public string m_strLogoElemName = string.Empty;
        /// <summary>
        /// Most kind checks below work on substrings of this tag ("elem", "_bottle", "_5", "nut",
        /// "wheel", "rainbowcake", "balloon", "pretzel"), so a tag that holds one of these words
        /// picks up that behaviour.
        /// </summary>
        public string m_strTag         = "Untagged";   //元素点的类型TAG
        /// <summary>
        /// Filled by initSameKindSubTag. isSameKind matches two pieces on this value only when it
        /// is not empty.
        /// </summary>
        public string m_strSamekindSubTag = string.Empty;

        public float  m_fSortValue     =  0;
        public int    m_nRoundx        =  0;
        public int    m_nRoundy        =  0;
        /// <summary>
        /// Grid coordinates of the piece. drop and initDropPath rewrite them, and the GameObject
        /// name, when the piece is moved to its landing cell.
        /// </summary>
        public int    m_nRow           =  0;
        public int    m_nCol           =  0;
        public int    m_nFallIndex     =  -1;
        /// <summary>
        /// When true on the other piece, isSameKind refuses to match it.
        /// </summary>
        public bool   m_bIsNeedRemove  =  false;
        public bool   m_bHasRemoved    =  false;
        public bool   m_bFishTarget = false;
        public enumPROPTYPE  m_enumPropType          =  enumPROPTYPE.PropType_NONE;            //道具类型
        /// <summary>
        /// Read by getRewardPropTag to build the tag of the prop this piece rewards. PropType_NONE
        /// gives an empty tag.
        /// </summary>
        public enumPROPTYPE  m_enumRewardPropType    =  enumPROPTYPE.PropType_NONE;      //道具奖励类型
        public bool   m_bRemoveAll = false;

        public int m_nRemoveType = 0;

        /// <summary>
        /// Direction tag of the cell the piece sits in. It is refreshed from
        /// SodaUtil.getDirTagByGrid each time the piece is assigned a new cell.
        /// </summary>
        public string m_dirTag = string.Empty;
        /// <summary>
        /// False while a fall animation runs (getDropTime clears it) and true again when
        /// setDropPathComplete runs.
        /// </summary>
        public bool m_bStableFlag = true;
        public bool m_bUpdateGingermanFlag = true;

        /// <summary>
        /// World-space points of the current fall. The first is the start cell and the last is the
        /// landing cell. initDropPath appends to whatever the list already holds, and
        /// setDropPathComplete clears it after every fall.
        /// </summary>
        public List<Vector2> m_dropPath = new List<Vector2>();
        /// <summary>
        /// Index of the segment being played. It is 1-based to match the keys of m_mapSegMovePaths,
        /// which parseDropPath numbers from 1.
        /// </summary>
        public int m_nCurDropPathIndex = 1;
        /// <summary>
        /// Segments of m_dropPath keyed 1..n. A new key starts wherever parseDropPath finds a jump
        /// that must be played as a teleport instead of a slide.
        /// </summary>
        public Dictionary<int, List<Vector2>> m_mapSegMovePaths = new Dictionary<int, List<Vector2>>();

        public bool   m_bGridElemFlag   =   true;                   //标记是否为平面元素

        /// <summary>
        /// Start speed and acceleration in the kinematic formula of getDropTime. A larger m_fAcc
        /// shortens long falls more than short ones.
        /// </summary>
        private float m_fDropSpeed = 3.2f;
        private float m_fAcc = 5.25f;


        //spine part.
        public bool m_bInitWheelFlag = false;
        /// <summary>
        /// Created once by playWheelDefaultAction. playWheelRotateEffect does nothing while it is
        /// null.
        /// </summary>
        WheelEffectObj m_wheelEffect = null;
        public bool m_bInitGingermanFlag = false;
        /// <summary>
        /// Created once by playGingermanBreath. The jump and blink methods do nothing while it is
        /// null.
        /// </summary>
        GingermanEffectObj m_gingermanEffect = null;

        //-------------道具触发机制标志位 0-----------------
        public bool   m_bUseProp5Complete      =  true;     //闪电超级道具的攻击是否得到适当编辑
        public bool    m_bUsedProp5Flag   =  false;    //标记当前元素是否被闪电攻击后，被整体替换掉
        public Tile   m_useProp5ReplaceProp           =  null;     //闪电攻陷过后，用来存放个性化道具指针的变量
        /// <summary>
        /// Set after the first replacement in prop5LightningBoltArriveTarget, so later arrivals on
        /// the same piece return at once.
        /// </summary>
        bool    m_bProp5ReplaceFlag=  false;
        //-------------道具触发机制标志位 0-----------------

        public bool    m_bHasRewardProp   =   false;  // 该元素块是否已经生成了一个奖励道具

        /// <summary>
        /// False marks a temporary piece, for example a prop still moving into place. isSameKind
        /// refuses to match such a piece.
        /// </summary>
        public bool    m_bMovePropElemComplete    =  true;

        public bool      m_bEnableDelScale      =  true;     // 消除点的时候，是否需要播放缩小消失的动画
        public bool      m_bNeedGrowJam = false;
        public bool      m_bJamBeeFlag = false;
        public bool      m_bPlayDelElemEffect = true;
        public bool    m_bEnableBounceFlag =   true;  // 落地时，是否允许抖动

        /// <summary>
        /// Set when the lightning replacement turns out to be a fish prop.
        /// </summary>
        public bool m_bFishPropTime = false;
        public ParticleEffectObj m_prop5ElemEffectObj = null;

        /// <summary>
        /// Runs when a lightning bolt reaches this piece. It marks the piece and any replacement as
        /// done, and grows jam if that was requested. It then plays the shrink animation either on
        /// this piece (only when there is no replacement and the cell is free) or on the
        /// replacement. Blocked cells lose their net covers. Finally any replacement is swapped
        /// into this piece's place and gets a burst effect.
        /// </summary>
        public void prop5LightningBoltArriveTarget()
        {
            // Guard so the replacement below runs only once per piece.
            if( m_bProp5ReplaceFlag ) return;

            this.m_bUseProp5Complete = true;
            if(this.m_useProp5ReplaceProp != null)
            {
                this.m_useProp5ReplaceProp.m_bUseProp5Complete = true;
            }

            // Linear key of this cell, row-major. For example, with a map 9 wide, row 2 and column
            // 3 give 9*2+3 = 21.
            int nTileKey = ( int )( TileMap.GetInstance().MapSize.x * m_nRow + m_nCol );

            if( m_bNeedGrowJam )
            {
                m_bNeedGrowJam = false;
                // The jam growth is delayed by 0.1 seconds instead of run immediately.
                SodaJamUtil.delayGrowJam( nTileKey , 0.1f );
            }

            // 如果存在一个替换道具，则由替换道具来做消除动画
            if( m_useProp5ReplaceProp == null )
            {
                // A plain piece in a free cell only needs its shrink animation, so the method
                // returns here. The net cleanup and replacement steps below do not apply to it.
                if( isCanMove() )
                {
                    TileMap.GetInstance().scaleTileAnimation( this.gameObject);
                    return;
                }
            }
            else
            {
                TileMap.GetInstance().scaleTileAnimation(  m_useProp5ReplaceProp.gameObject );
            }

            // This is reached when the cell is covered, or when a replacement exists. The covering
            // net and netTerrain pieces at the same key are removed at once, with a delay of 0.
            if( !isCanMove() )
            {
                TileLayer tileLayerNet = SodaUtil.getLayerByName("net");
                TileLayer tileLayerNetTerrain = SodaUtil.getLayerByName("netTerrain");
                Tile netTile = tileLayerNet.Tiles[nTileKey];
                Tile netTerrainTile = tileLayerNetTerrain.Tiles[nTileKey];
                if( netTile != null )
                {
                    TileMap.GetInstance().delayRemoveElem( netTile, 0f );
                }
                if( netTerrainTile != null )
                {
                    TileMap.GetInstance().delayRemoveElem( netTerrainTile, 0f );
                }
            }

            // From here on a replacement is required.
            if( m_useProp5ReplaceProp == null )
                return;
            this.m_useProp5ReplaceProp.m_bUseProp5Complete = true;
            // The field is passed by ref, so the lines below work on whatever tile the helper
            // leaves in m_useProp5ReplaceProp.
            SodaUtil.replaceTileSrcToDes( this, ref this.m_useProp5ReplaceProp );

            m_useProp5ReplaceProp.m_prop5ElemEffectObj = ParticleEffectObj.CreateAndShow(m_useProp5ReplaceProp, enumParticleEffectType.EnumPSEffectType_BOMBT2);

            // The replacement is marked stable so that it counts as settled right away.
            this.m_useProp5ReplaceProp.m_bStableFlag = true;
            m_bProp5ReplaceFlag = true;

            if (m_useProp5ReplaceProp.m_enumPropType == enumPROPTYPE.PropType_FISH)
            {
                m_bFishPropTime = true;
            }
        }
                

        
        
        /// <summary>
        /// Plays a squash-and-stretch: 0.1 s to (0.9,1.1), then 0.2 s to (1.1,0.9), then 0.1 s back
        /// to (1,1), chained through the two callbacks below. It takes 0.4 s in all.
        /// </summary>
        public void playNutAni()
        {
            // Returns if any tween is already running on this object, so repeated calls do not
            // stack scales or break into a fall animation.
            bool bTweening = LeanTween.isTweening(gameObject);
            if (bTweening==true)
            {
                return;
            }
            UnityEngine.Vector3 squeezeScale =  new Vector3(0.9f, 1.1f, 1.0f);
            LTDescr ltd = LeanTween.scale(gameObject, squeezeScale, 0.1f);
            ltd.setOnComplete(nutAniScale1).setOnCompleteParam(gameObject);
            
        }

        /// <summary>
        /// Second step of playNutAni. The parameter is this same GameObject, set through
        /// setOnCompleteParam. The chain stops if the object no longer has a Tile.
        /// </summary>
        void nutAniScale1(object obj)
        {
            GameObject gameObj = obj as GameObject;
            Tile tileComponent = gameObj.GetComponent(typeof(Tile)) as Tile;
            if (tileComponent == null)
                return;

            UnityEngine.Vector3 stretchScale =  new Vector3(1.1f, 0.9f, 1.0f);
            LTDescr ltd = LeanTween.scale(gameObject, stretchScale, 0.2f);
            ltd.setOnComplete(nutAniScale2).setOnCompleteParam(gameObject);
        }

        /// <summary>
        /// Last step of playNutAni. It restores unit scale without a further callback.
        /// </summary>
        void nutAniScale2(object obj)
        {
            GameObject gameObj = obj as GameObject;
            Tile tileComponent = gameObj.GetComponent(typeof(Tile)) as Tile;
            if (tileComponent == null)
                return;

            UnityEngine.Vector3 normalScale =  new Vector3(1.0f, 1.0f, 1.0f);
            LeanTween.scale(gameObject, normalScale, 0.1f);
        }

        /// <summary>
        /// Returns the effect made by showCombPropEffect to its cache. It expects
        /// showCombPropEffect to have run first, because it calls m_combPropTipEffect directly.
        /// </summary>
        public void hideCombPropEffect()
        {
            m_bHasCombPropEffect = false;
            //隐藏合并效果
            m_combPropTipEffect.reuseCacheEffect();
        }
        /**
         * 生成粒子
         */
        public void showCombPropEffect()
        {
            m_bHasCombPropEffect = true;

            // The returned effect is kept so that hideCombPropEffect can release this exact
            // instance.
            m_combPropTipEffect = ParticleEffectObj.CreateAndShow(this,enumParticleEffectType.EnumPSEffectType_COMBPROPTIP);
        }

        /**
        * bottle 生成粒子不带gameobject
        */

        public void playBottleBreathAnim()
        {
            // Only tags containing "_bottle" play this effect.
            if( this.m_strTag.Contains("_bottle") == false )
                return;

            // The sprite object is deactivated and the particle effect stands in for it on screen.
            this.gameObject.SetActive( false );

            ParticleEffectObj.CreateAndShow(this,enumParticleEffectType.EnumPSEffectType_BOTTLEBREATH);
        }

        /**
         * bear elem 生成spine粒子不带gameobject
         */
        public void playElemBearbreath()
        {
            // Needs an exact tag match, unlike the substring tests used by the other breath
            // methods.
            if( m_strTag != "elemBear" ) 
                return;

            this.gameObject.SetActive(false);
            ParticleEffectObj.CreateAndShow(this,enumParticleEffectType.EnumPSEffectType_ELEMBEARBREATH);
        }
        /**
         * 5 elem 生成粒子不带gameobject
         */
        public void play5Elementbreath()
        {
            // Any tag containing "_5" qualifies.
            if( this.m_strTag.Contains("_5") == false)
                return;

            this.gameObject.SetActive(false);
            ParticleEffectObj.CreateAndShow(this,enumParticleEffectType.EnumPSEffectType_5ELEMBREATH);
        }

        /// <summary>
        /// Plays only the jump clip in place. playGingermanJump also moves the effect.
        /// </summary>
        public void playGingermanJump0()
        {
            if (m_gingermanEffect == null)
                return;
            
            m_gingermanEffect.playGingermanEffect(enumGingermanEffectType.EnumGingermanEffectType_Jump);
        }

        /// <summary>
        /// Sets up the spine effect once. m_bInitGingermanFlag stops a second call from hiding the
        /// object again and making a second effect.
        /// </summary>
        public void playGingermanBreath()
        {
            if (isGingerman() == false)
                return;
            
            if (m_bInitGingermanFlag == true)
                return;
            m_bInitGingermanFlag = true;

            this.gameObject.SetActive(false);
            m_gingermanEffect = GingermanEffectObj.CreateAndShow(this);
        }

        public void playGingermanBlink()
        {
            if( null == m_gingermanEffect )
                return;

            enumGingermanEffectType effectType = enumGingermanEffectType.EnumGingermanEffectType_Blink;
            // Random.Range with int bounds excludes 100, so nRand is 0..99. Values 0..49 pick
            // Blink_1, which gives an even split between the two blink clips.
            int nRand = UnityEngine.Random.Range(0, 100);
            if (nRand < 50)
            {
                effectType = enumGingermanEffectType.EnumGingermanEffectType_Blink_1;
            }
            m_gingermanEffect.playGingermanEffect(effectType);
        }

        /// <summary>
        /// Moves the spine effect object, not this Tile's transform, to desPos over ftime seconds
        /// while the jump clip plays.
        /// </summary>
        public void playGingermanJump(Vector3 srcPos, Vector3 desPos, float ftime)
        {
            if( null == m_gingermanEffect )
                return;

            m_gingermanEffect.playGingermanEffect(enumGingermanEffectType.EnumGingermanEffectType_Jump);

            GameObject effectGO = m_gingermanEffect.getEffectGO();

            LeanTween.move(effectGO, desPos, ftime);
        }

        public bool isGingerman()
        {
            // Both substrings must appear anywhere in the tag. A tag with "man" but no "elem" is
            // not a gingerman.
            if(m_strTag.Contains("elem") && m_strTag.Contains("man"))
                return true;
            return false;
        }

        /// <summary>
        /// True when the "trans" layer holds a piece at this cell's key.
        /// </summary>
        public bool isCoveredByTrans()
        {
            TileLayer tileLayer = SodaUtil.getLayerByName("trans");
            int nTileKey = (int)(TileMap.GetInstance().MapSize.x*m_nRow + m_nCol);
            Tile transTile = tileLayer.Tiles[nTileKey];
            if(transTile != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works like playGingermanBreath: a one-time setup that hides the sprite and hands the
        /// display to the wheel effect.
        /// </summary>
        public void playWheelDefaultAction()
        {
            if (isWheel() == false)
                return;

            if (m_bInitWheelFlag == true)
                return;
            m_bInitWheelFlag = true;

            this.gameObject.SetActive(false);
            m_wheelEffect = WheelEffectObj.CreateAndShow(this);
        }

        public void playWheelRotateEffect()
        {
            if( null == m_wheelEffect )
                return;

            m_wheelEffect.playWheelRotateEffect();
        }

        public bool isWheel()
        {
            if (m_strTag.Contains("wheel"))
                return true;
            return false;
        }

        public bool isRainbowCake()
        {
            if (m_strTag.Contains("rainbowcake"))
                return true;
            return false;
        }

        /// <summary>
        /// Sets the sub-tag used for grouping in isSameKind. The tests run one after another and
        /// are not exclusive, so the "_bottle" rule, checked last, wins over earlier ones.
        /// Unmatched tags use the full tag.
        /// </summary>
        public void initSameKindSubTag()
        {
            bool isFind = false;
            // These special kinds get an empty sub-tag, which in isSameKind means they can only
            // match by equal tag or as props.
            if (m_strTag == "elem_5")
            {
                m_strSamekindSubTag = string.Empty;
                isFind = true;
            }

            if (m_strTag == "balloon")//气球
            {
                m_strSamekindSubTag = string.Empty;
                isFind = true;
            }

            if (m_strTag.Contains("_T"))
            {
                m_strSamekindSubTag = string.Empty;
                isFind = true;
            }

            if (m_strTag.Contains("nut"))
            {
                m_strSamekindSubTag = string.Empty;
                isFind = true;
            }

            if(m_strTag.Contains("rainbowcake"))
            {
                m_strSamekindSubTag = string.Empty;
                isFind = true;
            }

            // Keeps the text before the first underscore. For example "abc_bottle" gives "abc", so
            // a bottle matches the plain "abc" piece whose sub-tag is its full tag "abc".
            if (m_strTag.Contains("_bottle"))
            {
                int strIndex = m_strTag.IndexOf('_');
                m_strSamekindSubTag = m_strTag.Substring(0, strIndex);
                isFind = true;
            }

            if (isFind == false)
            {
                m_strSamekindSubTag = m_strTag;
            }
        }

        /// <summary>
        /// Tests whether this piece and another can be matched together. It refuses if the other
        /// piece is being removed or is temporary, if either cell is under "trans", or if either
        /// piece is a nut, rainbow cake, balloon or pretzel. Two props match unless either sits on
        /// a net key. Otherwise the pieces match on equal tags or equal non-empty sub-tags.
        /// </summary>
        public bool isSameKind(Tile tile)
        {
            // Only the other piece's removal and completion flags are checked here. This piece's
            // own flags are not.
            if (tile.m_bIsNeedRemove)
                return false;

            if (!tile.m_bMovePropElemComplete)	//判断这个点是否是临时的点（还在下落过程的道具点之类的非常情况）
                return false;

            TileLayer tileLayer = SodaUtil.getLayerByName("trans");
            int srcKey = (int)(SodaUtil.m_tileMapInstance.MapSize.x*m_nRow + m_nCol);

            Tile tr1 = tileLayer.Tiles[srcKey];
            if (tr1 != null)
                return false;
            
            int desKey = (int)(SodaUtil.m_tileMapInstance.MapSize.x*tile.m_nRow + tile.m_nCol);

            Tile tr2 = tileLayer.Tiles[desKey];

            if (tr2 != null)
                return false;

            if (m_strTag.Contains("nut") || tile.m_strTag.Contains("nut"))//如果有一方是nut，返回false,不会消掉
            {
                return false;
            }

            if (m_strTag.Contains("rainbowcake") || tile.m_strTag.Contains("rainbowcake")) //蛋糕
            {
                return false;
            }


            if (m_strTag.Contains("balloon") || tile.m_strTag.Contains("balloon")) //气球
            {
                return false;
            }

            if (m_strTag.Contains("pretzel") || tile.m_strTag.Contains("pretzel"))//椒盐饼干
            {
                return false;
            }

            // Two props always pair, whatever their tags, except when either cell is a net key. If
            // only one side is a prop, the tag rules below decide.
            if (tile.m_enumPropType != enumPROPTYPE.PropType_NONE && m_enumPropType != enumPROPTYPE.PropType_NONE)
            {
                bool bSrcNet = SodaUtil.isNetTileKey(srcKey);
                bool bDesNet = SodaUtil.isNetTileKey(desKey);
                if (bSrcNet || bDesNet)
                    return false;

                return true;
            }

            if (m_strTag == tile.m_strTag)
            {
                return true;
            }

            // Compares against the other piece's sub-tag, so it depends on initSameKindSubTag
            // having run on both pieces.
            if (m_strSamekindSubTag != string.Empty)
            {
                if(m_strSamekindSubTag == tile.m_strSamekindSubTag)
                {
                    return true;
                }
            }
            return false;
        }


        public bool isGridElem()
        {
            // Counts as flat when "elem" appears anywhere in the tag, or the tag is exactly
            // "bubble".
            return (m_strTag.Contains("elem") ||m_strTag == "bubble");
        }

        public bool isBottleElem()
        {
            // Reads Unity's GameObject.tag, not m_strTag, so the two tags must agree for this to
            // match the other "_bottle" checks.
            String mytag =  this.gameObject.tag;
            return mytag.Contains("_bottle");
        }

        /// <summary>
        /// A piece can be moved only when none of the net, netTerrain, trans or cookie layers holds
        /// a piece at its key. All four layers are expected to exist, since there is no null check
        /// here.
        /// </summary>
        public bool isCanMove() 
        {
            TileLayer tileLayerNet = SodaUtil.getLayerByName("net");
            TileLayer tileLayerNetTerrain = SodaUtil.getLayerByName("netTerrain");
            TileLayer tileLayerTrans = SodaUtil.getLayerByName("trans");
            TileLayer tileLayerCookie = SodaUtil.getLayerByName("cookie");
            int nTileKey = (int)(TileMap.GetInstance().MapSize.x * m_nRow + m_nCol);

            if (tileLayerNet.Tiles[nTileKey] != null)
                return false;
            if (tileLayerNetTerrain.Tiles[nTileKey] != null)
                return false;
            if (tileLayerTrans.Tiles[nTileKey] != null)
                return false;
            if (tileLayerCookie.Tiles[nTileKey] != null)
                return false;

            return true;
        }

        public bool isCanMoveProp() 
        {
            // Non-props are never movable props, however free their cell is.
            if (m_enumPropType == enumPROPTYPE.PropType_NONE)
                return false;
            return isCanMove();
        }

        /// <summary>
        /// Builds the tag of the reward prop. The tag before its first underscore is the colour
        /// stem. PropType_5 appends "_5" to the stem, so "abc_x" gives "abc_5". T, V, H and FISH
        /// give fixed tags, and other types return the bare stem.
        /// </summary>
        public string getRewardPropTag()
        {
            if(m_enumRewardPropType == enumPROPTYPE.PropType_NONE)
                return string.Empty;
            
            string rewardPropTag = m_strTag;
            int nStrIndex = rewardPropTag.IndexOf('_');
            if (nStrIndex != -1)
            {
                rewardPropTag = rewardPropTag.Substring(0, nStrIndex);
            }

            switch (m_enumRewardPropType)
            {
                case enumPROPTYPE.PropType_5:
                    rewardPropTag += "_5";
                    break;
                case enumPROPTYPE.PropType_T:
                    rewardPropTag = "prop_T";
                    break;
                case enumPROPTYPE.PropType_V:
                    rewardPropTag = "prop_V";
                    break;
                case enumPROPTYPE.PropType_H:
                    rewardPropTag = "prop_H";
                    break;
                case enumPROPTYPE.PropType_FISH:
                    rewardPropTag = "prop_fish";
                    break;

                default:
                    break;
            }
            return rewardPropTag;
        }

        /// <summary>
        /// Decides whether the piece at this cell may fall. Fish-target cells and rainbow cakes
        /// stay put, as does any cell covered by coc, net, netTerrain, trans or cookie. The coc and
        /// cookie cases also write a log line.
        /// </summary>
        public bool canDrop()
        {
            int nTileKey = (int)(SodaUtil.m_tileMapInstance.MapSize.x*m_nRow + m_nCol);

            TileLayer tileLayerElem = SodaUtil.getLayerByName("elem");
            Tile tileElem = tileLayerElem.Tiles[nTileKey];

            if (tileElem != null)
            {	
                // These two checks apply only when the elem layer holds a piece at this key. The
                // elem layer itself must exist.
                if (SodaUtil.isFishTargetGrid(nTileKey))       return false;
                if (tileElem.m_strTag == "rainbowcake")         // 设定彩虹蛋糕的方位不可以掉落
                    return false;
            }

            // The other layers may be missing from a level, so each one is null-checked before it
            // is read.
            TileLayer tileLayerCoc = SodaUtil.getLayerByName("coc");
            if ( tileLayerCoc != null )
            {
                Tile tileCoc = tileLayerCoc.Tiles[nTileKey];
                if (tileCoc != null )
                {
                    CookieLog.Log( "public bool canDrop() --coc&elem-- error!");
                    return false;
                }
            }

            TileLayer tileLayerNet = SodaUtil.getLayerByName("net");
            if ( tileLayerNet != null )
            {
                Tile tileNet = tileLayerNet.Tiles[nTileKey];
                if (tileNet != null)
                    return false;
            }

            TileLayer tileLayerNetTerrain = SodaUtil.getLayerByName("netTerrain");
            if ( tileLayerNetTerrain != null )
            {
                Tile tileNetTerrain = tileLayerNetTerrain.Tiles[nTileKey];
                if (tileNetTerrain != null)
                    return false;
            }

            TileLayer tileLayerTrans = SodaUtil.getLayerByName("trans");
            if ( tileLayerTrans != null )
            {
                Tile tileTrans = tileLayerTrans.Tiles[nTileKey];
                if (tileTrans != null)
                    return false;
            }

            TileLayer tileLayerCookie = SodaUtil.getLayerByName("cookie");
            if ( tileLayerCookie != null )
            {
                Tile tileCookie = tileLayerCookie.Tiles[nTileKey];
                if (tileCookie != null )
                {
                    CookieLog.Log( "public bool canDrop() --cookie&elem-- error!");
                    return false;
                }
            }

            return true;
        }

        void Update()
        {
        }

        /// <summary>
        /// Returns how long a fall along the given points lasts. Each step counts as the larger of
        /// its |dx| and |dy|, so diagonals cost no more than straight steps. The total s is solved
        /// from s = v·t + a·t²/2, which gives t = (−v + √(v²+2as))/a. For s = 3: √(10.24+31.5) ≈
        /// 6.461, so t ≈ 3.261/5.25 ≈ 0.62 s, against 3/3.2 ≈ 0.94 s at constant speed.
        /// </summary>
        private float getDropTime(List<Vector2> dropPath)
        {
            int nCount = dropPath.Count;
            float ftotalLength = 0.0f;
            for (int i = 0; i <= nCount - 2; i++)
            {
                float ftemp = Mathf.Abs(dropPath[i+1].x - dropPath[i].x);
                float ftemp1 = Mathf.Abs(dropPath[i+1].y - dropPath[i].y);
                float value = Mathf.Max(ftemp,ftemp1);
                ftotalLength += value;
            }
            // Computing a drop time also marks the grid and this piece unstable. Every caller
            // relies on this before starting its move tween.
            TileMap.GetInstance().m_bGridStableFlag = false;
            this.m_bStableFlag = false;

            float droptime = ftotalLength/m_fDropSpeed;

            if(Mathf.Abs(m_fAcc) > 0.01f )
            {
            	float temp = m_fDropSpeed*m_fDropSpeed + 2.0f * m_fAcc * ftotalLength;
            	temp = Mathf.Pow(temp,0.5f);
            	droptime = -m_fDropSpeed + temp;
            	droptime /= m_fAcc;
            }

            // Falls run 10% faster outside normal play or while the lightning prop is being
            // resolved.
            if(TileMap.GetInstance().m_enumGameStatus != enumGameStatus.STATUS_RUNNING || TileMap.GetInstance().m_bCheckUseProp5 == true)
            {
                droptime *= 0.9f;
            }

            return droptime;
        }

		/// <summary>
		/// Old mode: the path is built here by initDropPath.
		/// </summary>
		public void drop()								{	drop(false);	}

		// true:新方式，false:老方式
        public void drop( bool bNewFunc )			
        {
            // Starts the fall animation for this piece. It exits for fish-target cells, covered
            // cells and rainbow cakes. In old mode it builds the path itself; in new mode
            // m_dropPath must already be filled. A path that is a single segment is played as one
            // tween, and a longer one goes through dropSegMovePath. Old mode also moves the piece
            // to its landing slot in the elem layer right away, before the animation ends.
            int tileKey = (int)(SodaUtil.m_tileMapInstance.MapSize.x*m_nRow + m_nCol);
            if (SodaUtil.isFishTargetGrid(tileKey))                 return;

            TileLayer tileLayerNet = SodaUtil.getLayerByName("net");
            TileLayer tileLayerNetTerrain = SodaUtil.getLayerByName("netTerrain");
            TileLayer tileLayerTrans = SodaUtil.getLayerByName("trans");
            TileLayer tileLayerCookie = SodaUtil.getLayerByName("cookie");
            TileLayer tileLayerElem = SodaUtil.getLayerByName("elem");

            int nCenterKey = (int)(SodaUtil.m_tileMapInstance.MapSize.x*m_nRow + m_nCol);                   //元素中心点的key
            // Any covering layer, a fish target or a rainbow cake at the start cell keeps the
            // piece where it is. The elem layer must hold a piece at this key for the last test.
            if ( tileLayerNet.Tiles[nCenterKey] != null || tileLayerNetTerrain.Tiles[nCenterKey] != null || tileLayerTrans.Tiles[nCenterKey] != null || tileLayerCookie.Tiles[nCenterKey] != null || SodaUtil.isFishTargetGrid(nCenterKey) || tileLayerElem.Tiles[nCenterKey].isRainbowCake() )
                return;

            int tempRow = m_nRow;
            int tempCol = m_nCol;

            if( !bNewFunc )
            {
                // tempRow and tempCol only receive the landing cell here. The code uses m_dropPath
                // afterwards.
                initDropPath( ref tempRow, ref tempCol );
            }

            int pathLength = m_dropPath.Count;
            // Fewer than two points means the piece has nowhere to go.
            if( pathLength <= 1 )	return;

            int nSegsCnt	=	parseDropPath( bNewFunc );

            if( nSegsCnt == 1 )
            {
                // Each step becomes a cubic Bezier whose two control points sit on its endpoints,
                // so it is a straight line. A path of 3 points gives 2 steps and 8 control points.
                int ControlPointCounts = 4 * ( pathLength - 1 );
                Vector3[] path = new Vector3[ControlPointCounts];
                for( int i = 0 ; i < pathLength - 1 ; i++ )
                {
                    Vector2 currPoint = m_dropPath[ i ];
                    Vector2 nextPoint = m_dropPath[ i + 1 ];

                    path[ 4 * i ]         = new Vector3( currPoint.x, currPoint.y, -5f );
                    path[ 4 * i + 1 ]     = new Vector3( currPoint.x, currPoint.y, -5f );
                    path[ 4 * i + 2 ]     = new Vector3( nextPoint.x, nextPoint.y, -5f );
                    path[ 4 * i + 3 ]     = new Vector3( nextPoint.x, nextPoint.y, -5f );
                }

                LTBezierPath ltPath = new LTBezierPath( path );
                float droptime = getDropTime( m_dropPath );
                // easeInQuad makes the piece speed up along the path. On completion the piece
                // settles through setDropPathComplete, with its own GameObject as the parameter.
                LTDescr ltd = LeanTween.move( gameObject, ltPath.pts, droptime ).setEase( LeanTweenType.easeInQuad )
                    .setOrientToPath2d( false );
                ltd.setOnComplete( this.setDropPathComplete ).setOnCompleteParam( this.gameObject );
            }
            else
            {
                // Segments are played in order starting from key 1, each tween starting the next.
                m_nCurDropPathIndex = 1;
                dropSegMovePath();			//分段飞行路径
            }
            if ( ! bNewFunc )
            {
                int oldKey = (int)(SodaUtil.m_tileMapInstance.MapSize.x*m_nRow + m_nCol);
                // The slot is handed over now, while the animation is still running, so that later
                // path searches treat the start cell as empty and the landing cell as taken.
                tileLayerElem.Tiles[oldKey] = null;     //reset the old flag

                Vector2 tilePath = m_dropPath[pathLength - 1];
                // The last path point is turned back into grid indices: x is the column and y is
                // the row.
                Vector2 pathIndex = SodaUtil.TransformPositionToGridIndex(tilePath);

                int keyIndex = (int)(SodaUtil.m_tileMapInstance.MapSize.x*pathIndex.y + pathIndex.x);
                m_nRow = (int)pathIndex.y;
                m_nCol = (int)pathIndex.x;
                this.name = "Tile_" + m_nCol + "_" + m_nRow;

                this.m_dirTag = SodaUtil.getDirTagByGrid(m_nRow, m_nCol);
                
                tileLayerElem.Tiles[keyIndex] = this;
                tileLayerElem.Tiles[keyIndex].m_bStableFlag = false;
            }

            // tileKey is the start key computed before any move. Whatever piece now occupies that
            // slot is marked unstable as well.
            if ( tileLayerElem.Tiles[tileKey] != null )
            {
                tileLayerElem.Tiles[tileKey].m_bStableFlag = false;
            }
        }

        /// <summary>
        /// Splits m_dropPath into m_mapSegMovePaths. Segment 1 always starts with the first point.
        /// Old mode skips step 0 after that; new mode also checks it. A step inside the sub-board
        /// between consecutive direction indices that share a direction tag but are more than one
        /// cell apart is a jump. The current segment then ends just past the start cell, and a new
        /// segment begins just before the far cell. Returns the number of segments.
        /// </summary>
        private int parseDropPath(bool bNewFunc)
        {
            int nSegsCnt = 1;			// 分段总数
            int nPos = m_dropPath.Count;

            m_mapSegMovePaths.Clear();
            for( int i = 0; i < nPos - 1; i++ )
            {
                Vector2 currPoint = m_dropPath[ i ];
                Vector2 nextPoint = m_dropPath[ i + 1 ];

                if ( i == 0 )
                {
                    List<Vector2> subMovePath = new List<Vector2>();
                    subMovePath.Add( currPoint );
                    m_mapSegMovePaths.Add( nSegsCnt, subMovePath );

                    if( bNewFunc == false )
                        continue;
                }

                Vector2 currPoint0 = SodaUtil.TransformPositionToGridIndex( currPoint );
                Vector2 nextPoint0 = SodaUtil.TransformPositionToGridIndex( nextPoint );
                int nStartX	=	TileMap.GetInstance().getSubBoardStartX();
                int nStartY	=	TileMap.GetInstance().getSubBoardStartY();
                int nEndX	=	TileMap.GetInstance().getSubBoardEndX();
                int nEndY	=	TileMap.GetInstance().getSubBoardEndY();
                // Steps whose start lies before the sub-board's start, or whose end lies at or
                // past its end, are left out.
                if( currPoint0.x < nStartX || currPoint0.y < nStartY )
                    continue;
                if( nextPoint0.x>=nEndX || nextPoint0.y>=nEndY )
                    continue;

                int dir0 = SodaUtil.getDirIndex( ( int ) currPoint0.y, ( int ) currPoint0.x );
                int dir1 = SodaUtil.getDirIndex( ( int ) nextPoint0.y, ( int ) nextPoint0.x );
                string tag0 = SodaUtil.getDirTagByGrid( ( int ) currPoint0.y, ( int ) currPoint0.x );
                String tag1 = SodaUtil.getDirTagByGrid( ( int ) nextPoint0.y, ( int ) nextPoint0.x );

                bool bCutFold	= false;
                // dir1 one above dir0 with an equal tag and a Manhattan distance greater than 1
                // marks a jump. A single-cell step between neighbours never qualifies.
                if( dir0 == dir1 - 1 && tag0 == tag1 && ( Math.Abs( currPoint0.y - nextPoint0.y ) + Math.Abs( currPoint0.x - nextPoint0.x ) > 1 ) )		// 新轨迹
                {
                    bCutFold	=	true;
                    int nStartPreKey	=	SodaUtil.getPreDirKey( ( int ) currPoint0.y, ( int ) currPoint0.x );
                    int nEndNextKey		=	SodaUtil.getNextDirKey( ( int ) nextPoint0.y, ( int ) nextPoint0.x );
                    if( nStartPreKey < 0 || nEndNextKey < 0 )
                    {
                        Debug.Log( "--error!!-- (nStartPreKey<0 || nEndNextKey<0) --" );
                    }
                    int nStartPre_nRow = nStartPreKey/(int)TileMap.GetInstance().MapSize.x;//前一个点的行列
                    int nStartPre_nCol = nStartPreKey%(int)TileMap.GetInstance().MapSize.x;

                    int nEndNext_nRow = nEndNextKey/(int)TileMap.GetInstance().MapSize.x;//下一个点的行列
                    int nEndNext_nCol = nEndNextKey%(int)TileMap.GetInstance().MapSize.x;

                    // The extra points mirror the neighbour cell across the jump's end cells:
                    // 2·cur − pre. For example, a start at (row 5, col 2) whose previous cell is
                    // (4, 2) gives an exit point at (6, 2).
                    int nextMove_nRow = (int)( 2 * currPoint0.y - nStartPre_nRow );
                    int nextMove_nCol = (int)( 2 * currPoint0.x - nStartPre_nCol );

                    int nextMove_endRow = (int)( 2 * nextPoint0.y - nEndNext_nRow );
                    int nextMove_endCol = (int)( 2 * nextPoint0.x - nEndNext_nCol );

                    Vector2 vTile = SodaUtil.GetGridIndexPosInWorldSpace( new Vector2( nextMove_nCol, nextMove_nRow ) );
                    Vector2 vTile1 = SodaUtil.GetGridIndexPosInWorldSpace( new Vector2( nextMove_endCol, nextMove_endRow ) );

                    m_mapSegMovePaths[ nSegsCnt ].Add( vTile );
                    nSegsCnt++;

                    List<Vector2> subMovePath = new List<Vector2>();
                    // Each new segment head is raised by m_nBugPos·0.25 in y, and the counter then
                    // grows by one, so successive jump entries start at different heights.
                    subMovePath.Add( vTile1 + new Vector2(0.0f, SodaUtil.m_nBugPos * 0.25f) );
                    m_mapSegMovePaths.Add( nSegsCnt, subMovePath );

                    SodaUtil.m_nBugPos ++;
                }

                // For non-jump steps the current point is appended. Step 0 is skipped because its
                // point is already the segment head.
                if( bCutFold == false && i > 0 )
                    m_mapSegMovePaths[ nSegsCnt ].Add( currPoint );
                // The final destination is always added to whichever segment is open when the last
                // step is reached.
                if( i == ( nPos - 2 ) )
                {
                    m_mapSegMovePaths[ nSegsCnt ].Add( nextPoint );
                }
            }
            return nSegsCnt;
        }

        /// <summary>
        /// Plays segment m_nCurDropPathIndex and, on completion, either starts the next one or
        /// finishes the fall through setDropPathComplete. From segment 2 on, the piece is first
        /// placed at the segment head, which makes the jump between segments instant.
        /// </summary>
        private void dropSegMovePath()
        {
            int nTotalSegs = m_mapSegMovePaths.Count;
            List<Vector2> segPath = m_mapSegMovePaths[ m_nCurDropPathIndex ];
            // Segment 1 starts from wherever the piece currently is, so it is not repositioned.
            if( m_nCurDropPathIndex > 1 )
            {
                Vector2 headPoint = segPath[ 0 ];
                this.transform.position = new Vector3( headPoint.x, headPoint.y, -5f );
            }

            int pathLength = segPath.Count;
            int ControlPointCounts = 4 * ( pathLength - 1 );
            Vector3[] path = new Vector3[ControlPointCounts];
            for( int i = 0 ; i < pathLength - 1 ; i++ )
            {
                Vector2 currPoint = segPath[ i ];
                Vector2 nextPoint = segPath[ i + 1 ];

                path[ 4 * i ] = new Vector3( currPoint.x, currPoint.y, -5f );
                path[ 4 * i + 1 ] = new Vector3( currPoint.x, currPoint.y, -5f );
                path[ 4 * i + 2 ] = new Vector3( nextPoint.x, nextPoint.y, -5f );
                path[ 4 * i + 3 ] = new Vector3( nextPoint.x, nextPoint.y, -5f );
            }

            LTBezierPath ltPath = new LTBezierPath( path );
            // Each segment gets its own accelerated duration, so every segment starts again from
            // the base speed.
            float droptime = getDropTime( segPath );
            LTDescr ltd = LeanTween.move( gameObject, ltPath.pts, droptime ).setEase( LeanTweenType.easeInQuad )
               .setOrientToPath2d( false );
            // nTotalSegs is captured when this segment starts. The index advances only after a
            // segment finishes, so the segments play strictly one after another.
            ltd.setOnComplete( ()=>{
                if( m_nCurDropPathIndex == nTotalSegs )
                {
                    this.setDropPathComplete( this.gameObject );
                }
                else
                {
                    m_nCurDropPathIndex ++;
                    dropSegMovePath();
                }
            });
        }

        /// <summary>
        /// Plays a 0.2 s nudge out and back along the drop direction of the piece's cell. A
        /// top-to-bottom cell moves +0.105 in y; the other three directions move 0.05 against their
        /// direction. A cell with no direction gets a zero offset.
        /// </summary>
        public void bounce()
        {
            float fOffsetX = 0.0f;
            float fOffsetY = 0.0f;

            enumDropDir dir = SodaUtil.getGridDropDir(m_nRow, m_nCol);
            switch (dir)
            {
                case enumDropDir.DropDir_TB:
                    fOffsetY = 0.105f;
                    break;
                case enumDropDir.DropDir_BT:
                    fOffsetY = -0.05f;
                    break;
                case enumDropDir.DropDir_LR:
                    fOffsetX = -0.05f;
                    break;
                case enumDropDir.DropDir_RL:
                    fOffsetX = 0.05f;
                    break;
                default:
                    break;
            }

            // Taking the position as a Vector2 drops z. The path points are all placed at z = −5.
            Vector2 v1 =  gameObject.transform.position;
            List<Vector2> path = new List<Vector2>();

            Vector2 v2 = v1;
            Vector2 v3 = v2 + new Vector2(fOffsetX, fOffsetY);
            Vector2 v4 = v2;

            path.Add(v2);
            path.Add(v3);
            path.Add(v4);

            int ControlPointCounts = 4 * (path.Count - 1);
            Vector3[] v3path = new Vector3[ControlPointCounts];

            for(int i = 0 ; i < path.Count - 1 ; i++ )
            {
                Vector2 currPoint = path[ i ];
                Vector2 nextPoint = path[ i + 1 ];

                v3path[ 4 * i ]         = new Vector3( currPoint.x, currPoint.y, -5f );
                v3path[ 4 * i + 1 ]     = new Vector3( currPoint.x, currPoint.y, -5f );
                v3path[ 4 * i + 2 ]     = new Vector3( nextPoint.x, nextPoint.y, -5f );
                v3path[ 4 * i + 3 ]     = new Vector3( nextPoint.x, nextPoint.y, -5f );
            }
            LTBezierPath ltPath = new LTBezierPath(v3path);
            LeanTween.move( gameObject, ltPath.pts, 0.2f ).setEase( LeanTweenType.linear )
                .setOrientToPath2d( false );
        }

        /// <summary>
        /// Ends a fall. The piece is marked stable, snapped to the last path point, and both path
        /// stores are cleared. It then either bounces or scales to its rest size of 1, or
        /// Config.ELEMSCALE for tags that need scaling. The first piece landing inside the
        /// sub-board plays the landing sound. The shared m_bPlayLandedSound flag keeps later pieces
        /// quiet until it is reset.
        /// </summary>
        public void setDropPathComplete(object obj)
        {
            GameObject gameObj = obj as GameObject;
            if (gameObj == null)
                return;

            Tile tileComponent = gameObj.GetComponent(typeof(Tile)) as Tile;
            if (tileComponent == null)
                return;

            tileComponent.m_bStableFlag = true;
            // With an empty path the piece is only marked stable, and no snap or bounce happens.
            if(m_dropPath.Count <= 0)
                return;

            int nStartX = TileMap.GetInstance().getSubBoardStartX();
            int nStartY = TileMap.GetInstance().getSubBoardStartY();
            int nEndX = TileMap.GetInstance().getSubBoardEndX();
            int nEndY = TileMap.GetInstance().getSubBoardEndY();
            bool isLandedTile = false;
            // The end bounds are exclusive: columns nStartX..nEndX−1 and rows nStartY..nEndY−1
            // count as landed.
            if (tileComponent.m_nCol >= nStartX && tileComponent.m_nCol <= nEndX - 1 && tileComponent.m_nRow >= nStartY && tileComponent.m_nRow <= nEndY - 1)
            {
                isLandedTile = true;
            }
        
            Vector2 tilePath = m_dropPath[m_dropPath.Count - 1];
            m_dropPath.Clear();
            m_mapSegMovePaths.Clear();
            // Assigning a Vector2 to position sets z to 0, leaving the −5 depth used during the
            // tween.
            gameObject.transform.position = tilePath;

            if ( m_bEnableBounceFlag )
            {
                if ( !SodaUtil.m_tileMapInstance.m_bPlayLandedSound && isLandedTile )
                {
                    SodaUtil.m_tileMapInstance.m_bPlayLandedSound = true;
                    AudioManager.instance.PlayLandedSound();
                }
                bounce();
            }
            else
            {
                Vector3 targetSize = new Vector3( 1f, 1f, 1f );
                if ( Util.isNeedScaleElem( m_strTag ) )
                    targetSize *= Config.ELEMSCALE;
                LeanTween.scale( gameObject, targetSize, 0.02f );
            }
        }

        /// <summary>
        /// First half of a squash: 0.08 s to (0.98,1.02), then setDropScaleComplete2 restores unit
        /// scale in 0.09 s.
        /// </summary>
        public void setDropScaleComplete1(object obj)
        {
            GameObject gameObj = obj as GameObject;

            Tile tileComponent = gameObj.GetComponent(typeof(Tile)) as Tile;
            if (tileComponent != null)
            {
                LTDescr ltd = LeanTween.scale(gameObject, new Vector3(0.98f, 1.02f, 1.0f), 0.08f);
                ltd.setOnComplete(this.setDropScaleComplete2).setOnCompleteParam(tileComponent.gameObject);
            }
        }

        public void setDropScaleComplete2(object obj)
        {
            GameObject gameObj = obj as GameObject;

            Tile tileComponent = gameObj.GetComponent(typeof(Tile)) as Tile;
            if (tileComponent != null)
            {
                LeanTween.scale(gameObject, new Vector3(1.0f, 1.0f, 1.0f), 0.09f);
            }
        }

        /// <summary>
        /// A smaller squash in the same style: 0.06 s to (0.99,1.01), then setDropScaleComplete4
        /// restores it in 0.06 s.
        /// </summary>
        public void setDropScaleComplete3(object obj)
        {
            GameObject gameObj = obj as GameObject;

            Tile tileComponent = gameObj.GetComponent(typeof(Tile)) as Tile;
            if (tileComponent != null)
            {
                LTDescr ltd = LeanTween.scale(gameObject, new Vector3(0.99f, 1.01f, 1.0f), 0.06f);
                ltd.setOnComplete(this.setDropScaleComplete4).setOnCompleteParam(tileComponent.gameObject);
            }
        }

        public void setDropScaleComplete4(object obj)
        {
            GameObject gameObj = obj as GameObject;

            Tile tileComponent = gameObj.GetComponent(typeof(Tile)) as Tile;
            if (tileComponent != null)
            {
                LeanTween.scale(gameObject, new Vector3(1.0f, 1.0f, 1.0f), 0.06f);
            }
        }

        /// <summary>
        /// Expects an object[] holding a Tile and a TILEPOINT. The Tile ping-pongs toward p.pos for
        /// 0.1 s with two repeats, and SodaUtil.setStableFlag then runs with the Tile's GameObject
        /// as its parameter.
        /// </summary>
        public void setDropMoveComplete1(object obj)
        { 
            object[] args       =   obj as object [];
            Tile tileComponent  =   args[ 0 ] as Tile;
            TILEPOINT p         =   args[ 1 ] as TILEPOINT;

            if ( tileComponent != null )
            {
                LTDescr ltd = LeanTween.move( tileComponent.gameObject, new Vector2( p.pos.x, p.pos.y ), 0.1f ).setRepeat( 2 ).setLoopPingPong();
                ltd.setOnComplete( SodaUtil.setStableFlag ).setOnCompleteParam( tileComponent.gameObject );
            }
        }
        
        
        /// <summary>
        /// Builds the path without updating the elem layer, and drops the returned flag.
        /// </summary>
        public void initDropPath( ref int tempRow, ref int tempCol )			{	initDropPath( ref  tempRow, ref tempCol, false ); }

        // bNewDropFlag 是否立即进行elem清理
        public bool initDropPath( ref int tempRow, ref int tempCol, bool bNewDropFlag )
        {
            // Walks from tempRow/tempCol one cell per loop turn and appends each new cell's world
            // point to m_dropPath. It first tries the next cell straight ahead. If that is
            // blocked, and the level allows new drops outside fish-prop time, it tries the two
            // diagonal cells ahead. It stops at the first turn that cannot move. Returns true if
            // the piece moved at least one cell. A missing elem layer returns false.
            TileLayer tileLayer = SodaUtil.getLayerByName("elem");
            if ( tileLayer == null )
                return false;

            bool flagNewPos = false;
            bool breakFlag = false;
            
            while ( !breakFlag  )
            {
                breakFlag = true;

                int nextKey = SodaUtil.getNextDirKey(tempRow, tempCol);//tempRow/tempCol是元素中心点的行列值
                // A negative key means the cell has no next cell in its drop direction, so the
                // walk stops.
                if ( nextKey < 0 ) break;

                enumDropDir tileDropDir = SodaUtil.getGridDropDir( tempRow, tempCol );

                bool bBlocked = true;
                Tile nextElemTile = tileLayer.Tiles[nextKey];
                int nextAcc_nRow = nextKey / (int)SodaUtil.m_tileMapInstance.MapSize.x;
                int nextAcc_nCol = nextKey % (int)SodaUtil.m_tileMapInstance.MapSize.x;
                // The straight move needs an empty elem slot and a droppable cell.
                if ( nextElemTile == null && SodaUtil.isCanDropGrid( nextAcc_nRow, nextAcc_nCol ) )
                {
                    tempRow = nextAcc_nRow;
                    tempCol = nextAcc_nCol;
                    bBlocked = false;
                    flagNewPos = true;
                }
                else if ( SodaUtil.m_tileMapInstance.m_bLevelCanDropNewElem == true && !SodaUtil.m_tileMapInstance.m_bUseFishPropTime) 
                {				
                    // A cell with no drop direction cannot slide sideways, so the walk ends.
                    if ( tileDropDir == enumDropDir.DropDir_NONE ) break;
                    // The two diagonal keys lie in the row or column one step ahead. Cells beyond
                    // the map edge are set to −1 so they do not wrap. For example, with a map 9
                    // wide, row 4 and column 0 under TB would give 9·3 − 1 = 26, which is the last
                    // cell of the row before, so nKey_0 becomes −1.
                    int nKey_0 = -1,nKey_1 = -1;//左右
                    switch ( tileDropDir )
                    {
                        case enumDropDir.DropDir_TB:
                            nKey_0 = ( int ) ( SodaUtil.m_tileMapInstance.MapSize.x * ( tempRow - 1 ) + tempCol - 1 );
                            nKey_1 = ( int ) ( SodaUtil.m_tileMapInstance.MapSize.x * ( tempRow - 1 ) + tempCol + 1 );
                            if ( tempCol < 1 ) 
                                nKey_0 = -1;
                            if ( tempCol > SodaUtil.m_tileMapInstance.MapSize.x - 2 )
                                nKey_1 = -1;
                            break;
                        case enumDropDir.DropDir_BT:
                            nKey_0 = ( int ) ( SodaUtil.m_tileMapInstance.MapSize.x * ( tempRow + 1 ) + tempCol - 1 );
                            nKey_1 = ( int ) ( SodaUtil.m_tileMapInstance.MapSize.x * ( tempRow + 1 ) + tempCol + 1 );
                            if ( tempCol < 1 )
                                nKey_0 = -1;
                            if ( tempCol > SodaUtil.m_tileMapInstance.MapSize.x - 2 )
                                nKey_1 = -1;
                            break;
                        case enumDropDir.DropDir_LR:
                            nKey_0 = ( int ) ( SodaUtil.m_tileMapInstance.MapSize.x * ( tempRow - 1 ) + tempCol + 1 );
                            nKey_1 = ( int ) ( SodaUtil.m_tileMapInstance.MapSize.x * ( tempRow + 1 ) + tempCol + 1 );
                            if ( tempRow < 1 )
                                nKey_0 = -1;
                            if ( tempRow > SodaUtil.m_tileMapInstance.MapSize.y - 2 )
                                nKey_1 = -1;
                            break;
                        case enumDropDir.DropDir_RL:
                            nKey_0 = ( int ) ( SodaUtil.m_tileMapInstance.MapSize.x * ( tempRow - 1 ) + tempCol - 1 );
                            nKey_1 = ( int ) ( SodaUtil.m_tileMapInstance.MapSize.x * ( tempRow + 1 ) + tempCol - 1 );
                            if ( tempRow < 1 )
                                nKey_0 = -1;
                            if ( tempRow > SodaUtil.m_tileMapInstance.MapSize.y - 2 )
                                nKey_1 = -1;
                            break;
                        default:
                            break;
                    }

                    switch ( tileDropDir )
                    {
                        case enumDropDir.DropDir_TB:

                            // Each diagonal must be empty, droppable, not a meta2 cell, and pass
                            // isNoDrop and isDeathCorner_Dir. nKey_0 is tried first, so it wins
                            // when both sides are open.
                            if ( nKey_0 >= 0 && tileLayer.Tiles[nKey_0] == null && SodaUtil.isCanDropGrid( tempRow - 1, tempCol - 1 ) && !SodaUtil.isMeta2Grid( tempRow - 1, tempCol - 1 ) && SodaUtil.isNoDrop( tempRow - 1, tempCol - 1 ) && SodaUtil.isDeathCorner_Dir( tempRow - 1, tempCol - 1 ) )
                            {
                                Across across = new Across();
                                across.startGrid.nRow = tempRow;
                                across.startGrid.nCol = tempCol;
                                across.endGrid.nRow = tempRow - 1;
                                across.endGrid.nCol = tempCol - 1;
                                // The slide also needs the crossing between the two cells to be
                                // free, as reported by checkAcrossOccupied. If it is not, this
                                // side is blocked and the other side is not tried this turn.
                                if ( !SodaUtil.checkAcrossOccupied( across ) )
                                {
                                    tempRow = tempRow - 1;
                                    tempCol = tempCol - 1;
                                    bBlocked = false;
                                    flagNewPos = true;
                                }
                            }
                            else if ( nKey_1 >= 0 && tileLayer.Tiles[nKey_1] == null && SodaUtil.isCanDropGrid( tempRow - 1, tempCol + 1 ) && !SodaUtil.isMeta2Grid( tempRow - 1, tempCol + 1 ) && SodaUtil.isNoDrop( tempRow - 1, tempCol + 1 ) && SodaUtil.isDeathCorner_Dir( tempRow - 1, tempCol + 1 ) )
                            {
                                Across across = new Across();
                                across.startGrid.nRow = tempRow;
                                across.startGrid.nCol = tempCol;
                                across.endGrid.nRow = tempRow - 1;
                                across.endGrid.nCol = tempCol + 1;
                                if ( !SodaUtil.checkAcrossOccupied( across ) )
                                {
                                    tempRow = tempRow - 1;
                                    tempCol = tempCol + 1;
                                    bBlocked = false;
                                    flagNewPos = true;
                                }
                            }

                            break;

                        case enumDropDir.DropDir_BT:

                            if ( nKey_0 >= 0 && tileLayer.Tiles[nKey_0] == null && SodaUtil.isCanDropGrid( tempRow + 1, tempCol - 1 ) && !SodaUtil.isMeta2Grid( tempRow + 1, tempCol - 1 ) && SodaUtil.isNoDrop( tempRow + 1, tempCol - 1 ) && SodaUtil.isDeathCorner_Dir( tempRow + 1, tempCol - 1 ) )
                            {
                                Across across = new Across();
                                across.startGrid.nRow = tempRow;
                                across.startGrid.nCol = tempCol;
                                across.endGrid.nRow = tempRow + 1;
                                across.endGrid.nCol = tempCol - 1;
                                if ( !SodaUtil.checkAcrossOccupied( across ) )
                                {
                                    tempRow = tempRow + 1;
                                    tempCol = tempCol - 1;
                                    bBlocked = false;
                                    flagNewPos = true;
                                }
                            }
                            else if ( nKey_1 >= 0 && tileLayer.Tiles[nKey_1] == null && SodaUtil.isCanDropGrid( tempRow + 1, tempCol + 1 ) && !SodaUtil.isMeta2Grid( tempRow + 1, tempCol + 1 ) && SodaUtil.isNoDrop( tempRow + 1, tempCol + 1 ) && SodaUtil.isDeathCorner_Dir( tempRow + 1, tempCol + 1 ) )
                            {
                                Across across = new Across();
                                across.startGrid.nRow = tempRow;
                                across.startGrid.nCol = tempCol;
                                across.endGrid.nRow = tempRow + 1;
                                across.endGrid.nCol = tempCol + 1;
                                if ( !SodaUtil.checkAcrossOccupied( across ) )
                                {
                                    tempRow = tempRow + 1;
                                    tempCol = tempCol + 1;
                                    bBlocked = false;
                                    flagNewPos = true;
                                }
                            }

                            break;

                        case enumDropDir.DropDir_LR:
                            if ( nKey_0 >= 0 && tileLayer.Tiles[nKey_0] == null && SodaUtil.isCanDropGrid( tempRow - 1, tempCol + 1 ) && !SodaUtil.isMeta2Grid( tempRow - 1, tempCol + 1 ) && SodaUtil.isNoDrop( tempRow - 1, tempCol + 1 ) && SodaUtil.isDeathCorner_Dir( tempRow - 1, tempCol + 1 ) )
                            {
                                Across across = new Across();
                                across.startGrid.nRow = tempRow;
                                across.startGrid.nCol = tempCol;
                                across.endGrid.nRow = tempRow - 1;
                                across.endGrid.nCol = tempCol + 1;
                                if ( !SodaUtil.checkAcrossOccupied( across ) )
                                {
                                    tempRow = tempRow - 1;
                                    tempCol = tempCol + 1;
                                    bBlocked = false;
                                    flagNewPos = true;
                                }
                            }
                            else if ( nKey_1 >= 0 && tileLayer.Tiles[nKey_1] == null && SodaUtil.isCanDropGrid( tempRow + 1, tempCol + 1 ) && !SodaUtil.isMeta2Grid( tempRow + 1, tempCol + 1 ) && SodaUtil.isNoDrop( tempRow + 1, tempCol + 1 ) && SodaUtil.isDeathCorner_Dir( tempRow + 1, tempCol + 1 ) )
                            {
                                Across across = new Across();
                                across.startGrid.nRow = tempRow;
                                across.startGrid.nCol = tempCol;
                                across.endGrid.nRow = tempRow + 1;
                                across.endGrid.nCol = tempCol + 1;
                                if ( !SodaUtil.checkAcrossOccupied( across ) )
                                {
                                    tempRow = tempRow + 1;
                                    tempCol = tempCol + 1;
                                    bBlocked = false;
                                    flagNewPos = true;
                                }
                            }

                            break;

                        case enumDropDir.DropDir_RL:
                            if ( nKey_0 >= 0 && tileLayer.Tiles[nKey_0] == null && SodaUtil.isCanDropGrid( tempRow - 1, tempCol - 1 ) && !SodaUtil.isMeta2Grid( tempRow - 1, tempCol - 1 ) && SodaUtil.isNoDrop( tempRow - 1, tempCol - 1 ) && SodaUtil.isDeathCorner_Dir( tempRow - 1, tempCol - 1 ) )
                            {
                                Across across = new Across();
                                across.startGrid.nRow = tempRow;
                                across.startGrid.nCol = tempCol;
                                across.endGrid.nRow = tempRow - 1;
                                across.endGrid.nCol = tempCol - 1;
                                if ( !SodaUtil.checkAcrossOccupied( across ) )
                                {
                                    tempRow = tempRow - 1;
                                    tempCol = tempCol - 1;
                                    bBlocked = false;
                                    flagNewPos = true;
                                }
                            }
                            else if ( nKey_1 >= 0 && tileLayer.Tiles[nKey_1] == null && SodaUtil.isCanDropGrid( tempRow + 1, tempCol - 1 ) && !SodaUtil.isMeta2Grid( tempRow + 1, tempCol - 1 ) && SodaUtil.isNoDrop( tempRow + 1, tempCol - 1 ) && SodaUtil.isDeathCorner_Dir( tempRow + 1, tempCol - 1 ) )
                            {
                                Across across = new Across();
                                across.startGrid.nRow = tempRow;
                                across.startGrid.nCol = tempCol;
                                across.endGrid.nRow = tempRow + 1;
                                across.endGrid.nCol = tempCol - 1;
                                if ( !SodaUtil.checkAcrossOccupied( across ) )
                                {
                                    tempRow = tempRow + 1;
                                    tempCol = tempCol - 1;
                                    bBlocked = false;
                                    flagNewPos = true;
                                }
                            }

                            break;

                        default:
                            break;
                    }
                }

                // No straight or diagonal move was found this turn, so the path ends at the last
                // cell reached.
                if ( bBlocked )
                {
                    breakFlag = true;
                    break;
                }

                Vector2 pathPoint = SodaUtil.GetGridIndexPosInWorldSpace( new Vector2( tempCol, tempRow ) ); //在world中
                // Under TB, a new point on the same slope as the last step replaces the last point
                // instead of being appended. This merges straight runs into one step. For example,
                // with (0,3),(0,2) and a new point (0,1), both slopes are 0/−1, so the path
                // becomes (0,3),(0,1).
                if ( m_dropPath.Count > 1 )
                {
                    if ( tileDropDir == enumDropDir.DropDir_TB )
                    {
                        Vector2 lastDropPoint = m_dropPath[m_dropPath.Count - 1];
                        Vector2 lastDropPoint1 = m_dropPath[m_dropPath.Count - 2];
                        if ( ( pathPoint.x - lastDropPoint.x ) / ( pathPoint.y - lastDropPoint.y ) == ( lastDropPoint.x - lastDropPoint1.x ) / ( lastDropPoint.y - lastDropPoint1.y ) )
                        {
                            m_dropPath[m_dropPath.Count - 1] = pathPoint;
                        }
                        else
                        {
                            m_dropPath.Add( pathPoint );
                        }
                    }
                    else
                    {
                        m_dropPath.Add( pathPoint );
                    }
                }

                else
                {			//最初点与结束点都添加进去
                    // On the first move the start cell and the first reached cell are both added,
                    // so a path always has at least two points once it exists.
                    Vector2 tempGrid = SodaUtil.GetGridIndexPosInWorldSpace( new Vector2( m_nCol, m_nRow ) );
                    m_dropPath.Add( tempGrid );
                    m_dropPath.Add( pathPoint );
                }

                // A successful step clears the flag, so the loop tries another step.
                breakFlag = false;
            }

            int pathLength = m_dropPath.Count;

            // With bNewDropFlag, the piece is moved in the elem layer here. Its old slot is
            // cleared, its row, column, name and direction tag are reset, and it is placed in the
            // landing slot. drop then does not do this again.
            if ( bNewDropFlag && flagNewPos )
            {
                int tileKey = ( int )( SodaUtil.m_tileMapInstance.MapSize.x * m_nRow + m_nCol );
                tileLayer.Tiles[tileKey] = null;
                Vector2 tilePath = m_dropPath[ pathLength - 1 ];
                Vector2 pathIndex = SodaUtil.TransformPositionToGridIndex( tilePath );
                int keyIndex = ( int )( SodaUtil.m_tileMapInstance.MapSize.x * pathIndex.y + pathIndex.x );
                m_nRow = ( int )pathIndex.y;               //重设元素中心点tile所在的行列值
                m_nCol = ( int )pathIndex.x;
                this.name = "Tile_" + m_nCol + "_" + m_nRow;

                this.m_dirTag = SodaUtil.getDirTagByGrid( m_nRow, m_nCol );

                tileLayer.Tiles[keyIndex] = this;
            }

            return flagNewPos;
        }
           
    }
}
