/*
 * Balances perceived loudness across frequencies by playing a stimulus at each frequency's in-situ
 * level. The starting levels come from the best source the aid has. Each previewed state plays its
 * levels in ascending frequency order, while CurrentStimulatingFreq and its event report the
 * frequency being played.
 */
using DORRAVEL.InfoPredict;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Backup;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DORRAVEL.IHearYou4.Core.Models
{
    public struct BalanceLoudnessState : IEquatable<BalanceLoudnessState>
    {
        public IReadOnlyDictionary<int, int> ICLs { get; }

        public BalanceLoudnessState(IReadOnlyDictionary<int, int> icls)
        {
            this.ICLs = icls;
        }

        /// <summary>
        /// Compares key/value pairs in enumeration order, so two states holding the same levels in
        /// a different order are not equal.
        /// </summary>
        public bool Equals(BalanceLoudnessState other)
        {
            return this.ICLs.SequenceEqual(other.ICLs);
        }
    }

    public sealed class BalanceLoudnessModel : BaseModel<BalanceLoudnessState>
    {

        public bool IsPowerAid => Aid.PlatformModel.IsHighPowerAid(Aid.Tube.Family);

        public BalanceLoudnessModel(HearingAid baseHearingAid, DORRAVEL.IHearYou.Helpers.ITaskDoer TaskDoer) :
            base(baseHearingAid, TaskDoer, new BalanceLoudnessState(GetICLs(baseHearingAid)))
        {
        }

        protected override void Preview(BalanceLoudnessState oldState, BalanceLoudnessState newState)
        {
            // Null before and after the loop tells listeners that no stimulus is playing; each
            // assignment raises StimulatingFrequencyUpdated.
            CurrentStimulatingFreq = null;
            var icls = newState.ICLs;
            foreach (var f in icls.Keys.OrderBy(k => k))
            {
                CurrentStimulatingFreq = f;
                Aid.Stimulate(f, icls[f]);
            }
            CurrentStimulatingFreq = null;
        }

        public event EventHandler StimulatingFrequencyUpdated;

        int? _stimulating;

        public int? CurrentStimulatingFreq
        {
            get { return _stimulating; }
            set
            {
                _stimulating = value;
                StimulatingFrequencyUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Static because the constructor needs the levels before the base class is constructed.
        /// The sources, in priority order, are measured ICLs once loudness balancing has run, then
        /// a prediction from SPT, then one from the audiogram, then one from a default audiogram.
        /// Each is formatted with the aid's high-power flag.
        /// </summary>
        private static IReadOnlyDictionary<int, int> GetICLs(HearingAid ha)
        {
            IReadOnlyDictionary<int, int> iclsToBalance;

            if (Fitting.CanFormatInsituDictionary(ha.IclDictionary) &&
                ha.LoudnessBalancingCounter > 0)
            {
                iclsToBalance = Fitting.FormatInsituLevels(ha.IclDictionary, ha.PlatformModel
                    .IsHighPowerAid(ha.Tube.Family));
            }
            else if (ha.SPT != null)
            {
                iclsToBalance = Fitting.FormatInsituLevels(
                    Fitting.PredictInsituFromSpt(ha.SPT),ha.PlatformModel.IsHighPowerAid(ha.Tube.Family));
            }
            else if (Fitting.CanPredictInsituFromAudiogram(ha.HtlDictionary))
            {
                iclsToBalance = Fitting.FormatInsituLevels(Fitting.PredictInsituFromAudiogram(
                    new ReadOnlyDictionary<int, int>(ha.HtlDictionary)), ha.PlatformModel.IsHighPowerAid(ha.Tube.Family));
            }
            else
            {
                iclsToBalance = Fitting.FormatInsituLevels(Fitting.PredictInsituFromAudiogram(Fitting.DefaultAudiogram), ha.PlatformModel
                    .IsHighPowerAid(ha.Tube.Family));
            }

            return iclsToBalance;
        }
    }
}
