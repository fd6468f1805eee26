/*
 * Turns a stream of monotonic clock readings into play-activity records. UserDataActivitySegment
 * holds one open span tied to a binding and epoch, with a whole-second wall start and fresh
 * operation and session ids. Its Finish closes the span and yields a record only for 1 to 900
 * elapsed seconds. UserDataActivityObserver is fed each reading: it opens a span while play is
 * eligible and closes it when play becomes ineligible or after a gap over 5 seconds. After 60
 * seconds it rolls the span over into a new one that starts where the emitted record ended. A
 * change of binding, epoch or platform discards the open span.
 */
using System;
using System.Globalization;

namespace SelvoNor.CoreLogic;

public sealed class UserDataActivitySegment
{
    private Start? _start;

    public void Begin(UserDataBinding binding, long epoch, DateTimeOffset wall, double monotonicSeconds)
    {
        binding.Validate();
        // A non-finite reading drops any open span.
        if (!double.IsFinite(monotonicSeconds)) { _start = null; return; }
        // The same binding and epoch keep the existing span, so its start time and ids are not
        // reset.
        if (_start is { Binding: var open, Epoch: var openEpoch } &&
            open == binding && openEpoch == epoch)
        {
            return;
        }
        _start = new(
            binding,
            epoch,
            DateTimeOffset.FromUnixTimeSeconds(wall.ToUnixTimeSeconds()),
            monotonicSeconds,
            Guid.NewGuid(),
            Guid.NewGuid());
    }

    public void Cancel() => _start = null;

    public UserDataActivity? Finish(UserDataBinding binding, long epoch, double monotonicSeconds, string platform)
    {
        var current = _start;
        // Cleared before any check, so each span yields at most one result.
        _start = null;
        if (current is null) return null;
        var elapsed = monotonicSeconds - current.Monotonic;
        if (current.Binding != binding || current.Epoch != epoch ||
            !double.IsFinite(elapsed) || elapsed < 1d || elapsed > 900d)
        {
            return null;
        }
        // Elapsed time is truncated. For example, 61.7 seconds gives 61 active seconds and an end
        // 61 seconds after the start, which satisfies Validate.
        var whole = (int)elapsed;
        return new UserDataActivity(new UserDataPlayBody(
            current.Operation,
            current.Session,
            current.Wall.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
            current.Wall.AddSeconds(whole).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
            whole), platform);
    }

    private sealed record Start(
        UserDataBinding Binding,
        long Epoch,
        DateTimeOffset Wall,
        double Monotonic,
        Guid Operation,
        Guid Session);
}

public sealed class UserDataActivityObserver
{
    private readonly UserDataActivitySegment _segment = new();
    private Owner? _owner;
    private bool _active;
    /// <summary>
    /// _anchor is the wall start of the open span, _started its monotonic start, and _last the
    /// latest accepted reading.
    /// </summary>
    private DateTimeOffset _anchor;
    private double _started, _last;

    public void Cancel()
    {
        _segment.Cancel();
        _owner = null; _active = false;
    }

    public UserDataActivity? Observe(
        UserDataBinding binding, long epoch, bool eligible,
        DateTimeOffset wall, double monotonicSeconds, string platform)
    {
        if (binding is null || platform is not ("macos" or "ipados" or "android" or "windows"))
        {
            Cancel();
            return null;
        }
        var owner = new Owner(binding, epoch, platform);
        if (_owner is not null && _owner != owner) Cancel();
        if (!double.IsFinite(monotonicSeconds)) { _segment.Cancel(); _active = false; return null; }
        if (_owner is null)
        {
            _owner = owner;
            _last = monotonicSeconds;
        }
        if (!eligible)
        {
            // The span ends at the last eligible reading, so ineligible time is not counted.
            var stopped = _active ? _segment.Finish(binding, epoch, _last, platform) : null;
            _active = false;
            _last = Math.Max(_last, monotonicSeconds);
            return stopped;
        }
        // A reading that goes backwards is ignored while play is eligible.
        if (monotonicSeconds < _last) return null;
        UserDataActivity? emitted = null;
        if (_active)
        {
            if (monotonicSeconds - _last > 5)
            {
                // After a gap, the span ends at the last reading and a new one opens at the
                // current reading below.
                emitted = _segment.Finish(binding, epoch, _last, platform);
                _active = false;
            }
            else if (monotonicSeconds - _started >= 60)
            {
                // Rollover example: a span started at 100 with a reading at 160.4 emits 60
                // seconds. _started then becomes 160 and the wall anchor moves 60 seconds, so the
                // 0.4 seconds left over carry into the next span.
                emitted = _segment.Finish(binding, epoch, monotonicSeconds, platform);
                if (emitted is not null)
                {
                    _started += emitted.Body.ActiveSeconds;
                    _anchor = _anchor.AddSeconds(emitted.Body.ActiveSeconds);
                    _segment.Begin(binding, epoch, _anchor, _started);
                }
                else _active = false;
            }
        }
        if (!_active)
        {
            // A fresh span starts at this reading, with its wall start truncated to whole seconds
            // to match the segment.
            _segment.Begin(binding, epoch, wall, monotonicSeconds);
            _active = true;
            _started = monotonicSeconds;
            _anchor = DateTimeOffset.FromUnixTimeSeconds(wall.ToUnixTimeSeconds());
        }
        _last = monotonicSeconds;
        return emitted;
    }

    private sealed record Owner(UserDataBinding Binding, long Epoch, string Platform);
}
