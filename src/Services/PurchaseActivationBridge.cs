/*
 * Passes purchase-completion URIs from a second launch to the running instance over a local named
 * pipe. In the running app, Start begins a background loop that accepts one connection at a time,
 * reads a single line, parses it and hands a valid activation to the callback. The other launch
 * calls TryForwardAsync, which always connects to the default pipe name and writes the URI as one
 * line. Dispose stops the loop and then releases its cancellation source.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;

namespace SelvoNor.Services;

/// <summary>
/// Forwards purchase-completion activations from another instance to the running
/// app over a named pipe.
/// </summary>
internal sealed class PurchaseActivationBridge : IDisposable
{
    private const string PipeName = "SelvoNor.PurchaseCompletion.v1";
    private readonly Action<Uri> _onActivation;
    private readonly string _pipeName;
    private readonly CancellationTokenSource _shutdown = new();
    /// <summary>
    /// Stays null until Start; Dispose uses it to decide when the token source can be released.
    /// </summary>
    private Task? _serverTask;

    public PurchaseActivationBridge(Action<Uri> onActivation, string? pipeName = null)
    {
        _onActivation = onActivation ?? throw new ArgumentNullException(nameof(onActivation));
        _pipeName = pipeName ?? PipeName;
    }

    public void Start()
    {
        // Repeated Start calls keep the first loop rather than starting another.
        _serverTask ??= Task.Run(ServerLoopAsync);
    }

    public static async Task<bool> TryForwardAsync(Uri activationUri)
    {
        // A URI that does not parse returns false without opening the pipe.
        if (!PurchaseCompletionActivation.TryParse(activationUri.AbsoluteUri, out _)) return false;
        try
        {
            using var client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out, PipeOptions.Asynchronous);
            // A single 1.5 s budget covers both connecting and writing, so having no listener in
            // time gives false.
            using var timeout = new CancellationTokenSource(TimeSpan.FromMilliseconds(1500));
            await client.ConnectAsync(timeout.Token).ConfigureAwait(false);
            // AutoFlush pushes the line into the pipe before the writer and client are disposed.
            await using var writer = new StreamWriter(client) { AutoFlush = true };
            await writer.WriteLineAsync(activationUri.AbsoluteUri.AsMemory(), timeout.Token).ConfigureAwait(false);
            return true;
        }
        catch (Exception ex) when (ex is IOException or TimeoutException or OperationCanceledException)
        {
            return false;
        }
    }

    private async Task ServerLoopAsync()
    {
        var token = _shutdown.Token;
        while (!token.IsCancellationRequested)
        {
            try
            {
                // A fresh single-instance server is created for each connection, and each
                // connection delivers one line.
                await using var server = new NamedPipeServerStream(_pipeName, PipeDirection.In, 1,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await server.WaitForConnectionAsync(token).ConfigureAwait(false);
                using var reader = new StreamReader(server);
                var line = await reader.ReadLineAsync(token).ConfigureAwait(false);
                // Only the first line is read, and lines that do not parse are dropped without
                // notice.
                if (PurchaseCompletionActivation.TryParse(line!, out var activation) && activation is not null)
                    _onActivation(activation);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested) { break; }
            catch (Exception ex)
            {
                // Only the exception type is logged. The one-second delay keeps repeated failures
                // from looping tightly.
                Logger.Log("Account", "Purchase activation bridge failed: " + ex.GetType().Name);
                try { await Task.Delay(TimeSpan.FromSeconds(1), token).ConfigureAwait(false); }
                catch (OperationCanceledException) when (token.IsCancellationRequested) { break; }
            }
        }
    }

    public void Dispose()
    {
        // Cancelling first ends any pending wait or delay. When the loop is running, the source is
        // released only after the loop task finishes, so the token stays valid while the loop
        // still reads it.
        _shutdown.Cancel();
        var task = _serverTask;
        if (task is null) _shutdown.Dispose();
        else task.ContinueWith(_ => _shutdown.Dispose(), TaskScheduler.Default);
    }
}
