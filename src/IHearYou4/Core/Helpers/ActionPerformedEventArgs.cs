/*
 * Event arguments that carry a struct value naming the action performed. The static ForAction lets
 * callers skip the type argument, since T is inferred from the value.
 */
using System;

namespace DORRAVEL.IHearYou4.Core.Helpers
{
    public static class ActionPerformedEventArgs
    {
        public static ActionPerformedEventArgs<T> ForAction<T>(T performedAction) where T : struct
        {
            return new ActionPerformedEventArgs<T>(performedAction);
        }
    }

    public class ActionPerformedEventArgs<T> : EventArgs where T: struct
    {
        public T PerformedAction { get; }

        public ActionPerformedEventArgs(T performedAction)
        {
            PerformedAction = performedAction;
        }
    }
}
