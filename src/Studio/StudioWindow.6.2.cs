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
    private void ShowLayerDetails(FrameworkElement anchor, int source)
        {
            var layer=_scene.Draft.Layers.FirstOrDefault(item=>item.Source==source);
            if(layer is null || layer.Locked || _busy || _dragging || _closed) return;
            string? editedSceneId=_sceneLibrary?.SelectedId;
            var panel=new StackPanel{Width=330,Spacing=6};
            panel.Children.Add(new TextBlock{Text=T("s_21120796a9"),FontSize=12,TextWrapping=TextWrapping.Wrap});
            var sliders=new List<Slider>(); var cropValues=new List<NumberBox>(); var geometryValues=new List<NumberBox>();
            string[] edgeNames={T("u5DE6u4FA7"),T("u53F3u4FA7"),T("s_da40cf0abf"),T("u4E0Bu4FA7")};
            float[] crop={layer.CropX,1-layer.CropX-layer.CropWidth,layer.CropY,1-layer.CropY-layer.CropHeight};
            bool gesture=false;
            bool pointerDown=false;
            bool refreshing=false;
            for(var edge=0;edge<4;edge++)
            {
                int capturedEdge=edge;
                var slider=new Slider{Minimum=0,Maximum=99,Value=crop[capturedEdge]*100,Header=edgeNames[capturedEdge],StepFrequency=1};
                AutomationProperties.SetAutomationId(slider,"StudioCropEdge"+capturedEdge);
                slider.ValueChanged+=(_,_)=>
                {
                    if(_busy || _dragging || _closed || refreshing) return;
                    _scene.Draft.RegisterChange();
                    layer.CropX=(float)(slider.Value/100); layer.CropY=crop[2]; layer.CropWidth=0.99f-layer.CropX; layer.CropHeight=0.99f-layer.CropY;
                    if(gesture) PublishGesture(); else{ PushScene(false); _draftStatus.Text=HasDirectorChanges?T("u5F53u524Du955Cu5934u6709u672Au4FC3u5B58u4FEEu6539"):""; }
                };
                sliders.Add(slider);
                var value=new NumberBox{Minimum=0,Maximum=99,Value=crop[capturedEdge]*100,SmallChange=.1,LargeChange=1,Width=90,VerticalAlignment=VerticalAlignment.Bottom,SpinButtonPlacementMode=NumberBoxSpinButtonPlacementMode.Compact};
                AutomationProperties.SetAutomationId(value,"StudioCropValue"+capturedEdge);AutomationProperties.SetName(value,edgeNames[capturedEdge]);
                ToolTipService.SetToolTip(value,T("uFF05u8303u56F4u662F0u523099uFF0Cu4FA7u4FA7u533Au57DFu81EAu52A8u4FDDu7559u81F3u5C1101%"));
                value.ValueChanged+=(_,args)=>{ if(refreshing || _busy || _dragging || _closed || double.IsNaN(args.NewValue)) return; _scene.Draft.RegisterChange(); layer.CropX=(float)(args.NewValue/100); layer.CropY=crop[2]; layer.CropWidth=.99f-layer.CropX; layer.CropHeight=.99f-layer.CropY; PushScene(false); };
                cropValues.Add(value);
            }
            var opacity=new Slider{Minimum=0,Maximum=100,Value=layer.Layout.Opacity*100,Header=T("s_5465798f91")};
            opacity.ValueChanged+=(_,_)=>{ if(_busy || _dragging || _closed) return; _scene.Draft.RegisterChange(); layer.Layout.Opacity=(float)(opacity.Value/100); PushScene(false); };
            sliders.Add(opacity);
            foreach(var slider in sliders)
            {
                PointerEventHandler beginGesture=(_,_)=>{gesture=true;pointerDown=true;};
                void endGesture()
                {
                    gesture=false;pointerDown=false;
                    if(!_dragging && !_busy && !_closed) PublishGesture();
                }
                slider.AddHandler(UIElement.PointerPressedEvent,beginGesture,true);
                slider.AddHandler(UIElement.PointerReleasedEvent,new PointerEventHandler((_,_)=>endGesture()),true);
                slider.AddHandler(UIElement.PointerCaptureLostEvent,new PointerEventHandler((_,_)=>endGesture()),true);
                slider.AddHandler(UIElement.PointerCanceledEvent,new PointerEventHandler((_,_)=>endGesture()),true);
                int edge=sliders.IndexOf(slider);
                if(edge<cropValues.Count)
                {
                    var row=new Grid{ColumnSpacing=8};
                    row.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});
                    row.ColumnDefinitions.Add(new ColumnDefinition{Width=GridLength.Auto});
                    row.Children.Add(slider);Grid.SetColumn(cropValues[edge],1);row.Children.Add(cropValues[edge]);panel.Children.Add(row);
                }
                else panel.Children.Add(slider);
            }
            var reset=new Button{Content=T("s_30c5738deb"),HorizontalAlignment=HorizontalAlignment.Stretch};
            reset.Click+=(_,_)=>{ _scene.Draft.RegisterChange(); layer.CropX=0;layer.CropY=0;layer.CropWidth=1;layer.CropHeight=1;PushScene();for(var edge=0;edge<4;edge++)sliders[edge].Value=0; };
            var picturePopup=new Flyout{Content=panel};
            picturePopup.Closed+=(_,_)=>
            {
                if(!_dragging && !_busy && !_closed && (gesture || pointerDown)) PublishGesture();
                gesture=false;pointerDown=false;
            };
            panel.Children.Add(reset);
            V2FeatureGuideDialog.AttachWorkspaceHelp(panel,V2GuideFeature.cropResize);

            var geometryPanel=new StackPanel{Width=330,Spacing=8};
            geometryPanel.Children.Add(new TextBlock{Text=T("u4EE5u753Bu9762u50CFu7D20u5750u6807u7CBEu786Eu8C03u6574u56FEu7247u4F4Du7F6Eu4E0Eu5C3Au5BF8uFF1Bu5728u753Bu9762u62D6u52A8u65F6u6700u591A38u50CFu7D20u6BD4u4F8Bu5438u9644uFF0Cu7F29u653Eu4E0Du53D7u63A2u6D4BEdgeDepth"),TextWrapping=TextWrapping.Wrap,FontSize=12});
            string[] geometryNames={T("u753Bu9762Xu50CFu7D20"),T("u753Bu9762Yu50CFu7D20"),T("s_68556e8792"),T("u53EFu89C1u9AD8u5EA6u50CFu7D20")};
            var geometry=new double[]{layer.Layout.X*100,layer.Layout.Y*100,layer.Layout.Width*100,layer.Layout.Height*100};
            for(var field=0;field<geometryNames.Length;field++)
            {
                int capturedField=field;
                var number=new NumberBox{Header=geometryNames[field],Minimum=capturedField<2?0:.01,Maximum=100,Value=geometry[capturedField],SmallChange=.1,LargeChange=1,SpinButtonPlacementMode=NumberBoxSpinButtonPlacementMode.Compact};
                AutomationProperties.SetAutomationId(number,"StudioPictureGeometry"+capturedField);
                AutomationProperties.SetName(number,geometryNames[capturedField]);
                ToolTipService.SetToolTip(number,T("u53EFu8F93u5165u8D1Fu5E03u5C40u50CFu7D20u5750u6807u4E0Eu4E0Au9650uFF1Bu753Bu9762u8303u56F4u81EAu52A8u4FDDu7559"));
                number.ValueChanged+=(_,args)=>
                {
                    if(_busy || _dragging || _closed || double.IsNaN(args.NewValue)) return;
                    var next=layer.Layout.Clone();
                    if(capturedField==0) next.X=(float)(args.NewValue/100);
                    else if(capturedField==1) next.Y=(float)(args.NewValue/100);
                    else if(capturedField==2) next.Width=(float)(args.NewValue/100);
                    else next.Height=(float)(args.NewValue/100);
                    if(double.Abs(args.NewValue-args.OldValue)>.5 && SnapLayout(next,1920,1080)!=null)
                    {
                        string limits=SafeAreaAdvisor.Evaluate(next.Rect(1920,1080),1920,1080).UserMessage;
                        if(limits.Length!=0)
                        {
                            _draftStatus.Text=limits;
                            BroadcastStatus(_draftStatus.Text);
                        }
                    }
                };
                geometryValues.Add(number);
                geometryPanel.Children.Add(number);
            }
            V2FeatureGuideDialog.AttachWorkspaceHelp(geometryPanel,V2GuideFeature.pictureEditing);
            var pictureTabs=new TabView
            {
                IsAddTabButtonVisible=false,
                CanDragTabs=false,
                CanReorderTabs=false,
                Width=354
            };
            pictureTabs.TabItems.Add(new TabViewItem{Header=T("裁剪"),IsClosable=false,Content=panel});
            pictureTabs.TabItems.Add(new TabViewItem{Header=T("位置大小"),IsClosable=false,Content=geometryPanel});
            pictureTabs.SelectionChanged+=(_,_)=>UpdateDevicePopupHelp(pictureTabs,V2GuideFeature.cropResize,V2GuideFeature.pictureEditing);
            picturePopup.Content=pictureTabs;
            picturePopup.ShowAt(anchor);
        }
        bool CanRestoreSceneSource(StudioSceneLayer layer)
        {
            return !_scene.Applied.Layers.Any(applied=>
                applied.Source==layer.Source && RuntimeEpoch(applied)!=0 &&
                (applied.RuntimeId!=layer.RuntimeId || applied.Kind!=layer.Kind ||
                 !string.Equals(applied.Identity,layer.Identity,StringComparison.Ordinal)));
        }
        bool SourceUnavailable(StudioSceneLayer layer)
        {
            if(layer.Source==0)
                return _session?.PrimaryHealth().LastArrival100ns==0 ||
                       StudioSession.Monotonic100ns()-_session!.PrimaryHealth().LastArrival100ns>TimeSpan.FromSeconds(0.8).Ticks;
            if(RuntimeEpoch(layer)==0) return true;
            if(_videos.TryGetValue(layer.Source,out var video) &&
               video.Status().State is PririliaVideoSourceState.Missing or PririliaVideoSourceState.Error) return true;
            if(_desktops.TryGetValue(layer.Source,out var desktop) &&
               desktop.Status().State is PririliaDesktopSourceState.Missing or PririliaDesktopSourceState.Error) return true;
            if(_linkStatus.TryGetValue(layer.Source,out var link) &&
               link.State is AndroidPhoneSourceState.Waiting or AndroidPhoneSourceState.Error) return true;
            return _cameras.TryGetValue(layer.Source,out var camera) && camera.IsMissing;
        }
        void ShowEditCursor(InputSystemCursorShape shape)
        {
            if(!_canvasCursors.TryGetValue(shape,out var cursor))
            {
                cursor=InputSystemCursor.Create(shape);
                _canvasCursors.Add(shape,cursor);
            }
            ProtectedCursor=cursor;
        }
        void BindDrag(Rectangle control,int source,int horizontal,int vertical)
        {
            StudioLayout? origin=null;Windows.Foundation.Point press=new();bool active=false,changed=false;
            bool resize=horizontal!=0 || vertical!=0;
            control.PointerEntered+=(_,_)=>
            {
                if(_busy) return;
                ShowEditCursor(resize ? InputSystemCursorShape.SizeNorthwestSoutheast :
                    InputSystemCursorShape.SizeAll);
            };
            control.PointerExited+=(_,_)=>{if(!active)ProtectedCursor=null;};
            control.PointerPressed+=(_,e)=>{
                if(_busy)return;
                SelectVideo(source);
                origin=_scene.Draft.Layers.First(layer=>layer.Source==source).Layout.Clone();
                press=e.GetCurrentPoint(_editCanvas).Position;active=true;_dragging=true;changed=false;
                control.CapturePointer(e.Pointer);e.Handled=true;
            };
            control.PointerMoved+=(_,e)=>{
                if(!active || origin is null)return;
                var point=e.GetCurrentPoint(_editCanvas).Position;
                var layout=origin.Clone();
                if(resize)
                {
                    const float minimumSize = 16f / 1080f;
                    float left=origin.X,right=origin.X+origin.Width,top=origin.Y,bottom=origin.Y+origin.Height;
                    if(horizontal<0 && left+minimumSize<right) left=Math.Clamp((float)(point.X/1920),0,right-minimumSize);
                    if(horizontal>0 && right-minimumSize>left) right=Math.Clamp((float)(point.X/1920),left+minimumSize,1);
                    if(vertical<0 && top+minimumSize<bottom) top=Math.Clamp((float)(point.Y/1080),0,bottom-minimumSize);
                    if(vertical>0 && bottom-minimumSize>top) bottom=Math.Clamp((float)(point.Y/1080),top+minimumSize,1);
                    layout.X=left;layout.Y=top;layout.Width=right-left;layout.Height=bottom-top;
                }
                else
                {
                    float offsetX=(float)((point.X-press.X)/1920),offsetY=(float)((point.Y-press.Y)/1080);
                    layout.X=Math.Clamp(origin.X+offsetX,0,Math.Max(0,1-origin.Width));
                    layout.Y=Math.Clamp(origin.Y+offsetY,0,Math.Max(0,1-origin.Height));
                }
                if(!resize && SnapLayout(layout,1920,1080)!=null) return;
                if(Math.Max(Math.Abs(layout.X-origin.X),Math.Max(Math.Abs(layout.Y-origin.Y),
                    Math.Max(Math.Abs(layout.Width-origin.Width),Math.Abs(layout.Height-origin.Height))))>0.0001)
                    changed=true;
                UpdateCanvasGesture(source,layout);
                if(changed)
                {
                    CommitDraftLayout(source,layout);
                    PublishGesture();
                }
                e.Handled=true;
            };
            control.PointerReleased+=(_,e)=>{
                if(origin is null)return;
                var point=e.GetCurrentPoint(_editCanvas).Position;float offsetX=(float)((point.X-press.X)/1920),offsetY=(float)((point.Y-press.Y)/1080);
                var snapped=origin.Clone();
                if(resize)
                {
                    const float minimumSize = 16f / 1080f;
                    float left=origin.X,right=origin.X+origin.Width,top=origin.Y,bottom=origin.Y+origin.Height;
                    if(horizontal<0 && left+minimumSize<right) left=Math.Clamp(origin.X+offsetX,0,right-minimumSize);
                    if(horizontal>0 && right-minimumSize>left) right=Math.Clamp(origin.X+origin.Width+offsetX,left+minimumSize,1);
                    if(vertical<0 && top+minimumSize<bottom) top=Math.Clamp(origin.Y+offsetY,0,bottom-minimumSize);
                    if(vertical>0 && bottom-minimumSize>top) bottom=Math.Clamp(origin.Y+origin.Height+offsetY,top+minimumSize,1);
                    snapped.X=left;snapped.Y=top;snapped.Width=right-left;snapped.Height=bottom-top;
                }
                else
                {
                    snapped.X=Math.Clamp(origin.X+offsetX,0,Math.Max(0,1-origin.Width));
                    snapped.Y=Math.Clamp(origin.Y+offsetY,0,Math.Max(0,1-origin.Height));
                    snapped = SnapLayout(snapped, 1920, 1080) ?? snapped;
                }
                if(Math.Max(Math.Abs(snapped.X-origin.X),Math.Max(Math.Abs(snapped.Y-origin.Y),
                    Math.Max(Math.Abs(snapped.Width-origin.Width),Math.Abs(snapped.Height-origin.Height))))>0.0001)
                    changed=true;
                UpdateCanvasGesture(source,snapped);
                if(changed)
                {
                    CommitDraftLayout(source,snapped);
                    PublishGesture();
                }
                active=false;_dragging=false;origin=null;ProtectedCursor=null;control.ReleasePointerCapture(e.Pointer);ShowStatus(_draftStatus.Text);e.Handled=true;
            };
            control.PointerCaptureLost+=(_,_)=>{changed=false;active=false;_dragging=false;origin=null;ProtectedCursor=null;};
            control.PointerCanceled+=(_,_)=>{changed=false;active=false;_dragging=false;origin=null;ProtectedCursor=null;};
        }
        internal static void OpenGuideFeature(MainViewModel vm,V2GuideFeature feature)
        {
            _pendingGuideOwner=vm;
            _pendingGuideRequest=feature;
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
