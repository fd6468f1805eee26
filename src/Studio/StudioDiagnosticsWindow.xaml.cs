using System.Text.Json;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;

namespace SelvoNor.Studio;
