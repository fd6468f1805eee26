/*
 * Holds the signed-in account profile, a loading flag and an error message, and raises
 * PropertyChanged for each so bound views refresh. The profile can only be replaced through Update
 * or Clear, and a profile change also reports the computed IsSignedIn and DisplayName.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SelvoNor.Helpers;

namespace SelvoNor.Entitlement;

public sealed class AccountProfileStore : INotifyPropertyChanged
{
    private AccountProfile? _profile;
    private bool _isLoading;
    private string? _errorMessage;

    public event PropertyChangedEventHandler? PropertyChanged;

    public AccountProfile? Profile
    {
        get => _profile;
        private set
        {
            // object.Equals handles null on either side, so assigning an equal profile, or null
            // over null, raises no events.
            if (Equals(_profile, value))
            {
                return;
            }

            _profile = value;
            Notify();
            // IsSignedIn and DisplayName have no setters of their own, so they are announced here
            // or bindings would keep stale values.
            Notify(nameof(IsSignedIn));
            Notify(nameof(DisplayName));
        }
    }

    public bool IsSignedIn => Profile is not null;

    /// <summary>
    /// Falls back to the localized text both when signed out and when the profile has a null
    /// DisplayName.
    /// </summary>
    public string DisplayName => Profile?.DisplayName ?? L10n.L("windows/account/display_name_fallback");

    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            if (_isLoading == value)
            {
                return;
            }

            _isLoading = value;
            Notify();
        }
    }

    public string? ErrorMessage
    {
        get => _errorMessage;
        set
        {
            if (_errorMessage == value)
            {
                return;
            }

            _errorMessage = value;
            Notify();
        }
    }

    /// <summary>
    /// A successful update clears any earlier error but leaves IsLoading for the caller to reset.
    /// </summary>
    public void Update(AccountProfile profile)
    {
        Profile = profile;
        ErrorMessage = null;
    }

    public void Clear()
    {
        Profile = null;
        ErrorMessage = null;
        IsLoading = false;
    }

    /// <summary>
    /// With no argument, CallerMemberName supplies the calling property's name, so a setter reports
    /// itself.
    /// </summary>
    private void Notify([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
