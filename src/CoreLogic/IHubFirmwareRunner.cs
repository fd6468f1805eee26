/*
 * Runs a hub firmware request, streams each output line to a callback, and resolves to an integer
 * result.
 */
using System.Threading.Tasks;

namespace SelvoNor.CoreLogic;

public interface IHubFirmwareRunner
{
    Task<int> RunAsync(string request, bool executing, System.Action<string> onLine);
}
