// Stand-in for the maker's DORRAVEL.Comms library (not served): the exceptions a link to a programmer or a hearing
// aid raises.
using System;
using System.IO;

namespace DORRAVEL.Comms
{
    /// <summary>
    /// A transient glitch on the link; the caller may retry.
    /// </summary>
    public class TransportException : Exception
    {
    }

    /// <summary>
    /// A set of create-device parameters did not unlock the hearing aid; the next set may.
    /// </summary>
    public class CommsUnlockFailException : Exception
    {
    }

    /// <summary>
    /// The hearing aid left its cable while it was being talked to.
    /// </summary>
    public class HearingAidDisconnectionException : IOException
    {
        public HearingAidDisconnectionException(string message)
            : base(message)
        {
        }
    }
}
