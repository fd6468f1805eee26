/*
 * Value type for a keyboard shortcut. A blank or whitespace key counts as empty, and DisplayText
 * joins the set modifiers in Ctrl, Shift, Alt order ahead of the key, as in "Ctrl+Shift+S".
 */
namespace SelvoNor.CoreLogic;

public readonly record struct ShortcutGesture(
    string Key,
    ShortcutModifiers Modifiers = ShortcutModifiers.None)
{
    public static ShortcutGesture Empty { get; } = new(string.Empty, ShortcutModifiers.None);

    public bool IsEmpty => string.IsNullOrWhiteSpace(Key);

    public string DisplayText
    {
        get
        {
            // An empty gesture shows no text even when modifiers are set.
            if (IsEmpty) return string.Empty;
            var parts = new List<string>(4);
            if (Modifiers.HasFlag(ShortcutModifiers.Control)) parts.Add("Ctrl");
            if (Modifiers.HasFlag(ShortcutModifiers.Shift)) parts.Add("Shift");
            if (Modifiers.HasFlag(ShortcutModifiers.Alt)) parts.Add("Alt");
            parts.Add(Key);
            return string.Join("+", parts);
        }
    }
}
