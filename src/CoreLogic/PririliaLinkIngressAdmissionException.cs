/*
 * Reports an ingress admission failure as an InvalidOperationException with only a message.
 */
using System;

namespace SelvoNor.CoreLogic;

internal sealed class PririliaLinkIngressAdmissionException : InvalidOperationException
{
    public PririliaLinkIngressAdmissionException(string message) : base(message)
    {
    }
}
