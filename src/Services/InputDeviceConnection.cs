namespace SelvoNor.Services;

/// <summary>The input connection that the input router reports as active (SidebarPanel listens for it).</summary>
public sealed class InputDeviceConnection
{
}
