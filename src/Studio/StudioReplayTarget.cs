/*
 * Decides when a replay target may be changed or started, and picks which layer of the applied
 * scene serves as the main picture for replay. TryResolveMainPicture checks the scene, the
 * generation and the source owners, then uses TrySelectMainPicture to pick a layer. It builds an
 * owner record and a full-frame output copy of that layer. The resulting selection goes into a
 * start admission, and HasTargetOwner on that admission gates CanStartManagedProducer.
 */
namespace SelvoNor.Studio;

internal sealed record StudioReplayTargetSelection(
    StudioReplayTargetOwner Owner,
    StudioSceneLayer AppliedLayer,
    StudioSceneLayer OutputLayer);

internal readonly record struct StudioReplayStartAdmission(
    StudioReplayTarget Target,
    StudioReplayTargetSelection? Selection)
{
    /// <summary>
    /// Carries no selection, which is the only way HasTargetOwner accepts a Program target.
    /// </summary>
    internal static StudioReplayStartAdmission Program => new(StudioReplayTarget.Program, Selection: null);

    /// <summary>
    /// A MainPicture target needs a selection whose owner is valid and also names MainPicture. Any
    /// other target value never counts as owned.
    /// </summary>
    internal bool HasTargetOwner => Target switch
    {
        StudioReplayTarget.Program => Selection is null,
        StudioReplayTarget.MainPicture => Selection is { Owner.IsValid: true, Owner.Target: StudioReplayTarget.MainPicture },
        _ => false
    };
}

internal static class StudioReplayTargetPolicy
{
    internal static bool CanChange(
        bool previewStarted,
        bool transitionBusy,
        bool hasEncodedOutput,
        bool replaySaving,
        bool automaticHighlightsActive)
    {
        // All five conditions must hold, so any single busy or active state blocks a change.
        return previewStarted
            && !transitionBusy
            && !hasEncodedOutput
            && !replaySaving
            && !automaticHighlightsActive;
    }

    internal static bool CanStartManagedProducer(StudioReplayStartAdmission admission)
    {
        return admission.HasTargetOwner
            && admission.Target is StudioReplayTarget.Program or StudioReplayTarget.MainPicture;
    }

    internal static bool TrySelectMainPicture(
        StudioScene? applied,
        out StudioSceneLayer? layer)
    {
        layer = null;
        if (applied is not { IsValid: true })
        {
            return false;
        }

        // Picks the first layer flagged as layout primary, then the first camera layer, and
        // finally falls back to the first layer.
        StudioSceneLayer? selected = applied.Layers.FirstOrDefault(candidate => candidate.IsLayoutPrimary == true)
            ?? applied.Layers.FirstOrDefault(candidate => candidate.Source == StudioSceneSource.Camera)
            ?? applied.Layers[0];
        layer = selected;
        return true;
    }

    internal static bool TryResolveMainPicture(
        StudioScene? applied,
        StudioReplayTargetGeneration generation,
        IEnumerable<StudioReplaySourceOwner> sourceOwners,
        out StudioReplayTargetSelection? selection)
    {
        selection = null;
        if (applied is not { IsValid: true }
            || !generation.IsValid
            || sourceOwners is null)
        {
            return false;
        }

        StudioReplaySourceOwner[] runtimes = sourceOwners.ToArray();
        // Requires one to eight owners, all valid, with no repeated source or runtime id. The
        // distinct-source check means the ToDictionary below never meets a duplicate key.
        if (runtimes.Length is < 1 or > 8
            || runtimes.Any(runtime => !runtime.IsValid)
            || runtimes.Select(runtime => runtime.Source).Distinct().Count() != runtimes.Length
            || runtimes.Select(runtime => runtime.RuntimeId).Distinct().Count() != runtimes.Length)
        {
            return false;
        }

        var runtimesBySource = runtimes.ToDictionary(runtime => runtime.Source);
        // The chosen layer must be visible, have positive opacity, and have an owner for its
        // source that matches it.
        if (!TrySelectMainPicture(applied, out StudioSceneLayer? layer)
            || layer is null
            || !layer.Visible
            || layer.Layout.Opacity <= 0
            || !runtimesBySource.TryGetValue(layer.Source, out StudioReplaySourceOwner runtime)
            || !runtime.Matches(layer))
        {
            return false;
        }

        // Camera gives 0. Any other source with audio gives its value plus one, so source 2 gives
        // 3. Without audio the result is -1.
        int mix = layer.Source == StudioSceneSource.Camera
            ? 0
            : StudioSceneAudioPolicy.HasAudio(layer)
                ? layer.Source + 1
                : -1;
        var owner = new StudioReplayTargetOwner(
            generation.Session,
            generation.Replay,
            StudioReplayTarget.MainPicture,
            generation.AppliedRevision,
            layer.Source,
            layer.RuntimeId,
            runtime.Epoch,
            mix);
        if (!owner.IsValid)
        {
            return false;
        }

        // The output copy fills the whole frame and is forced visible and primary. The applied
        // layer is kept unchanged beside it.
        StudioSceneLayer outputLayer = layer with
        {
            Layout = new StudioLayout(0, 0, 1, 1, 1),
            Visible = true,
            IsLayoutPrimary = true
        };
        selection = new StudioReplayTargetSelection(owner, layer, outputLayer);
        return true;
    }
}
