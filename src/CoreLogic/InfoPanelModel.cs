using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

/// <summary>
/// One key/value row inside an info panel section.
/// </summary>
public readonly record struct InfoPanelRow(string Key, string Value);

/// <summary>
/// Immutable view model for the Info floating-panel + collapsed-title bar.
/// </summary>
public sealed record InfoPanelModel(
    string CollapsedLine,
    bool CollapsedWarn,
    IReadOnlyList<InfoPanelRow> Source,
    IReadOnlyList<InfoPanelRow> Processing,
    IReadOnlyList<InfoPanelRow> Output);
