/*
 * Keeps the HudOverlay's binding to the view model's LightStudioNewOpacity current by listening at
 * two levels. One set of listeners sits on the HudOverlay itself (its PropertyChanged event and a
 * callback on ViewModelProperty), and a change of view model there is pushed into the bindings
 * through Update_ViewModel. A second listener sits on the current MainViewModel's PropertyChanged
 * and refreshes the opacity value. Each handler first asks TryGetBindingObject for the bindings
 * object and does nothing when that is null; otherwise it ends with CompleteUpdate. The two
 * interfaces describe what the bindings object and its scope connector expose.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.ComponentModel;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.System;
using WinRT.Interop;

namespace SelvoNor.Controls;

public sealed partial class HudOverlay : UserControl, INotifyPropertyChanged
{
    private enum SessionState { None, Recording, Finalizing, Replay }

    private partial class HudOverlay_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector,
        IHudOverlay_Bindings
    {
        private partial class HudOverlay_obj1_BindingsTracking
        {
            /// <summary>
            /// Runs when ViewModelProperty changes on the HudOverlay it was registered on by
            /// UpdateChildListeners_, and pushes the new view model into the bindings.
            /// </summary>
            public void DependencyPropertyChanged_ViewModel(global::Microsoft.UI.Xaml.DependencyObject sender, global::Microsoft.UI.Xaml.DependencyProperty prop)
            {
                HudOverlay.HudOverlay_obj1_Bindings bindings = this.TryGetBindingObject();
                if (null != bindings)
                {
                    HudOverlay dataRoot = (sender as global::SelvoNor.Controls.HudOverlay);
                    if (null != dataRoot)
                    {
                        bindings.Update_ViewModel(dataRoot.ViewModel, DATA_CHANGED);
                    }
                    // CompleteUpdate runs even when the sender is not a HudOverlay, so a pending
                    // update is still finished.
                    bindings.CompleteUpdate(DATA_CHANGED);
                }
            }

            /// <summary>
            /// Moves the root listeners from the previous HudOverlay to obj. A null obj only
            /// detaches the old listeners and leaves dataRoot unchanged.
            /// </summary>
            public void UpdateChildListeners_(global::SelvoNor.Controls.HudOverlay obj)
            {
                HudOverlay.HudOverlay_obj1_Bindings bindings = this.TryGetBindingObject();
                if (null != bindings)
                {
                    if (null != bindings.dataRoot)
                    {
                        ((global::System.ComponentModel.INotifyPropertyChanged)bindings.dataRoot).PropertyChanged -= this.PropertyChanged_;
                        // The token was saved when the callback was registered on this same root,
                        // so it must be used before dataRoot is replaced.
                        bindings.dataRoot.UnregisterPropertyChangedCallback(global::SelvoNor.Controls.HudOverlay.ViewModelProperty, tokenDPC_ViewModel);
                    }
                    if (null != obj)
                    {
                        bindings.dataRoot = obj;
                        ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_;
                        // The new token replaces the old one; it is needed to unregister this
                        // callback on the next call.
                        tokenDPC_ViewModel = obj.RegisterPropertyChangedCallback(global::SelvoNor.Controls.HudOverlay.ViewModelProperty, DependencyPropertyChanged_ViewModel);
                    }
                }
            }

            /// <summary>
            /// Handles PropertyChanged from the cached MainViewModel. Names other than
            /// LightStudioNewOpacity update no value but still reach CompleteUpdate.
            /// </summary>
            public void PropertyChanged_ViewModel(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
            {
                HudOverlay.HudOverlay_obj1_Bindings bindings = this.TryGetBindingObject();
                if (null != bindings)
                {
                    string propName = e.PropertyName;
                    SelvoNor.ViewModels.MainViewModel dataRoot = sender as SelvoNor.ViewModels.MainViewModel;
                    // A null or empty property name means every property may have changed, so the
                    // opacity is refreshed as it would be for its own name.
                    if (string.IsNullOrEmpty(propName))
                    {
                        if (null != dataRoot)
                        {
                            bindings.Update_ViewModel_LightStudioNewOpacity(dataRoot.LightStudioNewOpacity, DATA_CHANGED);
                        }
                    }
                    else if (propName == "LightStudioNewOpacity")
                    {
                        if (null != dataRoot)
                        {
                            bindings.Update_ViewModel_LightStudioNewOpacity(dataRoot.LightStudioNewOpacity, DATA_CHANGED);
                        }
                    }

                    bindings.CompleteUpdate(DATA_CHANGED);
                }
            }

            public void UpdateChildListeners_ViewModel(global::SelvoNor.ViewModels.MainViewModel obj)
            {
                // Rewiring only when the instance differs keeps one subscription per view model,
                // so the handler is never attached twice to the same object.
                if (obj != cache_ViewModel)
                {
                    if (null != cache_ViewModel)
                    {
                        ((global::System.ComponentModel.INotifyPropertyChanged)cache_ViewModel).PropertyChanged -= this.PropertyChanged_ViewModel;
                        // The cache is cleared before any new object is attached, so a null obj
                        // leaves no stale view model behind.
                        cache_ViewModel = default(global::SelvoNor.ViewModels.MainViewModel);
                    }
                    if (null != obj)
                    {
                        cache_ViewModel = obj;
                        ((global::System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += this.PropertyChanged_ViewModel;
                    }
                }
            }
        }

        private delegate void InvokeFunctionDelegate(int phase);
    }

    private interface IHudOverlay_Bindings
    {
        void Initialize();
        void Update();
        void StopTracking();
        void DisconnectUnloadedObject(int connectionId);
    }

    private interface IHudOverlay_BindingsScopeConnector
    {
        /// <summary>
        /// Held as a WeakReference, so the reference to the parent does not keep it alive.
        /// </summary>
        global::System.WeakReference Parent { get; set; }
        bool ContainsElement(int connectionId);
        void RegisterForElementConnection(int connectionId, global::Microsoft.UI.Xaml.Markup.IComponentConnector connector);
    }
}
