/*
 * Color tool choices: eight hue bands, four curve channels, and point or parametric curve modes.
 */
namespace SelvoNor.CoreLogic;

public enum ProColorHueBand
{
    Red,
    Orange,
    Yellow,
    Green,
    Aqua,
    Blue,
    Purple,
    Magenta
}

public enum ProColorCurveChannel
{
    Rgb,
    Red,
    Green,
    Blue
}

public enum ProColorCurveMode
{
    Point,
    Parametric
}
