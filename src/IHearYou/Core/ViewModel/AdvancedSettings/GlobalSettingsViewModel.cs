/*
 * Manages shared hearing-aid settings for the left and right aids: beep and tune levels, startup
 * delay, volume limits, voice prompts and the MFI streaming mic level. A nested SideViewModel
 * handles one aid, reading from and writing to that aid's Eulear device properties. The outer view
 * model passes most reads and writes to the sides through ArbitrateGet and ArbitrateSet, raises
 * its own change notifications, and refreshes PropertyList after every change. Tune and voice
 * prompt playback runs through PerformActionWithTaskDoer, which toggles CommandExecuting so the
 * three commands are disabled while device work runs. A save is bracketed by OnSaveStarted, which
 * resets MFI streaming when NeedsToResetPairing is set, and OnSaveCompleted, which records each
 * side's saved prompt level and clears that flag.
 */
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;
using Eulear.Device;
using System;
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.PlatformServices.Localization;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou4.Core.Helpers;
using DORRAVEL.IHearYou4.Core.Pairing;
using DORRAVEL.IHearYou4.Core.Settings.WDRC;
using MvvmCross.Core.ViewModels;
using DORRAVEL.IHearYou.Core.DataModel.Converter;
using DORRAVEL.InfoPredict.IO;
using DORRAVEL.Eulear.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using DORRAVEL.IHearYou.Helpers;
using static DORRAVEL.IHearYou.Core.DataModel.VoicePrompt;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;
using PropertyItemIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds;
using DORRAVEL.InfoPredict.Defaults;
using System.Threading.Tasks;
using static DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings.SettingsViewModel;

namespace DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings
{
    /// <summary>
    /// The combined view over both aids; SideViewModel below holds the per-aid logic that each
    /// property here reaches through the vm lambdas.
    /// </summary>
    public class GlobalSettingsViewModel : SettingsViewModel<GlobalSettingsViewModel.SideViewModel>, IGlobalSettingsViewModel
    {
        #region private instance variables

        /// <summary>
        /// Runs device actions with an error handler and before and after steps; used only by
        /// PerformActionWithTaskDoer.
        /// </summary>
        private readonly ITaskDoer taskDoer;
        private IDialogPresenter DialogPresenter { get; }

        #endregion
        #region public management properties
        public IStringResources StringResources { get; }
        #endregion
        #region constructors and initialization

        /// <summary>
        /// Factory handed to the base constructor so that each hearing aid in the set gets its own
        /// SideViewModel sharing the same culture identifier.
        /// </summary>
        public static SideViewModel Create(HearingAid hearingAid, UndoStacks.UndoStack undoStack, ICultureIdentifier cultureIdentifier)
        {
            return new SideViewModel(hearingAid, undoStack, cultureIdentifier);
        }

        public GlobalSettingsViewModel(ITaskDoer taskDoer, HearingAidSet data, UndoStacks undoStacks, bool isTechMode, IDialogPresenter dialogPresenter, IStringResources stringResources, ICultureIdentifier cultureIdentifier)
            : base(data, undoStacks, (hearingAid, undoStack) => Create(hearingAid, undoStack, cultureIdentifier))
        {
            this.DialogPresenter = dialogPresenter;
            StringResources = stringResources;
            // The filter keeps any identifier that does not contain the dotted Programs id;
            // identifiers that do contain it are kept only when the item's Identifier parses as an
            // int, so an item "3" passes while "abc" is dropped.
            PropertyList = new PropertyListViewModel(data, null, undoStacks, (identifier, item) => identifier.IndexOf("." + PropertyItemIds.Framework.StandardPropertyItemIds.Programs, StringComparison.Ordinal) < 0 || int.TryParse(item.Identifier, out var _));
            this.taskDoer = taskDoer;
            // The tune command is enabled only when tunes are available (TuneAlertLevel has a
            // value) and no other command is running.
            this.PlaySampleTuneCommand = new AnalyticMvxCommand(SetAndPlayTune, () => this.TuneAlertLevel.HasValue && !this.CommandExecuting, AdvancedSettingsAnalyticEvents.PlayBeepsCLicked.ToString());
            // Both voice prompt commands need the prompt module, a non-empty selection and no
            // running command; the setters of those inputs raise CanExecuteChanged so the buttons
            // stay in step.
            this.PlayVoicePromptCommand = new AnalyticMvxCommand(SetAndPlayVoicePrompt, () => this.IsVoicePromptModuleAvailable && !String.IsNullOrEmpty(this.SelectedVoicePrompt) && !this.CommandExecuting, AdvancedSettingsAnalyticEvents.PlayvoicePromptsClicked.ToString());
            this.RewriteVoicePromptCommand = new AnalyticMvxCommand(SetAndRewriteVoicePrompt, () => this.IsVoicePromptModuleAvailable && !String.IsNullOrEmpty(this.SelectedVoicePrompt) && !this.CommandExecuting, AdvancedSettingsAnalyticEvents.ReWriteVoicePromptsClicked.ToString());
            // GeneralBeepLevel has no setter-driven notification of its own when its sources
            // change, so it is re-announced whenever ProgramBeepLevel or TuneAlertLevel changes.
            this.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(ProgramBeepLevel) || e.PropertyName == nameof(TuneAlertLevel))
                {
                    RaisePropertyChanged(() => GeneralBeepLevel);
                }

                // Every property change, whatever its name, asks PropertyList to refresh its
                // values if needed.
                PropertyList.RaiseValueChangedIfRequired();
            };

            // Preselects the second prompt in the list; with fewer than two prompts this yields
            // null, which leaves both voice prompt commands disabled.
            SelectedVoicePrompt = VoicePrompts.Skip(1).FirstOrDefault();

            this.IsTechMode = isTechMode;
        }

        #endregion
        
        #region event handling

        /// <summary>
        /// Called after a save: each side re-reads its saved voice prompt level, so later previews
        /// restore the new value, and the pending pairing reset is cleared.
        /// </summary>
        public void OnSaveCompleted()

        {
            foreach (var side in SidesNotNull)
            {
                side.OnSaveCompleted();
            }
            this.NeedsToResetPairing = false;
        }

        /// <summary>
        /// Called before a save: when a pairing reset is pending, an analytics event is sent and
        /// every present side writes its MFI reset values before the save goes ahead.
        /// </summary>
        public void OnSaveStarted()
        {
            if (this.NeedsToResetPairing)
            {
                AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, AdvancedSettingsAnalyticEvents.MFIPairingReset.ToString());
                foreach (var side in SidesNotNull)
                {
                    side.ResetMFIStreaming();
                }
            }
        }

        #endregion
        #region public properties

        public bool IsTechMode { get; }

        /// <summary>
        /// The setter writes through ArbitrateSet and then notifies; the PropertyChanged handler in
        /// the constructor turns that notification into a GeneralBeepLevel notification as well.
        /// </summary>
        public int ProgramBeepLevel
        {
            get => this.ArbitrateGet(vm => vm.ProgramBeepLevel);
            set
            {
                this.ArbitrateSet((vm, v) => vm.ProgramBeepLevel = v, value);
                RaisePropertyChanged(() => ProgramBeepLevel);
            }
        }

        /// <summary>
        /// True only when the side view models report a tune alert level, meaning the aids have
        /// tune alerts available.
        /// </summary>
        public bool SupportsTunes { get => this.TuneAlertLevel.HasValue; }

        public int? TuneAlertLevel
        {
            get => this.ArbitrateGet(vm => vm.TuneAlertLevel);
            set
            {
                this.ArbitrateSet((vm, v) => vm.TuneAlertLevel = v, value);
                RaisePropertyChanged(() => TuneAlertLevel);
            }
        }

        /// <summary>
        /// Reads and writes whichever level each side uses: the tune level if tunes are available,
        /// otherwise the program beep level.
        /// </summary>
        public int GeneralBeepLevel
        {
            get => this.ArbitrateGet(m => m.GeneralBeepLevel);
            set
            {
                this.ArbitrateSet((m, v) => m.GeneralBeepLevel = v,value);
                RaisePropertyChanged(() => GeneralBeepLevel);
            }
        }

        /// <summary>
        /// The lowest allowed startup delay, taken from the sides; each side reports 2 for the
        /// IHearYouApp marketing model and 0 otherwise.
        /// </summary>
        public int MinimumStartupDelay => this.ArbitrateGet(vm => vm.MinimumStartupDelay);

        public decimal StartupDelay
        {
            get => this.ArbitrateGet(vm => vm.StartupDelay);
            set
            {
                this.ArbitrateSet((vm, v) => vm.StartupDelay = v, value);
                RaisePropertyChanged(() => StartupDelay);
            }
        }

        public int VoicePromptLevel
        {
            get => this.ArbitrateGet(vm => vm.VoicePromptLevel);
            set
            {
                this.ArbitrateSet((vm, v) => vm.VoicePromptLevel = v, value);
                RaisePropertyChanged(() => VoicePromptLevel);
                // Also re-evaluates whether the play prompt command may run.
                PlayVoicePromptCommand.RaiseCanExecuteChanged();
            }
        }

        public int VolumeMaximum
        {
            set
            {
                this.ArbitrateSet((vm, v) => vm.VolumeMaximum = v, value);
                RaisePropertyChanged(() => VolumeMaximum);
            }
            get => this.ArbitrateGet(vm => vm.VolumeMaximum);
        }

        public int VolumeMinimum
        {
            set
            {
                this.ArbitrateSet((vm, v) => vm.VolumeMinimum = v, value);
                RaisePropertyChanged(() => VolumeMinimum);
            }
            get => this.ArbitrateGet(vm => vm.VolumeMinimum);
        }

        public bool IsVoicePromptModuleAvailable => this.ArbitrateGet(vm => vm.IsVoicePromptModuleAvailable);

        /// <summary>
        /// With both aids present, only prompts enabled on both are offered (left ["a","b"] and
        /// right ["b","c"] give ["b"]); with one aid, that aid's list is used; with none, the list
        /// is empty.
        /// </summary>
        public IEnumerable<string> VoicePrompts => (this.LeftSideViewModel != null && this.RightSideViewModel != null) ?
            this.LeftSideViewModel.VoicePrompts.Intersect(this.RightSideViewModel.VoicePrompts) :
            this.LeftSideViewModel?.VoicePrompts ??
            this.RightSideViewModel?.VoicePrompts ??
            Enumerable.Empty<string>();

        #region selected indices

        private string selectedVoicePrompt;

        /// <summary>
        /// Plain field-backed property and not arbitrated; changing it re-evaluates both voice
        /// prompt commands, whose predicates read it.
        /// </summary>
        public string SelectedVoicePrompt
        {
            get => this.selectedVoicePrompt;
            set
            {
                this.selectedVoicePrompt = value;
                RaisePropertyChanged(() => this.SelectedVoicePrompt);
                this.PlayVoicePromptCommand.RaiseCanExecuteChanged();
                this.RewriteVoicePromptCommand.RaiseCanExecuteChanged();
            }
        }
        #endregion

        public PropertyListViewModel PropertyList { get; }

        #endregion

        #region private helpers

        /// <summary>
        /// Copies the general level into TuneAlertLevel, which writes the default tune properties
        /// for that level on each side, and then writes and plays the power-up tune on every
        /// present side in one task.
        /// </summary>
        public void SetAndPlayTune()
        {
            this.TuneAlertLevel = GeneralBeepLevel;
            PerformActionWithTaskDoer(() =>
            {
                foreach (var side in SidesNotNull)
                {
                    side.SetAndPlayTune();
                }
            });
        }

        private void SetAndRewriteVoicePrompt() {
            // The selection is captured before the task starts, so the prompt acted on is the one
            // selected at click time even if the selection changes while the task runs.
            var currentSelectedVoicePrompt = this.SelectedVoicePrompt;
            PerformActionWithTaskDoer(() =>
            {
                foreach (var side in SidesNotNull)
                {
                    side.SetAndRewriteVoicePrompt(currentSelectedVoicePrompt);
                }
            });
        }

        private void SetAndPlayVoicePrompt() {
            var currentSelectedVoicePrompt = this.SelectedVoicePrompt;
            PerformActionWithTaskDoer(() =>
            {
                foreach (var side in SidesNotNull)
                {
                    side.PlayVoiceprompt(currentSelectedVoicePrompt);
                }
            });
        }

        private bool commandExecuting;
        /// <summary>
        /// The three command predicates all read this flag, so each change raises CanExecuteChanged
        /// on all of them.
        /// </summary>
        public bool CommandExecuting
        {
            get { return this.commandExecuting; }
            private set
            {
                this.commandExecuting = value;
                RaisePropertyChanged(() => CommandExecuting);
                this.PlaySampleTuneCommand.RaiseCanExecuteChanged();
                this.PlayVoicePromptCommand.RaiseCanExecuteChanged();
                this.RewriteVoicePromptCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gives the task doer an error handler and three steps: set CommandExecuting, run the
        /// action, clear CommandExecuting. On an exception the handler shows the communication
        /// error text, formatted with a newline and the exception message, and returns false.
        /// </summary>
        public void PerformActionWithTaskDoer(Action action)
        {
            this.taskDoer.DoTasks((ex) =>
                {
                    this.DialogPresenter.ShowDialog(string.Format(this.StringResources.ErrorInCommunication, Environment.NewLine, ex.Message));
                    return false;
                },
                () => this.CommandExecuting = true,
                () => action(),
                () => this.CommandExecuting = false);
        }

        #endregion

        public MvxCommand PlaySampleTuneCommand { get; }

        public MvxCommand PlayVoicePromptCommand { get; }

        public MvxCommand RewriteVoicePromptCommand { get; }

        /// <summary>
        /// Set by callers when the MFI pairing must be reset; OnSaveStarted acts on it and
        /// OnSaveCompleted clears it.
        /// </summary>
        private bool needsToResetPairing;
        public bool NeedsToResetPairing {
            get { return this.needsToResetPairing; }
            set { this.needsToResetPairing = value;
                this.RaisePropertyChanged(() => this.NeedsToResetPairing);
            }
        }

        /// <summary>
        /// True when the sides report an MFI model, which only exists for aids where TryGetMFIModel
        /// succeeded.
        /// </summary>
        public bool SupportsStreaming => this.ArbitrateGet(vm => vm.SupportsStreaming);

        public decimal MFIMicLevel
        {
            get => this.ArbitrateGet(vm => vm.MFIMicLevel);
            set
            {
                this.ArbitrateSet((vm, v) => vm.MFIMicLevel = v, value);
                RaisePropertyChanged(() => MFIMicLevel);
            }
        }

        /// <summary>
        /// Per-aid settings. Reads go through extension methods on Aid.EulearDevice, and writes go
        /// through SetProperty, with the undo stack handed to the base constructor.
        /// </summary>
        public class SideViewModel : SettingsViewModel.SideViewModel, IGlobalSettingsViewModel
        {
            private readonly EulearDefaults EulearDefaults;

            /// <summary>
            /// LastSavedVoicePromptLevel is filled here, so PlayVoiceprompt can read its Value from
            /// construction onwards.
            /// </summary>
            public SideViewModel(HearingAid hearingAid, UndoStacks.UndoStack undoStack, ICultureIdentifier cultureIdentifier) : base(hearingAid, hearingAid.EulearDevice.Properties, null, undoStack)
            {
                this.EulearDefaults = hearingAid.DefaultProperties;
                this.CultureIdentifier = cultureIdentifier;
                UpdateLastSavedVoicePrompt();
                // MFIModel stays null when the device has no MFI model; SupportsStreaming and
                // MFIMicLevel check for that.
                if (MFIModel.TryGetMFIModel(hearingAid.EulearDevice, out var mfiModel))
                {
                    MFIModel = mfiModel;
                }
            }

            private ICultureIdentifier CultureIdentifier { get; }

            public int MinimumStartupDelay => Aid.PlatformModel.MarketingModel == DORRAVEL.Models.Device.MarketingModel.IHearYouApp ? 2 : 0;

            public decimal StartupDelay
            {
                get => Aid.EulearDevice.StartupDelay();
                // Unlike the volume and beep setters, this writes a single property identified by
                // StartupDelayEulearIdentifier.
                set => SetProperty(DeviceExtension.StartupDelayEulearIdentifier, (i) => i.SetDecimal(value));
            }

            public int VolumeMaximum
            {
                get => (int)Aid.EulearDevice.VolumeMaxLimit();
                set
                {
                    // A device can expose several maximum-volume properties; each one gets the
                    // same value, so they stay equal.
                    foreach (var volumeMax in Aid.EulearDevice.VolumeMaxEulearProperties())
                    {
                        SetProperty(volumeMax, (i) => i.SetDecimal(value));
                    }
                }
            }

            public int VolumeMinimum
            {
                get => (int)Aid.EulearDevice.VolumeMinLimit();
                set
                {
                    foreach (var volumeMin in Aid.EulearDevice.VolumeMinEulearProperties())
                    {
                        SetProperty(volumeMin, (i) => i.SetDecimal(value));
                    }
                }
            }

            public int ProgramBeepLevel
            {
                get => (int)(Aid.EulearDevice.ProgramBeepLevel());
                set
                {
                    foreach (var programBeepLevel in Aid.EulearDevice.ProgramBeepLevelEulearProperties())
                    {
                        SetProperty(programBeepLevel, (i) => i.SetDecimal(value));
                    }
                }
            }

            public int? TuneAlertLevel
            {
                get
                {
                    // Without tune alert support the level is null, which the outer view model
                    // reports as SupportsTunes being false and which disables the tune command.
                    if (!Aid.EulearDevice.AreTuneAlertsAvailable())
                    {
                        return null;
                    }
                    
                    return (int)Aid.EulearDevice.TuneAlertsVolume();
                }
                set
                {
                    // Writes are ignored when tunes are unavailable; otherwise value must be
                    // non-null because value.Value is read.
                    if (!Aid.EulearDevice.AreTuneAlertsAvailable())
                    {
                        return;
                    }

                    // A level is not written as a single number: the defaults give a set of WDRC
                    // properties for that level, and each one is written.
                    foreach (var wdrcProperty in EulearDefaults.GetDefaultTunesAtLevel(value.Value))
                    {
                        SetProperty(wdrcProperty);
                    }
                }
            }

            public int GeneralBeepLevel
            {
                // The tune level wins whenever tunes exist; for example, a tune level of null and
                // a program beep level of 5 gives 5.
                get => TuneAlertLevel ?? ProgramBeepLevel;
                set
                {
                    if (TuneAlertLevel.HasValue)
                    {
                        TuneAlertLevel = value;
                    }
                    else
                    {
                        ProgramBeepLevel = value;
                    }
                }
            }

            public bool IsVoicePromptModuleAvailable => Aid.EulearDevice.AnyVoicePromptsEnabled();

            public int VoicePromptLevel
            {
                // Reports 0 when no prompt is enabled; otherwise it uses the first enabled
                // prompt's volume as the level for all of them.
                get => IsVoicePromptModuleAvailable ? (int) Aid.EulearDevice.FirstEnabledVoicePromptVolume() : 0;
                set
                {
                    // Writes the same volume to every enabled prompt's volume property.
                    foreach (var voiceprompt in Aid.EulearDevice.EnabledVoicePromptsVolumeEulearProperties())
                    {
                        SetProperty(voiceprompt, (i) => i.SetDecimal(value));
                    }
                }
            }

            public IEnumerable<string> VoicePrompts => IsVoicePromptModuleAvailable ? Aid.EulearDevice.GetEnabledVoicePromptsIdentifiers() : Enumerable.Empty<string>();

            private int? LastSavedVoicePromptLevel { get; set; }

            private MFIModel MFIModel { get; }

            /// <summary>
            /// Writes each MFI reset key/value pair, parsing the serialised value as a decimal. It
            /// expects MFIModel to be set, which happens only when TryGetMFIModel succeeded in the
            /// constructor.
            /// </summary>
            internal void ResetMFIStreaming()
            {
                foreach (var property in MFIModel.GetMFIPropertyKeyValueForResetingMFI())
                {
                    SetProperty(property.QualifiedIdentifier,  i => i.SetDecimal(decimal.Parse(property.SerialisedValue)));
                }
            }

            public bool SupportsStreaming => MFIModel != null;

            public decimal MFIMicLevel
            {
                // Reports 0 and ignores writes when the aid has no MFI model.
                get => MFIModel?.MFIMicLevel ?? 0m;
                set
                {
                    if (MFIModel != null)
                    {
                        // The model turns a mic level into one serialised property, which is then
                        // written as a decimal.
                        var serialisedProperty = MFIModel.GetSerialisedPropertyForMicLevel(value);
                        SetProperty(serialisedProperty.QualifiedIdentifier, i => i.SetDecimal(decimal.Parse(serialisedProperty.SerialisedValue)));
                    }
                }
            }

            internal void PlayVoiceprompt(string currentSelectedPromptIdentifier)
            {
                // Points the set-volume action's event parameter at the given prompt and runs it
                // on the aid.
                void PerformVolumeWriteAction(string promptIdentifier)
                {
                    var writeVoicePromptsVolumeAction = Aid.EulearDevice.Actions[PropertyItemIds.VoicePrompts.VoicePromptsSetVolumeActionIds.Action];
                    writeVoicePromptsVolumeAction[PropertyItemIds.VoicePrompts.VoicePromptsSetVolumeActionIds.EventNameToSetVolume].SetById(promptIdentifier);
                    Aid.ExecuteEulearAction(writeVoicePromptsVolumeAction.Identifier);
                }

                void SetVolumeVoicePromptPropertyItem(decimal volume)
                {
                    // Sets Volume_dB on the selected prompt's property item inside the
                    // VoicePromptsModule property.
                    Aid.EulearDevice.Properties[PropertyItemIds.VoicePrompts.VoicePromptsPropertyItemIds.VoicePromptsModule][currentSelectedPromptIdentifier][PropertyItemIds.VoicePrompts.VoicePromptsPropertyItemIds.Volume_dB].SetDecimal(volume);
                }

                // Captures the edited level and the level read at the last save, so the preview
                // can play at the edited level and then leave the device at the saved one.
                var editedVoicePromptLevel = VoicePromptLevel;
                var savedVoicePromptLevel = LastSavedVoicePromptLevel.Value;
                try
                {
                    // The aid is muted while the prompt's volume is changed and written to the
                    // device, and is then activated so the prompt can be heard.
                    Aid.ExecuteEulearAction(MuteActionIds.Action);
                    SetVolumeVoicePromptPropertyItem(editedVoicePromptLevel);
                    PerformVolumeWriteAction(currentSelectedPromptIdentifier);

                    var playVoicePromptAction = Aid.EulearDevice.Actions[PropertyItemIds.VoicePrompts.VoicePromptsPlayActionIds.Action];
                    playVoicePromptAction[PropertyItemIds.VoicePrompts.VoicePromptsPlayActionIds.EventNameToPlay].SetById(currentSelectedPromptIdentifier);
                    Aid.ExecuteEulearAction(playVoicePromptAction.Identifier);
                    Aid.ExecuteEulearAction(ActivateActionIds.Action);
                    // Blocks the calling thread for one second so the prompt can play before the
                    // aid is muted again.
                    Task.Delay(TimeSpan.FromSeconds(1)).Wait();
                    Aid.ExecuteEulearAction(MuteActionIds.Action);
                    // The saved level is written back to the device, and the property item is then
                    // set to the edited level again, so the preview changes what the device holds
                    // only for a moment while the edit is kept.
                    SetVolumeVoicePromptPropertyItem(savedVoicePromptLevel);
                    PerformVolumeWriteAction(currentSelectedPromptIdentifier);
                    SetVolumeVoicePromptPropertyItem(editedVoicePromptLevel);
                }
                finally
                {
                    // Runs even when a step above throws, so the aid is never left muted.
                    Aid.ExecuteEulearAction(ActivateActionIds.Action);
                }
            }

            internal void SetAndRewriteVoicePrompt(string currentSelectedPromptIdentifier)
            {
                // The aid is muted while prompt audio is rewritten and turned on again after the
                // write, even when the write fails.
                Aid.ExecuteEulearAction(MuteActionIds.Action);
                try
                {
                    // Builds a VoicePrompt from the selected prompt's property item and the
                    // culture, then runs the write audio action that it returns for this device.
                    var voicePrompt = new VoicePrompt(Aid.EulearDevice.Properties[PropertyItemIds.VoicePrompts.VoicePromptsPropertyItemIds.VoicePromptsModule][currentSelectedPromptIdentifier], CultureIdentifier);
                    Aid.ExecuteEulearAction(voicePrompt.GetWriteAudioDataAction(Aid.EulearDevice).Identifier);
                }
                finally
                {
                    Aid.ExecuteEulearAction(ActivateActionIds.Action);
                }
            }

            public void SetAndPlayTune()
            {
                // Both the write and the play action are pointed at the PowerupRamp tune; the
                // write runs before the play, so the tune just written with the current level
                // properties is the one played.
                Aid.EulearDevice.Actions[PropertyItemIds.TuneAlerts.TuneAlertsWriteActionIds.Action][PropertyItemIds.TuneAlerts.TuneAlertsWriteActionIds.EventNameToWrite].AsChoice().SetById(PropertyItemIds.TuneAlerts.TuneAlertsPropertyItemIds.PowerupRamp);
                Aid.EulearDevice.Actions[PropertyItemIds.TuneAlerts.TuneAlertsPlayActionIds.Action][PropertyItemIds.TuneAlerts.TuneAlertsPlayActionIds.EventNameToPlay].AsChoice().SetById(PropertyItemIds.TuneAlerts.TuneAlertsPropertyItemIds.PowerupRamp);
                Aid.ExecuteEulearAction(PropertyItemIds.TuneAlerts.TuneAlertsWriteActionIds.Action);
                Aid.ExecuteEulearAction(PropertyItemIds.TuneAlerts.TuneAlertsPlayActionIds.Action);
            }

            public void OnSaveCompleted()
            {
                UpdateLastSavedVoicePrompt();
            }

            /// <summary>
            /// Reads the first enabled prompt's volume as an int; it is called at construction and
            /// after each save to keep the level that PlayVoiceprompt restores.
            /// </summary>
            private void UpdateLastSavedVoicePrompt()
            {
                LastSavedVoicePromptLevel = (int) Aid.EulearDevice.FirstEnabledVoicePromptVolume();
            }
        }
    }
}
