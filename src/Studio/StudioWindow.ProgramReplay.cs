/*
 * Builds and runs the studio's program-tools flyout for the instant replay buffer and automatic
 * highlights, and ties a main-picture replay start to a check of which committed scene layer feeds
 * it. A revision counter and a ready flag, set by BeginAppliedReplayRevision and
 * ConfirmAppliedReplayRevision, let the capture and check methods accept only a revision that is
 * both current and confirmed. ToggleProgramReplayAsync captures an admission from that state,
 * starts the session's replay, then checks the selection again and stops the replay if the source
 * changed. Stops go through a bounded retry helper. UpdateProgramReplay recomputes every control
 * after each transition and can itself launch a stop or an automatic highlight save. Intent
 * counters let stale async continuations see that the session or the user's choice changed and
 * skip their UI writes.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using WinRT.Interop;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.Web.WebView2.Core;
using Windows.ApplicationModel.DataTransfer;
using Windows.Media.Audio;
using Windows.Storage;
using Windows.UI.Popups;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
    /// <summary>
    /// Clears the ready flag first, so every capture treats the revision as unavailable until
    /// ConfirmAppliedReplayRevision runs with the returned value. Example: a current revision of 5
    /// is stored and returned as 6. At long.MaxValue the counter wraps to long.MinValue and 0 is
    /// returned. From then on the negative counter makes every call return 0 without changing it,
    /// and the confirm and capture checks both reject 0.
    /// </summary>
    private long BeginAppliedReplayRevision()
    {
        // A missing or unfinished runtime-materialization cycle fails closed by
        // making its revision unavailable rather than forming another token.
        Volatile.Write(ref _appliedReplayRevisionReady, 0);
        var current = Volatile.Read(ref _appliedReplayRevision);
        if (current < 0) return 0; // Fail closed at process-lifetime exhaustion.
        var next = current == long.MaxValue ? long.MinValue : current + 1;
        Volatile.Write(ref _appliedReplayRevision, next);
        return next > 0 ? next : 0;
    }

    /// <summary>
    /// Sets the ready flag only when the given revision is positive, the window is started and not
    /// closed, and no later BeginAppliedReplayRevision has moved the counter. A stale revision
    /// leaves the flag at 0, so captures keep failing until a matching confirm arrives.
    /// </summary>
    private void ConfirmAppliedReplayRevision(long revision)
    {
        // Ownership, committed content, and runtime materialization are sealed
        // before this method is called. Only the currently live instance may
        // expose that committed revision. Superseded creators must not wait for
        // ShellPage's maximum sequence because intervening scene commands may
        // legitimately advance it after an ordinary source was retired.
        if (revision <= 0 || !_started || _closed ||
            Volatile.Read(ref _appliedReplayRevision) != revision) return;
        Volatile.Write(ref _appliedReplayRevisionReady, 1);
    }

    /// <summary>
    /// The Program target needs no scene check and uses the shared Program admission. For
    /// MainPicture a successful capture yields an admission that carries the selection. A failed
    /// capture, or any other target value, yields a null selection, and ToggleProgramReplayAsync
    /// then skips its after-start check.
    /// </summary>
    private StudioReplayStartAdmission CaptureReplayStartAdmission(
        StudioSession session,
        StudioReplayTarget target,
        ulong replayGeneration)
    {
        if (target == StudioReplayTarget.Program)
            return StudioReplayStartAdmission.Program;
        // Bind production start to the committed, materialized scene under the
        // current session. Failure to prove that immutable owner fails before
        // replay memory is published or encoder setup proceeds.
        return target == StudioReplayTarget.MainPicture &&
               TryCaptureMainReplaySelection(session, replayGeneration, out var selection)
            ? new StudioReplayStartAdmission(target, selection)
            : new StudioReplayStartAdmission(target, null);
    }

    /// <summary>
    /// Resolves a main-picture selection from one snapshot of the applied scene, then checks it
    /// again against live state through IsCurrentMainReplaySelection. Any failed step returns false
    /// and leaves selection null. A replayGeneration of 0, which ToggleProgramReplayAsync passes
    /// for a non-positive intent, always fails here.
    /// </summary>
    private bool TryCaptureMainReplaySelection(
        StudioSession session,
        ulong replayGeneration,
        out StudioReplayTargetSelection selection)
    {
        selection = null;
        // The admission record contains no pixels, callbacks, device handles,
        // graphs, or codec state. It proves only the scene/decoder generation
        // that the owning session will use for the first captured frame.
        if (_closed || !_started || _busy || replayGeneration == 0 ||
            !ReferenceEquals(session, _session) ||
            !session.TryCaptureReplaySessionGeneration(out var sessionGeneration))
            return false;
        // A revision is usable only while the ready flag is set and the counter is positive. A
        // value of 0 also marks the exhausted counter from BeginAppliedReplayRevision.
        var revision = Volatile.Read(ref _appliedReplayRevision);
        if (Volatile.Read(ref _appliedReplayRevisionReady) == 0 || revision <= 0)
            return false;

        // Selection and resolution both use the committedScene value taken here.
        // IsCurrentMainReplaySelection reads _scene.Applied again for its comparison.
        var committedScene = _scene.Applied.Copy();
        if (!StudioReplayTargetPolicy.TrySelectMainPicture(committedScene, out var layer) ||
            !TryCaptureAppliedReplaySourceOwner(session, layer, out var owner))
            return false;

        // Combines the session generation, the caller's replay generation and the ready revision.
        // The resolver gets this value together with the single owner captured above.
        var selected = new StudioReplayTargetGeneration(
            sessionGeneration,
            replayGeneration,
            revision);
        if (!StudioReplayTargetPolicy.TryResolveMainPicture(
                committedScene,
                selected,
                new[] { owner },
                out var result) ||
            !IsCurrentMainReplaySelection(session, result))
            return false;
        selection = result;
        return true;
    }

    /// <summary>
    /// Identifies the current supplier of the layer's frames without taking any of its media.
    /// Source 0 means the session's own primary decoder. In that case the layer's identity must
    /// match the view model's current primary descriptor by ordinal comparison before the session
    /// is asked for its owner.
    /// </summary>
    private bool TryCaptureAppliedReplaySourceOwner(
        StudioSession session,
        StudioSceneLayer layer,
        out StudioReplaySourceOwner owner)
    {
        if (layer.Source == 0)
        {
            // The session still owns its private primary decoder. Capturing
            // identity without borrowing frame/device/media memory keeps the
            // committed-scene guard separately ordered from decoder switches.
            var selection = _vm.CurrentStudioPrimaryDescriptor();
            owner = default;
            return string.Equals(layer.Identity, selection.Item1, StringComparison.Ordinal) &&
                   session.TryCapturePrimaryReplaySourceOwner(layer, out owner);
        }

        owner = default;
        // For any other source the runtime must exist and match the layer. Its epoch must equal
        // both the latest and the applied epoch recorded for that source, so a runtime whose newer
        // epoch is not yet applied is rejected.
        if (!_runtimes.TryGetValue(layer.Source, out var runtime) ||
            !runtime.Matches(layer) ||
            _epochs.GetValueOrDefault(layer.Source) != runtime.Epoch ||
            _appliedEpochs.GetValueOrDefault(layer.Source) != runtime.Epoch) return false;
        var candidate = new StudioReplaySourceOwner(
            layer.Source,
            layer.Kind,
            layer.Identity,
            layer.RuntimeId,
            runtime.Epoch);
        // If the candidate fails its own validity check, owner stays default.
        if (!candidate.IsValid) return false;
        owner = candidate;
        return true;
    }

    /// <summary>
    /// Checks a selection against live state: the same session, a ready positive revision, the same
    /// main-picture layer in the live applied scene, and an owner that selection.Owner accepts as
    /// current. ToggleProgramReplayAsync reaches it twice: through the capture, and again after the
    /// replay has started.
    /// </summary>
    private bool IsCurrentMainReplaySelection(
        StudioSession session,
        StudioReplayTargetSelection selection)
    {
        if (_closed || !_started || !ReferenceEquals(session, _session) ||
            !session.TryCaptureReplaySessionGeneration(out var sessionGeneration))
            return false;
        var revision = Volatile.Read(ref _appliedReplayRevision);
        if (Volatile.Read(ref _appliedReplayRevisionReady) == 0 || revision <= 0 ||
            !StudioReplayTargetPolicy.TrySelectMainPicture(_scene.Applied, out var layer) ||
            layer != selection.AppliedLayer ||
            !TryCaptureAppliedReplaySourceOwner(session, layer, out var owner))
            return false;
        // Uses the replay generation stored in the selection, together with the session generation
        // and revision just read.
        var generation = new StudioReplayTargetGeneration(
            sessionGeneration,
            selection.Owner.Replay,
            revision);
        // After the owner check, the ready flag, the revision and the session generation are read
        // once more. A begin, confirm or session change that happened during the checks above
        // therefore still rejects the selection.
        if (!selection.Owner.IsCurrent(generation, owner)) return false;
        // The owner guard intentionally fails before the *starting* authoring
        // revision is reacquired, so this post-acquisition comparison can never
        // reject a scene edit made while registration was waiting.
        return Volatile.Read(ref _appliedReplayRevisionReady) != 0 &&
               Volatile.Read(ref _appliedReplayRevision) == revision &&
               session.TryCaptureReplaySessionGeneration(out var currentSessionGeneration) &&
               currentSessionGeneration == sessionGeneration;
    }

    /// <summary>
    /// Calls StopReplayAsync once and, while the stop is unconfirmed, up to MaxReplayCleanupRetries
    /// more times with a fixed delay between calls. With a limit of 3 that is at most 4 stop calls.
    /// After the last failed retry a missing Failure is filled with a localized
    /// InvalidOperationException, so this path always returns and logs a non-null Failure.
    /// </summary>
    private async Task<StudioReplayStopResult> StopProgramReplayWithBoundedCleanupRetryAsync(
        StudioSession owner,
        string reason)
    {
        var result = await owner.StopReplayAsync();
        if (result.IsConfirmed) return result;
        for (var attempt = 1; attempt <= StudioSession.MaxReplayCleanupRetries; attempt++)
        {
            var delay = TimeSpan.FromMilliseconds(
                StudioSession.ReplayCleanupRetryDelayMilliseconds);
            Logger.Log(
                "SmartDegrade",
                $"Program replay cleanup unconfirmed; retrying stop without new input attempt={attempt}/{StudioSession.MaxReplayCleanupRetries} delay={delay.TotalMilliseconds:F0}ms reason={reason}");
            await Task.Delay(delay);
            // Checked after each delay, so a stop is never retried on a session this window no
            // longer holds. This early return skips the error log.
            if (_closed || !ReferenceEquals(owner, _session)) return result;
            result = await owner.StopReplayAsync();
            if (result.IsConfirmed) return result;
        }
        if (result.Failure is null)
            result = new StudioReplayStopResult(
                result.BufferDetached,
                result.BufferWasActive,
                result.Encoder,
                new InvalidOperationException(L10n.L("studio/err/replay_cleanup_unconfirmed")));
        Logger.Error(
            "SmartDegrade",
            result.Failure,
            $"Program replay cleanup did not confirm after bounded worker-join retries reason={reason}");
        return result;
    }

    /// <summary>
    /// Builds the flyout content and keeps its controls in fields that UpdateProgramReplay later
    /// enables, relabels and resets. The returned button only opens the flyout.
    /// </summary>
    private UIElement BuildProgramReplay()
    {
        var panel = new StackPanel { Spacing = 16, Width = 400, MaxWidth = 480 };
        panel.Children.Add(new TextBlock { Text = T("Director · instant 10s highlight"), FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
        _replayTargetChoice = new RadioButtons
        {
            Header = L10n.L("studio/replay/target/label"),
            MaxColumns = 2
        };
        _replayTargetChoice.Items.Add(L10n.L("studio/replay/target/program"));
        _replayTargetChoice.Items.Add(L10n.L("studio/replay/target/main"));
        // The radio index and StudioReplayTarget are converted by plain casts in both directions,
        // so the order the items are added must follow the enum's numeric order.
        _replayTargetChoice.SelectedIndex = (int)ReplayTarget;
        AutomationProperties.SetAutomationId(_replayTargetChoice, "StudioReplayTarget");
        AutomationProperties.SetName(_replayTargetChoice, L10n.L("studio/replay/target/label"));
        _replayTargetChoice.SelectionChanged += async (_, _) =>
        {
            var target = _replayTargetChoice.SelectedIndex;
            // Setting SelectedIndex back below raises SelectionChanged again. This equality check
            // ends that second pass.
            if (target == (int)ReplayTarget) return;
            // Unknown/off-choice indexes and authoring-state ownership failures
            // cannot mutate the committed, live scene. Keep the visible control
            // deterministic rather than reinterpreting an invalid index as a
            // legal target or reporting a save that wrote no scene JSON.
            if (!CanChangeReplayTarget || _sceneLibrary is null ||
                target is < 0 or > 1)
            {
                _replayTargetChoice.SelectedIndex = (int)ReplayTarget;
                return;
            }
            // Only the scene library record changes here. UpdateProgramReplay refreshes the scope
            // text and buttons before the draft save is awaited.
            _sceneLibrary = _sceneLibrary with { ReplayTarget = (StudioReplayTarget)target };
            UpdateProgramReplay();
            await SaveDraftAutomaticallyAsync();
        };
        panel.Children.Add(_replayTargetChoice);
        _replayScope = new TextBlock { TextWrapping = TextWrapping.Wrap };
        panel.Children.Add(_replayScope);
        // Fixed-width full-panel controls keep flyout width independent of
        // the currently selected label, including localized and truncated use.
        _replayToggle = new Button { HorizontalAlignment = HorizontalAlignment.Stretch };
        _replaySave = new Button { Content = T("s_3393842db8"), HorizontalAlignment = HorizontalAlignment.Stretch };
        _programHighlight = new Button { Content = T("Save highlight"), HorizontalAlignment = HorizontalAlignment.Stretch };
        _replayStatus = new TextBlock { TextWrapping = TextWrapping.Wrap, FontSize = 12 };
        _replayToggle.Click += async (_, _) => await ToggleProgramReplayAsync();
        _replaySave.Click += async (_, _) => await SaveProgramReplayAsync(false);
        _programHighlight.Click += async (_, _) => await SaveProgramReplayAsync(true);
        _programHighlightToggle = new ToggleSwitch { Header = T("s_beafa1db33"), OnContent = string.Empty, OffContent = string.Empty };
        AutomationProperties.SetAutomationId(_programHighlightToggle, "StudioAutomaticHighlights");
        _programHighlightToggle.Toggled += async (_, _) =>
        {
            // Turning the switch off bumps the intent. Any turn-on pass still waiting then sees a
            // newer intent and stops before enabling highlights.
            if (!_programHighlightToggle.IsOn)
            {
                _programHighlightIntent++;
                _programHighlightStarting = 0;
                _session.SetProgramHighlights(false);
                return;
            }
            // While this pass runs, _programHighlightStarting holds its intent. This stops
            // UpdateProgramReplay from forcing the switch off just because highlights are not
            // enabled yet.
            var intent = ++_programHighlightIntent;
            _programHighlightStarting = intent;
            var owner = _session;
            try
            {
                if (!ReplayTargetAvailable)
                {
                    // Setting IsOn to false raises Toggled again and runs the off branch, which
                    // bumps the intent and clears the starting marker.
                    _programHighlightToggle.IsOn = false; return;
                }
                if (!_vm.RequireMembershipFeature(
                        WindowsMembershipFeature.Highlight, "pro/access_required"))
                {
                    _programHighlightToggle.IsOn = false; return;
                }
                // Starts the replay buffer if needed. During the await the user, the session or
                // the window may change, so everything is checked again after it.
                if (!owner.HasReplay) await ToggleProgramReplayAsync();
                if (_closed || !_vm.IsDirectorMode || !ReferenceEquals(owner, _session) ||
                    intent != _programHighlightIntent || !_programHighlightToggle.IsOn) return;
                // Highlights are enabled only if the replay actually started. The switch then
                // shows what the session reports, not what the user asked for.
                owner.SetProgramHighlights(owner.HasReplay);
                if (owner.ProgramHighlightsEnabled)
                    // Only a fully confirmed replay/highlight analysis path opts
                    // into a process-local Critical/Recover hard stop. A failed
                    // replay startup above cannot leave it armed.
                    _vm.NotifyResourcePressureConsumerEnabled(
                        StudioResourcePressureAction.PauseAutomaticHighlights);
                _programHighlightToggle.IsOn = owner.ProgramHighlightsEnabled;
            }
            finally
            {
                // Only the pass that set the marker clears it, so a newer turn-on keeps its own
                // marker.
                if (_programHighlightStarting == intent) _programHighlightStarting = 0;
                if (!_closed) UpdateProgramReplay();
            }
        };
        panel.Children.Add(_programHighlightToggle);
        panel.Children.Add(new TextBlock
        {
            Text = T("Automatically saves when both sides exceed threshold"),
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12,
            Opacity = 0.7
        });
        var toolButtons = new StackPanel { Spacing = 8 };
        toolButtons.Children.Add(_replayToggle);
        toolButtons.Children.Add(_replaySave);
        toolButtons.Children.Add(_programHighlight);
        panel.Children.Add(toolButtons);
        panel.Children.Add(_replayStatus);
        AutomationProperties.SetAutomationId(_replayToggle, "StudioReplayBufferToggle");
        AutomationProperties.SetAutomationId(_replaySave, "StudioReplaySave");
        AutomationProperties.SetAutomationId(_programHighlight, "StudioHighlightMark");

        var labels = new StackPanel { Spacing = 1, HorizontalAlignment = HorizontalAlignment.Left };
        labels.Children.Add(new TextBlock { Text = T("Program tools"), FontWeight = FontWeights.SemiBold });
        labels.Children.Add(new TextBlock { Text = T("s_382976b708"), FontSize = 11, Opacity = .72, TextTrimming = TextTrimming.CharacterEllipsis });
        var content = new Grid { ColumnSpacing = 8 };
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        content.Children.Add(new SymbolIcon(Symbol.Video) { VerticalAlignment = VerticalAlignment.Center });
        Grid.SetColumn(labels, 1);
        content.Children.Add(labels);
        _programToolsFlyout = new Flyout { Content = panel };
        // Opening the flyout moves keyboard focus to the replay toggle, the first tool button.
        _programToolsFlyout.Opened += (_, _) => _replayToggle?.Focus(FocusState.Programmatic);

        var replayButton = new Button
        {
            Content = content,
            Flyout = _programToolsFlyout,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Padding = new Thickness(10, 7, 10, 7)
        };
        AutomationProperties.SetAutomationId(replayButton, "StudioProgramTools");
        AutomationProperties.SetName(replayButton, T("Program tools"));
        ToolTipService.SetToolTip(replayButton, T("Program tools"));
        UpdateProgramReplay();
        return replayButton;
    }

    /// <summary>
    /// Recomputes each control's state from session and window flags. It may also launch, without
    /// awaiting, a pending resource-pressure stop, a stop of an unadmitted replay, or an automatic
    /// highlight save.
    /// </summary>
    private void UpdateProgramReplay()
    {
        // Runs before the null check, so the session's highlight configuration is refreshed even
        // before the flyout is built.
        _session.RefreshProgramHighlightConfiguration();
        if (_replayToggle is null) return;
        // A pending resource-pressure stop that needs no restart is applied as soon as no replay
        // transition or save is running. The rest of this refresh is then skipped.
        if (_resourcePressureReplayStop.IsActive && !_resourcePressureReplayStop.RequiresRestart &&
            !_replayBusy && !_session.ReplaySaving)
        {
            _ = ApplyPendingResourcePressureAsync();
            return;
        }
        _replayToggle.Content = _session.HasReplay ? T("s_14966ec531") : T("Start replay");
        var stopping = _resourcePressureReplayStop.IsActive;
        if (_replayTargetChoice is not null)
        {
            _replayTargetChoice.IsEnabled = CanChangeReplayTarget;
            _replayTargetChoice.SelectedIndex = (int)ReplayTarget;
        }
        if (_replayScope is not null)
            _replayScope.Text = L10n.L(ReplayTarget == StudioReplayTarget.Program
                ? "studio/replay/scope/program"
                : "studio/replay/scope/main");
        // A running replay can still be stopped when the target is unavailable or no new output
        // may be offered, but a start needs both. A latched cleanup failure disables the toggle
        // entirely.
        _replayToggle.IsEnabled = (_session.HasReplay || ReplayTargetAvailable) &&
            !stopping && !_programReplayCleanupFailed && !_replayBusy &&
            !_session.ReplaySaving && !_busy && _started && !_closed &&
            (_session.HasReplay || CanOfferNewOutput);
        // Both save buttons need an admitted replay with at least one buffered second.
        _replaySave.IsEnabled = _programHighlight.IsEnabled = ReplayTargetAvailable && !stopping && !_replayBusy &&
            !_session.ReplaySaving && _session.HasReplay && _session.ReplayAdmitted &&
            _session.ReplaySeconds >= 1;
        // A running but unadmitted replay is stopped through the toggle path, because
        // ToggleProgramReplayAsync stops whenever the session has a replay.
        if (_session.HasReplay && !_session.ReplayAdmitted && !_replayBusy)
            _ = ToggleProgramReplayAsync();
        if (_programHighlightToggle is not null)
        {
            _programHighlightToggle.IsEnabled = ReplayTargetAvailable && !stopping && !_replayBusy &&
                !_closed && _started && !_session.EncoderRecoveryRequired;
            // Forces the switch off when the session no longer has highlights enabled, unless a
            // turn-on pass is still in progress. This runs the off branch of the Toggled handler.
            if (_programHighlightStarting == 0 && !_replayBusy &&
                !_session.ProgramHighlightsEnabled && _programHighlightToggle.IsOn)
                _programHighlightToggle.IsOn = false;
        }
        // An automatic highlight is taken from the session only while no replay transition or save
        // is running. Its save continues in the background.
        if (!_replayBusy && !_session.ReplaySaving &&
            _session.TryBeginProgramHighlight(out var evt, out var pending, out var media))
            _ = SaveAutomaticProgramHighlightAsync(evt, pending, media);
    }

    /// <summary>
    /// Starts the replay when the session has none, otherwise stops it. Each call takes a new
    /// intent from _replayIntentEpoch. Any later call makes this one stale, and a stale call skips
    /// status text and resource-pressure arming.
    /// </summary>
    private async Task ToggleProgramReplayAsync()
    {
        if (_replayBusy || _closed || _programReplayCleanupFailed) return;
        // A required encoder recovery blocks only starting, never stopping.
        if (!_session.HasReplay && _session.EncoderRecoveryRequired)
        {
            ShowEncoderRecoveryRequired(null, "replay-start");
            return;
        }
        if (!_session.HasReplay)
        {
            // Membership, applied-output readiness and new-output admission are checked only for a
            // start. Each failure returns before _replayBusy is set.
            if (!_vm.RequireMembershipFeature(WindowsMembershipFeature.Replay, "pro/access_required") ||
                !await EnsureAppliedOutputReadyAsync()) return;
            if (!AdmitNewOutput()) return;
        }
        var owner = _session;
        var intent = Interlocked.Increment(ref _replayIntentEpoch);
        var starting = !owner.HasReplay;
        // Marks this start in _replayStartingEpoch. The finally clears the mark only if no newer
        // start has replaced it.
        if (starting) Volatile.Write(ref _replayStartingEpoch, intent);
        _replayBusy = true;
        try
        {
            if (owner.HasReplay)
            {
                // Wait for the stop to reach a confirmed terminal state, retrying
                // cleanup a bounded number of times.
                var cleanup = await StopProgramReplayWithBoundedCleanupRetryAsync(
                    owner, "user-toggle");
                // Set before the staleness check, so an unconfirmed cleanup latches even if the
                // user acted again meanwhile. Later calls then return at the first guard.
                _programReplayCleanupFailed = !cleanup.IsConfirmed;
                if (_closed || !ReferenceEquals(owner, _session) ||
                    intent != Volatile.Read(ref _replayIntentEpoch))
                    return;
                _replayStatus.Text = cleanup.IsConfirmed
                    ? T("s_e12fb15727")
                    : L10n.L("toast/studio_smart_degrade_replay_failed");
            }
            else
            {
                // Commit the generation-bearing admission record before the
                // inexpensive local encoder transaction performs the actual
                // production resolution. AppliedReplay* sampled by the encoder
                // cannot still describe a source replaced while deciders start.
                var generation = intent > 0
                    ? checked((ulong)intent)
                    : 0UL;
                // Example: intent 7 becomes replay generation 7. A non-positive intent maps to 0,
                // which the capture rejects, so the admission carries no selection.
                var admission = CaptureReplayStartAdmission(owner, ReplayTarget, generation);
                await owner.StartReplayAsync(admission);
                // After startup, require the exact current committed-object
                // admission; otherwise retire this replay before its worker can
                // deliver the first old-layer source image.
                var memoryAdmission = admission.Selection;
                // If the selected main-picture source changed while the replay started, the replay
                // is stopped. The thrown OperationCanceledException reaches the catch below, which
                // logs it and shows the start-failed text.
                if (memoryAdmission is not null &&
                    !IsCurrentMainReplaySelection(owner, memoryAdmission))
                {
                    await owner.StopReplayAsync();
                    throw new OperationCanceledException(
                        "Applied main replay source changed during startup.");
                }
                var current =
                    !_closed && ReferenceEquals(owner, _session) &&
                    intent == Volatile.Read(ref _replayIntentEpoch);
                // Arm the resource-pressure replay stop only once replay is
                // running and this start is still the current one.
                if (owner.HasReplay && current)
                    _vm.NotifyResourcePressureConsumerEnabled(
                        StudioResourcePressureAction.StopReplayAfterCurrentSave);
                if (current)
                    _replayStatus.Text = owner.HasReplay
                        ? T("s_15305085eb")
                        : T("s_74738b9ccc");
            }
        }
        catch (Exception ex)
        {
            Logger.Error("Studio", ex, "Program replay transition failed");
            // A failed start shows the start-failed text, and a failed stop shows the
            // degrade-failure toast text. Both appear only if this call is still the current
            // intent.
            if (!_closed && ReferenceEquals(owner, _session) &&
                intent == Volatile.Read(ref _replayIntentEpoch))
                _replayStatus.Text = starting
                    ? T("s_74738b9ccc")
                    : L10n.L("toast/studio_smart_degrade_replay_failed");
        }
        finally
        {
            if (starting) Interlocked.CompareExchange(ref _replayStartingEpoch, 0, intent);
            // The refresh after clearing _replayBusy re-enables the controls. It may also launch
            // follow-up work at once, such as an automatic highlight save.
            _replayBusy = false;
            if (!_closed) UpdateProgramReplay();
        }
    }
}
