/*
 * Immutable record struct holding a key name and modifier flags, compared by value and rendered as
 * display text.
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
            // A blank key yields an empty string whatever modifiers are set.
            if (IsEmpty)
            {
                return string.Empty;
            }

            // The order is fixed as Ctrl, Shift, Alt, then the key, so Alt plus Control on key K
            // shows "Ctrl+Alt+K".
            var tokens = new List<string>(4);
            if (Modifiers.HasFlag(ShortcutModifiers.Control))
            {
                tokens.Add("Ctrl");
            }

            if (Modifiers.HasFlag(ShortcutModifiers.Shift))
            {
                tokens.Add("Shift");
            }

            if (Modifiers.HasFlag(ShortcutModifiers.Alt))
            {
                tokens.Add("Alt");
            }

            tokens.Add(Key);
            return string.Join("+", tokens);
        }
    }
}
