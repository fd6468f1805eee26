using System.Diagnostics;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Queues log lines and hands them in batches to a writer callback on one background thread.
/// The queue is bounded by entry count and by characters; when full, the oldest entries are
/// dropped and counted, so the newest lines are kept. Over-long lines are truncated.
/// </summary>
public sealed class BoundedBackgroundLogWriter
{
    public sealed record Batch(IReadOnlyList<string> Lines, long DroppedEntries, string? Directory, long DirectoryVersion);

    private readonly Action<Batch> _writeBatch;
    private readonly int _maxEntries;
    private readonly int _maxQueuedChars;
    private readonly int _maxLineChars;
    private readonly object _gate = new();
    private readonly Queue<string> _queue = new();
    private readonly Thread _thread;
    private long _queuedChars;
    private long _dropped;
    private string? _directory;
    private long _directoryVersion;
    private long _enqueued;
    private long _written;
    private bool _stopping;

    public BoundedBackgroundLogWriter(Action<Batch> writeBatch, int maxEntries, int maxQueuedChars, int maxLineChars)
    {
        if (maxEntries <= 0) throw new ArgumentOutOfRangeException(nameof(maxEntries));
        if (maxQueuedChars <= 0) throw new ArgumentOutOfRangeException(nameof(maxQueuedChars));
        if (maxLineChars <= 0) throw new ArgumentOutOfRangeException(nameof(maxLineChars));
        _writeBatch = writeBatch ?? throw new ArgumentNullException(nameof(writeBatch));
        _maxEntries = maxEntries;
        _maxQueuedChars = maxQueuedChars;
        _maxLineChars = maxLineChars;
        _thread = new Thread(Run) { IsBackground = true, Name = "LogWriter" };
        _thread.Start();
    }

    public void Enqueue(string line)
    {
        if (line.Length > _maxLineChars) line = line[.._maxLineChars];
        lock (_gate)
        {
            if (_stopping) return;
            _queue.Enqueue(line);
            _queuedChars += line.Length;
            _enqueued++;
            while (_queue.Count > _maxEntries || _queuedChars > _maxQueuedChars)
            {
                _queuedChars -= _queue.Dequeue().Length;
                _dropped++;
                _written++;
            }
            Monitor.PulseAll(_gate);
        }
    }

    /// <summary>Points the tee at a new directory; the request line is queued with it.</summary>
    public void Redirect(string directory, string requestLine)
    {
        lock (_gate)
        {
            _directory = directory;
            _directoryVersion++;
        }
        Enqueue(requestLine);
    }

    /// <summary>
    /// Waits until every line queued so far has been written, or the timeout passes. With stop,
    /// later lines are refused and the background thread ends once the queue is empty.
    /// </summary>
    public bool Drain(TimeSpan timeout, bool stop)
    {
        var deadline = Stopwatch.GetTimestamp() + (long)(timeout.TotalSeconds * Stopwatch.Frequency);
        lock (_gate)
        {
            var target = _enqueued;
            if (stop) _stopping = true;
            Monitor.PulseAll(_gate);
            while (_written < target)
            {
                var left = deadline - Stopwatch.GetTimestamp();
                if (left <= 0) return false;
                Monitor.Wait(_gate, TimeSpan.FromSeconds((double)left / Stopwatch.Frequency));
            }
            return true;
        }
    }

    private void Run()
    {
        while (true)
        {
            Batch batch;
            lock (_gate)
            {
                while (_queue.Count == 0 && !_stopping) Monitor.Wait(_gate);
                if (_queue.Count == 0) return;
                var lines = _queue.ToArray();
                _queue.Clear();
                _queuedChars = 0;
                batch = new Batch(lines, _dropped, _directory, _directoryVersion);
                _dropped = 0;
            }
            try { _writeBatch(batch); }
            catch
            {
                // A failing sink must not end the writer thread.
            }
            lock (_gate)
            {
                _written += batch.Lines.Count;
                Monitor.PulseAll(_gate);
            }
        }
    }
}
