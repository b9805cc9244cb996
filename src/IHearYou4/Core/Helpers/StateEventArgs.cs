using System;

namespace DORRAVEL.IHearYou4.Core.Helpers
{
    /// <summary>
    /// Class metadata for the OnStateCompleted event
    /// </summary>
    public class StateEventArgs : EventArgs
    {
        /// <summary>
        /// The completed state carried to handlers of the event.
        /// </summary>
        public CompletedState state;

        public StateEventArgs(CompletedState currentStateCompleted)
        {
            state = currentStateCompleted;
        }
    }

}
