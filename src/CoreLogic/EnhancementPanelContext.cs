using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Input snapshot for <see cref="EnhancementPanelModules.Resolve"/>.
/// <paramref name="Blocked"/> and <paramref name="Standby"/> map a module key
/// onto a reason value from the
/// <see cref="EnhancementPanelModules.ReasonOrder"/> priority vocabulary; a
/// missing entry means the raw user switch alone decides the status.
/// <paramref name="Notes"/> carries the non-status active notes
/// (<see cref="EnhancementPanelModules.NoteOrder"/>).
/// </summary>
public sealed record EnhancementPanelContext(
    bool GlobalEnabled,
    bool Entitled,
    IReadOnlyDictionary<string, string>? Blocked = null,
    IReadOnlyDictionary<string, string>? Standby = null,
    IReadOnlyDictionary<string, string>? Notes = null);
