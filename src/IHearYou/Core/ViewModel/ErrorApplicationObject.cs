/*
 * Forwards reported error messages to subscribers on the main thread through ErrorReported,
 * wrapping each message in ErrorEventArgs.
 */
using System;
using DORRAVEL.IHearYou.Core;
using MvvmCross.Platform.Core;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class ErrorApplicationObject : MvxMainThreadDispatchingObject, IErrorReporter, IErrorSource
    {
        public void ReportError(string error)
        {
            // With no subscribers, nothing is dispatched.
            if (this.ErrorReported != null)
            {
                // Checked again inside the dispatched action because handlers may unsubscribe
                // before it runs.
                this.InvokeOnMainThread(() => this.ErrorReported?.Invoke(this, new ErrorEventArgs(error)));
            }
        }

        public event EventHandler<ErrorEventArgs> ErrorReported;
    }

    public class ErrorEventArgs : EventArgs
    {
        public string Message { get; private set; }

        public ErrorEventArgs(string message)
        {
            Message = message;
        }
    }
}
