/*
 * Drives a fine-tuning chart for hearing aid fittings. It keeps one AdvanceFineTuningModel per
 * connected ear and draws the chosen ear's fitting, thresholds and annotations through a
 * ChartController. Vertical commands and drag gestures become FineTuningInteraction objects that
 * cover the frequencies under the current selection. The selection is a centre plot index plus a
 * half-width taken from a fixed list. Compare mode swaps in the reference fitting and blocks every
 * adjustment. StartImplementation must build the models before anything reads Sides, and the
 * models are rebuilt whenever a connected aid's live program changes.
 */
using DORRAVEL.Comms.Base;
using DORRAVEL.Comms.Models;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.Models;
using DORRAVEL.IHearYou.Errors;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.Enums;
using DORRAVEL.IHearYou4.Core.Helpers;
using DORRAVEL.IHearYou4.Core.Models;
using DORRAVEL.InfoPredict;
using DORRAVEL.InfoPredict.Adjustment;
using TorreVik.Eulear.LogHandler;
using MvvmCross.Core.ViewModels;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using Eulear = TorreVik.Eulear.Utilities.Eulear;
using ILogger = TorreVik.Eulear.LogHandler.ILogger;
using DORRAVEL.IHearYou4.Core.Analytics;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class AdvancedFineTuning : DorravelHearingAidViewModel, IDisposable
    {
        /// <summary>
        /// Maps each ear connected when UpdateModels ran to its model. It stays null until
        /// StartImplementation and is replaced as a whole on a live program change.
        /// </summary>
        private IReadOnlyDictionary<audEar, AdvanceFineTuningModel> Sides;

        protected readonly ChartController chart;
        /// <summary>
        /// Plot index of the selection centre, starting at 5. Only later assignments through
        /// XPosition are clamped.
        /// </summary>
        private int _xposition = 5;
        public override AnalyticScreenNames ScreenName => AnalyticScreenNames.FineTuningScreen;


        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Null when no ear is chosen; otherwise the model built for that ear.
        /// </summary>
        private AdvanceFineTuningModel DisplayedModel => Ear.HasValue ? Sides[Ear.Value] : null;
        private bool _compareswitch;
        private bool _numberswitch;
        private bool _comfortswitch;
        private bool _speechswitch;
        private MvxCommand _toggleCompare;
        private uint _xtolerance;
        private MvxCommand _increaseVertical;
        private MvxCommand _decreaseVertical;
        private MvxCommand _tapCommand;
        private MvxCommand _increaseSelectionWidth;
        private MvxCommand _decreaseSelectionWidth;
        private MvxCommand<double> _manipulateGraph;


        /// <summary>
        /// The previewed state holds committed adjustments, while the reference fitting is what
        /// compare mode shows.
        /// </summary>
        private IFitting ModifiedFitting => DisplayedModel?.PreviewedState;
        private IFitting OriginalFitting => DisplayedModel?.ReferenceFitting;


        public AdvancedFineTuning(HearingAidSet data, ITaskDoer taskDoer, IDialogPresenter dialogPresenter, IStringResources stringResources) : base(data, taskDoer, dialogPresenter, stringResources)
        {
            chart = new ChartController();
        }

        public override HAStatus? PreferredStatus => HAStatus.Active;

        /// <summary>
        /// Mirrors BindEvents handler for handler, so that each subscription made there is removed
        /// here.
        /// </summary>
        protected override void UnBindEvents()
        {
            base.UnBindEvents();
            PropertyChanged -= PropertyUpdated;
            _hearingAidSet.BusyChanged -= HearingAidSetBusyChanged;
            foreach (var hearingAid in _hearingAidSet.ConnectedHearingAids)
            {
                hearingAid.LiveProgramChanged -= LiveProgramUpdated;
            }
        }

        protected override void BindEvents()
        {
            base.BindEvents();
            PropertyChanged += PropertyUpdated;
            _hearingAidSet.BusyChanged += HearingAidSetBusyChanged;
            foreach (var hearingAid in _hearingAidSet.ConnectedHearingAids)
            {
                hearingAid.LiveProgramChanged += LiveProgramUpdated;
            }
        }


        /// <summary>
        /// UpdateModels runs first because PopulateChartProfiles redraws through RefreshModel,
        /// which reads VisibleFitting via Sides.
        /// </summary>
        protected override void StartImplementation()
        {
            base.StartImplementation();
            UpdateModels();

            if (_hearingAidSet.ConnectedHearingAids.Count() > 0)
            {
                PopulateChartProfiles();
            }
        }

        /// <summary>
        /// Old models get ViewIsHiding before the dictionary is rebuilt against the new live
        /// program.
        /// </summary>
        private void LiveProgramUpdated(object sender, EventArgs args)
        {
            DisposeModels();
            UpdateModels();
        }

        private void UpdateModels()
        {
            Sides = _hearingAidSet.ConnectedSides.ToDictionary(
                ear => ear,
                ear => new AdvanceFineTuningModel(_hearingAidSet[ear], _taskDoer)
            );
        }

        /// <summary>
        /// Calls ViewIsHiding on every model currently in Sides; the models remain in the
        /// dictionary.
        /// </summary>
        private void DisposeModels()
        {
            foreach (var side in Sides.Keys)
            {
                Sides[side].ViewIsHiding();
            }
        }

        /// <summary>
        /// Any property change other than Model triggers a redraw. Model is excluded because
        /// RefreshModel itself raises it, which would otherwise recurse.
        /// </summary>
        private void PropertyUpdated(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Model))
            {
                RefreshModel();
            }
        }


        public void PopulateChartProfiles()
        {
            var fittingValidationContext = _hearingAidSet.SelectedHearingAidIfConnected?.LiveProfile.FittingValidationContext;
            if (fittingValidationContext != null)
            {
                // Sets the vertical axis to 25 above the highest allowable MOL maximum among
                // frequencies the chart can show. For example, a highest maximum of 120 gives an
                // axis maximum of 145.
                chart.Model.Axes[0].Maximum = Fitting.FittingFrequencies
                    .Where(chart.IsFrequencyAvailable)
                    .Max(f => fittingValidationContext[f].AllowableMol.Maximum) + 25;
            }
            else
            {
                // With no validation context, a fixed 175 is used.
                chart.Model.Axes[0].Maximum = 175;
            }
            if (_hearingAidSet.SelectedHearingAidIfConnected != null)
            {
                RefreshModel();
            }
            else
            {
                // Model is chart.Model, so these calls clear and invalidate the same plot.
                Model.Series.Clear();
                Model.Annotations.Clear();
                chart.Model.InvalidatePlot(true);
                Model.InvalidatePlot(true);
                RaisePropertyChanged(nameof(Model));
            }
        }

        /// <summary>
        /// Compare mode shows the reference fitting instead of the adjusted one.
        /// </summary>
        protected IFitting VisibleFitting => CompareSwitch ? OriginalFitting : ModifiedFitting;
        protected IReadOnlyDictionary<int, FittingAdjustment> AggregateAdjustment => DisplayedModel?.AggregateAdjustment;

        private void ChainProperty(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }

        public bool CompareSwitch
        {
            get { return _compareswitch; }
            set
            {
                _compareswitch = value;
                // Raises every property because ComfortSwitch, SpeechSwitch and the drawn fitting
                // all depend on compare mode. PropertyUpdated then redraws.
                RaiseAllPropertiesChanged();
            }
        }
        public bool NumberSwitch
        {
            get { return _numberswitch; }
            set
            {
                _numberswitch = value;
                RaisePropertyChanged(nameof(NumberSwitch));
            }
        }
        public bool ComfortSwitch
        {
            // Reads false during compare, but the stored flag is kept, so the highlight returns
            // when compare is switched off.
            get { return !CompareSwitch && _comfortswitch; }
            set
            {
                _comfortswitch = value;
                RaisePropertyChanged(nameof(ComfortSwitch));
            }
        }
        public bool SpeechSwitch
        {
            get { return !CompareSwitch && _speechswitch; }
            set
            {
                _speechswitch = value;
                RaisePropertyChanged(nameof(SpeechSwitch));
            }
        }

        public override audEar? Ear
        {
            get => base.Ear;
            set
            {
                // A new ear means a different model, so the chart is redrawn.
                base.Ear = value;
                RefreshModel();
            }
        }

        /// <summary>
        /// Built anew on every read, unlike the cached commands below.
        /// </summary>
        public ICommand ToggleComfort => 
            new AnalyticMvxCommand(
                () => ComfortSwitch = !ComfortSwitch, 
                () => FineTuningAnalyticActions.ComfortLineButtonClicked.ToString(),
                () => Ear
                );
        /// <summary>
        /// Compare is only available while a selected aid is connected.
        /// </summary>
        public MvxCommand ToggleCompare => _toggleCompare ?? (_toggleCompare = new AnalyticMvxCommand(
            () => CompareSwitch = !CompareSwitch, 
            () => _hearingAidSet.SelectedHearingAidIfConnected != null,
            () => FineTuningAnalyticActions.CompareButtonClicked.ToString(), 
            () => Ear));

        /// <summary>
        /// Enabled only when no Busy entry is above NotBusy.
        /// </summary>
        public ICommand UploadAll => new MvxCommand(Save, () => !Busy.Any(b => b.Value > BusyState.NotBusy));

        protected override void WillWriteHearingAid()
        {
            base.WillWriteHearingAid();
            // In compare mode, VisibleFitting is the reference fitting, so the unadjusted fitting
            // is written.
            _hearingAidSet.SelectedHearingAidIfConnected.LiveProfile.Fitting = VisibleFitting;
        }

        public ICommand ToggleSpeech => new AnalyticMvxCommand(
            () => SpeechSwitch = !SpeechSwitch, 
            () => FineTuningAnalyticActions.SpeechLineButtonClicked.ToString(), 
            () => Ear);
        public ICommand ToggleNumbers => new AnalyticMvxCommand(
            () => NumberSwitch = !NumberSwitch, 
            () => FineTuningAnalyticActions.InfoClicked.ToString(),
            () => Ear);

        /// <summary>
        /// Ties change notifications for Model to these toggles.
        /// </summary>
        [ChainProperty(nameof(NumberSwitch))]
        [ChainProperty("MaxSwitch")]
        [ChainProperty(nameof(ComfortSwitch))]
        [ChainProperty(nameof(SpeechSwitch))]
        [ChainProperty(nameof(CompareSwitch))]
        
        public PlotModel Model => chart.Model;

        public int XPosition
        {
            get { return _xposition; }
            set
            {
                // Clamps into the chart's coordinate range. If the coordinates run from 0 to 12, a
                // value of 15 becomes 12 and -2 becomes 0.
                _xposition = Math.Max(Math.Min(value, chart.AvailableCoordinates.Max()), chart.AvailableCoordinates.Min());
                RaisePropertyChanged(nameof(XPosition));
            }
        }
        public uint Xtolerance
        {
            get { return _xtolerance; }
            set
            {
                _xtolerance = value;
                // Sends the selection analytics event before notifying. Both width commands then
                // re-check their limits against the new value.
                AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, FineTuningAnalyticActions.GraphSelectionUpdated.ToString(), Ear);
                RaisePropertyChanged(nameof(Xtolerance));
                IncreaseSelectionWidth.RaiseCanExecuteChanged();
                DecreaseSelectionWidth.RaiseCanExecuteChanged();
            }
        }
        private int[] _allowableSelectionWidths = new int[] { 0, 1, 2, 10 };
        /// <summary>
        /// The extra 0.5 makes the check inclusive on whole indexes. With x=5 and tolerance 1,
        /// values from 3.5 to 6.5 match, which covers indexes 4, 5 and 6.
        /// </summary>
        private static bool InRange(double value, double x, uint tolerance)
        {
            return Math.Abs(value - x) <= tolerance + 0.5;
        }

        public int StepUp => 1;
        public int StepDown => -1;

        /// <summary>
        /// Unit step with the same guard as ManipulateGraph. Both IncreaseVertical and
        /// DecreaseVertical are cached after their first read.
        /// </summary>
        public ICommand IncreaseVertical => _increaseVertical ?? (_increaseVertical = new AnalyticMvxCommand(
            () => AdjustSelectedParameters(StepUp),
            () => Ear.HasValue && (ComfortSwitch || SpeechSwitch) && !CompareSwitch && !Busy.Any(kv => kv.Value >= BusyState.BusyRAM),
            () => FineTuningAnalyticActions.GraphUpdated.ToString(), 
            () => Ear));
        public ICommand DecreaseVertical => _decreaseVertical ?? (_decreaseVertical = new AnalyticMvxCommand(
            () => AdjustSelectedParameters(StepDown),
            () => Ear.HasValue && (ComfortSwitch || SpeechSwitch) && !CompareSwitch && !Busy.Any(kv => kv.Value >= BusyState.BusyRAM),
            () => FineTuningAnalyticActions.GraphUpdated.ToString(), 
            () => Ear));

        public ICommand Tap => _tapCommand ?? (_tapCommand = new MvxCommand(TapScreen));

        public MvxCommand IncreaseSelectionWidth => _increaseSelectionWidth ?? (
            _increaseSelectionWidth = new MvxCommand(() =>
            {
                // Moves to the next larger allowed width: 0→1, 1→2, 2→10. The command disables at
                // 10.
                Xtolerance = (uint)AllowableSelectionWidths.First(x => x > Xtolerance);
            }, () => Xtolerance < AllowableSelectionWidths.Last())
            );
        public MvxCommand DecreaseSelectionWidth => _decreaseSelectionWidth ?? (
            _decreaseSelectionWidth = new MvxCommand(() =>
            {
                // Moves to the next smaller allowed width, for example 10→2. The command disables
                // at 0.
                Xtolerance = (uint)AllowableSelectionWidths.Last(x => x < Xtolerance);
            }, () => Xtolerance > AllowableSelectionWidths.First())
            );


        public void RefreshModel()
        {
            // The series are cleared and then restored from EnsureSeries, so each redraw starts
            // from the chart's own series objects.
            Model.Series.Clear();
            Model.Annotations.Clear();
            if (Model.Series.Count == 0)
            {
                foreach (var series in chart.EnsureSeries())
                {
                    Model.Series.Add(series);
                }
            }

            var aid = _hearingAidSet.SelectedHearingAidIfConnected;
            if (aid != null && VisibleFitting != null)
            {
                // Fitting curves, hearing thresholds and then annotations are layered in this
                // order for the visible fitting.
                chart.DrawFitting(VisibleFitting);
                chart.DrawThresholds(aid.HtlDictionary);
                foreach (var annotation in chart.SetAnnotations(
                    fitting: VisibleFitting,
                    highlightSpeech: SpeechSwitch,
                    highlightComfort: ComfortSwitch,
                    displayNumbers: NumberSwitch,
                    displayComparison: CompareSwitch,
                    isAspectPortrait: isPhone,
                    highlightCentre: XPosition,
                    highlightHalfWidth: (int)Xtolerance))
                    Model.Annotations.Add(annotation);

                // Places the selection marker at the top of the vertical axis. InRange tells the
                // chart which indexes fall inside the current width.
                chart.DrawSelectionAnnotation(
                    new DataPoint(XPosition, Model.Axes[0].Maximum),
                    x => InRange(x, XPosition, _xtolerance),
                    Ear
                );
            }
            else
            {
                // Without an aid or a fitting, only the no-data annotations are shown.
                foreach (var annotation in chart.SetNoDataAnnotations())
                {
                    Model.Annotations.Add(annotation);
                }
            }
            RaisePropertyChanged(nameof(Model));
            Model.InvalidatePlot(true);
        }



        private void AdjustSelectedParameters(int step)
        {
            // Only highlighted curves move. A step of 1 with only speech on gives a speech delta
            // of 1 and a comfort delta of 0.
            int speechDelta = SpeechSwitch ? step : 0, comfortDelta = ComfortSwitch ? step : 0;
            // Commits the interaction to the model, unlike the live preview. The preview baseline
            // is reset afterwards so the next drag starts from zero.
            DisplayedModel.FinishInteraction(new FineTuningInteraction(SelectedFrequencyRange, speechDelta, comfortDelta));
            previousAdjustmentAmount = 0;
            RefreshModel();
            Model.InvalidatePlot(true);
        }


        public ICommand ManipulateGraph => _manipulateGraph ?? (_manipulateGraph =
            new AnalyticMvxCommand<double>(
                d =>
                {
                    // The drag amount is rounded away from zero: 2.5 becomes 3, -0.5 becomes -1,
                    // and 0.4 becomes 0.
                    AdjustSelectedParameters((int) Math.Round(d, MidpointRounding.AwayFromZero));
                },
                d =>
                {
                    // Adjustment is blocked while any side is BusyRAM or beyond, when no curve
                    // is selected, during compare, with no aid connected or with no ear chosen.
                    if (Busy.Any(kv => kv.Value >= BusyState.BusyRAM)) return false;
                    if (!(SpeechSwitch || ComfortSwitch) || CompareSwitch) return false;
                    if (!_hearingAidSet.ConnectedHearingAids.Any() || !Ear.HasValue) return false;
                    return true;
                },
                () => FineTuningAnalyticActions.GraphUpdated.ToString(), () => Ear)
            );

        public void SetPreviewAdjustmentAmount(double value)
        {
            // Preview points are only recomputed when the rounded amount changes. Values of 1.2
            // and then 1.4 both round to 1, so the second call does nothing. Nothing is committed
            // here.
            var roundValue = (int)Math.Round(value, MidpointRounding.AwayFromZero);

            if (roundValue != previousAdjustmentAmount)
            {
                previousAdjustmentAmount = roundValue;
                var speechDelta = SpeechSwitch ? roundValue : 0;
                var comfortDelta = ComfortSwitch ? roundValue : 0;
                var previewPoints = DisplayedModel.GetLiveInteractionPoints(new FineTuningInteraction(SelectedFrequencyRange, speechDelta, comfortDelta));
                chart.ShowPreview(previewPoints, SpeechSwitch, ComfortSwitch);
            }
        }

        public void CancelPreview()
        {
            previousAdjustmentAmount = 0;
            // An empty point set clears the preview. Resetting the baseline lets the next preview
            // with the same amount redraw.
            chart.ShowPreview(new IFittingPoint[0], SpeechSwitch, ComfortSwitch);
        }

        /// <summary>
        /// Last rounded preview amount, shared by the preview, cancel and commit paths.
        /// </summary>
        private int previousAdjustmentAmount;
        
        /// <summary>
        /// Covers XPosition ± Xtolerance. Position 5 with width 2 gives indexes 3 through 7, which
        /// is five indexes.
        /// </summary>
        internal IEnumerable<int> SelectedIndexRange => Enumerable.Range(XPosition - (int)Xtolerance, (int)Xtolerance * 2 + 1);
        /// <summary>
        /// Drops indexes the chart marks as not real, such as those beyond either end of a wide
        /// selection, before mapping them to frequencies.
        /// </summary>
        internal IEnumerable<int> SelectedFrequencyRange => SelectedIndexRange.Where(ChartController.IsIndexReal).Select(ChartController.GetFrequencyFromPlotIndex);

        public IList<int> AllowableSelectionWidths => _allowableSelectionWidths;

        /// <summary>
        /// Repeated taps cycle the width: 0→1→2→10, then back to 0.
        /// </summary>
        private void TapScreen()
        {
            if (IncreaseSelectionWidth.CanExecute())
            {
                IncreaseSelectionWidth.Execute();
            }
            else
            {
                Xtolerance = (uint)AllowableSelectionWidths.First();
            }
        }

        public override void CallAllPropertiesChanged()
        {
            base.CallAllPropertiesChanged();
            RaisePropertyChanged(nameof(Model));
        }

        private void HearingAidSetBusyChanged(object sender, EventArgs e)
        {
            // Refreshes both Busy and the selected ear's busy state, which the command guards
            // read.
            RaisePropertyChanged(() => Busy);
            RaisePropertyChanged(nameof(SelectedEarBusyState));
        }

        public void Dispose()
        {
            // Also stops the per-ear models through ViewIsHiding before the view model is marked
            // disposed.
            ViewIsHiding();
            IsDisposed = true;
        }

        public override void ViewIsHiding()
        {
            base.ViewIsHiding();
            DisposeModels();
        }

        /// <summary>
        /// Calls to this method are compiled only in DEBUG builds. A failed condition breaks into
        /// an attached debugger and then throws.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugAssert(bool condition, string message = "Assertion failed")
        {
            if (!condition)
            {
                Debugger.Break();
#pragma warning disable CS0162
                throw new Exception(message);
#pragma warning restore CS0162
            }
        }

    }

}
