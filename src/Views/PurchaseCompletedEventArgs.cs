using SelvoNor.CoreLogic;

namespace SelvoNor.Views;

/// <summary>
/// Carries the browser purchase-completion callback that App.PurchaseCompleted hands to an
/// open account center, which reconciles the purchase with it.
/// </summary>
public sealed class PurchaseCompletedEventArgs(PurchaseCompletionCallback? callback) : EventArgs
{
    public PurchaseCompletionCallback? Callback { get; } = callback;
}
