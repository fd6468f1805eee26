/*
 * Encodes and decodes a subset of AMF0. Encode writes each argument in turn through Write, which
 * recurses into objects and mixed arrays. Decode reads values back to back until the buffer is
 * used up. Reading caps top-level values, object properties and strict-array items at 256 each and
 * caps nesting depth at 16. Every length is checked with Require, so truncated input throws
 * InvalidDataException. Decoding accepts undefined (0x06) and strict arrays (0x0A), which Encode
 * never writes, and returns mixed arrays as plain dictionaries.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelvoNor.Studio;

/// <summary>A deliberately small AMF0 codec.</summary>
internal static class StudioAmf
{
    /// <summary>
    /// Lets a caller ask for an ECMA array (0x08) rather than an anonymous object; decoding yields
    /// a Dictionary for both.
    /// </summary>
    internal sealed record MixedArray(Dictionary<string, object?> Properties);

    internal static byte[] Encode(params object?[] values)
    {
        using MemoryStream stream = new();
        foreach (object? value in values) Write(stream, value);
        return stream.ToArray();
    }

    private static void Write(Stream stream, object? value)
    {
        // One 8-byte scratch buffer serves both the number bits and the 4-byte mixed-array count.
        Span<byte> number = stackalloc byte[8];
        switch (value)
        {
            case null:
                stream.WriteByte(0x05);
                break;
            case string text:
                stream.WriteByte(0x02);
                String(stream, text);
                break;
            case bool flag:
                stream.WriteByte(0x01);
                stream.WriteByte(flag ? (byte)1 : (byte)0);
                break;
            // Only a boxed double matches here, so Encode(1.0) works, while Encode(1) falls
            // through to the default case and throws.
            case double real:
                stream.WriteByte(0x00);
                BinaryPrimitives.WriteInt64BigEndian(number, BitConverter.DoubleToInt64Bits(real));
                stream.Write(number);
                break;
            case Dictionary<string, object?> dictionary:
                stream.WriteByte(0x03);
                // Property keys are written as bare length-prefixed strings with no type marker.
                foreach ((string key, object? item) in dictionary) { String(stream, key); Write(stream, item); }
                // An empty key (two zero bytes) followed by 0x09 ends the object.
                stream.Write([0, 0, 0x09]);
                break;
            case MixedArray mixed:
                stream.WriteByte(0x08);
                // The count goes out as 4 big-endian bytes, and the decoder skips it and relies on
                // the end marker instead.
                BinaryPrimitives.WriteInt32BigEndian(number, mixed.Properties.Count);
                stream.Write(number[..4]);
                foreach ((string key, object? item) in mixed.Properties) { String(stream, key); Write(stream, item); }
                stream.Write([0, 0, 0x09]);
                break;
            default:
                throw new InvalidDataException("Unsupported live AMF value.");
        }
    }

    private static void String(Stream stream, string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        // The length prefix is 16 bits, so 65535 UTF-8 bytes is the most a string can hold.
        if (bytes.Length > ushort.MaxValue) throw new InvalidDataException("Live string exceeds limit.");
        Span<byte> length = stackalloc byte[2];
        BinaryPrimitives.WriteUInt16BigEndian(length, (ushort)bytes.Length);
        stream.Write(length);
        stream.Write(bytes);
    }

    internal static object?[] Decode(ReadOnlySpan<byte> data)
    {
        int offset = 0;
        List<object?> values = [];
        while (offset < data.Length)
        {
            // At most 256 top-level values are allowed, and a 257th throws.
            if (values.Count >= 256) throw new InvalidDataException("Too many live AMF values.");
            values.Add(Read(data, ref offset, 0));
        }
        return [.. values];
    }

    private static object? Read(ReadOnlySpan<byte> data, ref int offset, int depth)
    {
        // Top-level reads start at depth 0, and each nested value adds one, so a value 17 levels
        // deep throws.
        if (depth > 16 || offset >= data.Length) throw new InvalidDataException("Invalid live AMF.");
        byte type = data[offset++];
        switch (type)
        {
            case 0x00:
                Require(data, offset, 8);
                double real = BitConverter.Int64BitsToDouble(BinaryPrimitives.ReadInt64BigEndian(data[offset..])); offset += 8; return real;
            case 0x01:
                Require(data, offset, 1); return data[offset++] != 0;
            case 0x02:
                return ReadString(data, ref offset);
            case 0x05 or 0x06:
                return null;
            case 0x03 or 0x08:
                // The ECMA array count is read past but not used.
                if (type == 0x08) { Require(data, offset, 4); offset += 4; }
                Dictionary<string, object?> values = [];
                while (true)
                {
                    Require(data, offset, 3);
                    // The end marker is checked before each key. An empty key followed by anything
                    // other than 0x09 is read as a normal property.
                    if (data[offset] == 0 && data[offset + 1] == 0 && data[offset + 2] == 0x09) { offset += 3; return values; }
                    if (values.Count >= 256) throw new InvalidDataException("Too many live AMF properties.");
                    // A duplicate key overwrites the earlier value and does not raise the property
                    // count.
                    values[ReadString(data, ref offset)] = Read(data, ref offset, depth + 1);
                }
            case 0x0A:
                Require(data, offset, 4);
                int count = BinaryPrimitives.ReadInt32BigEndian(data[offset..]); offset += 4;
                // A negative or oversized count is rejected before the array is allocated.
                if (count < 0 || count > 256) throw new InvalidDataException("Invalid live AMF array.");
                object?[] items = new object?[count];
                for (int index = 0; index < count; index++) items[index] = Read(data, ref offset, depth + 1);
                return items;
            default:
                throw new InvalidDataException("Unsupported live AMF type.");
        }
    }

    private static string ReadString(ReadOnlySpan<byte> data, ref int offset)
    {
        Require(data, offset, 2);
        int length = BinaryPrimitives.ReadUInt16BigEndian(data[offset..]); offset += 2;
        Require(data, offset, length);
        string text = Encoding.UTF8.GetString(data.Slice(offset, length)); offset += length;
        return text;
    }

    private static void Require(ReadOnlySpan<byte> data, int offset, int count)
    {
        // The count is compared with the remaining length rather than computing offset + count,
        // which could overflow.
        if (offset < 0 || count < 0 || count > data.Length - offset) throw new InvalidDataException("Incomplete live AMF value.");
    }
}
