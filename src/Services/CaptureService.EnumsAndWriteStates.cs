/*
 * Holds nested types shared across the partial capture service: private structs for pending
 * recording writes, the capture backend kind, and result codes for the first-frame watchdog and
 * the 4K probe.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Graphics.Imaging;
using Microsoft.Win32;

namespace SelvoNor.Services;

public sealed partial class CaptureService : IDisposable
{
    private struct RecordingWriteState
    {
        public SoftwareRecordingProcessor processor;
        public Dictionary<long, WriteItem> pending;
    }

    private struct PendingWriteData
    {
        public WriteItem item;
        public byte[] data;
        public int length;
    }

    /// <summary>
    /// None is 0, so a default-initialized backend field reads as no backend.
    /// </summary>
    internal enum CaptureBackend
    {
        None = 0,
        MFSourceReader = 1,
        MediaCapture = 2,
        NativeCore = 3,
        PhoneSource = 4
    }

    public enum FirstFrameWatchdogResult
    {
        Success,
        ActualNot4k,
        Timeout,
        Stale,
        Cancelled
    }

    public enum Probe4kResult
    {
        Capable,
        NotCapable,
        Timeout,
        Cancelled,
        Error
    }
}
