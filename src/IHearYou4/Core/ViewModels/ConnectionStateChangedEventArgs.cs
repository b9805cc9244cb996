/*
 * Carries one ConnectionState, set at construction, for the checker's StateChanged notifications.
 */
using System;

namespace DORRAVEL.IHearYou4.Core.ViewModels
{
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionStateChangedEventArgs(ConnectionState currentState)
        {
            this.CurrentState = currentState;
        }

        public ConnectionState CurrentState { get; }
    }
}
