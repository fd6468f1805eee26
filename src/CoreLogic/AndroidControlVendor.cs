/*
 * Four named vendors plus Other, which is zero, so an unset value reads as Other.
 */
namespace SelvoNor.CoreLogic;

public enum AndroidControlVendor
{
    Other,
    Xiaomi,
    Oppo,
    Vivo,
    Huawei
}
