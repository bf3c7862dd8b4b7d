/*
 * Gives each particle effect a number counted from zero in declaration order, so adding or moving
 * a member shifts every later value; the last, PROP5_ENERGY, is 28.
 */
namespace SODA
{
    /// <summary>
    /// Particle effect ids, one per effect that ParticleEffectObj shows.
    /// </summary>
    public enum enumParticleEffectType
    {
        EnumPSEffectType_5ELEMBREATH,
        EnumPSEffectType_BOMBT1,
        EnumPSEffectType_BOMBT2,
        EnumPSEffectType_BOTTLEBREATH,
        EnumPSEffectType_COMBPROPTIP,
        EnumPSEffectType_COOKIEBLAST,
        EnumPSEffectType_CreateProp,
        EnumPSEffectType_EFFECT4H,
        EnumPSEffectType_EFFECT4HV,
        EnumPSEffectType_EFFECT4HV_T,
        EnumPSEffectType_EFFECT4V,
        EnumPSEffectType_EFFECTSWAPTWO5,
        EnumPSEffectType_EFFECT_BOMB,
        EnumPSEffectType_EFFECT_SUPERBOMB,
        EnumPSEffectType_ELEMBEARBREATH,
        /// <summary>
        /// The three FISHFLY members hold 15, 16 and 17.
        /// </summary>
        EnumPSEffectType_FISHFLY,
        EnumPSEffectType_FISHFLY_HV,
        EnumPSEffectType_FISHFLY_T,
        EnumPSEffectType_FISH_PRECRUSH,
        EnumPSEffectType_FishSel,
        EnumPSEffectType_GROWBLACKCOC,
        /// <summary>
        /// The four GROWNETTERRAIN members differ only by suffix and hold the consecutive values 21
        /// to 24.
        /// </summary>
        EnumPSEffectType_GROWNETTERRAIN_B,
        EnumPSEffectType_GROWNETTERRAIN_L,
        EnumPSEffectType_GROWNETTERRAIN_R,
        EnumPSEffectType_GROWNETTERRAIN_T,
        EnumPSEffectType_GROWWHITECOC1,
        EnumPSEffectType_GROWWHITECOC2,
        EnumPSEffectType_MOVESTOPROP,
        EnumPSEffectType_PROP5_ENERGY,
    }
}
