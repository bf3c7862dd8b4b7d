/*
 * Gingerman effect kinds: one jump and two blink variants, numbered from zero.
 */
namespace SODA
{
    public enum enumGingermanEffectType
    {
        EnumGingermanEffectType_Jump = 0,
        EnumGingermanEffectType_Blink,
        EnumGingermanEffectType_Blink_1,
    }
}
