/*
 * Exception whose message is its firmware error code.
 */
namespace SelvoNor.CoreLogic;

public sealed class HubFirmwareException : Exception
{
    public string Code { get; }
    public HubFirmwareException(string code) : base(code) { Code = code; }
}
