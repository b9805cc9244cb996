/*
 * Drives the program-switching screen: it builds one ProgramItemViewModel per program number,
 * keeps the program codes every item offers, and steps the live program forward or back. Busy
 * changes on the hearing aid set trigger a full refresh of its own properties and of every item.
 * Next and previous skip the mute and off entries and wrap around at either end. Both are enabled
 * only while a valid program exists and nothing is busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.Enums;
using DORRAVEL.IHearYou.Core.Exceptions;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Enums;
using DORRAVEL.IHearYou4.Core.Helpers;
using DORRAVEL.Logger;
using DORRAVEL.Models.Fitting;
using MvvmCross.Core.ViewModels;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class CreateProgramViewModel : DorravelHearingAidViewModel
    {
        public override AnalyticScreenNames ScreenName
        {
            get { return AnalyticScreenNames.SwitchProgramScreen; }
        }

        public CreateProgramViewModel(HearingAidSet data, ITaskDoer taskDoer, IDialogPresenter dialogPresenter, IStringResources stringResources)
            : base(data, taskDoer, dialogPresenter, stringResources)
        {
            this.NextProfile = new AnalyticMvxCommand(
                () =>
                {
                    // Takes the valid program right after the active one. When the active one is
                    // last or none is active, FirstOrDefault yields null and the walk wraps to the
                    // first. Example: valid programs 1, 2 and 3 with 3 active give 1. The command
                    // is gated on a valid program existing, so First has a list to read.
                    var nextProgram = this.ValidPrograms.SkipWhile(p => !p.IsActive).Skip(1).FirstOrDefault() ??
                                      this.ValidPrograms.First();

                    this.updateLiveProgram(nextProgram);
                },
                () => this.CanChangePrograms,
                HomeScreenAnalyticActions.ChangeProgram.ToString()
            );

            this.PreviousProfile = new AnalyticMvxCommand(
                () =>
                {
                    // The same walk over the reversed list picks the program before the active one
                    // and wraps to the last.
                    var prevProgram = this.ValidPrograms.Reverse().SkipWhile(p => !p.IsActive).Skip(1).FirstOrDefault() ??
                                      this.ValidPrograms.Last();

                    this.updateLiveProgram(prevProgram);
                },
                () => this.CanChangePrograms,
                HomeScreenAnalyticActions.ChangeProgram.ToString()
            );
        }

        /// <summary>
        /// Relies on enum order: any state above NotBusy counts as busy.
        /// </summary>
        public bool IsBusy => this._hearingAidSet.Busy.Values.Any(s => s > BusyState.NotBusy);

        protected override void BindEvents()
        {
            base.BindEvents();
            this._hearingAidSet.BusyChanged += this.BusyChanged;
        }

        protected override void StartImplementation()
        {
            base.StartImplementation();

            // Program numbers 1 to 4 are always present, plus each connected aid's supported
            // indices shifted up by one, with duplicates dropped. Example: an aid supporting
            // indices 0 to 5 adds 5 and 6, giving 1 to 6.
            var indices = Enumerable.Range(1, 4).Concat(this._hearingAidSet.ConnectedHearingAids.SelectMany(arg => arg.IndicesSupportedByModel().Select(index => index + 1))).Distinct();
            this.AllPrograms = indices.Select(i => new ProgramItemViewModel(i, this._hearingAidSet, this._taskDoer, this._dialogPresenter, this.StringResources)).ToList();
        }

        protected override void UnBindEvents()
        {
            base.UnBindEvents();
            this._hearingAidSet.BusyChanged -= this.BusyChanged;
        }

        private void BusyChanged(object sender, EventArgs e)
        {
            // A busy change can alter what every item shows and whether switching is allowed, so
            // everything is refreshed.
            this.CallAllPropertiesChanged();
        }

        public override void CallAllPropertiesChanged()
        {
            base.CallAllPropertiesChanged();
            this.RaisePropertyChanged(() => this.Busy);
            this.RaisePropertyChanged(() => this.IsBusy);
            foreach (var program in this.AllPrograms)
            {
                program.RefreshModels();
                program.RaiseAllPropertyChanged();
            }

            this.RaisePropertyChanged(() => this.AllPrograms);
            this.RaisePropertyChanged(() => this.CurrentLiveProfileNumber);
            this.RaisePropertyChanged(() => this.LiveProgramName);
            this.RaisePropertyChanged(() => this.AvailableProgramCodes);
            this.NextProfile.RaiseCanExecuteChanged();
            this.PreviousProfile.RaiseCanExecuteChanged();
        }

        public override HAStatus? PreferredStatus => HAStatus.Active;

        public List<ProgramItemViewModel> AllPrograms
        {
            get
            {
                return this._allProgramViewModels;
            }

            private set
            {
                this._allProgramViewModels = value;

                // Keeps only the codes that every item offers. Aggregate without a seed throws on
                // an empty list; StartImplementation, the only caller, always supplies at least
                // four items.
                this.AvailableProgramCodes = this.AllPrograms
                                                                 .Select(arg => arg.AvailableProgramCodes)
                                                                 .Aggregate((prev, cur) => prev.Intersect(cur));
            }
        }

        public IEnumerable<ProgramCode> AvailableProgramCodes { get; private set; } = new List<ProgramCode>();

        private bool CanChangePrograms => this.ValidPrograms.Any() && !this.IsBusy;

        private List<ProgramItemViewModel> _allProgramViewModels = new List<ProgramItemViewModel>();

        /// <summary>
        /// The mute program and empty slots are never a target for next or previous.
        /// </summary>
        private IEnumerable<ProgramItemViewModel> ValidPrograms => this.AllPrograms.Where(program => program.ProgramCode != ProgramCode.MuteProgram && program.ProgramCode != ProgramCode.OFF);

        private void updateLiveProgram(ProgramItemViewModel vm)
        {
            // Switching is skipped without notice when the item's own Activate command refuses it.
            if (vm.Activate.CanExecute(null))
            {
                vm.ActivateProgram();
            }
        }

        /// <summary>
        /// Null when no item is active.
        /// </summary>
        public int? CurrentLiveProfileNumber => this.AllPrograms.FirstOrDefault(arg => arg.IsActive)?.ProgramNumber;

        public string LiveProgramName
        {
            get
            {
                if (!this._hearingAidSet.ConnectedEars.Any())
                {
                    // This text is returned as-is when no ear is connected; otherwise the result
                    // is the live program code's name.
                    return "Not Connected";
                }

                return this._hearingAidSet.LiveProgramCode.ToString();
            }
        }

        public MvxCommand NextProfile { get; private set; }

        public MvxCommand PreviousProfile { get; private set; }

        public override void ViewIsHiding()
        {
            base.ViewIsHiding();
            // Each program item is told that the view is hiding as well.
            foreach (var programItemModel in this.AllPrograms)
            {
                programItemModel.ViewIsHiding();
            }
        }
    }
}
