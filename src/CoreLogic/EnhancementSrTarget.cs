/*
 * Ten SR target choices numbered from zero; a default value reads as Auto.
 */
namespace SelvoNor.CoreLogic;

public enum EnhancementSrTarget
{
    Auto,
    FollowWindow,
    Res1080p,
    Res1440p,
    Res4K,
    Scale1_5x,
    Scale2x,
    TimesHalf,
    TimesOne,
    TimesTwo
}
