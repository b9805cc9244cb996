/*
 * Builds the view model for an advanced program settings screen on a left/right hearing aid pair.
 * It creates child view models for input mode, feedback canceller, Iss, Wnr, Enr, global settings
 * and a property list, and all of them share one per-side undo store. BindEvents relies on
 * StartImplementation having created those children, since it uses them without null checks.
 * Property changes in the children flow up to the property list, and property list member changes
 * flow back down to the five program children. On save, each side's recorded changes become
 * ordered device write actions, and on hiding, unsaved changes are written back from the same
 * store.
 */
using DORRAVEL.Eulear.PropertyItems;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Enums;
using DORRAVEL.IHearYou4.Core.Helpers;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class AdvancedSettingsViewModel : DorravelHearingAidViewModel, IViewVisibility
    {
        /// <summary>
        /// Per-side record of properties changed since the last save or hide. The same instance
        /// goes to every child except Global, so their edits land here; WillWriteHearingAid turns
        /// it into writes and ViewIsHiding uses it to revert.
        /// </summary>
        private readonly SettingsViewModel.UndoStacks UndoStacks;

        public override AnalyticScreenNames ScreenName => AnalyticScreenNames.UnknownScreen;

        private VoicePrompt.ICultureIdentifier CultureIdentifier { get; }

        public AdvancedSettingsViewModel(HearingAidSet data, ITaskDoer taskDoer, IDialogPresenter dialogPresenter, IStringResources stringResources, VoicePrompt.ICultureIdentifier cultureIdentifier)
            : base(data, taskDoer, dialogPresenter, stringResources)
        {
            this.UndoStacks = new SettingsViewModel.UndoStacks();
            this.CultureIdentifier = cultureIdentifier;
        }

        protected override void StartImplementation()
        {
            base.StartImplementation();
            // Qualified-identifier prefix for the live program, so the children address that
            // program's properties; a live profile number of 2 yields the Programs identifier
            // followed by ".2".
            string prefix = $"{StandardPropertyItemIds.Programs}.{this.LiveProfileNumber}";
            Input = new InputModeViewModel(_hearingAidSet, prefix, UndoStacks);
            Feedback = new FeedbackCancellerViewModel(_hearingAidSet, prefix, UndoStacks);
            Iss = new IssViewModel(_hearingAidSet, prefix, UndoStacks);
            Wnr = new WnrViewModel(_hearingAidSet, prefix, UndoStacks);
            Enr = new EnrViewModel(_hearingAidSet, prefix, UndoStacks);
            // Global gets no program prefix, because it works on device-wide settings and needs
            // the task doer, dialogs, strings, tech mode flag and culture identifier instead.
            Global = new GlobalSettingsViewModel(_taskDoer, _hearingAidSet, UndoStacks, IsTechMode, _dialogPresenter, StringResources, this.CultureIdentifier);
            PropertyList = new PropertyListViewModel(_hearingAidSet, prefix, UndoStacks);
        }

        /// <summary>
        /// Null checks let this run safely when StartImplementation has not yet created the
        /// children.
        /// </summary>
        protected override void UnBindEvents()
        {
            base.UnBindEvents();
            if (PropertyList != null)
            {
                PropertyList.MemberChanged -= DetailPropertyChangedHandler;
                PropertyList.MemberChanged -= DetailPropertyChangedHandler;
            }
            _hearingAidSet.BusyChanged -= BusyChanged;
            if (Input != null)
            {
                Input.PropertyChanged -= InnerInputVMPropertyChanged;
                Input.PropertyChanged -= InnerVMPropertyChanged;

            }
            if (Feedback != null)
            {
                Feedback.PropertyChanged -= InnerVMPropertyChanged;
            }
            if (Iss != null)
            {
                Iss.PropertyChanged -= InnerVMPropertyChanged;
            }
            if (Wnr != null)
            {
                Wnr.PropertyChanged -= InnerVMPropertyChanged;
            }
            if (Enr != null)
            {
                Enr.PropertyChanged -= InnerVMPropertyChanged;
            }
        }

        protected override void BindEvents()
        {
            base.BindEvents();
            // Mirrors Global's command execution into the per-side Busy map. A null property name
            // means all properties changed, so it is handled too; each connected side becomes
            // BusyRAM while a command runs and NotBusy afterwards.
            Global.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == null || e.PropertyName == nameof(Global.CommandExecuting))
                {
                    var state = Global.CommandExecuting ? BusyState.BusyRAM : BusyState.NotBusy;
                    foreach (var side in _hearingAidSet.ConnectedSides)
                    {
                        Busy[side] = state;
                    }
                    RaisePropertyChanged(() => Busy);
                }
            };
            _hearingAidSet.BusyChanged += BusyChanged;
            PropertyList.MemberChanged += DetailPropertyChangedHandler;
            Input.PropertyChanged += InnerVMPropertyChanged;
            // Input gets a second handler so that an input mode change can also refresh Wnr.
            Input.PropertyChanged += InnerInputVMPropertyChanged;
            Feedback.PropertyChanged += InnerVMPropertyChanged;
            Iss.PropertyChanged += InnerVMPropertyChanged;
            Wnr.PropertyChanged += InnerVMPropertyChanged;
            Enr.PropertyChanged += InnerVMPropertyChanged;
            
        }

        /// <summary>
        /// Any change in a program child may alter values the property list shows, so the list
        /// decides whether to raise its own value change.
        /// </summary>
        private void InnerVMPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            PropertyList.RaiseValueChangedIfRequired();
        }

        private void InnerInputVMPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsAdaptiveMic")
            {
                // NR adapts based on the current input mode
                Wnr?.RaiseAllPropertiesChanged();
            }
        }

        private void BusyChanged(object sender, EventArgs e)
        {
            // A busy change on the hearing aid set refreshes every binding, including IsBusy.
            CallAllPropertiesChanged();
        }

        /// <summary>
        /// Raises the base notifications, then IsBusy explicitly, then all of this model's
        /// properties.
        /// </summary>
        public override void CallAllPropertiesChanged()
        {
            base.CallAllPropertiesChanged();
            RaisePropertyChanged(nameof(IsBusy));
            this.RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Busy if any side is in a state above NotBusy.
        /// </summary>
        public bool IsBusy => _hearingAidSet.Busy.Values.Any(s => s > BusyState.NotBusy);

        public override HAStatus? PreferredStatus => HAStatus.Active;

        /// <summary>
        /// The property list can edit the same identifiers as the five program children, so all
        /// five re-read their values; Global is not refreshed here.
        /// </summary>
        private void DetailPropertyChangedHandler(object sender, EventArgs args)
        {
            Input.RaiseAllPropertiesChanged();
            Feedback.RaiseAllPropertiesChanged();
            Iss.RaiseAllPropertiesChanged();
            Wnr.RaiseAllPropertiesChanged();
            Enr.RaiseAllPropertiesChanged();
        }

        public override string MenuTitle => StringResources.AdvancedSettingsMenuTitle;

        /// <summary>
        /// Returns null for a side that is not Connected, so bindings on LeftProgramRoot or
        /// RightProgramRoot see no properties for a missing aid. For a connected aid it returns the
        /// device's whole property group.
        /// </summary>
        private PropertyGroup GetProgramRoot(audEar side)
        {
            var hearingAid = _hearingAidSet[side];
            if (hearingAid.ConnectionStatus != HAConnection.Connected)
            {
                return null;
            }
            return hearingAid.EulearDevice.Properties;
        }

        public PropertyGroup LeftProgramRoot => GetProgramRoot(audEar.Left);
        public PropertyGroup RightProgramRoot => GetProgramRoot(audEar.Right);

        public InputModeViewModel Input
        {
            get;
            private set;
        }

        public FeedbackCancellerViewModel Feedback
        {
            get;
            private set;
        }

        public IssViewModel Iss
        {
            get;
            private set;
        }
        public WnrViewModel Wnr
        {
            get;
            private set;
        }
        public EnrViewModel Enr
        {
            get;
            private set;
        }

        public PropertyListViewModel PropertyList
        {
            get;
            private set;
        }

        public GlobalSettingsViewModel Global
        {
            get;
            private set;
        }

        protected override void WillWriteHearingAid()
        {
            base.WillWriteHearingAid();
            Global.OnSaveStarted();
            // Built for both ears first, then executed only for connected sides.
            var actionsToWrite = new Dictionary<audEar, IEnumerable<SerialisedAction>>();
            foreach (audEar side in AudEarEnumerables.BothEars)
            {
                // Sides below Connected get an empty action list, so the lookup of actionsToWrite
                // in the write loop always finds an entry for every ear.
                if (_hearingAidSet[side].ConnectionStatus < HAConnection.Connected)
                {
                    actionsToWrite[side] = Enumerable.Empty<SerialisedAction>();
                }
                else
                {
                    // Each changed property is mapped to the write action for its identifier.
                    // Distinct merges several properties that share one action into a single
                    // entry, and actions with no match come back null and are dropped.
                    var actionsForChangedProperties = UndoStacks[side]
                        .Select(p => SerialisedAction.GetWriteActionForIdentifier(p.QualifiedIdentifier))
                        .Distinct()
                        .Where(a => a is object)
                        .ToList();
                    // Actions that must follow the changed ones are appended, and the set is
                    // ordered for the live program's number.
                    actionsToWrite[side] = SerialisedAction.OptimiseActionOrder(
                        actionsForChangedProperties.Concat(SerialisedAction.GetRequiredSubsequentActions(actionsForChangedProperties)),
                        _hearingAidSet[side].LiveProfile.ProgramNumber
                    );// OptimiseActionOrder takes care of removing duplicates. 
                }
                // Cleared even for disconnected sides, so their pending changes are dropped rather
                // than kept for a later save.
                UndoStacks[side].Clear();
            }
            // Iterate and execute over the ordered actions to ensure order is optimised.
            // But, only safe writes connected sides.
            foreach (var side in _hearingAidSet.ConnectedSides)
            {
                var device = _hearingAidSet[side].EulearDevice;
                foreach (var action in actionsToWrite[side])
                {
                    // Actions that this device does not offer are skipped instead of failing the
                    // save.
                    var deviceAction = device.Actions[action.Identifier];
                    if (deviceAction.IsNull())
                    {
                        continue;
                    }
                    foreach (var serialisedPI in action.Properties)
                    {
                        // Copies each serialised value into the action parameter with the same
                        // qualified identifier before the action runs.
                        deviceAction[serialisedPI.QualifiedIdentifier].SetValue(serialisedPI);
                    }
                    _hearingAidSet.SafeExecuteEulearAction(action.Identifier, device);
                }
            }
        }

        protected override void HearingAidWritten()
        {
            base.HearingAidWritten();
            // Pairs with the OnSaveStarted call made when the write began.
            Global.OnSaveCompleted();
        }

        public override void ViewIsHiding()
        {
            // Apply reverse changes in case user hasn't pressed Save
            foreach (var side in _hearingAidSet.ConnectedSides)
            {
                // Each undo entry writes its stored value back into the matching live device
                // property. Only connected sides are reverted and cleared, so entries for a
                // disconnected side remain in the store.
                var properties = _hearingAidSet[side].EulearDevice.Properties;
                foreach (var updatedPI in UndoStacks[side])
                {
                    updatedPI.WriteValueToTarget(properties[updatedPI.QualifiedIdentifier]);
                }
                UndoStacks[side].Clear();
            }
            // The base hide runs only after the revert has finished.
            base.ViewIsHiding();
        }
    }
}
