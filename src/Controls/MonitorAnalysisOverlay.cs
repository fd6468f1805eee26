/*
 * Overlays a live preview with zebra or focus-peaking masks and a scope card showing a histogram,
 * waveform, RGB parade or vectorscope. While the control is loaded and a feature is enabled, a 250
 * ms timer calls SampleAsync. Each tick copies a small frame, either from the native capture core
 * or from the static software sample, and analyzes it on the thread pool. The result is kept and
 * drawn only if the epoch and state are unchanged. Property changes and Configure bump _epoch, so
 * analyses still in flight are thrown away.
 */
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Interop;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;

namespace SelvoNor.Controls;
public sealed partial class MonitorAnalysisOverlay : Canvas
{
    /// <summary>
    /// Settings keys. The scope value is an int that Draw clamps to 0..4, where 0 means off. The
    /// threshold defaults to 230 and is clamped to 0..255.
    /// </summary>
    public const string ScopeKey = "monitor.analysis.scope.v1", ZebraKey = "monitor.analysis.zebra.v1", PeakKey = "monitor.analysis.peaking.v1", ThresholdKey = "monitor.analysis.threshold.v1";
    public static readonly DependencyProperty SourceWidthProperty = DependencyProperty.Register(nameof(SourceWidth), typeof(int), typeof(MonitorAnalysisOverlay), new PropertyMetadata(0, Changed));
    public static readonly DependencyProperty SourceHeightProperty = DependencyProperty.Register(nameof(SourceHeight), typeof(int), typeof(MonitorAnalysisOverlay), new PropertyMetadata(0, Changed));
    public static readonly DependencyProperty PreviewStretchProperty = DependencyProperty.Register(nameof(PreviewStretch), typeof(Stretch), typeof(MonitorAnalysisOverlay), new PropertyMetadata(Stretch.Uniform, Changed));
    public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(MonitorAnalysisOverlay), new PropertyMetadata(false, Changed));
    public static readonly DependencyProperty IsProUnlockedProperty = DependencyProperty.Register(nameof(IsProUnlocked), typeof(bool), typeof(MonitorAnalysisOverlay), new PropertyMetadata(false, Changed));
    public static readonly DependencyProperty IsMirroredProperty = DependencyProperty.Register(nameof(IsMirrored), typeof(bool), typeof(MonitorAnalysisOverlay), new PropertyMetadata(false, Changed));
    /// <summary>
    /// Static state shared by every overlay instance. The feed flag and the latest software sample
    /// are read and written under FeedLock.
    /// </summary>
    static readonly object FeedLock = new(); static volatile bool _feedEnabled; static Sample? _software; static long _softwareReadTime;
    /// <summary>
    /// _epoch is a generation counter: SampleAsync records it before awaiting and drops its result
    /// if it has changed. _busy stops a new tick from starting a second analysis while one is still
    /// running.
    /// </summary>
    readonly DispatcherQueueTimer _timer; bool _busy, _loaded; long _epoch; MonitorAnalysis? _result;
    static event Action? SettingsChanged;
    public static void NotifySettingsChanged() => SettingsChanged?.Invoke();
    public static bool SoftwareSamplingEnabled => _feedEnabled;
    public MonitorAnalysisOverlay(){IsHitTestVisible=false;_timer=DispatcherQueue.CreateTimer();_timer.Interval=TimeSpan.FromMilliseconds(250);_timer.Tick+=async(_,_)=>await SampleAsync();
        // Loaded subscribes to the static SettingsChanged event and Unloaded removes that handler.
        // Unloaded also stops the timer, bumps the epoch and clears the shared feed.
        Loaded+=(_,_)=>{_loaded=true;SettingsChanged+=Configure;Configure();};Unloaded+=(_,_)=>{_loaded=false;SettingsChanged-=Configure;_timer.Stop();_epoch++;lock(FeedLock){_feedEnabled=false;_software=null;}Children.Clear();};SizeChanged+=(_,_)=>Draw();}
    public bool IsMirrored{get=>(bool)GetValue(IsMirroredProperty);set=>SetValue(IsMirroredProperty,value);}
    public int SourceWidth{get=>(int)GetValue(SourceWidthProperty);set=>SetValue(SourceWidthProperty,value);}
    public int SourceHeight{get=>(int)GetValue(SourceHeightProperty);set=>SetValue(SourceHeightProperty,value);}
    public Stretch PreviewStretch{get=>(Stretch)GetValue(PreviewStretchProperty);set=>SetValue(PreviewStretchProperty,value);}
    public bool IsActive{get=>(bool)GetValue(IsActiveProperty);set=>SetValue(IsActiveProperty,value);}    public bool IsProUnlocked{get=>(bool)GetValue(IsProUnlockedProperty);set=>SetValue(IsProUnlockedProperty,value);}
    /// <summary>
    /// Any property change discards the current result. IsProUnlocked runs the full Configure
    /// because it decides whether the feed is on at all.
    /// </summary>
    static void Changed(DependencyObject d,DependencyPropertyChangedEventArgs e){var a=(MonitorAnalysisOverlay)d;a._epoch++;a._result=null;if(e.Property==IsProUnlockedProperty){a.Configure();return;}a.Draw();}
    /// <summary>
    /// Analysis is enabled only when Pro is unlocked and at least one feature is set: a nonzero
    /// scope, zebra or peaking.
    /// </summary>
    void Configure(){_epoch++;_result=null;Draw();bool e=IsProUnlocked&&(AppSettings.Instance.Get<int>(ScopeKey,0)!=0||AppSettings.Instance.Get<bool>(ZebraKey,false)||AppSettings.Instance.Get<bool>(PeakKey,false));lock(FeedLock){_feedEnabled=e;_software=null;_softwareReadTime=0;}
        try{CaptureCore.cc_set_monitor_analysis_enabled(e?1:0);}catch(Exception ex){Helpers.Logger.Log("Monitoring",ex.Message);}if(e&&_loaded)_timer.Start();else _timer.Stop();}
    /// <summary>
    /// When not capturing, the software sample is returned only if it is less than 800 ms old and
    /// its Current callback returns true. Otherwise the native sample is copied into a 256x144
    /// buffer and rejected on a nonzero return code or out-of-range size. It is then trimmed, so a
    /// 160x90 sample yields 14400 pixels.
    /// </summary>
    static unsafe Sample? Copy(){if(CaptureCore.cc_is_capturing()==0){Sample? s;lock(FeedLock)s=_software;return s!=null&&Environment.TickCount64-s.Time<800&&(s.Current?.Invoke()??false)?s:null;}var p=new uint[256*144];int w=0,h=0;ulong g=0,t=0;fixed(uint* q=p)if(CaptureCore.cc_copy_monitor_sample(q,p.Length,&w,&h,&g,&t)!=0||w<1||w>256||h<1||h>144)return null;Array.Resize(ref p,w*h);return new(p,w,h,g,(long)t);}
    /// <summary>
    /// Settings are read on the UI thread before Task.Run. After analysis, freshness is checked
    /// again: the sample must be under 800 ms old and pass its Current callback, or for native
    /// samples still match the core's generation while capture runs.
    /// </summary>
    async Task SampleAsync(){if(_busy||!_loaded)return;if(!IsActive||!IsProUnlocked){_result=null;Draw();return;}_busy=true;long e=_epoch;bool zebra=AppSettings.Instance.Get<bool>(ZebraKey,false),peak=AppSettings.Instance.Get<bool>(PeakKey,false);int th=Math.Clamp(AppSettings.Instance.Get<int>(ThresholdKey,230),0,255);try{var s=await Task.Run(Copy);var r=s==null?null:await Task.Run(()=>MonitorAnalysis.Analyze(s.Pixels,s.W,s.H,zebra,th,peak,40));if(_loaded&&IsActive&&IsProUnlocked&&e==_epoch){bool c=s!=null&&Environment.TickCount64-s.Time<800L&&(s.Current!=null?s.Current():s.Generation==CaptureCore.cc_get_monitor_generation()&&CaptureCore.cc_is_capturing()!=0);_result=c?r:null;Draw();}}catch(Exception ex){_result=null;Draw();Helpers.Logger.Log("Monitoring",ex.Message);}finally{_busy=false;}}
    /// <summary>
    /// Converts ARGB values to premultiplied BGRA bytes. For example, 0x80FF0000 has a=128 and
    /// becomes B=0, G=0, R=255*128/255=128, A=128.
    /// </summary>
    static WriteableBitmap Bitmap(uint[] pixels,int w,int h){var b=new WriteableBitmap(w,h);var bytes=new byte[w*h*4];for(int i=0;i<pixels.Length;i++){uint p=pixels[i];int a=(int)(p>>24);bytes[i*4]=(byte)((p&255)*a/255);bytes[i*4+1]=(byte)((p>>8&255)*a/255);bytes[i*4+2]=(byte)((p>>16&255)*a/255);bytes[i*4+3]=(byte)a;}using(var s=b.PixelBuffer.AsStream())s.Write(bytes);b.Invalidate();return b;}
    /// <summary>
    /// Builds a plot 64 rows high: 192 columns for the parade's three 64-column panels, 64
    /// otherwise. Histogram bars are scaled to the largest bin, so a bin of 100 with a maximum of
    /// 200 fills rows 63 down to 32. Other scopes use 4096 cells per channel with brightness
    /// 64+count*191/max, capped at 255. The vectorscope also gets grey axes at row 32 and column
    /// 32.
    /// </summary>
    static uint[] Plot(MonitorAnalysis a,int scope,out int width){width=scope==3?192:64;var p=Enumerable.Repeat(0xFF101018U,width*64).ToArray();if(scope==1){int m=Math.Max(1,a.Histogram.Max());for(int x=0;x<64;x++)for(int y=63;y>=64-a.Histogram[x]*64/m;y--)p[y*64+x]=0xFFD8E6EEU;}else{var d=scope==3?a.Parade:scope==2?a.Waveform:a.Vectorscope;int n=scope==3?3:1;int m=Math.Max(1,d.Max());for(int c=0;c<n;c++)for(int i=0;i<4096;i++)if(d[c*4096+i]>0){uint v=(uint)Math.Min(255,64+d[c*4096+i]*191/m),col=n==1?v<<8:c==0?v<<16:c==1?v<<8:v;p[i/64*width+c*64+i%64]=0xFF000000U|col;}if(scope==4)for(int i=0;i<64;i++){p[2048+i]=0xFF777777U;p[i*64+32]=0xFF777777U;}}return p;}
    /// <summary>
    /// Rebuilds every child on each call. The mask is laid over the source rectangle that
    /// GuideGeometry computes for the current stretch mode. The card's width is 45% of the control,
    /// clamped to 120..220, and it sits near the bottom-left.
    /// </summary>
    void Draw(){Children.Clear();Clip=new RectangleGeometry{Rect=new(0,0,ActualWidth,ActualHeight)};if(!IsActive||!IsProUnlocked||ActualWidth<=0||ActualHeight<=0)return;int scope=Math.Clamp(AppSettings.Instance.Get<int>(ScopeKey,0),0,4);var a=_result;if(a!=null){string s=PreviewStretch==Stretch.UniformToFill?"fill":PreviewStretch==Stretch.Fill?"stretch":"fit";var g=GuideGeometry.Layout(ActualWidth,ActualHeight,SourceWidth,SourceHeight,s,GuideConfiguration.Off);if(g!=null&&(AppSettings.Instance.Get<bool>(ZebraKey,false)||AppSettings.Instance.Get<bool>(PeakKey,false))){var i=new Image{Source=Bitmap(a.Mask,a.Width,a.Height),Width=g.Source.Width,Height=g.Source.Height,Stretch=Stretch.Fill};if(IsMirrored){i.RenderTransformOrigin=new Point(.5,.5);i.RenderTransform=new ScaleTransform{ScaleX=-1};}Canvas.SetLeft(i,g.Source.X);Canvas.SetTop(i,g.Source.Y);Children.Add(i);}}if(scope!=0){var panel=new StackPanel{Spacing=3,Width=Math.Min(220,Math.Max(120,ActualWidth*.45))};panel.Children.Add(new TextBlock{Text=L10n.L(new[]{"analysis/off","analysis/histogram","analysis/waveform","analysis/parade","analysis/vector"}[scope]),Foreground=new SolidColorBrush(Microsoft.UI.Colors.White),FontSize=12});if(a!=null){var p=Plot(a,scope,out int pw);panel.Children.Add(new Image{Source=Bitmap(p,pw,64),Height=88,Stretch=Stretch.Fill});}else panel.Children.Add(new TextBlock{Text=L10n.L("analysis/waiting"),Foreground=new SolidColorBrush(Microsoft.UI.Colors.White),FontSize=11});panel.Children.Add(new TextBlock{Text=L10n.L("analysis/source"),Foreground=new SolidColorBrush(Microsoft.UI.Colors.White),FontSize=9,TextWrapping=TextWrapping.Wrap});var card=new Border{Child=panel,Padding=new(8),Background=new SolidColorBrush(Microsoft.UI.Colors.Black){Opacity=.78},CornerRadius=new(8)};Canvas.SetLeft(card,8);Canvas.SetTop(card,Math.Max(8,ActualHeight-140));Children.Add(card);}}
    /// <summary>
    /// Time is an Environment.TickCount64 value in milliseconds. Current is an optional validity
    /// check, supplied for software samples.
    /// </summary>
    private sealed record Sample(uint[] Pixels,int W,int H,ulong Generation,long Time,Func<bool>? Current=null);
}
