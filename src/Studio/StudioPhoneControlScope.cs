namespace SelvoNor.Studio;

/// <summary>
/// The workspace scope under which a phone's AI control may act in the director workspace: a phone picture
/// takes control only while it is visible in the view the director is looking at (the Edit draft, or Program
/// when showing current). The scope names the scene, the picture and its input generation, so control granted
/// to one picture never carries over to another scene, a replaced input or a later connection.
/// </summary>
internal static class StudioPhoneControlScope
{
    /// <summary>The Primary's scope: its connected phone Link, with the Primary selected and visible.</summary>
    internal static string? Resolve(StudioScene draft, Guid sceneId, int selectedSource, bool previewPresented,
        bool showingCurrent, bool primaryLinkConnected, string primaryIdentity)
    {
        if (!previewPresented || !primaryLinkConnected || selectedSource != StudioSceneSource.Camera ||
            string.IsNullOrWhiteSpace(primaryIdentity))
            return null;
        var primary = draft.Layers.FirstOrDefault(layer => layer.Source == StudioSceneSource.Camera);
        if (primary is null || !primary.Visible) return null;
        return FormattableString.Invariant(
            $"director-primary:{sceneId:N}:{primaryIdentity}:{(showingCurrent ? "program" : "draft")}");
    }

    /// <summary>A Link picture's scope: its input is ready for control and is the runtime of that picture now.</summary>
    internal static string? ResolveLink(StudioScene draft, Guid sceneId, int source, bool previewPresented,
        bool showingCurrent, bool controlReady, StudioSourceRuntime? runtime, ulong epoch)
    {
        if (!previewPresented || !controlReady || source <= 0 || epoch == 0 || runtime is null || runtime.Epoch != epoch)
            return null;
        var layer = draft.Layers.FirstOrDefault(item => item.Source == source);
        if (layer is null || !layer.Visible || layer.Kind != StudioSourceKind.Link || !runtime.Matches(layer)) return null;
        return FormattableString.Invariant(
            $"director-link:{sceneId:N}:{source}:{epoch}:{layer.RuntimeId:N}:{(showingCurrent ? "program" : "draft")}");
    }
}
