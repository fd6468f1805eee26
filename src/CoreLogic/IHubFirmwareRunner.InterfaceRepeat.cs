/*
 * Contract for an async run that passes text lines to a callback and returns an integer.
 */
using System;
using System.Threading.Tasks;

namespace SelvoNor.CoreLogic;

public interface IHubFirmwareRunner
{
    Task<int> RunAsync(string request, bool executing, Action<string> onLine);
}
