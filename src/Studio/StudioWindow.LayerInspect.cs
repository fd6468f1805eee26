/*
 * Lets the studio change or inspect one scene layer picked by its source number. UpdateLayer finds
 * the first draft layer with that source and passes the changed layer to the scene.
 * InspectLayerAsync shows a dialog with the layer's availability status and, for desktop or window
 * layers, a stored name, otherwise the layer's kind.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Windows.ApplicationModel.DataTransfer;

namespace SelvoNor.Studio {
  sealed partial class StudioWindow : UserControl {
    void UpdateLayer(int source, Func<StudioSceneLayer, StudioSceneLayer> change) {
      var layer = _scene.Draft.Layers.FirstOrDefault(item => item.Source == source);
      // With no matching layer, change is never called and the scene is left as it is.
      if (layer != null) _scene.Update(change(layer));
    }
    async Task InspectLayerAsync(int source) {
      var layer = _scene.Draft.Layers.FirstOrDefault(item => item.Source == source);
      // No dialog is shown once the window is closed.
      if (layer == null || _closed) return;
      var status = SourceUnavailable(layer) ? T("source_unavailable_ready") : T("source_available_ready");
      var dialog = new ContentDialog { XamlRoot = XamlRoot, Title = layer.Name,
        Content = new TextBlock { Text = status + "\n" + (layer.Kind is StudioSourceKind.Desktop or StudioSourceKind.Window
          ? _desktopNames.GetValueOrDefault(source, "") : layer.Kind.ToString()), TextWrapping = TextWrapping.Wrap },
        CloseButtonText = T("s_bde5f56078") };
      // The flag stays set only while the dialog is up, and finally clears it even if showing the
      // dialog throws.
      _pickerOpen = true;
      try { await DialogHelper.ShowAsync(dialog); } finally { _pickerOpen = false; }
    }
  }
}
