/*
 * Builds overlay geometry for a preview view. GuideGeometry places the source frame inside the
 * view by fit, fill or stretch, then adds grid lines, safe-area boxes, a center cross and matte
 * masks in view coordinates. ScanlineGeometry and LCDGridGeometry clip a source rect to the view
 * and fill it with evenly spaced lines. Invalid input yields null or an empty list rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

public sealed record GuideLayout(GuideRect Source,List<GuideSegment> Lines,List<GuideRect> Masks);

public static class GuideGeometry {
    public static GuideLayout? Layout(double width,double height,double sourceWidth,double sourceHeight,string mode,GuideConfiguration config)
    {
        // Null results come from an invalid config, any non-finite or non-positive size, or an
        // unknown mode.
        if(!config.IsValid||new[]{width,height,sourceWidth,sourceHeight}.Any(v=>!double.IsFinite(v)||v<=0)||mode is not("fit"or"fill"or"stretch"))return null;
        // Fill takes the larger ratio so the frame covers the view, and fit takes the smaller. For
        // a 1000x1000 source in a 1920x1080 view, fit scales by 1.08 to 1080x1080, and fill scales
        // by 1.92 to 1920x1920.
        var scale=mode=="fill"?Math.Max(width/sourceWidth,height/sourceHeight):Math.Min(width/sourceWidth,height/sourceHeight);
        var drawWidth=mode=="stretch"?width:sourceWidth*scale;
        var drawHeight=mode=="stretch"?height:sourceHeight*scale;
        if(!double.IsFinite(drawWidth)||!double.IsFinite(drawHeight))return null;
        // The frame is centered. In fill mode the offsets go negative, so the frame overflows the
        // view, for example Y=-420 above.
        var source=new GuideRect((width-drawWidth)/2,(height-drawHeight)/2,drawWidth,drawHeight);
        var layout=new GuideLayout(source,new(),new());
        void Line(double x1,double y1,double x2,double y2)=>layout.Lines.Add(new(new(x1,y1),new(x2,y2)));
        void Box(GuideRect b){Line(b.X,b.Y,b.Right,b.Y);Line(b.Right,b.Y,b.Right,b.Bottom);Line(b.Right,b.Bottom,b.X,b.Bottom);Line(b.X,b.Bottom,b.X,b.Y);}
        if(config.Grid is 1 or 2) {
            // Grid 1 splits the frame at thirds. Grid 2 splits it at about 0.382 and 0.618, the
            // golden ratio.
            var relative=config.Grid==1?1.0/3:1/(1+1.618033988749895);
            foreach(var p in new[]{relative,1-relative}) {
                Line(source.X+drawWidth*p,source.Y,source.X+drawWidth*p,source.Bottom);
                Line(source.X,source.Y+drawHeight*p,source.Right,source.Y+drawHeight*p);
            }
        } else if(config.Grid==3) { Line(source.X,source.Y,source.Right,source.Bottom);Line(source.Right,source.Y,source.X,source.Bottom); }
        // Safe is a bit mask. Bit 1 adds a 90% box and bit 2 an 80% box, and both boxes can appear
        // together.
        foreach(var (bit,ratio)in new[]{(1,.9),(2,.8)})
            if((config.Safe&bit)!=0) Box(new(source.X+drawWidth*(1-ratio)/2,source.Y+drawHeight*(1-ratio)/2,drawWidth*ratio,drawHeight*ratio));
        if(config.Center) { var s=Math.Min(drawWidth,drawHeight)*.025;Line(source.MidX-s,source.MidY,source.MidX+s,source.MidY);Line(source.MidX,source.MidY-s,source.MidX,source.MidY+s); }
        if(config.Matte!=0) {
            // Matte indexes a width/height ratio, and 0 means no matte. Ratio 2.39 in a 1920x1080
            // frame gives a 1920x803.3 area with 138.3-high bars.
            var ratio=new[]{0.0,1,.8,.5625,2.39}[config.Matte];
            var w=Math.Min(drawWidth,drawHeight*ratio);var h=Math.Min(drawHeight,drawWidth/ratio);
            var area=new GuideRect(source.MidX-w/2,source.MidY-h/2,w,h);
            // Zero-size bars are dropped, so a matte that matches the frame adds no masks.
            layout.Masks.AddRange(new[]{new GuideRect(source.X,source.Y,drawWidth,area.Y-source.Y),new GuideRect(source.X,area.Bottom,drawWidth,source.Bottom-area.Bottom),new GuideRect(source.X,area.Y,area.X-source.X,h),new GuideRect(area.Right,area.Y,source.Right-area.Right,h)}.Where(b=>b.Width>0&&b.Height>0));Box(area);
        }
        return layout;
    }
}
/// <summary>
/// Spacing is at least 4 and there are at most 360 lines. A 1080-high rect gives spacing 4 and 270
/// lines.
/// </summary>
public static class ScanlineGeometry{public static IReadOnlyList<GuideSegment>Lines(GuideRect source,double width,double height){if(new[]{source.X,source.Y,source.Width,source.Height,width,height}.Any(v=>!double.IsFinite(v))||width<=0||height<=0)return Array.Empty<GuideSegment>();var x1=Math.Max(0,source.X);var x2=Math.Min(width,source.Right);var y1=Math.Max(0,source.Y);var y2=Math.Min(height,source.Bottom);if(x2<=x1||y2<=y1)return Array.Empty<GuideSegment>();var spacing=Math.Max(4,(y2-y1)/360);var count=Math.Min(360,(int)Math.Ceiling((y2-y1)/spacing));return Enumerable.Range(0,count).Select(i=>new GuideSegment(new(x1,y1+i*spacing),new(x2,y1+i*spacing))).ToArray();}}
/// <summary>
/// The pitch follows the longer side and is at least 6. Rows and columns are each capped at 360.
/// </summary>
public static class LCDGridGeometry{public static IReadOnlyList<GuideSegment>Lines(GuideRect source,double width,double height){if(new[]{source.X,source.Y,source.Width,source.Height,width,height}.Any(v=>!double.IsFinite(v))||width<=0||height<=0)return Array.Empty<GuideSegment>();var x1=Math.Max(0,source.X);var x2=Math.Min(width,source.Right);var y1=Math.Max(0,source.Y);var y2=Math.Min(height,source.Bottom);if(x2<=x1||y2<=y1)return Array.Empty<GuideSegment>();var pitch=Math.Max(6,Math.Max(x2-x1,y2-y1)/360);var rows=Math.Min(360,(int)Math.Ceiling((y2-y1)/pitch));var columns=Math.Min(360,(int)Math.Ceiling((x2-x1)/pitch));return Enumerable.Range(0,rows).Select(i=>new GuideSegment(new(x1,y1+i*pitch),new(x2,y1+i*pitch))).Concat(Enumerable.Range(0,columns).Select(i=>new GuideSegment(new(x1+i*pitch,y1),new(x1+i*pitch,y2)))).ToArray();}}
