/*
 * Five clip-count buckets in ascending order, from Zero up to SevenPlus.
 */
namespace SelvoNor.CoreLogic;

public enum HighlightClipCountBucket
{
    Zero,
    One,
    TwoToThree,
    FourToSix,
    SevenPlus
}
