using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Immutable view model for the Info floating-panel + collapsed-title bar.
/// </summary>
public sealed record InfoPanelModel(
    string CollapsedLine,
    bool CollapsedWarn,
    IReadOnlyList<InfoPanelRow> Source,
    IReadOnlyList<InfoPanelRow> Processing,
    IReadOnlyList<InfoPanelRow> Output);
