/*
 * Wraps a global-settings view model for a pair of hearing aids, adding busy reporting and device
 * writes on save or hide. StartImplementation creates Global and hands it the shared UndoStacks,
 * and BindEvents then subscribes to Global and to the hearing aid set's busy events, so Global
 * must exist before binding. While Global runs a command, every side reports BusyEEPROM. Saving
 * turns each side's stacked properties into device actions and executes them. Hiding writes each
 * stacked item's value into the device properties. Both paths then clear the stacks.
 */
using DORRAVEL.Eulear.PropertyItems;
using DORRAVEL.IHearYou.Controls.Controls;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.DataModel.Extensions;
using static DORRAVEL.IHearYou.Core.DataModel.VoicePrompt;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Enums;
using DORRAVEL.IHearYou4.Core.Helpers;
using DORRAVEL.IHearYou4.Core.Localization;
using DORRAVEL.Logger;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.DataModel;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings
{
    #region GlobalSettingsWrapperViewModel

    public class GlobalSettingsWrapperViewModel : DorravelHearingAidViewModel, IViewVisibility
    {
        public override AnalyticScreenNames ScreenName { get { return AnalyticScreenNames.GlobalSettingsScreen; } }

        /// <summary>
        /// Per-side record of edited property items, shared with Global; saving and hiding both
        /// drain it by clearing each side.
        /// </summary>
        readonly SettingsViewModel.UndoStacks UndoStacks = new SettingsViewModel.UndoStacks();

        ICultureIdentifier CultureIdentifier { get; }
        public GlobalSettingsWrapperViewModel(HearingAidSet data, DORRAVEL.IHearYou.Helpers.ITaskDoer taskDoer, DORRAVEL.IHearYou.Helpers.IDialogPresenter dialogPresenter, IStringResources stringResources, ICultureIdentifier cultureIdentifier) : base(data, taskDoer, dialogPresenter, stringResources)
        {
            CultureIdentifier = cultureIdentifier;
        }

        public GlobalSettingsViewModel Global { get; private set; }

        /// <summary>
        /// True when any side's state in Busy ranks above NotBusy, so it also reflects Global's
        /// command override.
        /// </summary>
        public bool IsBusy => Busy.Values.Any(s => s > BusyState.NotBusy);

        public override HAStatus? PreferredStatus => HAStatus.Active;

        protected override void BindEvents()
        {
            base.BindEvents();
            _hearingAidSet.BusyChanged += BusyChanged;
            // Global is used without a null check, so StartImplementation must already have
            // created it.
            Global.PropertyChanged += Global_PropertyChanged;
        }

        public override Dictionary<audEar, BusyState> Busy
        {
            get
            {
                var busy = new Dictionary<audEar, BusyState>();
                // Builds a new dictionary rather than editing base.Busy; while
                // Global.CommandExecuting is true, base {Left: NotBusy, Right: NotBusy} becomes
                // BusyEEPROM on both sides.
                foreach (KeyValuePair<audEar, BusyState> kvp in base.Busy)
                    busy[kvp.Key] = (Global != null && Global.CommandExecuting) ? BusyState.BusyEEPROM : kvp.Value;

                return busy;
            }
            set
            {
                base.Busy = value;
            }
        }

        void Global_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null property name signals that all properties changed, so it is handled like a
            // CommandExecuting change.
            if (e.PropertyName == null || e.PropertyName == "CommandExecuting")
            {
                RaisePropertyChanged("Busy");
                RaisePropertyChanged("IsBusy");
            }
        }

        protected override void UnBindEvents()
        {
            base.UnBindEvents();
            _hearingAidSet.BusyChanged -= BusyChanged;
            // Global is only assigned in StartImplementation, so it is checked before
            // unsubscribing.
            if (Global != null)
                Global.PropertyChanged -= Global_PropertyChanged;
        }

        protected override void StartImplementation()
        {
            base.StartImplementation();
            Global = new GlobalSettingsViewModel(_taskDoer, _hearingAidSet, UndoStacks, IsTechMode, _dialogPresenter, StringResources, CultureIdentifier);
        }

        void BusyChanged(object sender, EventArgs e)
        {
            CallAllPropertiesChanged();
        }

        public override void CallAllPropertiesChanged()
        {
            base.CallAllPropertiesChanged();
            Global?.RaiseAllPropertiesChanged();
            RaisePropertyChanged("IsBusy");
            this.RaiseAllPropertiesChanged();
        }

        protected override void WillWriteHearingAid()
        {
            base.WillWriteHearingAid();
            Global.OnSaveStarted();

            var eulearActions = new Dictionary<audEar, IEnumerable<SerialisedAction>>();
            foreach (audEar side in AudEarEnumerables.BothEars)
            {
                // Sides below Connected get an empty action list, so the write loop below
                // finds a key for every side and writes nothing to them.
                if (_hearingAidSet[side].ConnectionStatus < HAConnection.Connected)
                    eulearActions[side] = Enumerable.Empty<SerialisedAction>();
                else
                {
                    // Maps each stacked property to its write action, then drops duplicates and
                    // properties with no action; three edits sharing one action give a single
                    // entry.
                    var writeActions = UndoStacks[side].Select(p => SerialisedAction.GetWriteActionForIdentifier(p.QualifiedIdentifier)).Distinct().Where(a => a != null).ToList();
                    // Actions the writes require afterwards are appended, then the list is
                    // reordered using the side's live program number.
                    var requiredActions = SerialisedAction.GetRequiredSubsequentActions(writeActions);
                    var allActions = writeActions.Concat(requiredActions);
                    eulearActions[side] = SerialisedAction.OptimiseActionOrder(allActions, _hearingAidSet[side].LiveProfile.ProgramNumber);
                }
                // Clearing happens for every side, including ones below Connected, so their
                // stacked edits are discarded unwritten.
                UndoStacks[side].Clear();
            }

            // Only connected sides are written; eulearActions has a key for both ears, so the
            // lookup below finds an entry for each side.
            foreach (audEar side in _hearingAidSet.ConnectedSides)
            {
                Device device = _hearingAidSet[side].EulearDevice;
                foreach (var action in eulearActions[side])
                {
                    var actionItem = device.Actions[action.Identifier];
                    // Actions the device does not expose are skipped; otherwise each serialised
                    // property is set on the action before it executes.
                    if (!actionItem.IsNull())
                    {
                        foreach (var property in action.Properties)
                            actionItem[property.QualifiedIdentifier].SetValue(property);

                        _hearingAidSet.SafeExecuteEulearAction(action.Identifier, device);
                    }
                }
            }
        }

        protected override void HearingAidWritten()
        {
            base.HearingAidWritten();
            Global.OnSaveCompleted();
        }

        public override void ViewIsHiding()
        {
            foreach (audEar side in _hearingAidSet.ConnectedSides)
            {
                var propertyGroup = _hearingAidSet[side].EulearDevice.Properties;
                // Each stacked item's value goes into the device property with the same qualified
                // identifier, before the stack is cleared.
                foreach (SerialisedPropertyItem item in UndoStacks[side])
                    item.WriteValueToTarget(propertyGroup[item.QualifiedIdentifier]);

                UndoStacks[side].Clear();
            }

            base.ViewIsHiding();
        }
    }

    #endregion

}
