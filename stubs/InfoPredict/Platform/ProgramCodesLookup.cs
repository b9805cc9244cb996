// Stand-in for the maker's DORRAVEL.InfoPredict library (not served): which program code sits in which program slot,
// kept in the MDA record.
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.Models.Fitting;

namespace DORRAVEL.InfoPredict.Platform
{
    /// <summary>
    /// The program code of each slot of one aid, read from and written to its MDA record, so a
    /// saved code comes back at the next connect.
    /// </summary>
    public class ProgramCodesLookup
    {
        private readonly Model model;
        private readonly Mda mda;

        public ProgramCodesLookup(Model model, Mda mda)
        {
            this.model = model;
            this.mda = mda;
        }

        /// <summary>
        /// Every slot the model has.
        /// </summary>
        public IEnumerable<ProgramSlotKey> ProgramSlotsSupported =>
            Enumerable.Range(0, model.ProgramSlotCount).Select(ProgramSlotKey.FromIndex).ToList();

        /// <summary>
        /// Slots read at every connect even when not enabled: none on the simulated models.
        /// </summary>
        public IEnumerable<ProgramSlotKey> ExtraProgramsSlotsToRead => Enumerable.Empty<ProgramSlotKey>();

        public ProgramCode this[ProgramSlotKey slot]
        {
            get => mda.GetProgramCode(slot.Index);
            set => mda.SetProgramCode(slot.Index, value);
        }

        /// <summary>
        /// True for every slot the model has, when the model has voice prompts.
        /// </summary>
        public bool ProgramSlotSupportsVoicePrompt(ProgramSlotKey slot)
        {
            return model.HasVoicePrompts && slot.Index < model.ProgramSlotCount;
        }
    }
}
