/*
 * Groups a command's id, label and description keys, shortcut and glyph as one immutable value.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// Record equality compares all five members by value.
/// </summary>
public sealed record CommandDescriptor(
    AppCommandId Id,
    string LabelKey,
    string DescriptionKey,
    ShortcutGesture Shortcut,
    string Glyph);
