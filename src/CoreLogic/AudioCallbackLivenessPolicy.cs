using System;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Tracks whether audio callbacks keep arriving: the health turns stalled
/// once the callback count has not changed for the given number of polls.
/// </summary>
internal sealed class AudioCallbackLivenessPolicy(int unchangedPollLimit)
{
    /// <summary>
    /// A limit below one is rejected, since with zero the first unchanged poll would already be
    /// reported as stalled.
    /// </summary>
    private readonly int _unchangedPollLimit = unchangedPollLimit >= 1
        ? unchangedPollLimit
        : throw new ArgumentOutOfRangeException(nameof(unchangedPollLimit));
    private int _lastCallbackCount;
    private int _unchangedPolls;

    internal AudioCallbackHealth Observe(int callbackCount)
    {
        if (callbackCount < 0) throw new ArgumentOutOfRangeException(nameof(callbackCount));
        // Any change, including a counter that goes down or restarts, counts as progress and
        // resets the unchanged run.
        if (callbackCount != _lastCallbackCount)
        {
            _lastCallbackCount = callbackCount;
            _unchangedPolls = 0;
            return AudioCallbackHealth.Progressing;
        }

        _unchangedPolls++;
        // With a limit of 3, the first two unchanged polls report Waiting and the third reports
        // Stalled; it stays Stalled until the count changes.
        return _unchangedPolls < _unchangedPollLimit
            ? AudioCallbackHealth.Waiting
            : AudioCallbackHealth.Stalled;
    }
}
