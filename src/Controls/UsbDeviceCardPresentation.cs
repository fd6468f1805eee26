/*
 * Immutable USB device card data; its accessible name joins the title, state and action texts.
 */
namespace SelvoNor.Controls;

public sealed record UsbDeviceCardPresentation(
    string Serial,
    string Title,
    string StateText,
    string ActionText,
    bool Enabled,
    string AutomationId)
{
    public string AccessibilityName => $"{Title}, {StateText}, {ActionText}";
}
