/*
 * Runs a content dialog where the user prepares an iOS or Android phone, chooses manual or AI
 * control, grants or revokes agent access, and records evidence of agent steps. The constructor
 * fills every label from localized strings and wires source, control-service and window-size
 * events. Its Closed handler detaches the service and root handlers and clears _ready. Most
 * handlers end in Update, which recomputes text, visibility and enabled state from the control
 * service, the phone source and local flags. Async actions go through RunAsync, which runs them
 * one at a time and turns failures into a status key. Evidence calls use their own busy flag and
 * revision checks so that stale results are dropped.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Automation;
using System.Text.Json;
using WinRT.Interop;
namespace SelvoNor.Views;
public sealed partial class PhoneAIControlDialog:ContentDialog{
 private readonly PhoneAIControlService _control;
 private readonly AndroidPhoneSourceService _source;
 /// <summary>
 /// Optional callback that refreshes account access, run through RunAsync. The refresh button is
 /// hidden when it is absent.
 /// </summary>
 private readonly Func<Task>? _refreshAccess;
 /// <summary>
 /// Maps the required feature to a message for the access info bar. When it is absent, Update falls
 /// back to a platform-specific key.
 /// </summary>
 private readonly Func<WindowsMembershipFeature,string>? _accessMessage;
 private readonly XamlRoot _ownerRoot;
 /// <summary>
 /// The target the dialog is bound to. ContextIsCurrent compares against it. While it is set, the
 /// device picker stays disabled and a device refresh selects its serial.
 /// </summary>
 private readonly PririliaLinkAdbHubTarget? _expectedAdb;
 private readonly PhoneControlOwner _initialMode;
 private readonly bool _allowConnectionSetup;
 /// <summary>
 /// Set only by OnOpenConnectionSetup just before Hide, so after the dialog returns the caller can
 /// tell a setup request apart from a plain close.
 /// </summary>
 public bool ConnectionSetupRequested{get;private set;}
 /// <summary>
 /// _ready stays false until the constructor has filled the UI and turns false again on Closed, so
 /// early or late callbacks do nothing. _busy is held by RunAsync while an action runs.
 /// </summary>
 private bool _ready,_busy;
 private bool _evidenceBusy,_evidenceRecording;
 /// <summary>
 /// Counter that rises whenever evidence is reset, reloaded or a step is picked. An image decode
 /// that finishes later shows its bitmap only if the counter still matches.
 /// </summary>
 private long _evidenceSelection;
 /// <summary>
 /// Key from the last failed action. It is shown instead of the service's StatusKey until the next
 /// action clears it.
 /// </summary>
 private string? _errorKey;
 /// <summary>
 /// Cloned step elements from the last evidence payload. Clone lets them outlive the document they
 /// were parsed from.
 /// </summary>
 private JsonElement[] _evidenceSteps=Array.Empty<JsonElement>();
 /// <summary>
 /// True when no target was fixed or the source still reports the same one. When false, actions are
 /// refused and the status says the source changed.
 /// </summary>
 private bool ContextIsCurrent=>_expectedAdb is null || _source.IsCurrentAdbHubTarget(_expectedAdb);
 /// <summary>
 /// Takes both services from the capture service and enables connection setup, which the other
 /// overload leaves off by default.
 /// </summary>
 public PhoneAIControlDialog(XamlRoot root,CaptureService capture,Func<Task>? refreshAccess=null,Func<WindowsMembershipFeature,string>? accessMessage=null,PhoneControlOwner initialMode=PhoneControlOwner.None,PririliaLinkAdbHubTarget? expectedAdb=null):this(root,capture.PhoneSourceService,capture.PhoneAIControl,refreshAccess,accessMessage,initialMode,expectedAdb,true){}
 public PhoneAIControlDialog(XamlRoot root,AndroidPhoneSourceService source,PhoneAIControlService control,Func<Task>? refreshAccess=null,Func<WindowsMembershipFeature,string>? accessMessage=null,PhoneControlOwner initialMode=PhoneControlOwner.None,PririliaLinkAdbHubTarget? expectedAdb=null,bool allowConnectionSetup=false){
 // With no target given, the source's current projection target, if any, is captured now. A later
 // source switch therefore makes ContextIsCurrent false.
 InitializeComponent();XamlRoot=root;_ownerRoot=root;_source=source;_control=control;_refreshAccess=refreshAccess;_accessMessage=accessMessage;_expectedAdb=expectedAdb ?? source.CurrentAdbHubProjection()?.Target;_initialMode=initialMode;_allowConnectionSetup=allowConnectionSetup;
 // A manual initial mode swaps in the manual title and the exclusive-mode help. Further down it
 // also swaps in the start-manual label on the Android prepare button.
 Title=L10n.L("phone_ai_control/control_center");if(initialMode==PhoneControlOwner.Manual)Title=L10n.L("phone_ai_control/manual_mode");CloseButtonText=L10n.L("common/close");DescriptionText.Text=L10n.L(initialMode==PhoneControlOwner.Manual?"phone_ai_control/mode_exclusive_help":"phone_ai_control/description");DeviceMatchText.Text=L10n.L("phone_ai_control/same_device");
 // The lab notice is prepended before the tooltip is set, so the tooltip carries the full text.
 if(PhoneAIControlLabPolicy.IsActive)DescriptionText.Text=L10n.L("phone_ai_control/development_ultra")+"\n\n"+DescriptionText.Text;ToolTipService.SetToolTip(DescriptionText,DescriptionText.Text);
 ConsentText.Text=L10n.L("phone_ai_control/consent");IOSHelpText.Text=L10n.L("phone_ai_control/prepare_ios");AndroidAdvancedSettings.Text=L10n.L("phone_ai_control/prepare_android");WDAPort.Header=L10n.L("phone_ai_control/wda_port");ToolTipService.SetToolTip(IOSHelpText,IOSHelpText.Text);ToolTipService.SetToolTip(AndroidAdvancedSettings,AndroidAdvancedSettings.Text);WindowsIOSNote.Message=L10n.L("phone_ai_control/windows_ios_note");
 PrepareDeviceTitleText.Text=L10n.L("phone_ai_control/prepare_device");AdvancedSettingsTitleText.Text=L10n.L("pririlia_link/advanced_show");PrepareIOSButton.Content=L10n.L("phone_ai_control/prepare");PrepareAndroidButton.Content=L10n.L(initialMode==PhoneControlOwner.Manual?"phone_ai_control/start_manual":"phone_ai_control/prepare");ConnectionSetupButton.Content=L10n.L("phone_ai_control/connection_setup");ConnectionSetupButton.Visibility=_allowConnectionSetup?Visibility.Visible:Visibility.Collapsed;
 ControlGuideTitle.Text=L10n.L("phone_ai_control/guide_title");AgentGuideText.Text=L10n.L("phone_ai_control/agent_guide");ManualBackButton.Content=L10n.L("android_source/control_back");ManualRecentButton.Content=L10n.L("android_source/control_recent");RefreshDevicesButton.Content=L10n.L("phone_ai_control/refresh_devices");EnableButton.Content=L10n.L("phone_ai_control/enable");PauseButton.Content=L10n.L("phone_ai_control/pause");RevokeButton.Content=L10n.L("phone_ai_control/revoke");CopyButton.Content=L10n.L("phone_ai_control/copy_config");HelpText.Text=L10n.L("phone_ai_control/connection_help");HumanHintText.Text=L10n.L("phone_ai_control/sensitive_action_hint");DevicePicker.Header=L10n.L("phone_ai_control/android_device");ControlModeTitleText.Text=L10n.L("phone_ai_control/control_mode_title");ControlModeHelpText.Text=L10n.L("phone_ai_control/mode_exclusive_help");ManualModeTitleText.Text=L10n.L("phone_ai_control/manual_mode");AIModeTitleText.Text=L10n.L("phone_ai_control/ai_mode");ManualSelectButton.Content=L10n.L("phone_ai_control/select_manual");AISelectButton.Content=L10n.L("phone_ai_control/select_ai");ManualHomeButton.Content=L10n.L("android_source/control_home");ManualVolumeDownButton.Content=L10n.L("android_source/control_volume_down");ManualVolumeUpButton.Content=L10n.L("android_source/control_volume_up");AuditTitleText.Text=L10n.L("phone_ai_control/audit_title");AuditPrivacyText.Text=L10n.L("phone_ai_control/audit_privacy");
 ToolTipService.SetToolTip(HelpText,HelpText.Text);AccessInfo.Title=L10n.L("phone_ai_control/account_details");RefreshAccessButton.Content=L10n.L("phone_ai_control/refresh_access");RefreshAccessButton.Visibility=_refreshAccess is null?Visibility.Collapsed:Visibility.Visible;
 EvidencePanel.Header=L10n.L("phone_ai_evidence/title");EvidenceHelp.Text=L10n.L("phone_ai_evidence/help");EvidenceImages.Content=L10n.L("phone_ai_evidence/images");EvidenceStartButton.Content=L10n.L("phone_ai_evidence/start");EvidenceStopButton.Content=L10n.L("phone_ai_evidence/stop");EvidenceReadButton.Content=L10n.L("phone_ai_evidence/refresh");EvidenceCopyButton.Content=L10n.L("phone_ai_evidence/copy_script");EvidenceSteps.Header=L10n.L("phone_ai_evidence/step");AutomationProperties.SetName(EvidenceImage,L10n.L("phone_ai_evidence/screenshot"));
 // _ready is set before the platform index because the platform handler returns early while it is
 // false. A preferred platform of "android" picks index 1; anything else picks 0.
 _ready=true;PlatformPicker.SelectedIndex=_control.PreferredPlatform=="android"?1:0;
 // Owner resizes rerun the size bounds, viewer resizes recompute the columns, and bounds run again
 // on Loaded, once real sizes exist.
 _ownerRoot.Changed+=OnOwnerRootChanged;PhoneAIContentScrollViewer.SizeChanged+=(_,args)=>UpdateResponsiveLayout(args.NewSize.Width);Loaded+=(_,_)=>UpdateDialogPresentationBounds();
 // Clearing _ready first turns already-queued dispatcher callbacks into no-ops before the handlers
 // are detached.
 _source.StatusChanged+=SourceChanged;_source.UsbFrameEvidenceChanged+=Changed;_control.Changed+=Changed;Closed+=(_,_)=>{_ready=false;_control.Changed-=Changed;_source.StatusChanged-=SourceChanged;_source.UsbFrameEvidenceChanged-=Changed;_ownerRoot.Changed-=OnOwnerRootChanged;};
 UpdateDialogPresentationBounds();
 Update();
 }
 private void OnOwnerRootChanged(XamlRoot sender,XamlRootChangedEventArgs args)=>UpdateDialogPresentationBounds();
 private void UpdateDialogPresentationBounds() {
  // Derives the layout from the owner viewport size and the constants 760 and 650. Its content
  // width and height cap the scroll viewer and the content root.
  var layout=DesktopDialogLayout.ForViewport(_ownerRoot.Size.Width,_ownerRoot.Size.Height,760,650);
  // Width is reset to NaN, meaning auto, so only MaxWidth bounds it and the panel can shrink with
  // the window.
  PhoneAIContentScrollViewer.Width=double.NaN;PhoneAIContentScrollViewer.MaxWidth=layout.ContentWidth;PhoneAIContentScrollViewer.MaxHeight=layout.ContentHeight;
  PhoneAIContentRoot.Width=double.NaN;PhoneAIContentRoot.MaxWidth=layout.ContentWidth;
  DialogSizer.Apply(this,layout);
  // Before the first layout ActualWidth is 0, so the layout width is used. Afterwards the smaller
  // value wins: for example, layout 720 with actual 680 gives 680, below 700, so one column.
  UpdateResponsiveLayout(PhoneAIContentScrollViewer.ActualWidth>0?Math.Min(layout.ContentWidth,PhoneAIContentScrollViewer.ActualWidth):layout.ContentWidth);
 }
 private void UpdateResponsiveLayout(double availableWidth){
  // Two columns start at 700. An infinite width, from an unconstrained measure, stays
  // single-column.
  bool twoColumns=double.IsFinite(availableWidth)&&availableWidth>=700;
  // Example: 760 wide with a spacing of 20 gives (760-20)/2 = 370 per column, which clears the 360
  // threshold below. At 720 wide, each column gets 350.
  double columnWidth=twoColumns?(availableWidth-PhoneAIWorkspaceGrid.ColumnSpacing)/2:availableWidth;
  bool halfWidthModeButtons=double.IsFinite(columnWidth)&&columnWidth>=360;
  bool halfWidthDeviceActions=double.IsFinite(columnWidth)&&columnWidth>=360;
  // In two columns the four cards form a 2x2 grid. In one column they stack in rows 0 to 3, each
  // spanning both columns.
  Grid.SetRow(PhoneAIPreparationCard,0);Grid.SetColumn(PhoneAIPreparationCard,0);Grid.SetColumnSpan(PhoneAIPreparationCard,twoColumns?1:2);
  Grid.SetRow(PhoneControlOwnerCard,twoColumns?0:1);Grid.SetColumn(PhoneControlOwnerCard,twoColumns?1:0);Grid.SetColumnSpan(PhoneControlOwnerCard,twoColumns?1:2);
  Grid.SetRow(PhoneAIConsentCard,twoColumns?1:2);Grid.SetColumn(PhoneAIConsentCard,0);Grid.SetColumnSpan(PhoneAIConsentCard,twoColumns?1:2);
  Grid.SetRow(PhoneAIStatusCard,twoColumns?1:3);Grid.SetColumn(PhoneAIStatusCard,twoColumns?1:0);Grid.SetColumnSpan(PhoneAIStatusCard,twoColumns?1:2);
  // The mode panel and the refresh button sit in column 1 of their own grids when a column has at
  // least 360. Otherwise they drop to row 1 across both columns.
  Grid.SetRow(AIControlModePanel,halfWidthModeButtons?0:1);Grid.SetColumn(AIControlModePanel,halfWidthModeButtons?1:0);Grid.SetColumnSpan(AIControlModePanel,halfWidthModeButtons?1:2);
  Grid.SetRow(RefreshDevicesButton,halfWidthDeviceActions?0:1);Grid.SetColumn(RefreshDevicesButton,halfWidthDeviceActions?1:0);Grid.SetColumnSpan(RefreshDevicesButton,halfWidthDeviceActions?1:2);
 }
 /// <summary>
 /// Work is queued onto the dialog's dispatcher before any control is touched. A switched source
 /// target unticks both confirmations, so consent must be given again.
 /// </summary>
 private void SourceChanged(object? sender,SelvoNor.Services.AndroidPhoneSourceStatus status)=>DispatcherQueue.TryEnqueue(()=>{if(!ContextIsCurrent){Consent.IsChecked=DeviceMatch.IsChecked=false;}Update();});
 /// <summary>
 /// When the service reports the device is no longer prepared, both confirmations are cleared so
 /// that Enable cannot reuse the old consent.
 /// </summary>
 private void Changed(object? sender,EventArgs args)=>DispatcherQueue.TryEnqueue(()=>{if(!_ready)return;if(!_control.DevicePrepared){Consent.IsChecked=DeviceMatch.IsChecked=false;}Update();});
 /// <summary>
 /// Status shows _errorKey, or else the service key, with dots turned into slashes to form the
 /// localization path; for example, phone_ai_control.paused reads phone_ai_control/paused. Only an
 /// access result equal to false opens the info bar, while the preparation buttons require it to
 /// equal true.
 /// </summary>
 private void Update(){if(!_ready)return;bool contextCurrent=ContextIsCurrent;CurrentDeviceText.Text=_source.CurrentStatus.DeviceLabel??_control.DeviceName;StatusText.Text=contextCurrent?L10n.L((_errorKey??_control.StatusKey).Replace('.','/')):L10n.L("windows/link_hub/source_changed");var deviceAccess=_control.AccessAvailable((DevicePicker.SelectedItem as DeviceChoice)?.Serial);AccessInfo.IsOpen=deviceAccess==false;AccessInfo.Message=deviceAccess==false?_accessMessage?.Invoke(_control.RequiredFeature((DevicePicker.SelectedItem as DeviceChoice)?.Serial))??L10n.L(_control.Platform=="ios"?"ios_ai_control/ultra_required":"pro/android_control/locked"):"";
  // Connection setup is blocked while AI control is enabled.
  RefreshAccessButton.IsEnabled=!_busy&&_refreshAccess is not null;ConnectionSetupButton.IsEnabled=contextCurrent&&!_busy&&!_control.Enabled;
  IOSPreparation.Visibility=_control.Platform=="ios"?Visibility.Visible:Visibility.Collapsed;AndroidPreparation.Visibility=_control.Platform=="android"?Visibility.Visible:Visibility.Collapsed;IOSAdvancedSettings.Visibility=_control.Platform=="ios"?Visibility.Visible:Visibility.Collapsed;AndroidAdvancedSettings.Visibility=_control.Platform=="android"?Visibility.Visible:Visibility.Collapsed;
  // Manual status reads selected, ready or prepare-first, in that priority. AI status reads
  // enabled only when AI owns control and the service is enabled.
  bool prepared=_control.DevicePrepared;bool manual=_control.ControlOwner==PhoneControlOwner.Manual;bool ai=_control.ControlOwner==PhoneControlOwner.AI;ManualModeStatusText.Text=manual?L10n.L("phone_ai_control/manual_selected"):prepared?L10n.L("phone_ai_control/manual_ready"):L10n.L("phone_ai_control/prepare_first");AIModeStatusText.Text=ai&&_control.Enabled?L10n.L("phone_ai_control/enabled"):_control.Enabled?L10n.L("phone_ai_control/ai_ready"):L10n.L("phone_ai_control/disabled");ManualHealthIcon.Glyph=manual?"\uE73E":"\uE711";AIHealthIcon.Glyph=ai&&_control.Enabled?"\uE73E":"\uE711";
  // AI can be selected only while the service is enabled and not busy. Each select button is
  // disabled for the mode already active.
  var success=(Style)Application.Current.Resources["PririliaLinkSuccessIconStyle"];var normal=(Style)Application.Current.Resources["PririliaLinkSecondaryIconStyle"];ManualHealthIcon.Style=manual?success:normal;AIHealthIcon.Style=ai&&_control.Enabled?success:normal;ManualSelectButton.IsEnabled=contextCurrent&&!_busy&&prepared&&!manual;AISelectButton.IsEnabled=contextCurrent&&!_busy&&_control.Enabled&&!_control.Busy&&!ai;
  ManualBackButton.Visibility=ManualRecentButton.Visibility=_control.Platform=="android"?Visibility.Visible:Visibility.Collapsed;
  ManualBackButton.IsEnabled=ManualRecentButton.IsEnabled=ManualHomeButton.IsEnabled=ManualVolumeDownButton.IsEnabled=ManualVolumeUpButton.IsEnabled=contextCurrent&&!_busy&&_control.ManualControlAvailable;
  // Images need a running, streaming source; over USB a decoded frame must also exist. The same
  // flag gates Android preparation below.
  bool evidenceImagesAvailable=contextCurrent&&_source.IsRunning&&_source.CurrentStatus.State==AndroidPhoneSourceState.Streaming&&(_source.CurrentStatus.Transport!=AndroidPhoneSourceTransport.Usb||_source.HasDecodedUsbFrame);
  // The guide reads as a checklist of device ready, mode chosen and agent seen. Each marker gets
  // its done glyph under the same conditions as its ready text.
  GuideDeviceText.Text=L10n.L(evidenceImagesAvailable&&prepared?"phone_ai_control/guide_device_ready":"phone_ai_control/step_device");GuideModeText.Text=L10n.L(manual&&contextCurrent?"phone_ai_control/manual_selected":ai&&_control.Enabled&&contextCurrent?"phone_ai_control/enabled":"phone_ai_control/guide_choose_mode");GuideAgentText.Text=L10n.L(_initialMode==PhoneControlOwner.Manual&&!_control.Enabled?"phone_ai_control/guide_manual_next":_control.Enabled&&contextCurrent&&_control.AgentRequestObserved?"phone_ai_control/guide_agent_observed":_control.Enabled&&contextCurrent&&_control.ServiceRunning?"phone_ai_control/guide_agent_waiting":"phone_ai_control/step_agent");GuideDeviceMarker.Glyph=evidenceImagesAvailable&&prepared?"\uE73E":"\uE8EA";GuideModeMarker.Glyph=contextCurrent&&(manual||(ai&&_control.Enabled))?"\uE73E":"\uE72E";GuideAgentMarker.Glyph=contextCurrent&&_control.Enabled&&_control.AgentRequestObserved?"\uE73E":"\uE8F2";AgentGuideText.Visibility=_initialMode==PhoneControlOwner.Manual&&!_control.Enabled?Visibility.Collapsed:Visibility.Visible;
  // Shows the first six audit entries as time, tool and localized outcome. An empty trail becomes
  // a single no-requests line.
  AuditList.ItemsSource=_control.AuditTrail.Take(6).Select(item=>$"{item.Timestamp:HH:mm:ss} · {item.Tool} · {L10n.L("phone_ai_control/audit_"+item.Outcome)}").DefaultIfEmpty(L10n.L("phone_ai_control/no_requests")).ToArray();
  // The platform is locked when streaming over USB or when the peer reports a phone platform,
  // compared trimmed and in lowercase, so " iPadOS " matches.
  bool trustedOrUsbPeer=_source.CurrentStatus.Transport==AndroidPhoneSourceTransport.Usb||_source.CurrentStatus.PeerPlatform?.Trim().ToLowerInvariant() is "android"or"ios"or"ipados";bool handoffLocked=trustedOrUsbPeer;
  // Android preparation needs streaming evidence, a selected device and access equal to true.
  // Unless the link is USB, it also needs the same-device box ticked.
  PlatformPicker.IsEnabled=contextCurrent&&!handoffLocked&&!_busy&&!_control.Enabled&&!prepared;DevicePicker.IsEnabled=contextCurrent&&_expectedAdb is null&&!_busy&&!_control.Enabled&&!prepared;PrepareIOSButton.IsEnabled=contextCurrent&&!_busy&&!_control.Enabled&&deviceAccess==true;PrepareAndroidButton.IsEnabled=evidenceImagesAvailable&&!_busy&&!_control.Enabled&&DevicePicker.SelectedItem is DeviceChoice&&deviceAccess==true&&(_source.CurrentStatus.Transport==AndroidPhoneSourceTransport.Usb||DeviceMatch.IsChecked==true);
  // Enable needs both boxes ticked and the service's CanEnable. Revoke stays available while the
  // service runs or control is enabled.
  Consent.IsEnabled=DeviceMatch.IsEnabled=contextCurrent&&!_busy;EnableButton.IsEnabled=contextCurrent&&!_busy&&!_control.Enabled&&_control.CanEnable&&Consent.IsChecked==true&&DeviceMatch.IsChecked==true;PauseButton.IsEnabled=contextCurrent&&_control.Enabled;RevokeButton.IsEnabled=contextCurrent&&(_control.ServiceRunning||_control.Enabled);CopyButton.IsEnabled=contextCurrent&&_control.ServiceRunning;
  EvidencePanel.Visibility=_control.Platform=="android"?Visibility.Visible:Visibility.Collapsed;
  // Losing the context, the preparation or the service wipes the evidence view. It also bumps the
  // counter so that any pending image decode is discarded.
  if(!contextCurrent||!_control.DevicePrepared||!_control.ServiceRunning){_evidenceSelection++;_evidenceRecording=false;_evidenceSteps=Array.Empty<JsonElement>();EvidenceSteps.ItemsSource=null;EvidenceImage.Source=null;EvidenceDetail.Text="";}
  // Start needs AI enabled and no recording; stop needs an active recording; copy needs a stopped
  // recording with at least one step.
  EvidenceStartButton.IsEnabled=contextCurrent&&_control.DevicePrepared&&!_evidenceBusy&&_control.Enabled&&!_evidenceRecording;EvidenceStopButton.IsEnabled=contextCurrent&&_control.DevicePrepared&&!_evidenceBusy&&_control.ServiceRunning&&_evidenceRecording;EvidenceReadButton.IsEnabled=contextCurrent&&_control.DevicePrepared&&!_evidenceBusy&&_control.ServiceRunning;EvidenceCopyButton.IsEnabled=contextCurrent&&_control.DevicePrepared&&!_evidenceBusy&&_control.ServiceRunning&&!_evidenceRecording&&_evidenceSteps.Length>0;EvidenceImages.IsEnabled=!_evidenceBusy&&!_evidenceRecording;
  EvidenceState.Text=L10n.L(_evidenceRecording?"phone_ai_evidence/recording":"phone_ai_evidence/stopped");}
 /// <summary>
 /// A call is dropped, not queued, while another runs or once the context has changed. Only the
 /// exception type name is logged. Messages with a known key prefix, such as "pro/", become the
 /// status key; others become preparation_failed. finally always releases _busy and refreshes.
 /// </summary>
 private async Task RunAsync(Func<Task> action){if(_busy||!ContextIsCurrent)return;_busy=true;Update();try{_errorKey=null;await action();}catch(Exception ex){Logger.Error("PhoneAI",new InvalidOperationException(ex.GetType().Name),"User operation failed");_errorKey=ex.Message.StartsWith("phone_ai_control.",StringComparison.Ordinal)||ex.Message.StartsWith("ios_ai_control.",StringComparison.Ordinal)||ex.Message.StartsWith("pro/",StringComparison.Ordinal)?ex.Message:"phone_ai_control.preparation_failed";}finally{_busy=false;Update();}}
 /// <summary>
 /// Unticks both confirmations and switches the service's platform, then lists devices for Android.
 /// The listing is skipped if the context went stale meanwhile.
 /// </summary>
 private async void OnPlatformChanged(object s,SelectionChangedEventArgs e){if(!_ready||PlatformPicker.SelectedItem is not ComboBoxItem item||item.Tag is not string platform)return;Consent.IsChecked=DeviceMatch.IsChecked=false;await RunAsync(()=>_control.SelectPlatformAsync(platform));if(platform=="android")await RunAsync(RefreshDevicesAsync);}
 private Task RefreshDevicesAsync()=>RefreshCoreAsync();
 /// <summary>
 /// Only Ready devices are offered, labeled by model or else serial. The fixed target's serial
 /// takes precedence over the previous selection. No exact match leaves nothing selected, and
 /// duplicate serials throw, which RunAsync reports as a failure. Results are discarded if the
 /// context changed during the query.
 /// </summary>
 private async Task RefreshCoreAsync(){var previous=(DevicePicker.SelectedItem as DeviceChoice)?.Serial;var devices=await _source.GetAdbDevicesAsync();if(!ContextIsCurrent)return;var choices=devices.Where(device=>device.State==AdbDeviceConnectionState.Ready).Select(device=>new DeviceChoice(device.Serial,device.Model??device.Serial)).ToArray();DevicePicker.ItemsSource=choices;string? serial=_expectedAdb?.Serial??previous;DevicePicker.SelectedItem=choices.SingleOrDefault(device=>string.Equals(device.Serial,serial,StringComparison.Ordinal));}
 /// <summary>
 /// Returns while busy, so the selection reset done by a refresh inside RunAsync does not
 /// invalidate the service. A user's pick clears consent and invalidates the preparation.
 /// </summary>
 private void OnAndroidDeviceChanged(object s,SelectionChangedEventArgs args){if(!_ready||_busy)return;Consent.IsChecked=DeviceMatch.IsChecked=false;_control.InvalidateForDeviceSelection();}
 /// <summary>
 /// Refused while AI control is enabled. Otherwise it flags the request and closes the dialog.
 /// </summary>
 private void OnOpenConnectionSetup(object s,RoutedEventArgs e){if(!_allowConnectionSetup||!ContextIsCurrent||_busy||_control.Enabled)return;ConnectionSetupRequested=true;Hide();}
 private async void OnRefreshDevices(object s,RoutedEventArgs e)=>await RunAsync(RefreshDevicesAsync);
 private async void OnRefreshAccess(object s,RoutedEventArgs e){if(_refreshAccess is not null)await RunAsync(_refreshAccess);}
 /// <summary>
 /// The port box value is truncated to int, and the call passes whether the dialog opened in manual
 /// mode.
 /// </summary>
 private async void OnPrepareIOS(object s,RoutedEventArgs e){Consent.IsChecked=DeviceMatch.IsChecked=false;await RunAsync(()=>_control.PrepareIOSAsync((int)WDAPort.Value,_initialMode==PhoneControlOwner.Manual));}
 /// <summary>
 /// Only consent is cleared here. The same-device box, which gates this button on non-USB links,
 /// keeps its state.
 /// </summary>
 private async void OnPrepareAndroid(object s,RoutedEventArgs e){Consent.IsChecked=false;if(DevicePicker.SelectedItem is DeviceChoice device)await RunAsync(()=>_control.PrepareAndroidAsync(device.Serial,_initialMode==PhoneControlOwner.Manual));}
 /// <summary>
 /// Both boxes together form the confirmation sent to the service. Unticking either one while
 /// control is enabled pauses it.
 /// </summary>
 private void OnConsentChanged(object s,RoutedEventArgs e){if(!_ready)return;bool confirmed=Consent.IsChecked==true&&DeviceMatch.IsChecked==true;_control.SetIosDeviceMatchConfirmation(confirmed);if(!confirmed&&_control.Enabled&&ContextIsCurrent)_control.Pause("phone_ai_control.paused");Update();}
 private async void OnEnable(object s,RoutedEventArgs e){if(Consent.IsChecked==true&&DeviceMatch.IsChecked==true)await RunAsync(_control.EnableAsync);}
 private void OnPause(object s,RoutedEventArgs e){if(ContextIsCurrent)_control.Pause("phone_ai_control.paused");}
 /// <summary>
 /// An exception message from the service is used directly as the status key.
 /// </summary>
 private void OnSelectManual(object s,RoutedEventArgs e){if(!ContextIsCurrent)return;try{_errorKey=null;_control.SelectManualControl();}catch(Exception ex){_errorKey=ex.Message;}Update();}
 /// <summary>
 /// A false return is reported with the control_mode_manual key.
 /// </summary>
 private void OnSelectAI(object s,RoutedEventArgs e){if(!ContextIsCurrent)return;_errorKey=null;if(!_control.SelectAIControl())_errorKey="phone_ai_control.control_mode_manual";Update();}
 /// <summary>
 /// Each manual button sends a key name through RunAsync, so only one press runs at a time.
 /// </summary>
 private async void OnManualBack(object s,RoutedEventArgs e)=>await RunAsync(()=>_control.ManualPressButtonAsync("back"));
 private async void OnManualRecent(object s,RoutedEventArgs e)=>await RunAsync(()=>_control.ManualPressButtonAsync("recent"));
 private async void OnManualHome(object s,RoutedEventArgs e)=>await RunAsync(()=>_control.ManualPressButtonAsync("home"));
 private async void OnManualVolumeDown(object s,RoutedEventArgs e)=>await RunAsync(()=>_control.ManualPressButtonAsync("volumedown"));
 private async void OnManualVolumeUp(object s,RoutedEventArgs e)=>await RunAsync(()=>_control.ManualPressButtonAsync("volumeup"));
 /// <summary>
 /// Both confirmations are cleared first, so enabling again needs fresh consent.
 /// </summary>
 private async void OnRevoke(object s,RoutedEventArgs e){Consent.IsChecked=DeviceMatch.IsChecked=false;await RunAsync(_control.StopAsync);}
     /// <summary>
     /// Copies the service's client handoff text. A handoff or clipboard error only changes the
     /// copy status line.
     /// </summary>
     private void OnCopy(object s,RoutedEventArgs e){if(!_ready||!ContextIsCurrent)return;try{DataPackage pkg=new();pkg.SetText(_control.ClientHandoff());Clipboard.SetContent(pkg);CopyStatusText.Text=L10n.L("phone_ai_control/config_copied");}catch{CopyStatusText.Text=L10n.L("phone_ai_control/copy_failed");}CopyStatusText.Visibility=Visibility.Visible;}
 /// <summary>
 /// Captures the source revision first and ignores the payload if the revision changed or the
 /// dialog closed meanwhile. A payload with a script property is copied to the clipboard and leaves
 /// the steps as they were.
 /// </summary>
 private async Task LoadEvidenceAsync(string action){if(!_ready||!ContextIsCurrent||!_control.DevicePrepared||_evidenceBusy)return;var sourceRevision=_source.AIControlRevision;_evidenceBusy=true;EvidenceFeedback.Text="";Update();try{var payload=await _control.TaskEvidenceAsync(action,EvidenceImages.IsChecked==true);if(!_ready||!ContextIsCurrent||sourceRevision!=_source.AIControlRevision)return;if(payload.TryGetProperty("script",out var script)){DataPackage pkg=new();pkg.SetText(script.GetString()??"");Clipboard.SetContent(pkg);EvidenceFeedback.Text=L10n.L("phone_ai_evidence/copied");return;}
 // Otherwise the payload must contain recording and steps; a missing one throws and shows the
 // failed text. Steps read as number, tool and localized outcome, e.g. "3. tap · …". The first
 // step is selected, or none when the list is empty.
 _evidenceSelection++;_evidenceRecording=payload.GetProperty("recording").GetBoolean();_evidenceSteps=payload.GetProperty("steps").EnumerateArray().Select(step=>step.Clone()).ToArray();EvidenceSteps.ItemsSource=_evidenceSteps.Select(step=>$"{step.GetProperty("number").GetInt32()}. {step.GetProperty("tool").GetString()} · {L10n.L("phone_ai_evidence/"+step.GetProperty("outcome").GetString())}").ToArray();EvidenceImage.Source=null;EvidenceDetail.Text="";EvidenceSteps.SelectedIndex=_evidenceSteps.Length==0?-1:0;
 }catch(Exception){EvidenceFeedback.Text=L10n.L("phone_ai_evidence/failed");}finally{_evidenceBusy=false;Update();}}
 private async void OnEvidenceStart(object s,RoutedEventArgs e)=>await LoadEvidenceAsync("start");
 private async void OnEvidenceStop(object s,RoutedEventArgs e)=>await LoadEvidenceAsync("stop");
 private async void OnEvidenceRead(object s,RoutedEventArgs e)=>await LoadEvidenceAsync("read");
 private async void OnEvidenceCopy(object s,RoutedEventArgs e)=>await LoadEvidenceAsync("export_script");
 /// <summary>
 /// Every pick bumps the counter and clears the view first, so the latest pick wins. Detail shows
 /// export_blocked when it is a string, and otherwise any error_code.
 /// </summary>
 private async void OnEvidenceStepChanged(object s,SelectionChangedEventArgs e){if(!_ready||!ContextIsCurrent)return;long sourceRevision=_source.AIControlRevision;long selection=++_evidenceSelection;int index=EvidenceSteps.SelectedIndex;EvidenceImage.Source=null;EvidenceDetail.Text="";if(index<0||index>=_evidenceSteps.Length)return;var step=_evidenceSteps[index];if(step.TryGetProperty("export_blocked",out var blocked)&&blocked.ValueKind==JsonValueKind.String)EvidenceDetail.Text=blocked.GetString()??"";else if(step.TryGetProperty("error_code",out var code))EvidenceDetail.Text=code.GetString()??"";if(!step.TryGetProperty("image_base64",out var image))return;
 // After the async decode, the bitmap is shown only if readiness, context, revision, counter and
 // selected index are all unchanged. Bad base64 or bad image data shows the failed text.
 try{var bytes=Convert.FromBase64String(image.GetString()??"");using var stream=new MemoryStream(bytes);var bitmap=new BitmapImage();await bitmap.SetSourceAsync(stream.AsRandomAccessStream());if(_ready&&ContextIsCurrent&&sourceRevision==_source.AIControlRevision&&selection==_evidenceSelection&&index==EvidenceSteps.SelectedIndex)EvidenceImage.Source=bitmap;}catch(Exception){EvidenceFeedback.Text=L10n.L("phone_ai_evidence/failed");}}
 /// <summary>
 /// ToString returns the label, so the picker shows the model name rather than the record's default
 /// text.
 /// </summary>
 private sealed record DeviceChoice(string Serial,string Label){public override string ToString()=>Label;}
}
