using System.Runtime.CompilerServices;
using SelvoNor.Views;
using Windows.System;

namespace SelvoNor.Studio;
