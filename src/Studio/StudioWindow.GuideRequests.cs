/*
 * Keeps per-source mixer settings, checks whether a scene source can be restored, reuses canvas
 * cursors, and carries a guide-feature request from the static entry point to the window.
 * OpenGuideFeature stores the request in static pending fields. It then either applies it at once
 * to the matching open window or calls Open. ApplyPendingGuideRequest consumes the request only
 * when the owner and the open window both match the view model. ClearPendingGuideRequest drops it
 * for that owner.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.CoreLogic;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;

namespace SelvoNor.Studio;

internal sealed partial class StudioWindow : UserControl
{
        /// <summary>
        /// After storing, the value is forwarded as pending audio for the first draft layer with
        /// audio whose identity matches. Past 128 entries, only keys unused by any draft, applied
        /// or library layer are removed. For example, 130 entries remove at most 2 unused keys, so
        /// the cache can stay above 128.
        /// </summary>
        void RememberSourceMixer(string identity,(float Volume,bool Monitor)value)
        {
            _sourceMixer[identity]=value;
            var editedLayer=_scene.Draft.Layers.FirstOrDefault(layer=>
                StudioSceneAudioPolicy.HasAudio(layer) && MixerIdentity(layer)==identity);
            if(editedLayer is not null) RememberPendingAudio(StudioSceneAudioRole.Source,editedLayer.RuntimeId,value.Volume,value.Monitor);
            if(_sourceMixer.Count<=128) return;
            var retained=_scene.Draft.Layers.Concat(_scene.Applied.Layers)
                .Concat(_sceneLibrary?.Scenes.SelectMany(scene=>scene.Scene.Layers)??Array.Empty<StudioSceneLayer>())
                .Select(MixerIdentity).ToHashSet(StringComparer.Ordinal);
            foreach(var item in _sourceMixer.Keys.Where(key=>!retained.Contains(key)).Take(_sourceMixer.Count-128).ToArray())
                _sourceMixer.Remove(item);
        }
        /// <summary>
        /// False when a live applied layer (nonzero epoch) uses the same Source but differs in
        /// runtime id, kind or identity.
        /// </summary>
        bool CanRestoreSceneSource(StudioSceneLayer layer)
        {
            return !_scene.Applied.Layers.Any(applied=>
                applied.Source==layer.Source && RuntimeEpoch(applied)!=0 &&
                (applied.RuntimeId!=layer.RuntimeId || applied.Kind!=layer.Kind ||
                 !string.Equals(applied.Identity,layer.Identity,StringComparison.Ordinal)));
        }
        void ShowEditCursor(InputSystemCursorShape shape)
        {
            // Each cursor shape is created once and reused afterwards.
            if(!_canvasCursors.TryGetValue(shape,out var cursor))
            {
                cursor=InputSystemCursor.Create(shape);
                _canvasCursors.Add(shape,cursor);
            }
            ProtectedCursor=cursor;
        }
        internal static void OpenGuideFeature(MainViewModel vm,V2GuideFeature feature)
        {
            _pendingGuideOwner=vm;
            _pendingGuideRequest=feature;
            // Applies immediately only when the open window belongs to this view model and is in
            // director mode.
            if(_current is {} window && !window._closed && ReferenceEquals(window._vm,vm) && vm.IsDirectorMode)
            {
                ApplyPendingGuideRequest(vm);
                App.MainWindow?.Activate();
                return;
            }
            Open(vm);
        }
        static void ApplyPendingGuideRequest(MainViewModel vm)
        {
            // If anything fails to match, the request stays pending for a later call.
            if(!ReferenceEquals(_pendingGuideOwner,vm) ||
               _pendingGuideRequest is not {} requestedFeature ||
               _current is not {} window || window._closed || !ReferenceEquals(window._vm,vm))
                return;
            _pendingGuideOwner=null;
            _pendingGuideRequest=null;
            window.RequestGuideFocus(requestedFeature);
        }
        static void ClearPendingGuideRequest(MainViewModel vm)
        {
            if(!ReferenceEquals(_pendingGuideOwner,vm)) return;
            _pendingGuideOwner=null;
            _pendingGuideRequest=null;
        }
}
