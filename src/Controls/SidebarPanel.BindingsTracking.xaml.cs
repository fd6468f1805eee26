/*
 * Keeps the SidebarPanel's bindings object in step with its data sources by subscribing to change
 * events and forwarding them. UpdateChildListeners_ and UpdateChildListeners_ViewModel move a
 * PropertyChanged subscription from an old source object to a new one. The AvailableFormats and
 * AvailableFpsOptions variants do the same for two collections and also attach CollectionChanged.
 * PropertyChanged_ViewModel turns a changed MainViewModel property name into the matching
 * Update_ViewModel_ call, or refreshes every tracked property when the name is blank. The
 * RegisterTwoWayListener_ methods watch IsOn, Value or SelectedItem on individual ToggleSwitch,
 * Slider and ComboBox controls and hand each change to an UpdateTwoWay_ method, and each handler
 * first fetches the bindings object through TryGetBindingObject and does nothing when that yields
 * null.
 */
namespace SelvoNor.Controls
{
    public sealed partial class SidebarPanel
    {
        private partial class SidebarPanel_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector, ISidebarPanel_Bindings
        {
            private partial class SidebarPanel_obj1_BindingsTracking
            {


                /// <summary>
                /// Moves the PropertyChanged_ subscription onto the panel passed in as obj, and
                /// uses bindings.dataRoot to remember which object is currently watched. The old
                /// root is detached first in every case, so calling this twice with the same panel
                /// leaves one PropertyChanged_ handler attached, not two. A null obj only detaches;
                /// dataRoot keeps its previous reference, so a later call detaches from that same
                /// object again before attaching to the new one.
                /// </summary>
                public void UpdateChildListeners_(global::SelvoNor.Controls.SidebarPanel obj)
                {
                    global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings;
                    // The bindings object is looked up on each call rather than kept in a local
                    // field. When the lookup yields null, the whole method is a no-op and no
                    // subscription changes at all, including the detach below.
                    bindings = this.TryGetBindingObject();
                    if (bindings != null)
                    {
                        // Detaching before reassigning stops the previous root from raising into
                        // PropertyChanged_ after the data root changes. It also prevents a second
                        // handler when obj is the very instance already stored.
                        if (bindings.dataRoot != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)bindings.dataRoot).PropertyChanged -= this.PropertyChanged_;
                        }
                        // The cast of obj below compiles only because SidebarPanel implements
                        // INotifyPropertyChanged. SidebarPanel is sealed, so removing that
                        // interface from the panel turns the cast into a build error rather than a
                        // run-time failure.
                        if (obj != null)
                        {
                            // dataRoot is written only in this non-null branch, and always
                            // together with the new subscription. A non-null dataRoot is therefore
                            // the object that had PropertyChanged_ attached by the latest non-null
                            // call.
                            bindings.dataRoot = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_;
                        }
                    }
                }

                /// <summary>
                /// Forwards a PropertyChanged notification from the MainViewModel to the bindings
                /// object as one or more Update_ViewModel_ calls, each tagged with DATA_CHANGED. It
                /// is attached by UpdateChildListeners_ViewModel, so normally it only hears from
                /// the instance held in cache_ViewModel. Values are read from the sender, so they
                /// always come from the object that raised the event.
                /// </summary>
                public void PropertyChanged_ViewModel(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings;
                    // A null result here drops the notification entirely; nothing is queued for
                    // later, so the bindings catch up only on the next event or a full refresh.
                    bindings = this.TryGetBindingObject();
                    if(bindings != null)
                    {
                        string propName = e.PropertyName;
                        // The as cast yields null for a sender that is not a MainViewModel. Every
                        // branch below checks obj before reading from it, so such an event is
                        // ignored instead of throwing.
                        global::SelvoNor.ViewModels.MainViewModel obj = sender as global::SelvoNor.ViewModels.MainViewModel;
                        // If property name is null or empty, update all elements bound to data object
                        if (string.IsNullOrEmpty(propName))
                        {
                            // This branch reads all 42 tracked properties in a fixed order and
                            // pushes each one, so every getter listed runs once per blank
                            // notification. A view model that raises PropertyChanged with a blank
                            // name therefore refreshes the whole sidebar in one event.
                            if(obj != null)
                            {
                                // Example: raising PropertyChanged with a null name while
                                // OrganizeMediaByDate is true and IsRecording is false sends true
                                // here and false at the IsRecording call further down. The current
                                // values of the other 40 properties go out between and after them.
                                bindings.Update_ViewModel_OrganizeMediaByDate(obj.OrganizeMediaByDate, DATA_CHANGED);
                                bindings.Update_ViewModel_SelectedLanguageIndex(obj.SelectedLanguageIndex, DATA_CHANGED);
                                bindings.Update_ViewModel_IsAutomaticUpdateCheckEnabled(obj.IsAutomaticUpdateCheckEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_GameTimerDisplay(obj.GameTimerDisplay, DATA_CHANGED);
                                bindings.Update_ViewModel_IsHlHourlyLimitEnabled(obj.IsHlHourlyLimitEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_ReplayDurationIndex(obj.ReplayDurationIndex, DATA_CHANGED);
                                bindings.Update_ViewModel_HighlightCount(obj.HighlightCount, DATA_CHANGED);
                                bindings.Update_ViewModel_HlAutoSave(obj.HlAutoSave, DATA_CHANGED);
                                bindings.Update_ViewModel_HlOcrEnabled(obj.HlOcrEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_HlAudioEnabled(obj.HlAudioEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_HlVisualEnabled(obj.HlVisualEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_IsHighlightDetectionEnabled(obj.IsHighlightDetectionEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_HighlightAccessBadge(obj.HighlightAccessBadge, DATA_CHANGED);
                                bindings.Update_ViewModel_SelectedAudioDevice(obj.SelectedAudioDevice, DATA_CHANGED);
                                bindings.Update_ViewModel_IsAudioMuted(obj.IsAudioMuted, DATA_CHANGED);
                                bindings.Update_ViewModel_AdjustmentAccessBadge(obj.AdjustmentAccessBadge, DATA_CHANGED);
                                bindings.Update_ViewModel_IsImageAdjustmentUnlocked(obj.IsImageAdjustmentUnlocked, DATA_CHANGED);
                                bindings.Update_ViewModel_FilterAccessBadge(obj.FilterAccessBadge, DATA_CHANGED);
                                bindings.Update_ViewModel_BeautyStatusText(obj.BeautyStatusText, DATA_CHANGED);
                                bindings.Update_ViewModel_IsBeautyEnabled(obj.IsBeautyEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_BeautyPresetOptions(obj.BeautyPresetOptions, DATA_CHANGED);
                                bindings.Update_ViewModel_SelectedBeautyPresetId(obj.SelectedBeautyPresetId, DATA_CHANGED);
                                bindings.Update_ViewModel_BeautyStrength(obj.BeautyStrength, DATA_CHANGED);
                                bindings.Update_ViewModel_BeautyLift(obj.BeautyLift, DATA_CHANGED);
                                bindings.Update_ViewModel_BeautyWarmth(obj.BeautyWarmth, DATA_CHANGED);
                                bindings.Update_ViewModel_BeautyContrast(obj.BeautyContrast, DATA_CHANGED);
                                bindings.Update_ViewModel_BeautyRosiness(obj.BeautyRosiness, DATA_CHANGED);
                                bindings.Update_ViewModel_BeautyAccessBadge(obj.BeautyAccessBadge, DATA_CHANGED);
                                bindings.Update_ViewModel_RecordingResolutionIndex(obj.RecordingResolutionIndex, DATA_CHANGED);
                                // Settings goes out as a whole object, and only when MainViewModel
                                // raises the name Settings or a blank name. A change announced by
                                // the Settings object itself does not arrive through this handler.
                                bindings.Update_ViewModel_Settings(obj.Settings, DATA_CHANGED);
                                bindings.Update_ViewModel_BitrateDisplay(obj.BitrateDisplay, DATA_CHANGED);
                                bindings.Update_ViewModel_IsInstantReplayEnabled(obj.IsInstantReplayEnabled, DATA_CHANGED);
                                bindings.Update_ViewModel_ReplayAccessBadge(obj.ReplayAccessBadge, DATA_CHANGED);
                                // For the two collection properties, this call receives the
                                // collection reference itself. Items added or removed inside the
                                // same instance are announced through that collection's own
                                // events, not through MainViewModel's PropertyChanged.
                                bindings.Update_ViewModel_AvailableFormats(obj.AvailableFormats, DATA_CHANGED);
                                bindings.Update_ViewModel_SelectedFormat(obj.SelectedFormat, DATA_CHANGED);
                                bindings.Update_ViewModel_AvailableFpsOptions(obj.AvailableFpsOptions, DATA_CHANGED);
                                bindings.Update_ViewModel_SelectedFpsOption(obj.SelectedFpsOption, DATA_CHANGED);
                                bindings.Update_ViewModel_PreviewScaleMode(obj.PreviewScaleMode, DATA_CHANGED);
                                bindings.Update_ViewModel_FrameContentWarningText(obj.FrameContentWarningText, DATA_CHANGED);
                                bindings.Update_ViewModel_IsFrameContentWarningVisible(obj.IsFrameContentWarningVisible, DATA_CHANGED);
                                bindings.Update_ViewModel_IsRecording(obj.IsRecording, DATA_CHANGED);
                                bindings.Update_ViewModel_CaptureSignalStatusText(obj.CaptureSignalStatusText, DATA_CHANGED);
                            }
                        }
                        else
                        {
                            // A C# switch on a string compares with ordinal, case-sensitive
                            // equality, so the raised name must match exactly. "IsRecording"
                            // reaches its case, while "isRecording" falls to default and updates
                            // nothing. Each name has one case, so a single named notification
                            // leads to at most one Update_ViewModel_ call.
                            switch (propName)
                            {
                                // Each case reads the property from obj at the time of the event,
                                // because PropertyChangedEventArgs carries only the name, never
                                // the new value. If the property changes again before the event is
                                // handled, the newer value is the one sent.
                                case "OrganizeMediaByDate":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_OrganizeMediaByDate(obj.OrganizeMediaByDate, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedLanguageIndex":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_SelectedLanguageIndex(obj.SelectedLanguageIndex, DATA_CHANGED);
                                    }
                                    break;
                                case "IsAutomaticUpdateCheckEnabled":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_IsAutomaticUpdateCheckEnabled(obj.IsAutomaticUpdateCheckEnabled, DATA_CHANGED);
                                    }
                                    break;
                                case "GameTimerDisplay":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_GameTimerDisplay(obj.GameTimerDisplay, DATA_CHANGED);
                                    }
                                    break;
                                case "IsHlHourlyLimitEnabled":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_IsHlHourlyLimitEnabled(obj.IsHlHourlyLimitEnabled, DATA_CHANGED);
                                    }
                                    break;
                                case "ReplayDurationIndex":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_ReplayDurationIndex(obj.ReplayDurationIndex, DATA_CHANGED);
                                    }
                                    break;
                                case "HighlightCount":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_HighlightCount(obj.HighlightCount, DATA_CHANGED);
                                    }
                                    break;
                                case "HlAutoSave":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_HlAutoSave(obj.HlAutoSave, DATA_CHANGED);
                                    }
                                    break;
                                case "HlOcrEnabled":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_HlOcrEnabled(obj.HlOcrEnabled, DATA_CHANGED);
                                    }
                                    break;
                                case "HlAudioEnabled":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_HlAudioEnabled(obj.HlAudioEnabled, DATA_CHANGED);
                                    }
                                    break;
                                case "HlVisualEnabled":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_HlVisualEnabled(obj.HlVisualEnabled, DATA_CHANGED);
                                    }
                                    break;
                                case "IsHighlightDetectionEnabled":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_IsHighlightDetectionEnabled(obj.IsHighlightDetectionEnabled, DATA_CHANGED);
                                    }
                                    break;
                                case "HighlightAccessBadge":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_HighlightAccessBadge(obj.HighlightAccessBadge, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedAudioDevice":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_SelectedAudioDevice(obj.SelectedAudioDevice, DATA_CHANGED);
                                    }
                                    break;
                                case "IsAudioMuted":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_IsAudioMuted(obj.IsAudioMuted, DATA_CHANGED);
                                    }
                                    break;
                                case "AdjustmentAccessBadge":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_AdjustmentAccessBadge(obj.AdjustmentAccessBadge, DATA_CHANGED);
                                    }
                                    break;
                                case "IsImageAdjustmentUnlocked":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_IsImageAdjustmentUnlocked(obj.IsImageAdjustmentUnlocked, DATA_CHANGED);
                                    }
                                    break;
                                case "FilterAccessBadge":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_FilterAccessBadge(obj.FilterAccessBadge, DATA_CHANGED);
                                    }
                                    break;
                                case "BeautyStatusText":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_BeautyStatusText(obj.BeautyStatusText, DATA_CHANGED);
                                    }
                                    break;
                                case "IsBeautyEnabled":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_IsBeautyEnabled(obj.IsBeautyEnabled, DATA_CHANGED);
                                    }
                                    break;
                                case "BeautyPresetOptions":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_BeautyPresetOptions(obj.BeautyPresetOptions, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedBeautyPresetId":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_SelectedBeautyPresetId(obj.SelectedBeautyPresetId, DATA_CHANGED);
                                    }
                                    break;
                                case "BeautyStrength":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_BeautyStrength(obj.BeautyStrength, DATA_CHANGED);
                                    }
                                    break;
                                case "BeautyLift":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_BeautyLift(obj.BeautyLift, DATA_CHANGED);
                                    }
                                    break;
                                case "BeautyWarmth":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_BeautyWarmth(obj.BeautyWarmth, DATA_CHANGED);
                                    }
                                    break;
                                case "BeautyContrast":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_BeautyContrast(obj.BeautyContrast, DATA_CHANGED);
                                    }
                                    break;
                                case "BeautyRosiness":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_BeautyRosiness(obj.BeautyRosiness, DATA_CHANGED);
                                    }
                                    break;
                                case "BeautyAccessBadge":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_BeautyAccessBadge(obj.BeautyAccessBadge, DATA_CHANGED);
                                    }
                                    break;
                                case "RecordingResolutionIndex":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_RecordingResolutionIndex(obj.RecordingResolutionIndex, DATA_CHANGED);
                                    }
                                    break;
                                case "Settings":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_Settings(obj.Settings, DATA_CHANGED);
                                    }
                                    break;
                                case "BitrateDisplay":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_BitrateDisplay(obj.BitrateDisplay, DATA_CHANGED);
                                    }
                                    break;
                                case "IsInstantReplayEnabled":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_IsInstantReplayEnabled(obj.IsInstantReplayEnabled, DATA_CHANGED);
                                    }
                                    break;
                                case "ReplayAccessBadge":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_ReplayAccessBadge(obj.ReplayAccessBadge, DATA_CHANGED);
                                    }
                                    break;
                                case "AvailableFormats":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_AvailableFormats(obj.AvailableFormats, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedFormat":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_SelectedFormat(obj.SelectedFormat, DATA_CHANGED);
                                    }
                                    break;
                                case "AvailableFpsOptions":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_AvailableFpsOptions(obj.AvailableFpsOptions, DATA_CHANGED);
                                    }
                                    break;
                                case "SelectedFpsOption":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_SelectedFpsOption(obj.SelectedFpsOption, DATA_CHANGED);
                                    }
                                    break;
                                case "PreviewScaleMode":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_PreviewScaleMode(obj.PreviewScaleMode, DATA_CHANGED);
                                    }
                                    break;
                                case "FrameContentWarningText":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_FrameContentWarningText(obj.FrameContentWarningText, DATA_CHANGED);
                                    }
                                    break;
                                case "IsFrameContentWarningVisible":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_IsFrameContentWarningVisible(obj.IsFrameContentWarningVisible, DATA_CHANGED);
                                    }
                                    break;
                                case "IsRecording":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_IsRecording(obj.IsRecording, DATA_CHANGED);
                                    }
                                    break;
                                case "CaptureSignalStatusText":
                                    if(obj != null)
                                    {
                                        bindings.Update_ViewModel_CaptureSignalStatusText(obj.CaptureSignalStatusText, DATA_CHANGED);
                                    }
                                    break;
                                // Names not listed above fall through here and change nothing.
                                // Raising extra property names on the view model costs only the
                                // bindings lookup and this comparison.
                                default:
                                    break;
                            }
                        }
                    }
                }
                /// <summary>
                /// Keeps one PropertyChanged_ViewModel subscription, on the MainViewModel held in
                /// cache_ViewModel. Passing the instance already cached does nothing, so repeated
                /// calls for the same view model never stack handlers. Passing a different instance
                /// detaches the old one before attaching the new one, and passing null detaches and
                /// clears the cache.
                /// </summary>
                public void UpdateChildListeners_ViewModel(global::SelvoNor.ViewModels.MainViewModel obj)
                {
                    // This comparison decides whether anything happens at all. When obj is the
                    // cached view model, the existing subscription is left exactly as it is.
                    if (obj != this.cache_ViewModel)
                    {
                        // Unlike UpdateChildListeners_, this method clears its cache when it
                        // detaches. After a null call, the cache is null, so the comparison above
                        // treats any later non-null view model as a change and subscribes it.
                        if (this.cache_ViewModel != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)this.cache_ViewModel).PropertyChanged -= this.PropertyChanged_ViewModel;
                            // Clearing before the non-null branch means the method ends with
                            // either nothing cached and nothing attached, or exactly the new obj
                            // cached and attached.
                            this.cache_ViewModel = null;
                        }
                        if (obj != null)
                        {
                            // Storing obj here is what later lets this same instance be detached
                            // when another view model or null is passed in. Skipping this
                            // assignment would leave the handler attached with no way to remove it
                            // through this method.
                            this.cache_ViewModel = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_ViewModel;
                        }
                    }
                }
                /// <summary>
                /// Receives PropertyChanged from the AvailableFormats collection. Whatever name
                /// arrives, including a blank one, the method returns without calling anything on
                /// the bindings object. Count or indexer notifications from the collection
                /// therefore cost only the bindings lookup. Its role is to give
                /// UpdateChildListeners_ViewModel_AvailableFormats a handler to attach and detach.
                /// </summary>
                public void PropertyChanged_ViewModel_AvailableFormats(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings;
                    bindings = this.TryGetBindingObject();
                    if(bindings != null)
                    {
                        string propName = e.PropertyName;
                        // If property name is null or empty, no properties on object have been updated, nothing to do
                        if (string.IsNullOrEmpty(propName))
                        {
                        }
                        else
                        {
                            // No properties of ObservableCollection to update
                        }
                    }
                }

                /// <summary>
                /// Tracks the current AvailableFormats collection in
                /// cache_ViewModel_AvailableFormats with two subscriptions. PropertyChanged goes to
                /// the handler above, and CollectionChanged goes to
                /// CollectionChanged_ViewModel_AvailableFormats, the event that reports added,
                /// removed or replaced items. Both are attached and detached as a pair, so the two
                /// events never point at different collections.
                /// </summary>
                public void UpdateChildListeners_ViewModel_AvailableFormats(global::System.Collections.ObjectModel.ObservableCollection<global::SelvoNor.Models.MediaFormat> obj)
                {
                    // Passing the cached collection again is a no-op. Passing a new collection
                    // object, for example after the view model assigns a fresh list, moves both
                    // handlers so edits to the discarded list no longer reach this tracker.
                    if (obj != this.cache_ViewModel_AvailableFormats)
                    {
                        // ObservableCollection implements both INotifyPropertyChanged and
                        // INotifyCollectionChanged, so both casts in this method succeed for any
                        // non-null collection.
                        if (this.cache_ViewModel_AvailableFormats != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)this.cache_ViewModel_AvailableFormats).PropertyChanged -= this.PropertyChanged_ViewModel_AvailableFormats;
                            ((global::System.Collections.Specialized.INotifyCollectionChanged)this.cache_ViewModel_AvailableFormats).CollectionChanged -= this.CollectionChanged_ViewModel_AvailableFormats;
                            // Clearing here means a null obj leaves nothing attached and nothing
                            // cached. The next non-null collection is then subscribed from
                            // scratch.
                            this.cache_ViewModel_AvailableFormats = null;
                        }
                        // Only a non-null collection is cached, so
                        // cache_ViewModel_AvailableFormats is either null or the one collection
                        // that both handlers are attached to.
                        if(obj != null)
                        {
                            this.cache_ViewModel_AvailableFormats = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_ViewModel_AvailableFormats;
                            ((global::System.Collections.Specialized.INotifyCollectionChanged)obj).CollectionChanged += this.CollectionChanged_ViewModel_AvailableFormats;
                        }
                    }
                }
                /// <summary>
                /// Does the same as PropertyChanged_ViewModel_AvailableFormats, but for the
                /// AvailableFpsOptions collection of strings. No property name it receives leads to
                /// any update, so it serves only as the PropertyChanged half of the paired
                /// subscription.
                /// </summary>
                public void PropertyChanged_ViewModel_AvailableFpsOptions(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
                {
                    global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings;
                    bindings = this.TryGetBindingObject();
                    if(bindings != null)
                    {
                        string propName = e.PropertyName;
                        // If property name is null or empty, no properties on object have been updated, nothing to do
                        if (string.IsNullOrEmpty(propName))
                        {
                        }
                        else
                        {
                            // No properties of ObservableCollection to update
                        }
                    }
                }

                /// <summary>
                /// Applies the same pairing as the AvailableFormats tracker, cached in
                /// cache_ViewModel_AvailableFpsOptions. PropertyChanged goes to the empty handler,
                /// and CollectionChanged goes to CollectionChanged_ViewModel_AvailableFpsOptions.
                /// The cache is compared by reference, so clearing and refilling the same
                /// ObservableCollection keeps its subscription, while assigning a new collection
                /// object moves it.
                /// </summary>
                public void UpdateChildListeners_ViewModel_AvailableFpsOptions(global::System.Collections.ObjectModel.ObservableCollection<string> obj)
                {
                    // If the same collection object comes in again, both handlers stay attached
                    // once. Skipping this check would stack a second pair of handlers on every
                    // repeated call.
                    if (obj != this.cache_ViewModel_AvailableFpsOptions)
                    {
                        // Both handlers are removed from the old collection before the cache is
                        // cleared, because after clearing there is no reference left to detach
                        // from.
                        if (this.cache_ViewModel_AvailableFpsOptions != null)
                        {
                            ((global::System.ComponentModel.INotifyPropertyChanged)this.cache_ViewModel_AvailableFpsOptions).PropertyChanged -= this.PropertyChanged_ViewModel_AvailableFpsOptions;
                            ((global::System.Collections.Specialized.INotifyCollectionChanged)this.cache_ViewModel_AvailableFpsOptions).CollectionChanged -= this.CollectionChanged_ViewModel_AvailableFpsOptions;
                            // With the cache cleared, a null obj ends the call with no FPS
                            // collection watched.
                            this.cache_ViewModel_AvailableFpsOptions = null;
                        }
                        if(obj != null)
                        {
                            this.cache_ViewModel_AvailableFpsOptions = obj;
                            ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_ViewModel_AvailableFpsOptions;
                            ((global::System.Collections.Specialized.INotifyCollectionChanged)obj).CollectionChanged += this.CollectionChanged_ViewModel_AvailableFpsOptions;
                        }
                    }
                }
                /// <summary>
                /// Registers a callback for the IsOn dependency property of one ToggleSwitch. On
                /// every change, the callback asks the bindings object to run UpdateTwoWay_17_IsOn.
                /// The callback fires for any change to IsOn, whether it comes from a user toggle
                /// or from code setting the property, including a value set through the bindings
                /// themselves.
                /// </summary>
                public void RegisterTwoWayListener_17(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    // The token returned by RegisterPropertyChangedCallback is not kept, so
                    // nothing in this code can unregister the callback. The lambda captures this
                    // tracking object, which keeps it reachable for as long as the control holds
                    // the callback.
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, (sender, prop) => 
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings;
                        // The bindings object is fetched each time the callback fires, not once at
                        // registration. After the lookup starts yielding null, a change to the
                        // switch simply returns without updating anything.
                        bindings = this.TryGetBindingObject();
                        if(bindings != null)
                        {
                            bindings.UpdateTwoWay_17_IsOn();
                        }
                    });
                }
                /// <summary>
                /// Follows the same pattern as RegisterTwoWayListener_17 for another ToggleSwitch
                /// and routes IsOn changes to UpdateTwoWay_25_IsOn. Each call registers a separate
                /// callback, so calling this twice on one control would run UpdateTwoWay_25_IsOn
                /// twice for every toggle.
                /// </summary>
                public void RegisterTwoWayListener_25(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, (sender, prop) => 
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings;
                        bindings = this.TryGetBindingObject();
                        if(bindings != null)
                        {
                            bindings.UpdateTwoWay_25_IsOn();
                        }
                    });
                }
                /// <summary>
                /// Watches IsOn on a third ToggleSwitch and sends each change to
                /// UpdateTwoWay_71_IsOn, with the same lookup-and-return behaviour when the
                /// bindings object is unavailable.
                /// </summary>
                public void RegisterTwoWayListener_71(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, (sender, prop) => 
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings;
                        bindings = this.TryGetBindingObject();
                        if(bindings != null)
                        {
                            bindings.UpdateTwoWay_71_IsOn();
                        }
                    });
                }
                /// <summary>
                /// Watches Value on a Slider and hands each change to UpdateTwoWay_107_Value.
                /// Dragging the thumb can change Value many times, so this callback and the update
                /// it triggers run once for each intermediate value, not only when the drag ends.
                /// </summary>
                public void RegisterTwoWayListener_107(global::Microsoft.UI.Xaml.Controls.Slider sourceObject)
                {
                    // ValueProperty is the dependency property that Slider inherits from
                    // RangeBase, so the identifier is taken from RangeBase.
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, (sender, prop) => 
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings;
                        bindings = this.TryGetBindingObject();
                        if(bindings != null)
                        {
                            bindings.UpdateTwoWay_107_Value();
                        }
                    });
                }
                /// <summary>
                /// Uses the same Value callback as RegisterTwoWayListener_107 on another Slider,
                /// routed to UpdateTwoWay_110_Value. A value set in code on this slider also
                /// triggers the callback.
                /// </summary>
                public void RegisterTwoWayListener_110(global::Microsoft.UI.Xaml.Controls.Slider sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, (sender, prop) => 
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings;
                        bindings = this.TryGetBindingObject();
                        if(bindings != null)
                        {
                            bindings.UpdateTwoWay_110_Value();
                        }
                    });
                }
                /// <summary>
                /// Watches IsOn on a ToggleSwitch and calls UpdateTwoWay_113_IsOn for each change.
                /// Like the other toggles, it acts only on a change, so setting IsOn to its current
                /// value does not fire the callback.
                /// </summary>
                public void RegisterTwoWayListener_113(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, (sender, prop) => 
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings;
                        bindings = this.TryGetBindingObject();
                        if(bindings != null)
                        {
                            bindings.UpdateTwoWay_113_IsOn();
                        }
                    });
                }
                /// <summary>
                /// Routes IsOn changes of another ToggleSwitch to UpdateTwoWay_114_IsOn. The
                /// callback is tied to the control passed in, so the method must be called with the
                /// switch that the UpdateTwoWay_114_IsOn method reads from.
                /// </summary>
                public void RegisterTwoWayListener_114(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, (sender, prop) => 
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings;
                        bindings = this.TryGetBindingObject();
                        if(bindings != null)
                        {
                            bindings.UpdateTwoWay_114_IsOn();
                        }
                    });
                }
                /// <summary>
                /// Uses the same IsOn callback pattern, sending each change to
                /// UpdateTwoWay_115_IsOn through a fresh bindings lookup.
                /// </summary>
                public void RegisterTwoWayListener_115(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, (sender, prop) => 
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings;
                        bindings = this.TryGetBindingObject();
                        if(bindings != null)
                        {
                            bindings.UpdateTwoWay_115_IsOn();
                        }
                    });
                }
                /// <summary>
                /// Uses the same IsOn callback pattern for the switch routed to
                /// UpdateTwoWay_116_IsOn. Each of these listeners is independent, so a change on
                /// one switch never triggers another switch's UpdateTwoWay_ method.
                /// </summary>
                public void RegisterTwoWayListener_116(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, (sender, prop) => 
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings;
                        bindings = this.TryGetBindingObject();
                        if(bindings != null)
                        {
                            bindings.UpdateTwoWay_116_IsOn();
                        }
                    });
                }
                /// <summary>
                /// Watches SelectedItem on a ComboBox and calls UpdateTwoWay_122_SelectedItem for
                /// each change. This includes a change to null when the selection becomes empty, so
                /// the receiving method sees cleared selections as well as new ones.
                /// </summary>
                public void RegisterTwoWayListener_122(global::Microsoft.UI.Xaml.Controls.ComboBox sourceObject)
                {
                    // SelectedItemProperty is defined on Selector, the base class ComboBox
                    // inherits it from, so the identifier is taken from there.
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.Selector.SelectedItemProperty, (sender, prop) => 
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings;
                        bindings = this.TryGetBindingObject();
                        if(bindings != null)
                        {
                            bindings.UpdateTwoWay_122_SelectedItem();
                        }
                    });
                }
                /// <summary>
                /// Watches IsOn on another ToggleSwitch and sends each change to
                /// UpdateTwoWay_124_IsOn, doing nothing when the bindings lookup yields null.
                /// </summary>
                public void RegisterTwoWayListener_124(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, (sender, prop) => 
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings;
                        bindings = this.TryGetBindingObject();
                        if(bindings != null)
                        {
                            bindings.UpdateTwoWay_124_IsOn();
                        }
                    });
                }
                /// <summary>
                /// Uses the same IsOn callback for the switch routed to UpdateTwoWay_136_IsOn. Its
                /// token is discarded like the others, so this registration also lasts as long as
                /// the control keeps the callback.
                /// </summary>
                public void RegisterTwoWayListener_136(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, (sender, prop) => 
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings;
                        bindings = this.TryGetBindingObject();
                        if(bindings != null)
                        {
                            bindings.UpdateTwoWay_136_IsOn();
                        }
                    });
                }
                /// <summary>
                /// Watches Value on a third Slider and calls UpdateTwoWay_154_Value for each
                /// change, with the same per-step firing during a drag as the other sliders.
                /// </summary>
                public void RegisterTwoWayListener_154(global::Microsoft.UI.Xaml.Controls.Slider sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase.ValueProperty, (sender, prop) => 
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings;
                        bindings = this.TryGetBindingObject();
                        if(bindings != null)
                        {
                            bindings.UpdateTwoWay_154_Value();
                        }
                    });
                }
                /// <summary>
                /// Watches IsOn on the last ToggleSwitch tracked here and sends each change to
                /// UpdateTwoWay_168_IsOn. Registration should happen once per control, since every
                /// call adds another callback.
                /// </summary>
                public void RegisterTwoWayListener_168(global::Microsoft.UI.Xaml.Controls.ToggleSwitch sourceObject)
                {
                    sourceObject.RegisterPropertyChangedCallback(global::Microsoft.UI.Xaml.Controls.ToggleSwitch.IsOnProperty, (sender, prop) => 
                    {
                        global::SelvoNor.Controls.SidebarPanel.SidebarPanel_obj1_Bindings bindings;
                        bindings = this.TryGetBindingObject();
                        if(bindings != null)
                        {
                            bindings.UpdateTwoWay_168_IsOn();
                        }
                    });
                }
            }
        }
    }
}
