/*
 * Lets a user fine-tune a hearing aid's fitting by adding gain and target adjustments to a
 * snapshot taken when the model is built, then writes each committed result to the aid in the
 * background. GetLiveInteractionPoints previews an unfinished interaction for its selected
 * frequencies only. FinishInteraction adds the interaction to the running per-frequency totals and
 * passes a complete fitting to PreviewState, whose Preview step hands the points to the nested
 * save manager. The save manager mutes the aid, writes the points to the live profile and RAM,
 * reactivates the aid, and restarts itself whenever newer points arrived meanwhile. ViewIsHiding
 * detaches from the save manager and disposes of it.
 */
using DORRAVEL.Eulear.PropertyItems;
using DORRAVEL.InfoPredict;
using DORRAVEL.InfoPredict.Adjustment;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Enums;
using TorreVik.Eulear.EulearApi.Wrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading.Tasks;

namespace DORRAVEL.IHearYou4.Core.Models
{
    /// <summary>
    /// Busy state reaches the parent through the save manager's events rather than through
    /// PreviewState's steps, because UpdateHearingAidState is overridden here with no body.
    /// </summary>
    public sealed class AdvanceFineTuningModel : BaseModel<IFitting>
    {
        private readonly ConcurrentSaveManager saveManager;
        public FittingValidationContext ValidationContext { get; }
        /// <summary>
        /// Snapshot of the live fitting at construction; every adjustment is applied to this copy
        /// rather than to the aid's current fitting, so totals never compound on points that were
        /// already adjusted.
        /// </summary>
        public IFitting ReferenceFitting { get; }
        /// <summary>
        /// Running total per fitting frequency relative to ReferenceFitting, each starting at zero
        /// gain and zero target; a selected frequency that is not a key makes the dictionary
        /// indexer throw.
        /// </summary>
        public Dictionary<int, FittingAdjustment> AggregateAdjustment { get; private set; }

        public AdvanceFineTuningModel(HearingAid baseHearingAid, DORRAVEL.IHearYou.Helpers.ITaskDoer TaskDoer) :
            base(baseHearingAid, TaskDoer, baseHearingAid.LiveProfile.Fitting)
        {

            ValidationContext = baseHearingAid.LiveProfile.FittingValidationContext;

            saveManager = new ConcurrentSaveManager()
            {
                CurrentHearingAid = Aid
            };
            saveManager.BusyChanged += OnSaveManagerBusyChanged;

            ReferenceFitting = new Fitting(Aid.LiveProfile.Fitting.Values, Aid.LiveProfile.Fitting.FittingPurpose);

            AggregateAdjustment = Fitting.FittingFrequencies.ToDictionary(
                f => f,
                f => new FittingAdjustment(0, 0));
        }

        /// <summary>
        /// Adds the pending interaction to each selected frequency's total without storing it, then
        /// passes the result through PerformAdjustment; e.g. a stored gain total of 2 and an
        /// interaction gain of 3 preview the reference point adjusted by 5.
        /// </summary>
        public IList<IFittingPoint> GetLiveInteractionPoints(FineTuningInteraction interaction) =>
            interaction.SelectedFrequencies.Select(f => ValidationContext.PerformAdjustment(ReferenceFitting[f], new FittingAdjustment(
                                                    AggregateAdjustment[f].GainAdjustment + interaction.Adjustment.GainAdjustment,
                                                    AggregateAdjustment[f].TargetAdjustment + interaction.Adjustment.TargetAdjustment)))
            .ToArray();

        /// <summary>
        /// With the same numbers, the stored total becomes 5, and later interactions build on it.
        /// </summary>
        public void FinishInteraction(FineTuningInteraction interaction)
        {
            foreach (int f in interaction.SelectedFrequencies)
            {
                AggregateAdjustment[f] = new FittingAdjustment(
                AggregateAdjustment[f].GainAdjustment + interaction.Adjustment.GainAdjustment,
                AggregateAdjustment[f].TargetAdjustment + interaction.Adjustment.TargetAdjustment);
            }

            // Rebuilds every frequency from the reference plus its total, not just the selected
            // ones, so PreviewState receives a complete fitting.
            var fitting = new Fitting(AggregateAdjustment
                .Select(kv => ValidationContext.PerformAdjustment(ReferenceFitting[kv.Key], kv.Value)), ReferenceFitting.FittingPurpose);

            this.PreviewState(fitting);
        }

        protected override void Preview(IFitting oldState, IFitting newState)
        {
            // Only hands over the points; the save manager decides whether to start a sync or
            // leave them for the one already running.
            saveManager.FittingToWrite = newState.Values;

            Aid.MakeDirty();
        }


        public override void UpdateHearingAidState(BusyState state)
        {

        }

        /// <summary>
        /// Overridden with no body, so for this model ModelState is not set back to Ready and
        /// PreviewCompleted is not raised.
        /// </summary>
        protected override void OnPreviewCompleted()
        {

        }

        private void OnSaveManagerBusyChanged(object sender, BusyChangedEventArgs e)
        {
            base.UpdateHearingAidState(e.BusyLevel);
        }

        public override void ViewIsHiding()
        {
            base.ViewIsHiding();
            saveManager.BusyChanged -= OnSaveManagerBusyChanged;
            saveManager.Dispose();
        }

        /// <summary>
        /// Runs one sync at a time and keeps only the latest points. Example: setting A starts a
        /// sync, and B then C are set while it runs; after A is written, C differs from A, so a new
        /// sync writes C and B is never written.
        /// </summary>
        private class ConcurrentSaveManager
        {
            private int enqueCount;
            private int recurseCount;
            private int updateCount;
            private IEnumerable<IFittingPoint> _fittingToWrite;
            private Task CurrentSyncTask = Task.FromResult(0);
            private Tuple<DateTime> FittingWriteLock = Tuple.Create(DateTime.Now);
            private BusyState _busyLevel;

            public bool IsDisposed { get; private set; }
            public DateTime Identity => FittingWriteLock.Item1;

            public IEnumerable<IFittingPoint> FittingToWrite
            {
                get
                {
                    return _fittingToWrite;
                }
                set
                {
                    lock (FittingWriteLock)
                    {
                        _fittingToWrite = value;

                        // The statuses above Running are WaitingForChildrenToComplete and the
                        // finished states. The initial FromResult task has already run to
                        // completion, so the first set starts a sync, while a sync still awaiting
                        // reports a lower status and restarts itself.
                        if (CurrentSyncTask.Status > TaskStatus.Running)
                        {
                            ++enqueCount;
                            CurrentSyncTask = StartBackgroundSync();
                            AttachCatch(CurrentSyncTask);
                        }
                    }
                }
            }

            public BusyState BusyLevel
            {
                get
                {
                    return _busyLevel;
                }

                private set
                {
                    _busyLevel = value;
                    BusyChanged?.Invoke(this, new BusyChangedEventArgs(value));
                }
            }

            public HearingAid CurrentHearingAid { get; set; }

            public event EventHandler<BusyChangedEventArgs> BusyChanged;

            /// <summary>
            /// Called while the lock is held, so everything before the first await, including the
            /// null check and the BusyRAM event, runs under the lock; the throw faults the returned
            /// task instead of reaching the caller.
            /// </summary>
            private async Task StartBackgroundSync()
            {
                // Held for the whole sync, so a sync running when the view hides still reactivates
                // the aid it muted.
                var hearingAid = CurrentHearingAid;
                if (hearingAid == null)
                {
                    throw new NullReferenceException("ConcurrentSaveManager attempted to save with null CurrentHearingAid");
                }

                // Muting before the write keeps the aid silent while its RAM changes; the Activate
                // call near the end undoes it.
                BusyLevel = BusyState.BusyRAM;
                await Task.Run(hearingAid.Mute);

                // Captured once, so each LockCheckAndRestart call can detect a newer set by
                // reference.
                IEnumerable<IFittingPoint> fittingToWrite = FittingToWrite;

                foreach (IFittingPoint fittingPoint in fittingToWrite)
                {
                    (hearingAid.LiveProfile.Fitting as IDictionary<int, IFittingPoint>)[fittingPoint.Frequency] = fittingPoint;
                }

                await Task.Run(() =>
                {
                    hearingAid.WriteProgramToRAM(hearingAid.LiveProfile);
                });
                ++updateCount;

                // A restart after the RAM write leaves the aid muted and busy, and the next run
                // mutes it and writes again before activating.
                if (LockCheckAndRestart(fittingToWrite))
                {
                    return;
                }

                await Task.Run(hearingAid.Activate);

                if (LockCheckAndRestart(fittingToWrite))
                {
                    return;
                }

                BusyLevel = BusyState.NotBusy;

                // A last check catches points set after Activate, before this task counts as
                // finished in the setter's status check.
                LockCheckAndRestart(fittingToWrite);
            }

            private bool LockCheckAndRestart(IEnumerable<IFittingPoint> fittingToCheck)
            {
                lock (FittingWriteLock)
                {
                    // Reference comparison, matching the capture in StartBackgroundSync. Once
                    // disposed, no sync is restarted, so the running one reactivates the aid.
                    if (!IsDisposed && FittingToWrite != fittingToCheck)
                    {
                        ++recurseCount;
                        CurrentSyncTask = StartBackgroundSync();
                        AttachCatch(CurrentSyncTask);
                        return true;
                    }
                }

                return false;
            }

            private void AttachCatch(Task syncTask)
            {
                // Reading the exception marks the fault as observed; the continuation's result is
                // not used.
                syncTask.ContinueWith(faultedTask => faultedTask.Exception.InnerExceptions[0], TaskContinuationOptions.OnlyOnFaulted);
            }

            /// <summary>
            /// Clearing CurrentHearingAid makes any later sync throw in StartBackgroundSync rather
            /// than write to the aid after the view has gone; a sync already running finishes with
            /// the aid it started with.
            /// </summary>
            internal void Dispose()
            {
                lock (FittingWriteLock)
                {
                    IsDisposed = true;
                    CurrentHearingAid = null;
                    CurrentSyncTask = null;
                }
            }
        }

        public class BusyChangedEventArgs : EventArgs
        {
            public BusyChangedEventArgs(BusyState busyLevel)
            {
                BusyLevel = busyLevel;
            }

            public BusyState BusyLevel { get; }
        }

        /// <summary>
        /// Removed from builds without DEBUG; when it is compiled and the condition fails, it calls
        /// Debugger.Break and then throws.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugAssert(bool condition, string message = "Assertion failed")
        {
            if (!condition)
            {
                Debugger.Break();
                throw new Exception(message);
            }
        }
    }
}
