/*
 * Starts a USB phone session by pushing the bundled server over adb, forwarding a random loopback
 * port to a device abstract socket and launching the server. It then opens the video, audio and
 * control TCP connections one after another on that same port. Each step that publishes status or
 * resources goes through TryRunForCurrentSessionAsync, so a stopped or replaced session backs out
 * without touching the newer one. Video is read on the calling task while audio and control run
 * alongside it. The finally block tears down shared state only while this session is still
 * current, then disposes its token source and signals its completion.
 */
using System.Diagnostics;
using System.Net.Sockets;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Process = System.Diagnostics.Process;
namespace SelvoNor.Services;
/// <summary>
/// Android USB ingress over adb/scrcpy protocol. Video and audio remain separate TCP tunnels.
/// </summary>
public sealed partial class AndroidPhoneSourceService : IAsyncDisposable
{
    private async Task StartCoreAsync(string? serial, bool autoDiscoverPhone, PhoneSourceUsbQuality quality, CancellationToken cancellationToken)
    {
        if (!HasBundledResources)
            throw new FileNotFoundException("Bundled adb/scrcpy-server resources are missing.", _resourceDirectory);
        // The completion returned here is signaled in the innermost finally whatever the outcome,
        // so waiters are released even on error or early return.
        var (runCts, completion) = await BeginSessionAsync(cancellationToken);
        Task? audioSessionTask = null;
        Task? controlSessionTask = null;
        try
        {
            if (SessionStartPublicationBarrierForTesting is { } beforePublication)
                await beforePublication();
            // A false result means this session is no longer current; returning still runs the
            // finally blocks below.
            if (!await TryRunForCurrentSessionAsync(runCts, () => ReplaceStatus(new AndroidPhoneSourceStatus(
                AndroidPhoneSourceState.Bootstrapping, null, null, AndroidPhoneSourceTransport.Usb,
                IsAudioEnabled ? AndroidPhoneAudioState.Waiting : AndroidPhoneAudioState.Unavailable, false, null))))
                return;
            // An explicit serial wins over resolution. If the serial is missing from the device
            // list, deviceInfo is null and the label below falls back to the serial.
            string? selectedSerial = serial ?? await ResolveReadySerialAsync(runCts.Token);
            var devices = await GetAdbDevicesAsync(runCts.Token);
            var deviceInfo = devices.FirstOrDefault(d => string.Equals(d.Serial, selectedSerial, StringComparison.Ordinal));
            runCts.Token.ThrowIfCancellationRequested();
            var deviceLabel = string.IsNullOrWhiteSpace(deviceInfo?.Model) ? selectedSerial : deviceInfo.Model;
            if (!UpdateStatusForSession(runCts, status => status with
            {
                State = AndroidPhoneSourceState.Connecting,
                DeviceLabel = deviceLabel,
                Transport = AndroidPhoneSourceTransport.Usb,
                AudioState = IsAudioEnabled ? AndroidPhoneAudioState.Waiting : AndroidPhoneAudioState.Unavailable,
                ControlAvailable = false
            })) return;
            // With a blank serial the adb commands carry no -s, so adb picks the device itself.
            var adbPrefix = string.IsNullOrWhiteSpace(selectedSerial)
                ? Array.Empty<string>() : new[] { "-s", selectedSerial };
            await RequireAdbSuccessAsync([.. adbPrefix, "push", ScrcpyServerPath, DeviceServerPath], runCts.Token);
            // Recheck after process/I/O suspension before allocating the port or
            // socket identity consumed by the device-server command.
            runCts.Token.ThrowIfCancellationRequested();
            int port = ReserveLoopbackPort();
            // The lower bound of 1 keeps the id nonzero. The x8 format pads it to eight lowercase
            // hex digits, so 255 gives "scrcpy_000000ff", and the same digits go into scid= in the
            // server command so both name one socket.
            int scidValue = Random.Shared.Next(1, int.MaxValue);
            string scid = $"scrcpy_{scidValue:x8}";
            await RequireAdbSuccessAsync([.. adbPrefix, "forward", $"tcp:{port}", $"localabstract:{scid}"], runCts.Token);
            if (UsbResourcePublicationBarrierForTesting is { } beforeLaunch)
                await beforeLaunch();
            // Ambiguous forward success (adb completed then the response timed
            // out): cleanup is now owned, so an abort here removes it.
            if (!await TryRunForCurrentSessionAsync(runCts, () => PublishUsbResources(selectedSerial!, port)))
            {
                // A fresh timeout token is used because runCts may already be canceled, and
                // cleanup must still reach adb.
                using var serverCleanupCts = new CancellationTokenSource(ProbeTimeout);
                await RemoveUsbForwardAsync(selectedSerial, port, serverCleanupCts.Token);
                return;
            }
            string releasedVersion = ResolveScrcpyServerVersion();
            // Smooth gives 1280 px at 60 fps and 10 Mbps, High gives 1920 px at 60 fps and 16
            // Mbps, and any other value gives 1920 px at 30 fps and 10 Mbps.
            var (width, fps, bitrate) = quality switch
            {
                PhoneSourceUsbQuality.Smooth => (1280, 60, 10000000),
                PhoneSourceUsbQuality.High => (1920, 60, 16000000),
                _ => (1920, 30, 10000000)
            };
            // With tunnel_forward=true the host connects into the device. The connects below keep
            // the order video, audio, control on the forwarded port.
            string shellCommand = $"CLASSPATH={DeviceServerPath} app_process / com.genymobile.scrcpy.Server {releasedVersion} " +
                $"log_level=info audio=true audio_codec=opus control=true cleanup=true tunnel_forward=true " +
                $"send_dummy_byte=false send_device_meta=false send_stream_meta=true send_frame_meta=true " +
                $"max_size={width} max_fps={fps} video_bit_rate={bitrate} scid={scidValue:x8}";
            Process? serverProcess = null;
            // serverProcess is assigned only inside the lambda, so the null-forgiving use below is
            // reached only after a successful publish.
            if (!await TryRunForCurrentSessionAsync(runCts, () => serverProcess = StartAdbProcess(shellCommand)))
                return;
            // Not awaited; the process is watched in the background while the sockets are opened.
            ObserveServerProcessAsync(serverProcess!, selectedSerial!, scid, port);
            Logger.Log("AndroidPhoneSource", $"USB server launching: device={selectedSerial} socket={scid} port={port} quality={quality}");
            // Gives the launched server time to start listening before the first connect; the wait
            // ends early on cancellation.
            await Task.Delay(TimeSpan.FromMilliseconds(800), runCts.Token);
            TcpClient videoClient = new TcpClient { NoDelay = true };
            // try/finally guards the TcpClient until it is transferred to the session;
            // when it was not transferred, dispose it.
            bool transferred = false;
            try
            {
                await ConnectWithRetryAsync(videoClient, port, runCts.Token);
                transferred = await TryRunForCurrentSessionAsync(runCts, () => AttachVideoResources(videoClient));
                if (!transferred) return; // session replaced/stopped; never publish the stale-old-new state
            }
            finally { if (!transferred) videoClient.Dispose(); }
            TcpClient audioClient = new TcpClient { NoDelay = true };
            bool audioTransferred = false;
            try
            {
                await ConnectWithRetryAsync(audioClient, port, runCts.Token);
                audioTransferred = await TryRunForCurrentSessionAsync(runCts, () => AttachAudioResources(audioClient));
                if (!audioTransferred) return;
            }
            finally { if (!audioTransferred) audioClient.Dispose(); }
            TcpClient controlClient = new TcpClient { NoDelay = true };
            NetworkStream? controlStream = null;
            bool controlTransferred = false;
            try
            {
                await ConnectWithRetryAsync(controlClient, port, runCts.Token);
                // The stream is taken before the hand-off so client and stream transfer to the
                // session together.
                controlStream = controlClient.GetStream();
                controlTransferred = await TryRunForCurrentSessionAsync(runCts, () => AttachControlResources(controlClient, controlStream));
                if (!controlTransferred) return; // UI remains display-only until the generation owns control
            }
            finally { if (!controlTransferred) controlClient.Dispose(); }
            // Control is advertised only after all three sockets have been attached to this
            // session.
            UpdateStatusForSession(runCts, status => status with { ControlAvailable = true });
            Logger.Log("AndroidPhoneSource", $"USB sockets ready: device={selectedSerial} video=ready audio=ready control=ready");
            audioSessionTask = ReadScrcpyAudioSafelyAsync(audioClient.GetStream(), selectedSerial!, runCts);
            // Control output from the device is drained continuously even when the
            // host UI has no remote-control policy yet.
            controlSessionTask = ReceiveControlAsync(controlStream, runCts);
            // Video is read inline, and only when it returns are the audio and control tasks
            // awaited.
            await ReadScrcpyVideoAsync(videoClient.GetStream(), deviceLabel!, fps, runCts);

            await Task.WhenAll(audioSessionTask, controlSessionTask);
        }
        catch (OperationCanceledException) when (runCts.IsCancellationRequested)
        {
        }
        catch (ObjectDisposedException) when (runCts.IsCancellationRequested)
        {
            // StopAsync disposes the TcpClient while a read is pending.
            // That race is benign teardown.
        }
        catch (IOException) when (runCts.IsCancellationRequested)
        {
        }
        catch (Exception) when (runCts.IsCancellationRequested)
        {
            /* teardown race — swallow */
        }
        catch (Exception ex)
        {
            // A session that is no longer current returns here, which swallows the exception
            // instead of publishing a stale error.
            if (!PublishForSession(runCts, AndroidPhoneSourceState.Error, null, ex.Message)) return;
            throw;
        }
        finally
        {
            try
            {
                // Only the current session runs StopCoreAsync. It uses CancellationToken.None
                // under a lifecycle deadline so that the already-canceled runCts cannot cut
                // teardown short.
                if (ReferenceEquals(_sessionCts, runCts))
                {
                    await RunWithLifecycleDeadlineAsync(StopCoreAsync, "USB phone session teardown",
                        CancellationToken.None);
                }
                // Tasks that were never started stay null; awaiting them here keeps their faults
                // from going unobserved.
                await ObserveSessionTaskAsync(audioSessionTask, "audio");
                await ObserveSessionTaskAsync(controlSessionTask, "control");
            }
            finally
            {
                // The inner finally guarantees disposal and completion even if teardown throws.
                // _sessionCompletion is cleared only if it still refers to this session's
                // completion.
                runCts.Dispose();
                completion.TrySetResult();
                if (_sessionCompletion == completion) _sessionCompletion = null;
            }
        }
    }
}
