/*
 * Reads control messages from an Android phone's network stream and starts the audio sink that
 * plays the phone's audio. ReceiveControlAsync reads one opcode byte at a time: 0 carries
 * length-prefixed UTF-8 clipboard text, raised through ClipboardReceived, and 1 carries eight
 * bytes that are skipped. StartAudioSinkAsync lets only one sink operation run at a time and
 * checks the audio state before and after starting the sink.
 */
using SelvoNor.Helpers;
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.Services
{
    public sealed partial class AndroidPhoneSourceService : IAsyncDisposable
    {
        /// <summary>
        /// The loop has no normal exit and ends only when a read fails, the token is cancelled, or
        /// an unknown opcode throws.
        /// </summary>
        private async Task ReceiveControlAsync(NetworkStream stream, CancellationTokenSource session)
        {
            var token = session.Token;
            var op = new byte[1];
            while (true)
            {
                await stream.ReadExactlyAsync(op, token);
                if (op[0] == 0)
                {
                    var len = new byte[4];
                    await stream.ReadExactlyAsync(len, token);
                    // The length is a 4-byte big-endian unsigned prefix, so bytes 00 00 01 00 give
                    // 256.
                    var length = BinaryPrimitives.ReadUInt32BigEndian(len);
                    // The 16 MiB cap bounds the allocation and keeps the cast to int from
                    // overflowing.
                    if (length > 16 * 1024 * 1024) throw new InvalidDataException("Invalid Android clipboard payload length.");
                    var payload = new byte[(int)length];
                    await stream.ReadExactlyAsync(payload, token);
                    token.ThrowIfCancellationRequested();
                    var text = System.Text.Encoding.UTF8.GetString(payload);
                    ClipboardReceived?.Invoke(this, text);
                }
                else if (op[0] == 1)
                {
                    // The bytes are read only so the next opcode starts at the right place in the
                    // stream.
                    var sid = new byte[8]; await stream.ReadExactlyAsync(sid, token);
                }
                else throw new InvalidDataException($"Unsupported Android control response {op[0]}.");
            }
        }

        private async Task StartAudioSinkAsync(
            int generation,
            (int SampleRate, int BitsPerSample, int Channels) format,
            CancellationToken cancellationToken)
        {
            // Either the caller's cancellation or lifecycle poison stops the wait and the start.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(
                cancellationToken,
                _lifecyclePoisonCts.Token);
            try
            {
                await _audioOperationLock.WaitAsync(linked.Token);
            }
            catch (OperationCanceledException) when (IsLifecyclePoisoned && !cancellationToken.IsCancellationRequested)
            {
                // Poison, not the caller, caused this cancellation, so the poison exception is
                // thrown instead.
                throw CreateLifecyclePoisonException();
            }

            try
            {
                lock (_audioStateLock)
                {
                    // The start is skipped if audio is disabled, the generation or format is
                    // stale, or there is no session.
                    if (!_audioEnabled ||
                        generation != _audioStateGeneration ||
                        _audioFormat != format ||
                        _sessionCts == null)
                    {
                        return;
                    }
                }

                try
                {
                    await _audioSink.StartAsync(format.SampleRate, format.BitsPerSample, format.Channels, linked.Token);
                }
                catch (Exception)
                {
                    // The sink is suspended to undo a partial start, and the original exception is
                    // still rethrown.
                    try
                    {
                        await _audioSink.SuspendAsync();
                    }
                    catch (Exception cleanupException)
                    {
                        Logger.Error("AndroidPhoneSource", cleanupException, "Phone audio cleanup after start failure also failed");
                    }
                    throw;
                }

                // The state is checked again because it may have changed while the start was
                // awaited.
                lock (_audioStateLock)
                {
                    if (_audioEnabled &&
                        generation == _audioStateGeneration &&
                        _audioFormat == format &&
                        _sessionCts != null)
                    {
                        _audioSinkStarted = true;
                        return;
                    }
                }

                // State went stale during the start, so the sink that just started is suspended.
                await _audioSink.SuspendAsync();
            }
            finally
            {
                // The lock is released on every path, including the early return.
                _audioOperationLock.Release();
            }
        }
    }
}
