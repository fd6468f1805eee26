namespace SelvoNor.CoreLogic;

// The int codes the engine structs (EnhancementEngineBase, EnhancementEnginePro) carry for their
// switches and modes. Off is 0 throughout; the engine reads any nonzero switch as on.

public enum EnhancementEngineEnabled { Off = 0, On = 1 }

public enum EnhancementPictureEnabled { Off = 0, On = 1 }

public enum EnhancementPictureAutomatic { Off = 0, On = 1 }

public enum EnhancementSecondPassDetailEnabled { Off = 0, On = 1 }

public enum EnhancementOutlineVisible { Off = 0, On = 1 }

public enum EnhancementRtxTrueHdrEnabled { Off = 0, On = 1 }

public enum EnhancementPauseFgDuringCompare { Off = 0, On = 1 }

public enum EnhancementVendorFrameGen { Off = 0, On = 1 }

/// <summary>RTX frame generation duplicate removal: 0 off, 1 on.</summary>
public enum EnhancementDuplicateFrameRemoval { Off = 0, On = 1 }

/// <summary>0 shows the graph (enhanced) picture, 1 the original.</summary>
public enum EnhancementCompareMode { Off = 0, Original = 1 }

/// <summary>0 SDR; 1 and 2 are the RTX HDR input codes.</summary>
public enum EnhancementHdrInputMode { Off = 0 }

public enum EnhancementFrameGenMode { Off = 0 }

/// <summary>
/// The frame generation algorithm as the user state keeps it (0 or 1, see
/// EnhancementUserState.IsOpticalFlow): 0 is quick optical flow, 1 the blend, which reads back as
/// RIFE II. Plain ints, since the state field is an int.
/// </summary>
public static class EnhancementFrameGenAlgorithm
{
    public const int QuickFlow = 0;
    public const int Blend = 1;
    public const int RifeII = Blend;
}

/// <summary>1 is FXAA before the upscale, 2 the second pass only, 3 both.</summary>
public enum EnhancementAaPlacement { Off = 0, PreUpscale = 1, SecondPass = 2, Both = 3 }

/// <summary>Nonzero runs FXAA at the AA placement.</summary>
public enum EnhancementCleanFxaa { Off = 0, Placement = 1 }

public enum EnhancementColorEncoding { Rec709 = 0, Hlg = 1 }
