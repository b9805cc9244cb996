using DORRAVEL.Eulear.PropertyItems;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORRAVEL.IHearYou.Core.DataModel
{
    public class BinCompensationCalculator
    {
        // We compare the audiogram at a given bin width to the audiogram at 250 Hz
        // to calculate the adjustment that is required. We evaluate the adjustment
        // as a change in level as a function of log ratio of the bin width compared 
        // with 250 Hz.
        const double PeterGardevanBinWidthCorrection = 5.0;

        /// <summary>
        /// Frequency span covered by numberOfFftBins; with 128 bins each FFT bin is 62.5 Hz wide.
        /// </summary>
        const double HalfSamplingFrequency = 8000d;

        // We use 250 Hz as a reference. The MEQ specifies the bin width at 250 Hz according to 
        // its own bin width. To convert bin width to a given bin width, the MEQ should write the 
        // bin width to the CAS file, and we account for it as a difference of sensitivity at the
        // HLs. The HLs therefore remain the same for all bin widths.
        const double ReferenceBinWidth = 250d;

        readonly internal IReadOnlyDictionary<int, double> NormalisationFactor;

        public static BinCompensationCalculator FromCasModule(PropertyItem casModule, int numberOfFftBins) =>
            new BinCompensationCalculator(GetBinWidths(casModule, numberOfFftBins), numberOfFftBins);

        internal static IEnumerable<int> GetBinWidths(PropertyItem casModule, int numberOfFftBins)
        {
            // Channel values are start bin indices; widths are the differences between successive
            // starts, and the last active channel runs to totalBins.
            IEnumerable<int> GetBinWidthsFromChannels(List<KeyValuePair<string, PropertyItem>> fftBinChannels, decimal numberOfActiveChannels, int totalBins)
            {
                if (numberOfActiveChannels > fftBinChannels.Count())
                {
                    throw new InvalidOperationException("Number of Active chanels are more than bin channels defined in Defaults.");
                }

                var list = new List<int>();
                var lastOneChannel = 0;
                // The decimal channel count is compared directly, so a fractional count adds one
                // extra difference.
                for (int i = 0; i < numberOfActiveChannels - 1; i++)
                {
                    list.Add((int)fftBinChannels[i + 1].Value.AsNumeric().Value - (int)fftBinChannels[i].Value.AsNumeric().Value);
                    lastOneChannel = (int)fftBinChannels[i + 1].Value.AsNumeric().Value;
                }

                list.Add(totalBins - lastOneChannel);
                return list;
            }

            // For BAAs or Comm Devices where CAS module not present
            if (!casModule.HasChildPropertyItem(CasPropertyItemIds.Channels))
                return Enumerable.Repeat(1, numberOfFftBins);

            if (!casModule.HasChildPropertyItem(CasPropertyItemIds.NumberOfActiveChannels))
                throw new InvalidOperationException("Number Of Active Channels are not defined in Cas Module");

            var channels = (casModule[CasPropertyItemIds.Channels] as PropertyGroup).Flatten().ToList();
            var numberOfActiveChannels = casModule[CasPropertyItemIds.NumberOfActiveChannels].AsNumeric().Value;
            return GetBinWidthsFromChannels(channels, numberOfActiveChannels, numberOfFftBins);
        }

        BinCompensationCalculator(IEnumerable<int> fftBinWidths, int numberOfFFTBins)
        {
            var frequencyBinWidth = HalfSamplingFrequency / numberOfFFTBins;
            // Starts half a bin below zero so the running sum marks channel upper edges at bin
            // centres.
            var freq = 0 - frequencyBinWidth / 2;
            var frequencies = new Queue<int>(InfoPredict.Fitting.AudiologyFrequencies);
            var normalisationFactor = new Dictionary<int, double>();

            foreach (var currentBinWidth in fftBinWidths)
            {
                double frequencyWidth = currentBinWidth * frequencyBinWidth;
                freq += frequencyWidth;

                // Every audiology frequency the channel's upper edge passes takes this channel's
                // width, so one wide channel may serve several frequencies. Peek throws once the
                // queue is empty, so fftBinWidths must not run past the last audiology frequency.
                while (freq >= frequencies.Peek())
                {
                    // Level change per doubling of width, e.g. a 500 Hz channel gives 5 *
                    // log2(500/250) = 5.0, and 125 Hz gives -5.0.
                    normalisationFactor[frequencies.Dequeue()] =
                        PeterGardevanBinWidthCorrection * Math.Log(frequencyWidth / ReferenceBinWidth, 2);
                }
            }

            NormalisationFactor = normalisationFactor;
        }

        /// <summary>
        /// Truncates toward zero after subtracting; throws KeyNotFoundException for a frequency
        /// with no factor.
        /// </summary>
        public int ToReferenceBinWidth(int frequency, decimal target) =>
            (int)(target - (decimal)NormalisationFactor[frequency]);

        /// <summary>
        /// Inverse of ToReferenceBinWidth, apart from the truncation lost there.
        /// </summary>
        public decimal ToSourceBinWidth(int frequency, int target) =>
            target + (decimal)NormalisationFactor[frequency];
    }
}
