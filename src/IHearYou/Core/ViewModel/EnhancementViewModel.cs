/*
 * Drives a screen where the user picks a sound enhancement and previews it on one or both
 * connected hearing aid sides. StartImplementation builds one EnhancementModel per connected side
 * and preselects the sides that already hold a previewed state, or every side when none do. The
 * four selection commands only record SelectedEnhancement. UndoApplyCommand then previews that
 * method on each selected ear, or clears the preview by passing null. Busy changes and
 * preview-state events flow into CallAllPropertiesChanged, which refreshes command availability
 * and bound properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Enums;
using DORRAVEL.IHearYou4.Core.Helpers;
using DORRAVEL.IHearYou4.Core.Models;
using MvvmCross.Core.ViewModels;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class EnhancementViewModel : DorravelHearingAidViewModel, IViewVisibility
    {
        /// <summary>
        /// Holds the user's chosen method, which reaches the devices only when UndoApplyCommand
        /// applies it.
        /// </summary>
        private ProgramEnhancementMethod? _selectedEnhancement;

        public override AnalyticScreenNames ScreenName => AnalyticScreenNames.EnhancementsScreen;

        public MvxCommand ReduceFeedbackSelectedCommand { get; }

        public IMvxCommand ReduceOwnVoiceHollowSelectedCommand { get; }
        
        public IMvxCommand ReduceSoftSoundsSelectedCommand { get; }

        public IMvxCommand ReduceSharpSoundsSelectedCommand { get; }

        public IMvxCommand UndoApplyCommand { get; }
        
        public MvxCommand<audEar> ToggleSpecifiedEarCommand { get; }

        /// <summary>
        /// Starts empty, so lookups and can-execute checks made before StartImplementation see no
        /// ears; StartImplementation replaces the whole dictionary.
        /// </summary>
        private IReadOnlyDictionary<audEar, EnhancementModel> EnhancementModel = new Dictionary<audEar, EnhancementModel>();
        
        /// <summary>
        /// Ears the next apply or undo acts on; exposed read-only through EarsToApply.
        /// </summary>
        private HashSet<audEar> _earsToApply = new HashSet<audEar>();

        public EnhancementViewModel(HearingAidSet data, ITaskDoer taskDoer, IDialogPresenter dialogPresenter, IStringResources stringResources) : base(data, taskDoer, dialogPresenter, stringResources)
        {
            _hearingAidSet = data;

            // Each selection command can run only with at least one ear selected and at least one
            // selected ear still unpreviewed; the last two delegates supply the analytic name and
            // the ears.
            ReduceFeedbackSelectedCommand = new AnalyticMvxCommand(() => { SelectedEnhancement = ProgramEnhancementMethod.ReduceFeedback; },
                () => _earsToApply.Count > 0 && canApplyCommand, () => EnhancementsScreen.ReduceFeedbackEnhancement.ToString(), () => _earsToApply);

            ReduceOwnVoiceHollowSelectedCommand = new AnalyticMvxCommand(() => { SelectedEnhancement = ProgramEnhancementMethod.ReduceOwnVoiceHollow; },
                () => _earsToApply.Count > 0 && canApplyCommand, () => EnhancementsScreen.ReduceOwnVoiceEnhancement.ToString(), () => _earsToApply);
          
            ReduceSoftSoundsSelectedCommand = new AnalyticMvxCommand(() => { SelectedEnhancement = ProgramEnhancementMethod.ReduceSoftSounds; },
                () => _earsToApply.Count > 0 && canApplyCommand, () => EnhancementsScreen.ReduceSoftSoundsEnhancement.ToString(), () => _earsToApply);
           
            ReduceSharpSoundsSelectedCommand = new AnalyticMvxCommand(() => { SelectedEnhancement = ProgramEnhancementMethod.ReduceSharpSounds; },
                () => _earsToApply.Count > 0 && canApplyCommand, () => EnhancementsScreen.ReduceSharpSoundsEnhancement.ToString(), () => _earsToApply);
           
            // The analytic label reads Undo when every selected ear is previewed, else Apply; for
            // example, with both ears selected and only Left previewed, canUndoCommand is false,
            // so the label is Apply.
            UndoApplyCommand = new AnalyticMvxCommand(() => { PerformUndoOrApply(); },
                () => _earsToApply.Count > 0 && (canUndoCommand || canApplyCommand),
                () => canUndoCommand ? EnhancementsScreen.UndoButton.ToString() : EnhancementsScreen.ApplyButton.ToString(), 
                () => _earsToApply);

            // Flips the ear's membership in the selection; it is enabled only for sides present in
            // EnhancementModel.
            ToggleSpecifiedEarCommand = new AnalyticMvxCommand<audEar>(ear =>
                {
                    setEarSelected(ear, !_earsToApply.Contains(ear));
                },
                ear => EnhancementModel.Keys.Contains(ear),
                () => EnhancementsScreen.ToggleEar.ToString(),
                () => EarsToApply);
        }

        protected override void StartImplementation()
        {
            base.StartImplementation();

            // Cleared before rebuilding so ears from an earlier start don't linger.
            _earsToApply.Clear();
            EnhancementModel = _hearingAidSet.ConnectedSides.ToDictionary(key => key, ear => new EnhancementModel(_hearingAidSet[ear], _taskDoer));

            // Preselects ears that already carry a preview, so undo is offered straight away.
            foreach (var side in EnhancementModel.Where(side => side.Value.PreviewedState != null).Select(side => side.Key))
            {
                _earsToApply.Add(side);
            }

            // With no previewed ear, every connected side starts selected.
            if (_earsToApply.Count == 0)
            {
                foreach (var ear in EnhancementModel.Keys)
                {
                    _earsToApply.Add(ear);
                }
            }

            // Shows the enhancement already previewed on the first selected ear, or Undefined (none) when
            // there is none.
            SelectedEnhancement = AppliedEnhancementMethod ?? ProgramEnhancementMethod.Undefined;
        }

        protected override void BindEvents()
        {
            base.BindEvents();
            // Events are attached only to the models the dictionary holds when this runs, and
            // UnBindEvents detaches them the same way.
            _hearingAidSet.BusyChanged += RaisedOnBusyChanged;
            foreach (var ear in EnhancementModel.Select(e => e.Key))
            {
                EnhancementModel[ear].PreviewedStateChanged += RaiseOnPreviewCompleted;
            }
        }

        protected override void UnBindEvents()
        {
            base.UnBindEvents();
            _hearingAidSet.BusyChanged -= RaisedOnBusyChanged;
            foreach (var ear in EnhancementModel.Select(e => e.Key))
            {
                EnhancementModel[ear].PreviewedStateChanged -= RaiseOnPreviewCompleted;
            }
        }
        
        /// <summary>
        /// Apply wins over undo; with one selected ear previewed and one not, apply runs and
        /// re-previews every selected ear.
        /// </summary>
        private void PerformUndoOrApply()
        {
            if (canApplyCommand)
            {
                ApplyEnhancement(SelectedEnhancement);
            }
            else if (canUndoCommand)
            {
                ApplyEnhancement(null);
            }
        }

        private void RaiseOnPreviewCompleted(object sender, EventArgs e)
        {
            // A finished preview can flip undo/apply availability, so all bindings are refreshed.
            CallAllPropertiesChanged();
        }

        private void RaisedOnBusyChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(Busy));
            CallAllPropertiesChanged();
        }

        public override void CallAllPropertiesChanged()
        {
            base.CallAllPropertiesChanged();
            foreach (var cmd in new IMvxCommand[]
            {
                ReduceFeedbackSelectedCommand, ReduceOwnVoiceHollowSelectedCommand, ReduceSharpSoundsSelectedCommand, ReduceSoftSoundsSelectedCommand,
                UndoApplyCommand, ToggleSpecifiedEarCommand
            })
            {
                cmd?.RaiseCanExecuteChanged();
            }

            RaisePropertyChanged(nameof(AppliedEnhancementMethod));
            RaisePropertyChanged(nameof(EarsToApply));
            RaisePropertyChanged(nameof(canUndoCommand));
            RaisePropertyChanged(nameof(canApplyCommand));
            RaisePropertyChanged(nameof(SelectedEnhancement));
        }

        public override HAStatus? PreferredStatus => HAStatus.Active;

        /// <summary>
        /// This is a new command on every get; with two or more connected sides, it cycles the
        /// selection Both, then Right only, then Left only, then Both again.
        /// </summary>
        public ICommand ToggleEar => new AnalyticMvxCommand(() =>
            {
                if (EnhancementModel.Keys.Skip(1).Any())
                {
                    // With both selected, removing Left leaves Right only.
                    if (EarsToApply.Count() == 2 )
                    {
                        //Right side is apply status
                        setEarSelected(audEar.Left, false);
                    }
                    else
                    {
                        if (EarsToApply.Count() == 1 && EarsToApply.FirstOrDefault() == audEar.Right)
                        {//Toggle from Right to Left
                            setEarSelected(audEar.Right, false);
                            setEarSelected(audEar.Left, true);
                        }
                        else if (EarsToApply.Count() == 1 && EarsToApply.FirstOrDefault() == audEar.Left)
                        {
                            // Left only becomes both by adding Right.
                            setEarSelected(audEar.Right, true);
                        }
                    }

                    RaisePropertyChanged(nameof(SelectedEnhancement));
                    RaisePropertyChanged(nameof(EarsToApply));
                }
            }, 
            () => !Busy.Any(b => b.Value > BusyState.NotBusy), 
            () => EnhancementsScreen.ToggleEar.ToString(), 
            () => EarsToApply);
        
        /// <summary>
        /// Returns whether the set actually changed, since HashSet Add and Remove return false for
        /// a duplicate or missing ear. Ear follows the newly selected ear, or the single ear left
        /// after a removal.
        /// </summary>
        private bool setEarSelected(audEar ear, bool isSelected)
        {
            var changed = isSelected ? _earsToApply.Add(ear) : _earsToApply.Remove(ear);

            if( isSelected )
                Ear = ear;
            else if (_earsToApply.Count() == 1)
                Ear = _earsToApply.First();

            // When the resulting selection is fully previewed, the displayed choice snaps to the
            // previewed method.
            if (AppliedEnhancementMethod != null && canUndoCommand)
            {
                SelectedEnhancement = AppliedEnhancementMethod;
            }
            
            CallAllPropertiesChanged();

            return changed;
        }
        
        // Don't allow public get access to hashset.
        public IEnumerable<audEar> EarsToApply => _earsToApply;
        
        public ProgramEnhancementMethod? SelectedEnhancement
        {
            get => _selectedEnhancement;
            set
            {
                _selectedEnhancement = value;
                RaisePropertyChanged(nameof(SelectedEnhancement));
            }
        }
        
        public ProgramEnhancementMethod? AppliedEnhancementMethod
        {
            get
            {
                // Reads the preview of the first ear in the HashSet's enumeration order; with no
                // selected ears, DefaultIfEmpty yields null.
                return EarsToApply.Select(e => EnhancementModel[e].PreviewedState)
                    .DefaultIfEmpty().FirstOrDefault();
            }
        }
        
        /// <summary>
        /// Intersect ignores selected ears that are not connected sides; since All is true on an
        /// empty sequence, the commands also check the selection count.
        /// </summary>
        public bool canUndoCommand =>
            !Busy.Any(b => b.Value > BusyState.NotBusy) && EnhancementModel.Keys.Count() >= 1
                && EarsToApply.Intersect(EnhancementModel.Keys).All(earToUndo => EnhancementModel[earToUndo].PreviewedState != null);

        /// <summary>
        /// True when any selected connected ear has no preview yet.
        /// </summary>
        public bool canApplyCommand =>
            !Busy.Any(b => b.Value > BusyState.NotBusy) && EnhancementModel.Keys.Count() >= 1
                && EarsToApply.Intersect(EnhancementModel.Keys).Any(earToApply => EnhancementModel[earToApply].PreviewedState == null);
        
        /// <summary>
        /// Passing null clears each selected ear's preview, which is how undo works.
        /// </summary>
        private void ApplyEnhancement(ProgramEnhancementMethod? enhancementMethod)
        {
            foreach (var ear in _earsToApply)
            {
                EnhancementModel[ear].PreviewState(enhancementMethod);
            }
        }
        
        public override void ViewIsHiding()
        {
            base.ViewIsHiding();
            // Lets each side's model react to the screen being hidden.
            foreach (var ear in EnhancementModel.Select(e => e.Key))
            {
                EnhancementModel[ear].ViewIsHiding();
            }
        }
    }
}
