/*
 * Removes a linked source by queuing the work on a link-operation list and awaiting a completion
 * that the queued work resolves. The queued work acts only if the owner, epoch and exact link
 * object still match. It then disposes the source, updates the scene and buttons, and in its
 * finally block either clears all per-source link state or puts back the saved endpoint data with
 * an error status.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow {
    async Task RemoveLinkSourceAsync(int source, Guid owner, ulong epoch,
        StudioLinkSource exactSource, StudioSceneLayer? expectedRestore = null, bool addToCurrentScene = false)
    {
        // The caller awaits this rather than the queued work, and the finally block resolves it
        // whether the work acted, returned early or threw.
        var completion = new TaskCompletionSource();
        lock (_linkLifecycle)
            _linkOperations.Add(() => RunLinkOperationAsync(async () =>
            {
                var claimed = false;
                // These values are read before anything is removed, so the restore branch in
                // finally can write them back.
                var endpoint = _linkEndpoints.GetValueOrDefault(source);
                var directoryIdentity = _linkDirectoryIdentities.GetValueOrDefault(source);
                var scanRequired = _linkReconnectRequiresScan.GetValueOrDefault(source);
                try
                {
                    // A stale request is ignored: if the owner, epoch or exact link object
                    // differs, claimed stays false and finally only completes the task.
                    if (!Equals(_linkOwners.GetValueOrDefault(source), owner) ||
                        _epochs.GetValueOrDefault(source) != epoch ||
                        !_links.TryGetValue(source, out var current) || !ReferenceEquals(current, exactSource))
                        return;
                    claimed = true;
                    // When a restore is expected, the scene layer is left in place so the source
                    // can reconnect into it.
                    if (expectedRestore is null)
                    {
                        if (_scene.Draft.Layers.Any(layer => layer.Source == source)) _scene.Remove(source);
                    }
                    await DisposeSourceAsync(source, true);
                    _occupied.Remove(source);
                    if (!_closed)
                    {
                        if (addToCurrentScene)
                        {
                            ShowDraft();
                            RefreshDraft(true);
                        }
                        UpdateSourceButtons();
                    }
                }
                catch (Exception error)
                {
                    // Only the exception type name is logged, and cleanup in finally still runs.
                    Logger.Log("PririliaLinkQuickPair", "Production rollback isolated (" + error.GetType().Name + ")");
                }
                finally
                {
                    if (claimed)
                    {
                        // The link is removed only if the slot still holds this exact object.
                        if (_links.TryGetValue(source, out var restored) &&
                            ReferenceEquals(restored, exactSource))
                            _links.Remove(source);
                        ((ICollection<KeyValuePair<int, Guid>>)_linkOwners).Remove(new KeyValuePair<int, Guid>(source, owner));
                        _reservedLinkSlots.Remove(source);
                        // If no restore is expected, every per-source dictionary entry is dropped,
                        // leaving no trace of the link.
                        if (expectedRestore is null)
                        {
                            _linkEndpoints.Remove(source);
                            _linkDirectoryIdentities.Remove(source);
                            _linkTransportDescriptors.Remove(source);
                            _linkReconnectRequiresScan.Remove(source);
                            _linkStatus.Remove(source);
                        }
                        else
                        {
                            // For the restore path, the saved endpoint, identity and scan flag
                            // come back along with expectedRestore as the transport descriptor,
                            // and the status becomes an error with the reconnect-cancelled key.
                            _linkEndpoints[source] = endpoint;
                            _linkDirectoryIdentities[source] = directoryIdentity;
                            _linkTransportDescriptors[source] = expectedRestore;
                            _linkReconnectRequiresScan[source] = scanRequired;
                            _linkStatus[source] = new(
                                AndroidPhoneSourceState.Error,
                                null,
                                "pririlia_link.reconnect_cancelled",
                                AndroidPhoneSourceTransport.PririliaLink,
                                AndroidPhoneAudioState.Unknown,
                                false,
                                null,
                                null);
                            NewEpoch(source);
                            _occupied.Add(source);
                        }
                        if (expectedRestore is null) _occupied.Remove(source);
                    }
                    completion.TrySetResult();
                }
            }));
        // The start call is not awaited, so the queued work runs through the operation runner.
        _ = TryStartNextLinkOperationAsync();
        await completion.Task;
    }
}
