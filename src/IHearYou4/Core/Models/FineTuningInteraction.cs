/*
 * Immutable value pairing a set of selected frequencies with a FittingAdjustment built from a gain
 * step and a target step.
 */
using DORRAVEL.InfoPredict.Adjustment;
using System.Collections.Generic;
using System.Linq;

namespace DORRAVEL.IHearYou4.Core.Models
{
    public struct FineTuningInteraction
    {
        private readonly IEnumerable<int> selectedFrequencies;
        /// <summary>
        /// A default-constructed struct has a null field. The property therefore returns an empty
        /// sequence instead of null.
        /// </summary>
        public IEnumerable<int> SelectedFrequencies { get { return selectedFrequencies ?? Enumerable.Empty<int>(); } }
        public FittingAdjustment Adjustment { get; }
        public FineTuningInteraction(
            IEnumerable<int> selectedFrequencies,
            int gainStep, int targetStep)
        {
            Adjustment = new FittingAdjustment(gainStep, targetStep);
            this.selectedFrequencies = selectedFrequencies;
        }
    }
}
