/*
 * Tags a LUT quick pick as recent, favorite or recommended.
 */
namespace SelvoNor.CoreLogic;

public enum LutQuickPickKind
{
    Recent,
    Favorite,
    Recommended
}
