/*
 * Lets the user pick a new tube for the selected hearing aid and writes it. GetAvailableTubes
 * derives the options from the aid's connection state, its model's supported tube families and its
 * current tube. CanChangeTube and the command's can-execute check allow a change only when every
 * busy state is NotBusy and there are at least two options. A pick is held in NextTube, which
 * falls back to SelectedTube; ChangeTubeSize marks the aid dirty and saves, and
 * WillWriteHearingAid passes NextTube to the aid's ChangeTube. Changes to Ear or Busy re-raise the
 * properties that depend on them, and an Ear change also resets NextTube.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.Utilities;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Enums;
using DORRAVEL.IHearYou4.Core.Helpers;
using DORRAVEL.Models.Fitting;
using MvvmCross.Core;
using MvvmCross.Core.ViewModels;
using DORRAVEL.IHearYou.Core.Exceptions;
using DORRAVEL.IHearYou.Helpers;


namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class ChangeTubeViewModel : DorravelHearingAidViewModel
    {
        public override AnalyticScreenNames ScreenName
        {
            get { return AnalyticScreenNames.ChangeTubeScreen; }
        }

        public ChangeTubeViewModel(HearingAidSet data, ITaskDoer taskDoer, IDialogPresenter dialogPresenter, IStringResources stringResources)
            : base(data, taskDoer, dialogPresenter, stringResources)
        {
        }

        protected override void BindEvents()
        {
            base.BindEvents();
            // Both handlers added here are removed again in UnBindEvents, so an unbound instance
            // stops reacting to busy and property changes.
            this._hearingAidSet.BusyChanged += this.HearingAidSetBusyChanged;

            this.PropertyChanged += this.PropertyUpdated;
        }

        protected override void UnBindEvents()
        {
            base.UnBindEvents();
            this._hearingAidSet.BusyChanged -= this.HearingAidSetBusyChanged;
            this.PropertyChanged -= this.PropertyUpdated;
        }

        private void HearingAidSetBusyChanged(object sender, EventArgs e)
        {
            this.RaisePropertyChanged(() => this.Busy);
        }

        private void PropertyUpdated(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Every tube property is computed from the selected aid and Ear, so an Ear change
            // re-raises all of them and re-checks whether the command can run.
            if (e.PropertyName == nameof(Ear))
            {
                this.RaisePropertyChanged(() => TypeOfChangeTube);
                this.RaisePropertyChanged(() => IsReceiver);
                this.RaisePropertyChanged(() => SelectedTube);
                this.RaisePropertyChanged(() => AvailableTubes);
                this.RaisePropertyChanged(() => NeedsGrouping);
                this.RaisePropertyChanged(() => CanChangeTube);
                // Drops a choice made for the previous ear: NextTube becomes the current tube, so
                // the command stays disabled until a different tube is picked. If SelectedTube is
                // null, the field becomes null and the getter keeps falling back.
                this.NextTube = this.SelectedTube;
                this.RaisePropertyChanged(() => NextTube);
                this.ChangeTubeCommand.RaiseCanExecuteChanged();
            }
            // A busy change feeds the NotBusy condition of CanChangeTube, so that property and the
            // command's can-execute state are refreshed along with the current tube.
            if (e.PropertyName == nameof(Busy))
            {
                this.RaisePropertyChanged(() => SelectedTube);
                this.RaisePropertyChanged(() => CanChangeTube);
                this.ChangeTubeCommand.RaiseCanExecuteChanged();
            }
        }

        public override HAStatus? PreferredStatus => HAStatus.Mute;

        /// <summary>
        /// True only when every busy entry is NotBusy (an empty set counts as not busy) and
        /// Skip(1).Any() finds a second tube to choose from. A disconnected aid yields no tubes, so
        /// the result is then false.
        /// </summary>
        public bool CanChangeTube => this.Busy.All(b => b.Value == BusyState.NotBusy) &&
                                    this.AvailableTubes.Skip(1).Any();

        public Tube? SelectedTube
        {
            get
            {
                // Null when the selected aid isn't connected.
                return this._hearingAidSet.SelectedHearingAidIfConnected?.Tube;
            }
        }

        public Tube? NextTube
        {
            get
            {
                // A null field means there is no pending choice, so the current tube is reported
                // as the next one.
                return this._nextTube ?? this.SelectedTube;
            }

            set
            {
                this._nextTube = value;
                // The command is re-evaluated here because its can-execute check reads NextTube
                // whenever no parameter is given.
                this.ChangeTubeCommand.RaiseCanExecuteChanged();
            }
        }

        public IEnumerable<Tube> AvailableTubes
        {
            get
            {
                // Uses SelectedHearingAid rather than the connected-only variant, because
                // GetAvailableTubes makes its own connection check.
                return GetAvailableTubes(this._hearingAidSet.SelectedHearingAid);
            }
        }

        /// <summary>
        /// Receiver options are recognised by Receiver16Star being offered in RIC13 or RIC32 size,
        /// not by the family of the current tube.
        /// </summary>
        public bool IsReceiver => this.AvailableTubes.Contains(new Tube(TubeFamily.Receiver16Star, TubeSize.RIC13)) || this.AvailableTubes.Contains(new Tube(TubeFamily.Receiver16Star, TubeSize.RIC32));

        public TubeImage TypeOfChangeTube
        {
            get
            {
                // Checks run in priority order: the Facett model beats the receiver test, which
                // beats Virto, and the acoustic image is the fallback. Any Ear other than Left
                // gets the right-hand image.
                if (this._hearingAidSet.SelectedHearingAid?.PlatformModel.MarketingModel == DORRAVEL.Models.Device.MarketingModel.ElrotoFacett)
                {
                    return this.Ear == audEar.Left ? TubeImage.FacettLeft : TubeImage.FacettRight;
                }

                if (this.IsReceiver)
                {
                    return this.Ear == audEar.Left ? TubeImage.ReceiverLeft : TubeImage.ReceiverRight;
                }

                if (this._hearingAidSet.SelectedHearingAid?.PlatformModel.MarketingModel == DORRAVEL.Models.Device.MarketingModel.ElrotoVirto)
                {
                    return this.Ear == audEar.Left ? TubeImage.MaestroLeft : TubeImage.MaestroRight;
                }

                return this.Ear == audEar.Left ? TubeImage.AcousticLeft : TubeImage.AcousticRight;
            }
        }

        /// <summary>
        /// True when the model lists at least two tube families and none of them is NoFit, the case
        /// where GetAvailableTubes offers one tube per family. It counts the families exactly as
        /// the model lists them, before NoExternalTube is filtered out.
        /// </summary>
        public bool NeedsGrouping => !this._hearingAidSet.SelectedHearingAid.PlatformModel.SupportedTubeFamilies.Contains(TubeFamily.NoFit) &&
                                     this._hearingAidSet.SelectedHearingAid.PlatformModel.SupportedTubeFamilies.Skip(1).Any();

        /// <summary>
        /// Created on first access and cached in the field. The two trailing delegates give
        /// analytics the TubeUpdated action and the current Ear.
        /// </summary>
        public MvxCommand<object> ChangeTubeCommand => this._changeTubeCommand ?? (
                                                           this._changeTubeCommand = new AnalyticMvxCommand<object>(
                                                               (object tube) =>
                                                               {
                                                                   this._taskDoer.DoTasks(
                                                                       () => this.ChangeTubeSize(tube)
                                                                       );
                                                               },
                                                                    (object tube) =>
                                                                    {
                                                                        // A null parameter means the bound NextTube is used.
                                                                        // The command is enabled only when changing is
                                                                        // allowed, a tube resolves, it differs from the
                                                                        // current tube and it is offered. Example: the
                                                                        // current tube is size 2 and sizes 1 and 2 of its
                                                                        // family are offered; passing size 1 enables it,
                                                                        // while passing size 2 disables it.
                                                                        var newTube = this.GetBoundPropertyOrCommandParameter(tube);

                                                                        if (this.CanChangeTube &&
                                                                            (newTube != null))
                                                                        {
                                                                            return (newTube != this.SelectedTube) &&
                                                                                   this.AvailableTubes.Contains(newTube.Value);
                                                                        }

                                                                        return false;
                                                                    },
                                                                () => ChangeTubeAnalyticActions.TubeUpdated.ToString(),
                                                                () => this.Ear
                                                               )
                                                            );

        private void ChangeTubeSize(object tube)
        {

            // NextTube is set before MakeDirty and Save so that WillWriteHearingAid, which reads
            // it, applies the chosen tube. Setting it also re-evaluates the command.
            this.NextTube = this.GetBoundPropertyOrCommandParameter(tube);
            this._hearingAidSet.SelectedHearingAid.MakeDirty();
            this.Save();
        }

        private Tube? GetBoundPropertyOrCommandParameter(object tube)
        {
            // A non-null parameter must be a boxed Tube or the cast throws InvalidCastException.
            // Null falls back to NextTube, which in turn falls back to SelectedTube.
            return tube != null ? (Tube?)tube : this.NextTube;
        }

        protected override void WillWriteHearingAid()
        {
            base.WillWriteHearingAid();
            // No value means there is neither a pending choice nor a connected current tube, so
            // the tube is left unchanged.
            if (!this.NextTube.HasValue)
            {
                return;
            }

            this._hearingAidSet.SelectedHearingAid.ChangeTube(this.NextTube.Value);
        }

        public static IEnumerable<Tube> GetAvailableTubes(HearingAid aid)
        {
            // Returns nothing for a missing aid or for a connection below Connected, which also
            // makes CanChangeTube false.
            if ((aid == null) || (aid.ConnectionStatus < HAConnection.Connected))
            {
                return Enumerable.Empty<Tube>();
            }

            var fams = aid.PlatformModel.SupportedTubeFamilies;
            // NoExternalTube is offered only when the aid already uses it; otherwise it is removed
            // from the families.
            if (aid.Tube.Family != TubeFamily.NoExternalTube)
            {
                fams = fams.Except(new List<TubeFamily>
                {
                    TubeFamily.NoExternalTube
                });
            }

            // With NoFit supported, every size of every family is offered as one flat list.
            if (fams.Contains(TubeFamily.NoFit))
            {
                return fams.SelectMany(fam => fam.AvailableSizes().Select(size => new Tube(fam, size)));
            }
            // With several families, each is offered once at the size nearest the current one.
            // Example: current size value 3 and family sizes 1, 2 and 4 give distances 2, 1 and 1;
            // OrderBy is stable, so the earlier-listed 2 wins.
            if (fams.Count() > 1)
            {
                var currentTube = aid.Tube;
                return fams.Select(arg => new Tube(arg, arg.AvailableSizes().OrderBy(size => Math.Abs(size - currentTube.Size)).First()));
            }

            // A single family offers only the current tube, so CanChangeTube is false.
            return new[] { aid.Tube };
        }

        public override void CallAllPropertiesChanged()
        {
            base.CallAllPropertiesChanged();
            this.RaisePropertyChanged(() => this.Ear);
            this.RaisePropertyChanged(() => this.AvailableTubes);
            this.RaisePropertyChanged(() => this.NeedsGrouping);
            this.RaisePropertyChanged(() => this.ChangeTubeCommand);
            this.RaisePropertyChanged(() => this.SelectedTube);
            this.RaisePropertyChanged(() => this.NextTube);
        }

        /// <summary>
        /// Filled lazily by ChangeTubeCommand.
        /// </summary>
        private MvxCommand<object> _changeTubeCommand;
        /// <summary>
        /// Pending tube choice; null means follow SelectedTube.
        /// </summary>
        private Tube? _nextTube;
    }
}
