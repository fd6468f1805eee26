/*
 * Modifier keys as combinable flags; Control plus Shift is 1|2 = 3.
 */
using System;

namespace SelvoNor.CoreLogic;

[Flags]
public enum ShortcutModifiers
{
    None = 0,
    Control = 1,
    Shift = 2,
    Alt = 4
}
