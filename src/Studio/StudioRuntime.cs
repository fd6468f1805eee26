using Windows.Graphics.Capture;
using SelvoNor.CoreLogic;
using SelvoNor.Interop;
using SelvoNor.Services;

namespace SelvoNor.Studio;
