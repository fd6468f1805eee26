/*
 * Declares the state of an account dialog derived from ContentDialog that also implements
 * IDisposable. The fields cover email-code and QR sign-in, consent flags, plan and tier selection,
 * membership and trial status, and purchase and checkout progress. Several values are held
 * alongside an Entitlement.AccountLoginEpoch, and a set of int counters carry "Generation" in
 * their names. Nullable references start as null, and the readonly fields can only be set in an
 * initializer or a constructor.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Text.Json.Nodes;
using System.Threading;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using SelvoNor.CoreLogic;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.System;
using Windows.UI;
using Microsoft.Web.WebView2.Core;
using QRCoder;
using SelvoNor.ViewModels;

using Entitlement = SelvoNor.Entitlement;

namespace SelvoNor.Views;

/// <summary>
/// Unified Account Center: cross-platform sign-in and Pro management.
/// Sign-out uses an explicit confirmation panel.
/// </summary>
public partial class AccountCenterDialog : ContentDialog, IDisposable
{
    /// <summary>
    /// Fields without initializers start at their type defaults: bool is false, int and long are
    /// zero, and nullable references are null.
    /// </summary>
    private bool _identityDetailsExpanded;
    private int _copyFeedbackGeneration;
    private Entitlement.MembershipPurchaseQuote? _purchaseQuote;
    private Entitlement.AccountLoginEpoch _purchaseQuoteEpoch;
    /// <summary>
    /// Being const, this value of 60 is implicitly static, so every dialog instance shares it and
    /// it cannot change at run time.
    /// </summary>
    private const int CodeResendSeconds = 60;
    private int _signInGiftGeneration;
    private bool _loginConsent;
    private Grid? _tierOverviewGrid;
    private IReadOnlyList<Border>? _tierOverviewCards;
    /// <summary>
    /// Readonly and nullable, so a null here means no plan focus, and that cannot change after
    /// construction.
    /// </summary>
    private readonly WindowsMembershipTier? _planFocus;
    private WindowsMembershipTier? _selectedComparisonTier;
    private bool _planFocusScrolled;
    private bool _hardwareClaimBusy;
    private WindowsHardwareClaimConsent _hardwareClaimConsent;
    private string _proSection;
    private TextBlock? _proPictureDetailText;
    private MembershipOfferMode? _websiteOfferMode;

    private readonly MainViewModel _viewModel;
    private readonly XamlRoot _ownerRoot;
    private TransitionCollection? _celebrationMotionTransitions;
    /// <summary>
    /// The empty collection expression gives a non-null, empty TransitionCollection. Readonly fixes
    /// only the reference, so the collection's contents can still change.
    /// </summary>
    private readonly TransitionCollection _noCelebrationMotionTransitions = [];
    /// <summary>
    /// The type is fully qualified because Windows.System, also imported, declares its own
    /// DispatcherQueue, and the bare name would be ambiguous.
    /// </summary>
    private readonly Microsoft.UI.Dispatching.DispatcherQueue _dispatcher;
    private Entitlement.MembershipPortalRouteSet? _membershipLinks;
    private IReadOnlyList<Entitlement.ProPlanOption>? _plans;
    private Entitlement.ProPlanOption? _selectedPlan;
    private string _selectedPlanTier;
    private Entitlement.MembershipSummary? _membershipSummary;
    private bool _canApplySummaryPlanDisplayName;
    private bool _membershipSyncInFlight;
    private int _membershipRenderGeneration;
    private int _catalogRenderGeneration;
    private Entitlement.AccountLoginEpoch _membershipProfileEpoch;
    private bool _isClosed;
    private bool _catalogLoading;
    private bool _hasLoaded;

    private string? _avatarIdentity;
    private BitmapImage? _avatarSource;

    private bool _signInInFlight;
    private bool _codeRequestInFlight;
    private Entitlement.AccountEndpoint _emailCodeEndpoint;
    private string? _emailCodeAddress;
    private int _emailCodeRequestGeneration;
    private string? _accountStatusMessage;
    private bool _checkoutInFlight;
    /// <summary>
    /// Readonly, so this source cannot be replaced after construction, while the sign-in attempt
    /// source below is nullable and can be reassigned.
    /// </summary>
    private readonly CancellationTokenSource _dialogCts;
    private CancellationTokenSource? _signInAttemptCts;
    /// <summary>
    /// These readonly mode flags and login methods are fixed at construction and cannot be changed
    /// later.
    /// </summary>
    private readonly bool _authenticationOnly;
    private readonly AccountLoginMethods _loginMethods;
    private long _signInAttempt;
    private bool _authenticationCancelled;

    private Entitlement.AccountLoginEpoch _continuationEpoch;

    private AccountCenterDialog.PendingMembershipAction? _pendingAction;
    private string? _pendingPlanId;
    private bool _resumingMembershipAction;
    private Entitlement.AccountRegion? _pendingRegion;
    private Entitlement.RegistrationTrialPolicy? _pendingGiftPolicy;
    private Entitlement.RegistrationTrialPolicy? _trialPolicy;
    private CoreLogic.AccountTrialStatus? _accountTrialStatus;
    private Entitlement.AccountLoginEpoch _trialStatusEpoch;
    private int _trialStatusGeneration;
    private bool _trialStatusBusy;
    private readonly bool _purchaseOnly;
    private readonly bool _reconcilePurchaseOnLoad;
    private readonly PurchaseCompletionCallback? _purchaseCompletionCallback;

    private Uri? _qrAccountOrigin;
    private Uri? _qrCallback;
    private Uri? _qrAuthorizeUri;
    private bool _qrHandlersAttached;
    private bool _qrInitializationInFlight;
    /// <summary>
    /// Stays null until a WebView2 environment is assigned, so any use must allow for it being
    /// absent.
    /// </summary>
    private Microsoft.Web.WebView2.Core.CoreWebView2Environment? _qrEnvironment;
    private bool _emailPasswordMode;
    private string? _emailAutoCreateNote;
}
