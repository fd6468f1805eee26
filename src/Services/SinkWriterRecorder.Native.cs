using System.Runtime.InteropServices;

namespace SelvoNor.Services;

// The sink writer's COM calls, made through the interface vtables at the slots named beside the
// GUIDs (SW_*, MB_*, MS_*, MT_*).
internal sealed partial class SinkWriterRecorder
{
    private static unsafe nint Slot(nint instance, int index) => (*(nint**)instance)[index];

    private static unsafe int AddStream(nint sinkWriter, nint mediaType, out int streamIndex)
    {
        uint index = 0;
        var hr = ((delegate* unmanaged[Stdcall]<nint, nint, uint*, int>)Slot(sinkWriter, SW_AddStream))(sinkWriter, mediaType, &index);
        streamIndex = hr < 0 ? -1 : (int)index;
        return hr;
    }

    private static unsafe int SetInputMediaType(nint sinkWriter, int streamIndex, nint mediaType) =>
        ((delegate* unmanaged[Stdcall]<nint, uint, nint, nint, int>)Slot(sinkWriter, SW_SetInputMediaType))(
            sinkWriter, (uint)streamIndex, mediaType, IntPtr.Zero);

    private static unsafe int BeginWriting(nint sinkWriter) =>
        ((delegate* unmanaged[Stdcall]<nint, int>)Slot(sinkWriter, SW_BeginWriting))(sinkWriter);

    private static unsafe int FinalizeSinkWriter(nint sinkWriter) =>
        ((delegate* unmanaged[Stdcall]<nint, int>)Slot(sinkWriter, SW_Finalize))(sinkWriter);

    private static unsafe void SetGuid(nint attributes, Guid key, Guid value) =>
        ((delegate* unmanaged[Stdcall]<nint, Guid*, Guid*, int>)Slot(attributes, MT_SetGUID))(attributes, &key, &value);

    private static unsafe void SetUINT32(nint attributes, Guid key, uint value) =>
        ((delegate* unmanaged[Stdcall]<nint, Guid*, uint, int>)Slot(attributes, MT_SetUINT32))(attributes, &key, value);

    private static unsafe void SetUINT64(nint attributes, Guid key, ulong value) =>
        ((delegate* unmanaged[Stdcall]<nint, Guid*, ulong, int>)Slot(attributes, MT_SetUINT64))(attributes, &key, value);

    /// <summary>
    /// Copies the bytes into a new media buffer, wraps it in a sample stamped with the timestamp
    /// and duration (100 ns units) and writes it to the stream. A failed call throws.
    /// </summary>
    private unsafe void WriteSampleToStream(int streamIndex, byte[] data, int length, long timestamp, long duration)
    {
        if (length < 0 || length > data.Length) throw new ArgumentOutOfRangeException(nameof(length));
        nint buffer = IntPtr.Zero;
        nint sample = IntPtr.Zero;
        try
        {
            Marshal.ThrowExceptionForHR(MFCreateMemoryBuffer(length, out buffer));
            byte* target;
            uint maxLength, currentLength;
            Marshal.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<nint, byte**, uint*, uint*, int>)Slot(buffer, MB_Lock))(
                buffer, &target, &maxLength, &currentLength));
            try
            {
                data.AsSpan(0, length).CopyTo(new Span<byte>(target, length));
            }
            finally
            {
                ((delegate* unmanaged[Stdcall]<nint, int>)Slot(buffer, MB_Unlock))(buffer);
            }
            Marshal.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<nint, uint, int>)Slot(buffer, MB_SetCurrentLength))(buffer, (uint)length));

            Marshal.ThrowExceptionForHR(MFCreateSample(out sample));
            Marshal.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<nint, nint, int>)Slot(sample, MS_AddBuffer))(sample, buffer));
            Marshal.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<nint, long, int>)Slot(sample, MS_SetSampleTime))(sample, timestamp));
            Marshal.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<nint, long, int>)Slot(sample, MS_SetSampleDuration))(sample, duration));
            Marshal.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<nint, uint, nint, int>)Slot(_sinkWriter, SW_WriteSample))(
                _sinkWriter, (uint)streamIndex, sample));
        }
        finally
        {
            if (sample != IntPtr.Zero) Marshal.Release(sample);
            if (buffer != IntPtr.Zero) Marshal.Release(buffer);
        }
    }
}
