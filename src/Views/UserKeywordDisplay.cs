/*
 * Holds a user keyword whose event type defaults to "kill", with a display label and icon, plus an
 * internal shape carrying only keyword and event type.
 */
namespace SelvoNor.Views;

public sealed class UserKeywordDisplay
{
    public string Keyword { get; set; } = "";
    public string EventType { get; set; } = "kill";
    public string EventLabel { get; set; } = "";
    public string Icon { get; set; } = "★";
}

internal sealed class UserKeywordJson
{
    public string Keyword { get; set; } = "";
    public string EventType { get; set; } = "kill";
}
