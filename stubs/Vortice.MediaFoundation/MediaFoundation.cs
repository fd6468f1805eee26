// Stand-in for the Vortice.MediaFoundation package, which is not served here. Media Foundation is a Windows
// device API: this plain replacement holds only the members that src/ calls, written from those callers.
// MFStartup/MFShutdown succeed and do nothing, device enumeration finds no devices, and attribute stores
// and media types are in-memory so that the code that reads them runs. Nothing here opens a device.
using System.Collections;
using SharpGen.Runtime;

namespace Vortice.MediaFoundation;

/// <summary>The Media Foundation entry points the app calls.</summary>
public static class MediaFactory
{
    public static void MFStartup() { }

    public static void MFShutdown() { }

    /// <summary>Video capture devices: none on this machine.</summary>
    public static IMFActivateCollection MFEnumVideoDeviceSources() => new IMFActivateCollection();

    /// <summary>Audio capture devices: none on this machine.</summary>
    public static IMFActivateCollection MFEnumAudioDeviceSources() => new IMFActivateCollection();

    public static IMFAttributes MFCreateAttributes(int initialSize) => new IMFAttributes();

    public static IMFMediaType MFCreateMediaType() => new IMFMediaType();

    public static IMFSourceReader MFCreateSourceReaderFromMediaSource(IMFMediaSource mediaSource, IMFAttributes? attributes)
        => throw new NotSupportedException("Media Foundation source readers need Windows.");
}

/// <summary>An in-memory attribute store; a missing key throws like MF_E_ATTRIBUTENOTFOUND.</summary>
public class IMFAttributes : ComObject
{
    private readonly Dictionary<Guid, object> _values = new();

    public IMFAttributes() : base(IntPtr.Zero) { }

    public void Set<T>(Guid key, T value) where T : notnull
    {
        lock (_values) _values[key] = value;
    }

    public uint GetUInt32(Guid key) => Convert.ToUInt32(Get(key));

    public ulong GetUInt64(Guid key) => Convert.ToUInt64(Get(key));

    public Guid GetGUID(Guid key) => (Guid)Get(key);

    private object Get(Guid key)
    {
        lock (_values)
        {
            return _values.TryGetValue(key, out var value)
                ? value
                : throw new KeyNotFoundException($"Attribute {key} not found.");
        }
    }
}

public class IMFMediaType : IMFAttributes
{
}

/// <summary>A device's activation object.</summary>
public class IMFActivate : IMFAttributes
{
    public string? FriendlyName { get; init; }

    public T ActivateObject<T>() where T : ComObject
        => throw new NotSupportedException("Media Foundation devices need Windows.");
}

/// <summary>The activation objects of an enumeration.</summary>
public sealed class IMFActivateCollection : IEnumerable<IMFActivate>, IDisposable
{
    private readonly List<IMFActivate> _items = new();

    public IEnumerator<IMFActivate> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Dispose() => _items.Clear();
}

public class IMFMediaSource : ComObject
{
    public IMFMediaSource(IntPtr nativePtr) : base(nativePtr) { }
}

public class IMFSourceReader : ComObject
{
    public IMFSourceReader(IntPtr nativePtr) : base(nativePtr) { }

    public IMFSample ReadSample(SourceReaderIndex streamIndex, SourceReaderControlFlag controlFlags,
        out int actualStreamIndex, out SourceReaderFlag streamFlags, out long timestamp)
        => throw new NotSupportedException("Media Foundation source readers need Windows.");

    public IMFMediaType GetNativeMediaType(SourceReaderIndex streamIndex, int mediaTypeIndex)
        => throw new NotSupportedException("Media Foundation source readers need Windows.");

    public IMFMediaType GetCurrentMediaType(SourceReaderIndex streamIndex)
        => throw new NotSupportedException("Media Foundation source readers need Windows.");

    public void SetCurrentMediaType(SourceReaderIndex streamIndex, IMFMediaType mediaType)
        => throw new NotSupportedException("Media Foundation source readers need Windows.");
}

public class IMFSourceReaderEx : IMFSourceReader
{
    public IMFSourceReaderEx(IntPtr nativePtr) : base(nativePtr) { }

    public void SetNativeMediaType(int streamIndex, IMFMediaType mediaType, out int streamFlags)
        => throw new NotSupportedException("Media Foundation source readers need Windows.");
}

public class IMFSample : ComObject
{
    public IMFSample(IntPtr nativePtr) : base(nativePtr) { }

    public IMFMediaBuffer ConvertToContiguousBuffer()
        => throw new NotSupportedException("Media Foundation samples need Windows.");
}

public class IMFMediaBuffer : ComObject
{
    public IMFMediaBuffer(IntPtr nativePtr) : base(nativePtr) { }

    public void Lock(out IntPtr buffer, out int maxLength, out int currentLength)
        => throw new NotSupportedException("Media Foundation buffers need Windows.");

    public void Unlock() { }
}

/// <summary>Stream selectors of a source reader (MF_SOURCE_READER_FIRST_*_STREAM).</summary>
public enum SourceReaderIndex
{
    FirstVideoStream = -4,
    FirstAudioStream = -3,
}

public enum SourceReaderControlFlag
{
    None = 0,
}

[Flags]
public enum SourceReaderFlag
{
    Error = 0x1,
    EndOfStream = 0x2,
    Endofstream = EndOfStream,
    StreamTick = 0x100,
}

/// <summary>Media type attribute keys (MF_MT_*).</summary>
public static class MediaTypeAttributeKeys
{
    public static readonly Guid Subtype = new("f7e34c9a-42e8-4714-b74b-cb29d72c35e5");
    public static readonly Guid FrameSize = new("1652c33d-d6b2-4012-b834-72030849a37d");
    public static readonly Guid FrameRate = new("c459a2e8-3d2c-4e44-b132-fee5156c7bb0");
    public static readonly Guid InterlaceMode = new("e2724bb8-e676-4806-b4b2-a8d6efb44ccd");
    public static readonly Guid PixelAspectRatio = new("c6376a1e-8d0a-4027-be45-6d9a0ad39bb6");
}

/// <summary>Source reader attribute keys (MF_SOURCE_READER_*).</summary>
public static class SourceReaderAttributeKeys
{
    public static readonly Guid SourceReaderAsyncCallback = new("1e3dbeac-bb43-4c35-b507-cd644464c965");
}

/// <summary>Video subtypes: the FOURCC in the first field of the MF base GUID.</summary>
public static class VideoFormatGuids
{
    public static readonly Guid NV12 = FromFourCC("NV12");
    public static readonly Guid YUY2 = FromFourCC("YUY2");
    public static readonly Guid Uyvy = FromFourCC("UYVY");
    public static readonly Guid Mjpg = FromFourCC("MJPG");

    private static Guid FromFourCC(string fourCC)
    {
        int code = fourCC[0] | (fourCC[1] << 8) | (fourCC[2] << 16) | (fourCC[3] << 24);
        return new Guid(code, 0x0000, 0x0010, 0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71);
    }
}
