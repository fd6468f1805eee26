using System.Runtime.Versioning;

namespace SelvoNor.Studio;
