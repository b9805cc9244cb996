/*
 * Contract for a model that previews, saves or reverts a state of type T and raises events as the
 * state changes and completes.
 */
using System;

namespace DORRAVEL.IHearYou4.Core.Helpers
{
    /// <summary>
    /// Which way a state was completed: previewed, saved or reverted.
    /// </summary>
    public enum CompletedState { Preview, Save, Revert }
    
    public interface IModelStateManaged<T, M> where M : StateEventArgs
    {
        event EventHandler StateChanged;
        event EventHandler<M> StateCompleted;

        void RevertBackState();

        bool AnyPendingChanges(T state);

        void PreviewState(T state);
        void SaveState(T state);
        T GetOriginalState();
        T GetCurrentState();
    }
}
