/*
 * Declares a contract for reading and writing a single Watermark value.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelvoNor.Entitlement;

public interface IWatermarkStore
{
    Watermark Read();
    void Write(Watermark watermark);
}
