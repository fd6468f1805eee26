/*
 * Grades and states for performance diagnostics: overall health grade, thermal state, and the
 * reason for sleeping, with None when no reason applies.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Interop;
using Windows.Graphics.Capture;
using Windows.Storage;

namespace SelvoNor.Services;

public enum HealthGrade
{
    Excellent,
    Good,
    Fair,
    Poor
}

public enum ThermalState
{
    Normal,
    Fair,
    Serious,
    Critical
}

public enum SleepReason
{
    None,
    NoFrame,
    BlackFrame
}
