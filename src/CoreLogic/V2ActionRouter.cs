/*
 * Guide features, guide milestones and toolbar layout widths; the feature and milestone members
 * are lower camel case, so ToString returns those exact spellings.
 */
using Microsoft.UI.Input;

namespace SelvoNor.CoreLogic;

public enum V2GuideFeature
{
    director,
    pictureEditing,
    mediaSources,
    audioMix,
    output,
    link,
    lightStudio,
    membership,
    previewWindows,
    deviceSetup,
    scenes,
    draftPublish,
    cropResize,
    videoPlayback,
    microphone,
    systemAudio,
    localMonitor,
    outputQuality,
    globalRecording,
    liveStreaming,
    webPurchase,
    concurrentOutputs,
    independentAudio,
    virtualCamera
}

public enum V2GuideMilestone
{
    opened,
    learned
}

public enum ToolbarLayoutMode
{
    Wide,
    Compact,
    Narrow
}
