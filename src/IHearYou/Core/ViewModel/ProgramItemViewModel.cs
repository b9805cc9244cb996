namespace DORRAVEL.IHearYou.Core.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using DORRAVEL.IHearYou.Backup;
    using DORRAVEL.IHearYou.Core.DataModel;
    using DORRAVEL.IHearYou.Core.Enums;
    using DORRAVEL.IHearYou.Core.Helpers;
    using DORRAVEL.IHearYou.Core.ValueConverters;
    using DORRAVEL.IHearYou.Helpers;
    using DORRAVEL.IHearYou4.Core.Helpers;
    using DORRAVEL.IHearYou4.Core.Models;
    using DORRAVEL.Models.Fitting;
    using MvvmCross.Core.ViewModels;

    /// <summary>
    /// Model used to format and display data row inside the program fragment list.
    /// </summary>
    public class ProgramItemViewModel : MvxViewModel
    {
        /// <summary>
        /// True ProgramCodes that cannot be created by the user.
        /// </summary>
        private static readonly IEnumerable<ProgramCode> UnCreatableProgramCodes = 
            new[] { (ProgramCode)48034 };

        /// <summary>
        /// ProgramCodes that the rocker switch cannot change to or from.
        /// </summary>
        private static readonly IEnumerable<ProgramCode> UnAccesibleProgramCodesByRockerSwitch = 
            new[] { (ProgramCode)48034 };

        /// <summary>
        /// PSKs that cannot be removed by the user.
        /// </summary>
        private static readonly IEnumerable<ProgramSlotKey> UnRemovableCreatableSlots = 
            new[] { ProgramSlotKey.FromIndex(0), ProgramSlotKey.FromIndex(7) };

        /// <summary>
        /// Left and right programmable states of this program item.
        /// 
        /// As with ProgramSlotModels, this is not the backing
        /// state of the program item layered on top of a HearingAidSet:
        /// while we check to make sure this doesn't change while this views
        /// are active, some of the tests require programItems to have
        /// meaningful per-side truth states.
        /// </summary>
        public Dictionary<audEar, ProgramItemModel> Models { get; private set; }

        private readonly HearingAidSet HASet;
        private readonly ITaskDoer TaskDoer;
        private readonly IDialogPresenter DialogPresenter;

        private readonly ValueConverters.ProgramCodeToUIDisplayConverter ProgramCodeConverter = new ValueConverters.ProgramCodeToUIDisplayConverter();
        private readonly HearingAidProgramState _defaultRowState;

        #region ## Indepedant Props ###
        /// <summary>
        /// The set program number
        /// </summary>
        public int ProgramNumber { get; }

        /// <summary>
        /// Whether the program number is shown for this program item.
        /// </summary>
        public bool ShowProgramNumber => !UnAccesibleProgramCodesByRockerSwitch.Contains(this.ProgramCode);
        
        /// <summary>
        /// String resources of the app
        /// </summary>
        public IStringResources StringResources { get; }

        #endregion

        #region ## constructors ##
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgramItemViewModel" /> class.
        /// </summary>
        /// <param name="programNumber">Program number associated with program viewmodel.</param>
        /// <param name="HASet">HearingAidSet to manage.</param>
        /// <param name="taskDoer">TaskDoer to use for all asynchronous operations.</param>
        /// <param name="dialogPresenter">
        /// Dialog presenter to use to ask the user for confirmation when deleting programs.
        /// </param>
        /// <param name="stringResources">StringResouces to use.</param>
        public ProgramItemViewModel(int programNumber, HearingAidSet HASet, ITaskDoer taskDoer, IDialogPresenter dialogPresenter, IStringResources stringResources)
        {
            this.ProgramNumber = programNumber;
            this.DialogPresenter = dialogPresenter;
            this.StringResources = stringResources;
            this.HASet = HASet;
            this.TaskDoer = taskDoer;
            // OFF stands for the row whenever the ears cannot agree on a single state.
            this._defaultRowState = new HearingAidProgramState(ProgramCode.OFF, this.ProgramNumber, false);

            // One model per connected ear. With no ear connected the dictionary is empty, and
            // every Can* property and IsActive then reads false.
            this.Models =
                HASet.ConnectedSides.ToDictionary(
                    ear => ear, 
                    ear => this.CreateModel(ear));

            // Create is an MvxCommand of ProgramCode with no can-execute predicate; callers check
            // CanExecuteCreate. RaiseAllPropertyChanged casts these three commands to MvxCommand,
            // so they must stay assignable to it.
            this.Create = new AnalyticMvxCommand<ProgramCode>(this.CreateProgram, SwitchProgramScreen.AddProgram.ToString());
            this.Remove = new AnalyticMvxCommand(async () => await this.RemoveProgram(), () => this.CanRemoveProgram, SwitchProgramScreen.RemoveProgram.ToString());
            this.Activate = new AnalyticMvxCommand(this.ActivateProgram, () => this.CanActivateProgram, SwitchProgramScreen.ActivateProgram.ToString());
        }
        #endregion

        private ProgramItemModel CreateModel(audEar ear)
        {
            ProgramItemModel model = new ProgramItemModel(this.ProgramNumber, HASet[ear], this.TaskDoer);
            // Both events go to the same handler, so any change in preview state refreshes every
            // dependent property. ViewIsHiding removes these handlers.
            model.PreviewCompleted += this.ModelUpdated;
            model.PreviewedStateChanged += this.ModelUpdated;
            return model;
        }

        /// <summary>
        /// Disposes of underlying hearing aid sides and recreates them if the user has added
        /// or removed a side since the last time this method was called.
        /// 
        /// This method does not raise a property changed event.
        /// </summary>
        public void RefreshModels()
        {
            // The comparison is by order as well as by content, so the same ears listed in a
            // different order also rebuild every model.
            if (!this.HASet.ConnectedSides.SequenceEqual(this.Models.Select(kvp => kvp.Key)))
            {
                // The old models are unhooked and hidden first, so they no longer raise
                // ModelUpdated on this row.
                this.ViewIsHiding();
                Models = HASet.ConnectedSides.ToDictionary(
                    ear => ear,
                    ear => this.CreateModel(ear));
                // Only AvailableProgramCodes is raised here; the row's other properties are not
                // re-raised until a model event or RaiseAllPropertyChanged.
                RaisePropertyChanged(nameof(this.AvailableProgramCodes));
            }
        }

        /// <summary>
        /// Gets the program codes for the program.
        /// </summary>
        public IEnumerable<ProgramCode> AvailableProgramCodes
        {
            get
            {
                if (!this.Models.Values.Any())
                {
                    return Enumerable.Empty<ProgramCode>();
                }

                // Each ear's codes, minus the uncreatable ones, are intersected, so only codes
                // every connected ear offers are listed. If one ear offers {A, B, C} and the other
                // {B, C, D}, the list is {B, C}. Aggregate is safe here because the empty case
                // returned above.
                return this.Models.Values.Select(arg => arg.AvailableProgramCodes.Except(UnCreatableProgramCodes)).Aggregate((prev, cur) => prev.Intersect(cur));
            }
        }

        private HearingAidProgramState CurrentRowState
        {
            get
            {
                if (this.Models.Values.Any())
                {
                    HearingAidProgramState rowState = this.Models.Values.First().PreviewedState;

                    // When the ears preview different states, the row falls back to the default
                    // OFF state, so ProgramCode reads OFF and the row shows as Unavailable rather
                    // than picking one ear's code.
                    if (this.Models.Values.All(model => model.PreviewedState.Equals(rowState)))
                    {
                        return rowState;
                    }
                }
                
                // Also reached when no side is connected or after ViewIsHiding has cleared the
                // models.
                return this._defaultRowState;
            }
        }

        #region ## Dependant Props ##
        /// <summary>
        /// Represents the status of the Program
        /// <c>true</c> if all slots are equal after being
        /// sanitized to their truth states.
        /// </summary>
        public bool IsActive => this.Models.Any() && this.Models.Values.All(model => model.PreviewedState.IsActive);

        /// <summary>
        /// The code associated with this program item.
        /// </summary>
        public ProgramCode ProgramCode => this.CurrentRowState.Code;

        /// <summary>
        /// Represent the state of the program
        /// </summary>
        public ProgramState ProgramState
        {
            get
            {
                // Transitioning takes priority over every other state, so while any ear is still
                // previewing, the row shows neither its code nor whether it is selected.
                if (this.Models.Any(arg => arg.Value.ModelState == ModelState.Previewing))
                {
                    return ProgramState.Transitioning;
                }

                if (this.ProgramCode == ProgramCode.OFF)
                {
                    return ProgramState.Unavailable;
                }

                return this.IsActive ? ProgramState.Selected : ProgramState.NotSelected;
            }
        }

        /// <summary>
        /// The displayed program name.
        /// </summary>
        public string ProgramName => this.ProgramCode.ToString();

        /// <summary>
        /// Represents state of being able to Create a new Model.
        /// Prevents creation in program zero
        /// Disables create button if model is not connected to a side.
        /// </summary>
        public bool CanExecuteCreate
        {
            get
            {
                if (!this.Models.Any())
                    return false;

                // Slot numbers taken from indexes 0 and 7 can never be created or removed,
                // whatever code they hold.
                if (UnRemovableCreatableSlots.Select(arg => arg.Number).Contains(this.ProgramNumber))
                    return false;

                // A slot can only be created while the row reads OFF, which includes the case
                // where the ears disagree.
                if (this.ProgramCode == ProgramCode.OFF)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Represents same of reenable Remove Program State in ViewModel.
        /// </summary>
        public bool CanRemoveProgram
        {
            get
            {
                if (!this.Models.Any())
                    return false;

                if (UnRemovableCreatableSlots.Select(arg => arg.Number).Contains(this.ProgramNumber))
                    return false;

                // The active program cannot be removed, so an ear is never left with its active
                // slot turned OFF.
                if (this.IsActive)
                    return false;

                if (this.ProgramCode == ProgramCode.OFF)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Whether the program can be Activated.
        /// </summary>
        public bool CanActivateProgram
        {
            get
            {
                if (!this.Models.Any())
                    return false;

                if (this.IsActive)
                    return false;

                if (this.ProgramCode == ProgramCode.OFF)
                    return false;

                return true;
            }
        }
        #endregion

        #region ## commad delegates ##
        /// <summary>
        /// Triggers after the creation of new program.
        /// </summary>
        public ICommand Create { get; }

        /// <summary>
        /// Trigger after removing a new program.
        /// </summary>
        public ICommand Remove { get; }

        /// <summary>
        /// Triggers after the activation of the program
        /// </summary>
        public ICommand Activate { get; }

        /// <summary>
        /// Command triggered when creating a new program
        /// </summary>
        private void CreateProgram(ProgramCode code)
        {
            foreach (ProgramItemModel model in this.Models.Values)
            {
                // Each ear keeps its own program number, and the new program is previewed as not
                // active.
                model.PreviewState(new HearingAidProgramState(code, model.PreviewedState.ProgramNumber, false));
            }
        }

        private async Task<bool?> AskUserForRemoveConfirmation() {
            return await this.DialogPresenter.ShowYesNoDialog(
                string.Format(
                    this.StringResources.RemoveProgramConfirmationTemplate,
                    this.ProgramCodeConverter.Convert(this.ProgramCode))
            );
        }
        
        private async Task RemoveProgram()
        {
            bool? confirmation = await this.AskUserForRemoveConfirmation();
            // A null result, such as a dismissed dialog, counts as no, so nothing is removed.
            if (confirmation.GetValueOrDefault(false))
            {
                foreach (ProgramItemModel model in this.Models.Values)
                {
                    // Removal previews OFF on every ear rather than deleting the slot entry
                    // itself.
                    model.PreviewState(new HearingAidProgramState(ProgramCode.OFF, model.PreviewedState.ProgramNumber, false));
                }
            }
        }

        internal void ActivateProgram()
        {
            foreach (ProgramItemModel model in this.Models.Values)
            {
                // Each ear keeps its own previewed code. If the ears disagreed, each one is
                // activated with its own code.
                model.PreviewState(new HearingAidProgramState(model.PreviewedState.Code, model.PreviewedState.ProgramNumber, true));
            }
        }

        #endregion

        #region ## Misc ##
        /// <summary>
        /// Handle to Event Model Updated
        /// </summary>
        private void ModelUpdated(object sender, EventArgs e)
        {
            // Any single model change re-raises every derived property, because they all depend on
            // the combined state of all ears.
            this.RaiseAllPropertyChanged();
        }

        /// <summary>
        /// Raises all properties of the ProgramItemViewModel to be available to outside updates.
        /// </summary>
        public void RaiseAllPropertyChanged()
        {
            this.RaisePropertyChanged(nameof(this.CanActivateProgram));
            this.RaisePropertyChanged(nameof(this.CanExecuteCreate));
            this.RaisePropertyChanged(nameof(this.CanRemoveProgram));
            this.RaisePropertyChanged(nameof(this.IsActive));
            this.RaisePropertyChanged(nameof(this.ProgramCode));
            this.RaisePropertyChanged(nameof(this.ProgramState));
            this.RaisePropertyChanged(nameof(this.ProgramName));

            ((MvxCommand<ProgramCode>)this.Create).RaiseCanExecuteChanged();
            ((MvxCommand)this.Remove).RaiseCanExecuteChanged();
            ((MvxCommand)this.Activate).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Disposes models
        /// </summary>
        public void ViewIsHiding()
        {
            foreach (ProgramItemModel model in this.Models.Values)
            {
                // Handlers are removed before the model is told to hide, so events it raises while
                // hiding do not reach this row.
                model.PreviewedStateChanged -= ModelUpdated;
                model.PreviewCompleted -= ModelUpdated;
                model.ViewIsHiding();
            }
            // After clearing, the row behaves as if no side were connected until RefreshModels
            // rebuilds the models, which happens because the side lists then differ.
            this.Models.Clear();
        }
        #endregion
    }
}
