/*
 * Builds and updates an OxyPlot chart of a hearing fitting, with the frequencies as categories
 * along the bottom and Soft and Loud labels up the side. The constructor creates the model with
 * its axes. Lazily created series fields then receive data: DrawFitting fills the comfort-target,
 * speech-peak and output-limit series, and DrawThresholds fills the threshold area. SetAnnotations
 * narrows a highlight range, fills the highlight and marker series, and returns callout and legend
 * annotations. Plot index is the position in Fitting.FittingFrequencies plus one, so the blank
 * first and last categories pad each end. Static images loaded once by SetImageResources are
 * shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;


using DORRAVEL.InfoPredict;

namespace DORRAVEL.IHearYou.Core.Models
{
    public class ChartController
    {
        #region Color definitions

        /// <summary>
        /// The two ear colours are used only by DrawSelectionAnnotation. The comfort and speech
        /// colours are shared by the line, highlight, marker and preview series and by the number
        /// callouts.
        /// </summary>
        private static readonly OxyColor EarRightColour = OxyColor.FromRgb(249, 81, 71);
        private static readonly OxyColor EarLeftColour = OxyColor.FromRgb(69, 192, 249);
        private static readonly OxyColor ComfortColour = OxyColor.FromRgb(76, 170, 164);
        private static readonly OxyColor SpeechPeakColour = OxyColor.FromRgb(200, 130, 75);

        private static readonly OxyColor WHITE = OxyColor.FromRgb(255, 255, 255);
        private static readonly OxyColor LIGHTGREY = OxyColor.FromRgb(242, 242, 242);
        private static readonly OxyColor DARKGREY = OxyColor.FromRgb(141, 141, 141);

        /// <summary>
        /// Zero thickness, used to hide the plot border and to remove text padding.
        /// </summary>
        private static readonly OxyThickness NOLINE = new OxyThickness(0);
        #endregion

        /// <summary>
        /// Mixes the colour halfway toward white. For example, the comfort colour (76,170,164)
        /// becomes roughly (165,212,209).
        /// </summary>
        public static OxyColor GetHighlightColour(OxyColor baseColour)
        {
            return OxyColor.Interpolate(baseColour, OxyColors.White, 0.5);
        }

        #region Annotations
        /// <summary>
        /// Used as the MarkerSize of both the marker series and the preview series.
        /// </summary>
        private const int MARKERRADIUS = 6;

        /// <summary>
        /// Each field stays null until the Ensure method that owns it is called or enumerated.
        /// After that, the same instance is reused, so a new ItemsSource reaches a series that may
        /// already be in the model.
        /// </summary>
        private OxyPlot.Series.LineSeries ComfortSeries;
        private OxyPlot.Series.LineSeries SpeechSeries;
        private OxyPlot.Series.LineSeries HighlightedComfortSeries;
        private OxyPlot.Series.LineSeries HighlightedSpeechSeries;
        private OxyPlot.Series.LineSeries MarkerComfortSeries;
        private OxyPlot.Series.LineSeries MarkerSpeechSeries;
        private OxyPlot.Series.LineSeries PreviewComfortSeries;
        private OxyPlot.Series.LineSeries PreviewSpeechSeries;
        private OxyPlot.Series.AreaSeries MolSeries;
        private OxyPlot.Series.AreaSeries ThresholdSeries;

        /// <summary>
        /// Keyed by frequency in hertz. DrawThresholds indexes it with every available threshold
        /// frequency, so a missing key throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<int, double> HearingLevelOffsets = Fitting.HearingLevelToSplOffsets;
        #endregion

        #region Chart setup

        public PlotModel Model { get; }

        /// <summary>
        /// Shared by all instances. Each is null until SetImageResources runs, and stays null if
        /// its stream factory returns null; the image users check for null before drawing.
        /// </summary>
        private static OxyImage CalloutUpGreen, CalloutUpYellow, CalloutDownGreen, CalloutDownYellow;
        private static OxyImage EarLeftChart, EarRightChart;
        private static OxyImage CompareBanner;

        public ChartController()
        {
            this.Model = Initial();
        }

        /// <summary>
        /// Each of the seven names must be a key in the dictionary, or the indexer throws
        /// KeyNotFoundException. Calling this again replaces the shared images for every chart.
        /// </summary>
        public static void SetImageResources(IDictionary<string, Func<System.IO.Stream>> resources)
        {
            CalloutUpGreen = ImageOrNullFromResourceName("callout_green_up_annotation.png", resources);
            CalloutUpYellow = ImageOrNullFromResourceName("callout_yellow_up_annotation.png", resources);
            CalloutDownYellow = ImageOrNullFromResourceName("callout_yellow_down_annotation.png", resources);
            CalloutDownGreen = ImageOrNullFromResourceName("callout_green_down_annotation.png", resources);
            EarLeftChart = ImageOrNullFromResourceName("ear_left_chart_icon.png", resources);
            EarRightChart = ImageOrNullFromResourceName("ear_right_chart_icon.png", resources);
            CompareBanner = ImageOrNullFromResourceName("plot_compare_banner.png", resources);
        }

        private static OxyImage ImageOrNullFromResourceName(string resource, IDictionary<string, Func<System.IO.Stream>> resourceDictionary)
        {
            // The factory is invoked once, and the using block disposes the stream when the method
            // returns, so the image has to be built inside the block.
            using (var stream = resourceDictionary[resource]())
            {
                return stream == null ? null : new OxyImage(stream);
            }
        }

        /// <returns>The new <see cref="PlotModel"/>, configured with appropriate axes.</returns>
        private PlotModel Initial()
        {
            var toReturn = new PlotModel()
            {
                PlotAreaBorderColor = WHITE,
                PlotAreaBorderThickness = NOLINE
            };
            // Hidden vertical axis running from 0 to 175. Series Y values are in these units, and
            // DrawSelectionAnnotation picks this axis as the first left axis, so it must be added
            // before the category axis.
            toReturn.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                Minimum = 0,
                Maximum = 175,
                TickStyle = TickStyle.None,
                IsAxisVisible = false,

                TextColor = OxyColors.Transparent,
                TitlePosition = 0
            });

            /* See https://github.com/oxyplot/oxyplot/issues/607 */
            toReturn.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Minimum = 0,
                Maximum = 11,
                MajorGridlineStyle = LineStyle.Solid,
                TickStyle = TickStyle.None,

                TextColor = OxyColors.Transparent
            });

            // Spans the same 0 to 11 range as the gridline axis. With N frequencies it holds N+2
            // labels: a blank, each frequency, then a blank, so label 1 matches
            // GetPlotIndexFromFrequency of the first frequency.
            var xAxis = new CategoryAxis
            {
                Position = AxisPosition.Bottom,
                Minimum = 0,
                Maximum = 11,
                TickStyle = TickStyle.None
            };
            xAxis.Labels.Add("");
            xAxis.Labels.AddRange(Fitting.FittingFrequencies.Select(f => f.ToString()));
            xAxis.Labels.Add("");
            xAxis.Title = "Frequency (Hz)";
            toReturn.Axes.Add(xAxis);

            /* The vertical axis does not have linear labelling, so use a category axis
             * for the plot, and overlay a linear axis to draw text annotations at points. */
            var yAxis = new CategoryAxis
            {
                Position = AxisPosition.Left,
                StartPosition = 0.1,
                EndPosition = 0.9,
                Minimum = 0,
                Maximum = 1,
                TickStyle = TickStyle.None
            };
            // The two labels are spread over the middle of the axis, between 10% and 90% of its
            // length.
            yAxis.Labels.Add("Soft");
            yAxis.Labels.Add("Loud");
            toReturn.Axes.Add(yAxis);

            return toReturn;
        }

        /// <summary>
        /// <para>Do not want to offset the initial frequency, since the charting ignores the first category.</para>
        /// <para>Do not want to offset by the final frequency, since the charting ignores the last category.</para>
        /// </summary>
        internal static int GetPlotIndexFromFrequency(int frequencyHz)
        {
            // The third frequency (list index 2) maps to 3. A frequency not in the list gets
            // IndexOf -1 and therefore maps to 0, the blank leading category.
            return 1 + Fitting.FittingFrequencies.IndexOf(frequencyHz);
        }

        internal static int GetFrequencyFromPlotIndex(int index)
        {
            // Inverse of GetPlotIndexFromFrequency. An index below the real range gives 0, and one
            // above gives Int32.MaxValue, so a highlight window running past an end keeps every
            // point on that side in LimitFittingSeries.
            var position = index - 1;

            if (position >= Fitting.FittingFrequencies.Count)
            {
                return Int32.MaxValue;
            }
            else if (position < 0)
            {
                return 0;
            }

            // index - 1 is the same value as position, which is already checked to be in range.
            return Fitting.FittingFrequencies[index - 1];
        }

        internal static bool IsIndexReal(int index)
        {
            // True for indexes 1 through Count, the ones that carry a real frequency; 0 and
            // Count+1 are the blank padding labels.
            return (index > 0) && (index < (Fitting.FittingFrequencies.Count + 1));
        }

        public static IList<int> AvailableFrequencies { get; }
            = Fitting.FittingFrequencies;

        /// <summary>
        /// Built per instance at construction, giving 1..Count in the order of the frequency list.
        /// </summary>
        public IList<int> AvailableCoordinates { get; } = AvailableFrequencies.Select(GetPlotIndexFromFrequency).ToList();

        /// <summary>
        /// Used to drop fitting values and thresholds at frequencies that have no category on the
        /// chart.
        /// </summary>
        internal bool IsFrequencyAvailable(int freq)
        {
            if (AvailableFrequencies.Contains(freq))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds an OxyPlot Mapping that casts each ItemsSource item to IFittingPoint, so any
        /// other item type throws InvalidCastException. X is the plot index of the point's
        /// frequency and Y is the selected value.
        /// </summary>
        private static Func<object, DataPoint> GenerateMapping(Func<IFittingPoint, double> f)
        {
            return (o) => new DataPoint(GetPlotIndexFromFrequency(((IFittingPoint)o).Frequency), f((IFittingPoint)o));
        }

        /// <summary>
        /// Shared by the main line, marker and preview series, so all of them place a given fitting
        /// point at the same coordinates.
        /// </summary>
        private static readonly Func<object, DataPoint> ComfortMapping = GenerateMapping(FittingPointExtensions.GetThirdOctaveComfortTarget);
        private static readonly Func<object, DataPoint> SpeechMapping = GenerateMapping(FittingPointExtensions.GetSpeechPeakEstimate);

        #endregion

        #region Series setup

        /// <summary>
        /// Runs as an iterator, so a field is assigned only when the enumerator reaches its yield.
        /// Callers must enumerate to the end before SetAnnotations uses the highlight and marker
        /// fields. Comfort and speech are yielded first because the marker series copy their
        /// colours.
        /// </summary>
        private IEnumerable<OxyPlot.Series.ItemsSeries> EnsureFittingSeries()
        {
            yield return ComfortSeries = ComfortSeries ?? new LineSeries()
            {
                Color = ComfortColour,
                Mapping = ComfortMapping
            };
            yield return SpeechSeries = SpeechSeries ?? new LineSeries()
            {
                Color = SpeechPeakColour,
                Mapping = SpeechMapping
            };
            // Has no Mapping; DrawFitting gives it ready-made DataPoints of the maximum output
            // limit.
            yield return MolSeries = MolSeries ?? new AreaSeries()
            {
                StrokeThickness = 0,
                Color = DARKGREY
            };
            // The thick highlight lines have no Mapping. SetAnnotations gives them DataPoints from
            // LimitOuterSeries, drawn over the thin lines in the highlighted range.
            yield return HighlightedComfortSeries = HighlightedComfortSeries ?? new LineSeries()
            {
                Color = ChartController.ComfortColour,
                StrokeThickness = 6.0
            };
            yield return HighlightedSpeechSeries = HighlightedSpeechSeries ?? new LineSeries()
            {
                Color = ChartController.SpeechPeakColour,
                StrokeThickness = 6.0
            };
            // The markers are white-filled circles ringed in the line colour. They read
            // IFittingPoints through the shared mapping, and SetAnnotations supplies them only for
            // the highlighted range.
            yield return MarkerComfortSeries = MarkerComfortSeries ?? new LineSeries()
            {
                MarkerType = MarkerType.Circle,
                MarkerSize = MARKERRADIUS,
                Color = ComfortSeries.Color,
                MarkerStroke = ComfortSeries.Color,
                MarkerFill = OxyColors.White,
                MarkerStrokeThickness = 3.0,
                Mapping = ComfortMapping,
            };
            yield return MarkerSpeechSeries = MarkerSpeechSeries ?? new LineSeries()
            {
                MarkerType = MarkerType.Circle,
                MarkerSize = MARKERRADIUS,
                Color = SpeechSeries.Color,
                MarkerStroke = SpeechSeries.Color,
                MarkerFill = OxyColors.White,
                MarkerStrokeThickness = 3.0,
                Mapping = SpeechMapping,
            };
        }

        /// <summary>
        /// Yields only the requested series, each created once and kept. A series that is not
        /// requested is left exactly as it was, including its place in the model.
        /// </summary>
        private IEnumerable<LineSeries> EnsurePreviewSeries(bool showSpeech, bool showComfort)
        {
            if (showComfort)
            {
                // Grey line and ring with a fill in the comfort or speech colour, unlike the
                // white-filled main markers.
                yield return PreviewComfortSeries = PreviewComfortSeries ?? new LineSeries()
                {
                    MarkerType = MarkerType.Circle,
                    MarkerSize = MARKERRADIUS,
                    Color = DARKGREY,
                    MarkerStroke = DARKGREY,
                    MarkerFill = ChartController.ComfortColour,
                    MarkerStrokeThickness = 3.0,
                    Mapping = ComfortMapping
                };
            }
            if (showSpeech)
            {
                yield return PreviewSpeechSeries = PreviewSpeechSeries ?? new LineSeries()
                {
                    MarkerType = MarkerType.Circle,
                    MarkerSize = MARKERRADIUS,
                    Color = DARKGREY,
                    MarkerStroke = DARKGREY,
                    MarkerFill = ChartController.SpeechPeakColour,
                    MarkerStrokeThickness = 3.0,
                    Mapping = SpeechMapping
                };
            }


        }

        /// <summary>
        /// Created on the first call and reused after that. It is a grey, strokeless area like
        /// MolSeries.
        /// </summary>
        private AreaSeries EnsureThresholdSeries()
        {
            return ThresholdSeries = ThresholdSeries ?? new AreaSeries()
            {
                StrokeThickness = 0,
                Color = DARKGREY,
            };
        }

        #region Fitting chart drawing methods

        /// <summary>
        /// The Where queries are deferred, so OxyPlot re-reads fitting.Values at each data update.
        /// The highlight and marker series also receive these raw values until SetAnnotations
        /// replaces them.
        /// </summary>
        public void DrawFitting(IFitting fitting)
        {
            foreach (var s in EnsureFittingSeries())
            {
                s.ItemsSource = fitting.Values.Where(
                    kv => IsFrequencyAvailable(kv.Frequency)
                );
            }

            // The limit points in fitting order are followed by the return points at y 199, above
            // the 175 maximum of the vertical axis, so the shape closes above the visible top.
            MolSeries.ItemsSource = fitting.Values
                .Where(p => IsFrequencyAvailable(p.Frequency))
                .Select(p => new DataPoint(GetPlotIndexFromFrequency(p.Frequency), p.GetThirdOctaveMaximumOutputLimit()))
                .Concat(MolAreaReturnPoints);
        }

        /// <summary>
        /// Returns along x 10 then x 1 at height 199; these fixed x values are where the area's
        /// closing edge runs.
        /// </summary>
        private static readonly IEnumerable<DataPoint>
            MolAreaReturnPoints = new[]
            {
        new DataPoint(10, 199),
        new DataPoint(1, 199)
        };

        /// <summary>
        /// Each Y is the threshold plus the offset for its frequency. For example, a threshold of
        /// 40 at a frequency with offset 10 plots at 50.
        /// </summary>
        public void DrawThresholds(IDictionary<int, int> thresholds)
        {
            var series = EnsureThresholdSeries();

            // in OxyPlot, an AreaSeries is one continuous area.
            // if there is a gap, then one area is drawn to close off the gap,
            // without a strong delineation between sides.
            // To solve this, collapse the series to the lower side perpendicularly,
            // as if bookending by the platform below.

            var points = thresholds
                .Where(kv => IsFrequencyAvailable(kv.Key))
                .Select(kv => new DataPoint(GetPlotIndexFromFrequency(kv.Key), kv.Value + HearingLevelOffsets[kv.Key]));

            // With thresholds at indexes 2 to 5, the sequence becomes (5,-10), (2,-10), (2,y2) …
            // (5,y5), so both ends drop straight down below the axis minimum of 0. First and Last
            // follow the dictionary's enumeration order. With no available thresholds, the source
            // is empty and nothing is drawn.
            if (points.Any())
            {
                points = new DataPoint[] {
                    new DataPoint(points.Last().X, -10),
                    new DataPoint(points.First().X, -10)
                }.Concat(points);
            }

            series.ItemsSource = points;
        }

        #endregion

        /// <summary>
        /// Lazily yields the seven fitting series and then the threshold series for adding to
        /// Model. This class itself adds only preview series and the selection line.
        /// </summary>
        public IEnumerable<ItemsSeries> EnsureSeries()
        {
            return EnsureFittingSeries().Concat<ItemsSeries>(new[] { EnsureThresholdSeries() });
        }

        #endregion

        #region Preview methods

        /// <summary>
        /// Interpolates between the first two points and returns the point.
        /// </summary>
        /// <returns>The interpolated point.</returns>
        private static DataPoint InterpolateFirstTwo(IEnumerable<DataPoint> source)
        {
            // For two points, Aggregate runs once and gives their midpoint: (2,40) and (3,60) give
            // (2.5,50). A single point is returned unchanged, and an empty source throws
            // InvalidOperationException.
            return source.Take(2).Aggregate((prev, cur) => new DataPoint(
                (prev.X + cur.X) / 2.0,
                (prev.Y + cur.Y) / 2.0
            ));
        }

        /// <summary>
        /// Runs every item through the series Mapping and keeps the points whose X lies within xMin
        /// to xMax inclusive.
        /// </summary>
        private static IEnumerable<DataPoint> LimitSeries(DataPointSeries s, int xMin, int xMax)
        {
            return s.ItemsSource.Cast<object>()
                .Select(o => s.Mapping(o))
                .Where(p => p.X >= xMin && p.X <= xMax);
        }

        /// <summary>
        /// Turns the index bounds into hertz and sorts by frequency. For example, indexes 0 to 3
        /// keep every point up to the third frequency.
        /// </summary>
        private static IEnumerable<IFittingPoint> LimitFittingSeries(IEnumerable<IFittingPoint> fullSeries, int minimumIndex, int maximumIndex)
        {
            var minimumFrequency = GetFrequencyFromPlotIndex(minimumIndex);
            var maximumFrequency = GetFrequencyFromPlotIndex(maximumIndex);

            return fullSeries.OrderBy(p => p.Frequency).Where(p => p.Frequency >= minimumFrequency && p.Frequency <= maximumFrequency);
        }




        /// <summary>
        /// The source is widened by one index on each side so the neighbours exist for the
        /// midpoints. For example, xMin 3 and xMax 5 over points at 1 to 7 yield 2.5, 3, 4, 5, 5.5.
        /// </summary>
        private static IEnumerable<DataPoint> LimitOuterSeries(DataPointSeries s, int xMin, int xMax)
        {
            var source = s.ItemsSource.Cast<object>()
                .Select(o => s.Mapping(o))
                .Where(p => p.X >= (xMin - 1) && p.X <= (xMax + 1));

            // When xMin is past the first real index, a midpoint between the first two points is
            // put before the range, so the thick line starts halfway between categories.
            // Example: xMin 3 with points at 2 and 3 adds x 2.5.
            var before = (xMin <= GetPlotIndexFromFrequency(Fitting.FittingFrequencies.First()))
                ? Enumerable.Empty<DataPoint>() : (new[] { InterpolateFirstTwo(source) });

            // SkipWhile and TakeWhile assume the mapped points ascend in X, and that order comes
            // from the fitting values.
            var limited = source
                .SkipWhile(p => p.X < xMin)
                .TakeWhile(p => p.X <= xMax);

            // The same is done at the right end using the last two points, unless xMax reaches
            // the last real index.
            var after = (xMax >= GetPlotIndexFromFrequency(Fitting.FittingFrequencies.Last()))
                ? Enumerable.Empty<DataPoint>() : (new[] { InterpolateFirstTwo(source.Reverse()) });

            return before.Concat(limited).Concat(after);
        }

        /// <summary>
        /// Shows a preview, without overwriting the main data set.
        /// </summary>
        /// <param name="previewPoints">The data, as a series, to plot.</param>
        /// <param name="showSpeech">True to plot the series as Speech; false to exclude Speech from the preview plot.</param>
        /// <param name="showComfort">True to plot the series as Comfort; false to exclude Comfort from the preview plot.</param>
        public void ShowPreview(IList<IFittingPoint> previewPoints, bool showSpeech, bool showComfort)
        {
            // Removing before adding keeps a series from appearing twice. With an empty list, the
            // series is removed and left out, which clears that preview.
            foreach (var s in EnsurePreviewSeries(showSpeech, showComfort))
            {
                Model.Series.Remove(s);

                if (previewPoints.Count > 0)
                {
                    s.ItemsSource = previewPoints;
                    Model.Series.Add(s);
                }
            }

            // A data refresh is needed because ItemsSource has changed.
            Model.InvalidatePlot(true); // false = cheap update; true = expensive update

        }

        #endregion

        #region Annotations
        /// <summary>
        /// Builds one bold grey message centred at data point (5,85), padded by the default font
        /// size. It is returned for the caller to add, and a new annotation is made on each
        /// enumeration.
        /// </summary>
        public IEnumerable<Annotation> SetNoDataAnnotations()
        {
            var noDataAnnotation = new TextAnnotation
            {
                Text = "No hearing aids connected",
                TextPosition = new DataPoint(5, 85),
                TextHorizontalAlignment = HorizontalAlignment.Center,
                TextVerticalAlignment = VerticalAlignment.Middle,
                Stroke = OxyColors.Transparent,
                Background = OxyColors.White,
                TextColor = OxyColors.Gray,
                FontSize = Model.DefaultFontSize * 1.75,
                FontWeight = FontWeights.Bold,
                Padding = new OxyThickness(Model.DefaultFontSize)
            };

            yield return noDataAnnotation;
        }


        /// <summary>
        /// Needs DrawFitting to have run first, since it reads the ItemsSource and Mapping of the
        /// comfort and speech series and fills the highlight and marker series. For example, centre
        /// 5 and half width 1 select indexes 4 to 6. The annotations are returned, not added to
        /// Model.
        /// </summary>
        public IEnumerable<Annotation> SetAnnotations(IFitting fitting, bool highlightSpeech, bool highlightComfort, bool displayNumbers, bool displayComparison, bool isAspectPortrait, int highlightCentre, int highlightHalfWidth)
        {
            // These are plot indexes, not hertz; LimitFittingSeries turns them into frequencies.
            var minimumIndex = highlightCentre - highlightHalfWidth;
            var maximumIndex = highlightCentre + highlightHalfWidth;

            /* Clamps speech peak and comfort values to the selected range */
            var speechHighlightData = LimitOuterSeries(SpeechSeries, minimumIndex, maximumIndex);
            var comfortHighlightData = LimitOuterSeries(ComfortSeries, minimumIndex, maximumIndex);

            // When a kind is not highlighted, its markers get an empty source, which hides them;
            // both kinds use the same range filter.
            var speechFittingData = highlightSpeech ? LimitFittingSeries(fitting.Values, minimumIndex, maximumIndex) : Enumerable.Empty<IFittingPoint>();
            var comfortFittingData = highlightComfort ? LimitFittingSeries(fitting.Values, minimumIndex, maximumIndex) : Enumerable.Empty<IFittingPoint>();

            // Callouts are built only for the points inside the range.
            var pointCalloutAnnotations = displayNumbers ? GeneratePointCallouts(
                LimitFittingSeries(fitting.Values, minimumIndex, maximumIndex), highlightSpeech, highlightComfort, isAspectPortrait) : Enumerable.Empty<Annotation>();

            // The thick highlight lines are filled whatever the highlight flags say.
            HighlightedComfortSeries.ItemsSource = comfortHighlightData;
            HighlightedSpeechSeries.ItemsSource = speechHighlightData;
            MarkerSpeechSeries.ItemsSource = speechFittingData;
            MarkerComfortSeries.ItemsSource = comfortFittingData;

            // The legend labels are centred horizontally at highlightCentre.
            var legendAnnotations = LegendAnnotations(comfortHighlightData, speechHighlightData, highlightCentre, displayNumbers, displayComparison);

            return pointCalloutAnnotations.Concat(legendAnnotations);
        }

        /// <summary>
        /// At each point, the comfort and speech callouts take opposite directions. When comfort is
        /// greater than or equal to speech, comfort gets isUp true and speech gets false.
        /// </summary>
        private IEnumerable<Annotation> GeneratePointCallouts(IEnumerable<IFittingPoint> annotationPoints, bool annotateSpeech, bool annotateComfort, bool isNarrowViewport)
        {
            return annotationPoints.SelectMany(p =>
            {
                var toReturn = Enumerable.Empty<Annotation>();
                var isUp = p.GetThirdOctaveComfortTarget() >= p.GetSpeechPeakEstimate();
                if (annotateComfort)
                {
                    toReturn = toReturn.Concat(MakeNumberCallout(new DataPoint(GetPlotIndexFromFrequency(p.Frequency), p.GetThirdOctaveComfortTarget()), ComfortColour, isUp));
                }
                if (annotateSpeech)
                {
                    toReturn = toReturn.Concat(MakeNumberCallout(new DataPoint(GetPlotIndexFromFrequency(p.Frequency), p.GetSpeechPeakEstimate()), SpeechPeakColour, !isUp));
                }

                return toReturn;
            });
        }

        /// <summary>
        /// Pixel sizes become data units by dividing by the axis Scale. With scale 2 and font size
        /// 12: spacing is 3, topOfStem is 9, topOfFrame is 21 and textOffset is (9+21+2.5)/2 =
        /// 16.25. The frame is 3 font sizes wide.
        /// </summary>
        private IEnumerable<Annotation> MakeNumberCallout(DataPoint point, OxyColor colour, bool isUpwardCallout)
        {
            var thicknessPx = 5;

            var spacingPx = 6;
            var spacingAxis = spacingPx / Model.DefaultYAxis.Scale;
            var topOfStem = spacingAxis + Model.DefaultFontSize / Model.DefaultYAxis.Scale;
            var topOfFrame = topOfStem + (Model.DefaultFontSize * 2) / Model.DefaultYAxis.Scale;
            var textOffset = (topOfStem + topOfFrame + thicknessPx / Model.DefaultYAxis.Scale) / 2;
            var xHalfWidthAxis = (Model.DefaultFontSize * 1.5) / Model.DefaultXAxis.Scale;
            // An upward callout subtracts, placing the stem, bar and frame at lower Y than the
            // point; otherwise they go at higher Y.
            int yFlip = isUpwardCallout ? -1 : 1;

            var stem = new PolylineAnnotation()
            {
                Points = {
                    new DataPoint(point.X, point.Y + yFlip * spacingAxis),
                    new DataPoint(point.X, point.Y + yFlip * topOfStem)
                },
                Color = colour,
                StrokeThickness = thicknessPx,
                LineStyle = LineStyle.Solid
            };
            var bar = new PolylineAnnotation()
            {
                Points = {
                    new DataPoint(point.X - xHalfWidthAxis, point.Y + yFlip * topOfStem),
                    new DataPoint(point.X + xHalfWidthAxis, point.Y + yFlip * topOfStem)
                },
                Color = colour,
                StrokeThickness = thicknessPx,
                LineStyle = LineStyle.Solid
            };
            // The black box runs from the top of the stem to the top of the frame, and the text is
            // centred inside it. Math.Round uses round-half-to-even, so 62.5 shows as 62 and 63.5
            // as 64.
            var frame = new PolygonAnnotation()
            {
                Points = {
                    new DataPoint(point.X - xHalfWidthAxis, point.Y + yFlip * topOfFrame),
                    new DataPoint(point.X + xHalfWidthAxis, point.Y + yFlip * topOfFrame),
                    new DataPoint(point.X + xHalfWidthAxis, point.Y + yFlip * topOfStem),
                    new DataPoint(point.X - xHalfWidthAxis, point.Y + yFlip * topOfStem)
                },
                Fill = OxyColors.Black,
            };

            return new Annotation[] {
                frame, bar, stem,
                new TextAnnotation()
                {
                    TextPosition = new DataPoint(point.X, point.Y + yFlip * textOffset),
                    Text = (Math.Round(point.Y, 0)).ToString(),
                    FontSize = this.Model.DefaultFontSize,
                    TextColor = LIGHTGREY,
                    TextHorizontalAlignment = HorizontalAlignment.Center,
                    TextVerticalAlignment = VerticalAlignment.Middle,
                    Padding = ChartController.NOLINE,
                    StrokeThickness = 0
                }
            };
        }

        /// <summary>
        /// Adds straight to Model: an ear icon and a spline line. A side of Left uses the left
        /// image and colour, and any other value, including null, uses the right ones. Nothing here
        /// removes earlier additions, so each call adds more.
        /// </summary>
        public void DrawSelectionAnnotation(DataPoint coord, Func<double, bool> selected, audEar? side)
        {
            OxyImage image = (side == audEar.Left) ? EarLeftChart : EarRightChart;
            OxyColor colour = (side == audEar.Left) ? EarLeftColour : EarRightColour;

            if (image != null)
            {
                this.Model.Annotations.Add(new ImageAnnotation
                {
                    ImageSource = image,
                    X = new PlotLength(coord.X, PlotLengthUnit.Data),
                    Y = new PlotLength(coord.Y - 2, PlotLengthUnit.Data),
                    Width = new PlotLength(1, PlotLengthUnit.Data),
                    HorizontalAlignment = OxyPlot.HorizontalAlignment.Center,
                    VerticalAlignment = OxyPlot.VerticalAlignment.Top,
                });
            }

            // These find the linear axes added first in Initial, with bottom 0 to 11 and left 0 to
            // 175, so the order of Axes.Add decides which axes are used.
            var xaxis = Model.Axes.First(a => (a.Position == OxyPlot.Axes.AxisPosition.Bottom));
            var yaxis = Model.Axes.First(a => (a.Position == OxyPlot.Axes.AxisPosition.Left));

            // Range takes a start and a count, so a 0 to 11 axis tests 0 through 10. At least one
            // index must be selected or First throws. For example, selecting 3 to 5 draws the line
            // from 2.5 to 5.5 at y 174.9.
            var points = Enumerable.Range((int)xaxis.Minimum, (int)xaxis.Maximum)
                .Where(i => selected(i))
                .Select(i => new DataPoint(i, yaxis.Maximum))
                .ToList();

            this.Model.Series.Add(new LineSeries
            {
                Color = colour,
                InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline,
                StrokeThickness = 2,
                ItemsSource = new DataPoint[] {
                    new DataPoint(points.First().X - 0.5, yaxis.Maximum - 0.1),
                    new DataPoint(points.Last().X + 0.5, yaxis.Maximum - 0.1)
                }
            });

        }

        /// <summary>
        /// The offset is 4.25 font sizes in data units, made negative. Font size 12 at scale 2
        /// gives -25.5. A null default Y axis makes the nullable result null, and GetValueOrDefault
        /// turns that into 0.
        /// </summary>
        private IEnumerable<Annotation> LegendAnnotations(IEnumerable<DataPoint> comfort, IEnumerable<DataPoint> speech, int x, bool shownumbers, bool showcompare)
        {
            var labelYOffset = (Model.DefaultFontSize * 4.25 / -Model.DefaultYAxis?.Scale).GetValueOrDefault();

            // The banner spans the full plot-area width and is placed at relative position (0,1).
            if (showcompare && ChartController.CompareBanner != null)
            {
                yield return new ImageAnnotation
                {
                    ImageSource = ChartController.CompareBanner,
                    X = new PlotLength(0, PlotLengthUnit.RelativeToPlotArea),
                    Y = new PlotLength(1, PlotLengthUnit.RelativeToPlotArea),
                    Width = new PlotLength(1, PlotLengthUnit.RelativeToPlotArea),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Bottom
                };
            }

            if (shownumbers)
            {
                // Zip pairs points by position and stops at the shorter list. Each pair votes +1
                // when comfort is higher and -1 when it is lower. Comfort above at two points and
                // below at one sums to 1, giving true; a tie also counts as comfort over speech.
                var comfortOverSpeech = comfort.Zip(speech, (pc, ps) => pc.Y < ps.Y ? -1 : pc.Y > ps.Y ? 1 : 0).Sum() >= 0;

                // Max and Min need at least one highlighted point, or they throw
                // InvalidOperationException.
                var maximumHeightData = comfort.Concat(speech).Max(p => p.Y);
                var minimumHeightData = comfort.Concat(speech).Min(p => p.Y);

                // The upper label names the line that lies higher in most pairs, and its colour
                // matches that line.
                yield return new TextAnnotation()
                {
                    TextPosition = new DataPoint(x, maximumHeightData + labelYOffset),
                    Text = comfortOverSpeech ? "Comfort Line" : "Speech Line",
                    FontSize = Model.DefaultFontSize * 1.5,
                    TextColor = comfortOverSpeech ? ComfortColour : SpeechPeakColour,
                    TextHorizontalAlignment = HorizontalAlignment.Center,
                    TextVerticalAlignment = VerticalAlignment.Bottom,
                    Padding = ChartController.NOLINE,
                    Stroke = OxyColor.FromArgb(0, 0, 0, 0),
                    StrokeThickness = 0
                };

                yield return new TextAnnotation()
                {
                    TextPosition = new DataPoint(x, minimumHeightData - labelYOffset),
                    Text = comfortOverSpeech ? "Speech Line" : "Comfort Line",
                    FontSize = Model.DefaultFontSize * 1.5,
                    TextColor = comfortOverSpeech ? SpeechPeakColour : ComfortColour,
                    TextHorizontalAlignment = HorizontalAlignment.Center,
                    TextVerticalAlignment = VerticalAlignment.Top,
                    Padding = ChartController.NOLINE,
                    Stroke = OxyColor.FromArgb(0, 0, 0, 0),
                    StrokeThickness = 0
                };
            }
        }     
        #endregion

    }
}
