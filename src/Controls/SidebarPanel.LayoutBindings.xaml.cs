/*
 * Ties the visibility of sidebar elements, and one button's content, to properties of the
 * SidebarPanel itself through one-way bindings. BindSidebarLayout walks the element fields and
 * hands each one to BindToPanel, which builds a binding whose source is this panel. Because the
 * panel implements INotifyPropertyChanged, raising a change for a bound property name updates the
 * element. The fields must be assigned before BindSidebarLayout runs, because a null field is
 * skipped and stays unbound.
 */
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using System.ComponentModel;
using Windows.System;
using CommunityToolkit.WinUI.Controls;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using SelvoNor.Views;
using Windows.Storage.Pickers;
using IOPath = System.IO.Path;

namespace SelvoNor.Controls
{
    public sealed partial class SidebarPanel : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// BindSidebarLayout binds the element held in each of these fields; if a field is later
        /// replaced, the new element does not get that binding.
        /// </summary>
        private Button monitoringToolsButton;
        private Border statusCard;
        private V21CaptureQuickCardsPanel quickCardsPanel;
        private Expander singleViewExpander1;
        private Expander singleViewExpander2;
        private Border directorCard;
        private Expander singleViewExpander3;
        private Expander singleViewExpander4;
        private Expander legacyHighlightExpander;
        private TextBlock directorHint1;
        private TextBlock directorHint2;
        private StackPanel singleViewPanel;
        private StackPanel legacyHighlightPanel;
        private TextBlock directorHint3;

        private void BindSidebarLayout()
        {
            // The button shares SingleViewVisibility with the quick cards, the single-view
            // expanders and the single-view panel, so all of them show or hide together.
            BindToPanel(monitoringToolsButton, UIElement.VisibilityProperty, nameof(SingleViewVisibility), BindingMode.OneWay);
            BindToPanel(monitoringToolsButton, ContentControl.ContentProperty, nameof(MonitoringToolsText), BindingMode.OneWay);
            BindToPanel(statusCard, UIElement.VisibilityProperty, nameof(StatusCardVisibility), BindingMode.OneWay);
            BindToPanel(quickCardsPanel, UIElement.VisibilityProperty, nameof(SingleViewVisibility), BindingMode.OneWay);
            // This expander is bound OneWay, so like its siblings it follows later switches
            // between single-view and director mode.
            BindToPanel(singleViewExpander1, UIElement.VisibilityProperty, nameof(SingleViewVisibility), BindingMode.OneWay);
            BindToPanel(singleViewExpander2, UIElement.VisibilityProperty, nameof(SingleViewVisibility), BindingMode.OneWay);
            // Director-mode elements bind DirectorVisibility instead of SingleViewVisibility, so
            // the two groups are driven by separate properties.
            BindToPanel(directorCard, UIElement.VisibilityProperty, nameof(DirectorVisibility), BindingMode.OneWay);
            BindToPanel(singleViewExpander3, UIElement.VisibilityProperty, nameof(SingleViewVisibility), BindingMode.OneWay);
            BindToPanel(singleViewExpander4, UIElement.VisibilityProperty, nameof(SingleViewVisibility), BindingMode.OneWay);
            // The legacy highlight expander and panel follow their own property,
            // SingleViewLegacyHighlightVisibility, not the plain single-view one.
            BindToPanel(legacyHighlightExpander, UIElement.VisibilityProperty, nameof(SingleViewLegacyHighlightVisibility), BindingMode.OneWay);
            BindToPanel(directorHint1, UIElement.VisibilityProperty, nameof(DirectorVisibility), BindingMode.OneWay);
            BindToPanel(directorHint2, UIElement.VisibilityProperty, nameof(DirectorVisibility), BindingMode.OneWay);
            BindToPanel(singleViewPanel, UIElement.VisibilityProperty, nameof(SingleViewVisibility), BindingMode.OneWay);
            BindToPanel(legacyHighlightPanel, UIElement.VisibilityProperty, nameof(SingleViewLegacyHighlightVisibility), BindingMode.OneWay);
            BindToPanel(directorHint3, UIElement.VisibilityProperty, nameof(DirectorVisibility), BindingMode.OneWay);
        }

        /// <summary>
        /// The callers use nameof, so each path names a real property at compile time, but the
        /// binding still resolves the path as a string at run time.
        /// </summary>
        private void BindToPanel(FrameworkElement target, DependencyProperty property, string path, BindingMode mode)
        {
            // The null-conditional call turns a missing target into a silent no-op instead of an
            // exception.
            target?.SetBinding(property, new Binding
            {
                Source = this,
                Path = new PropertyPath(path),
                Mode = mode
            });
        }
    }
}
