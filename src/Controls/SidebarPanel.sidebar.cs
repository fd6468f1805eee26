namespace SelvoNor.Controls;

/// <summary>The window backdrop that SidebarPanel.SetAppBackdropMode hands to the main window.</summary>
public enum AppBackdropMode
{
}
