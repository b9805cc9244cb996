// Stand-in for the maker's DORRAVEL.InfoPredict library (not served): the model catalogue (marketing models, their
// platform, FFT size, model codes with tube families, program slots and features).
using System.Collections.Generic;
using System.Linq;
using DORRAVEL.Models.Device;
using DORRAVEL.Models.Fitting;
using TorreVik.Eulear.EulearApi;

namespace DORRAVEL.InfoPredict.Platform
{
    /// <summary>
    /// One model code: a marketing model fitted with a group of tube families.
    /// </summary>
    internal sealed class ModelCodeEntry
    {
        internal ModelCodeEntry(HltModelCode code, MarketingEntry marketing, bool isPowerFit, TubeFamily[] families)
        {
            Code = code;
            Marketing = marketing;
            IsPowerFit = isPowerFit;
            TubeFamilies = families;
        }

        internal HltModelCode Code { get; }

        internal MarketingEntry Marketing { get; }

        /// <summary>
        /// True for a closed (power) fit, which allows more output and gain.
        /// </summary>
        internal bool IsPowerFit { get; }

        internal TubeFamily[] TubeFamilies { get; }
    }

    /// <summary>
    /// One marketing model with its hardware and features.
    /// </summary>
    internal sealed class MarketingEntry
    {
        internal MarketingModel MarketingModel { get; set; }

        internal HearingAidPlatform Platform { get; set; }

        internal int FftBinCount { get; set; }

        internal Manufacturer Manufacturer { get; set; }

        internal bool HasTelecoil { get; set; }

        /// <summary>
        /// True when the aid streams (has a streaming module and a given name).
        /// </summary>
        internal bool HasStreaming { get; set; }

        internal int ProgramSlotCount { get; set; } = 4;

        internal DowngradeLevel DowngradeLevel { get; set; }

        /// <summary>
        /// Program codes this model offers beyond the common ones.
        /// </summary>
        internal ProgramCode[] ExtraProgramCodes { get; set; } = new ProgramCode[0];

        internal List<ModelCodeEntry> Codes { get; } = new List<ModelCodeEntry>();
    }

    /// <summary>
    /// The catalogue of the models the stand-in knows. Tube families are only those the app's
    /// calibration-offset table handles at the model's FFT size (at 32 bins: BiggsBored, EarHook
    /// and EarHook50).
    /// </summary>
    internal static class SimulatedModels
    {
        private static readonly TubeFamily[] Open32 = { TubeFamily.BiggsBored, TubeFamily.EarHook50 };

        internal static readonly IReadOnlyList<MarketingEntry> MarketingModels = Build();

        internal static readonly IReadOnlyDictionary<HltModelCode, ModelCodeEntry> Codes =
            MarketingModels.SelectMany(m => m.Codes).ToDictionary(c => c.Code);

        /// <summary>
        /// The catalogue's model for a marketing model: its first (open-fit) code, platform and FFT size.
        /// </summary>
        internal static Model ForMarketingModel(MarketingModel marketingModel)
        {
            var entry = MarketingModels.Single(m => m.MarketingModel == marketingModel);
            return new Model(entry.Platform, Model.UnknownFirmware, entry.Manufacturer, entry.FftBinCount, entry.Codes[0].Code);
        }

        /// <summary>
        /// The first code of the first marketing model on the platform (with that FFT size when
        /// one matches); null for a platform without models.
        /// </summary>
        internal static ModelCodeEntry DefaultFor(HearingAidPlatform platform, int? fftBinCount)
        {
            var onPlatform = MarketingModels.Where(m => m.Platform == platform).ToList();
            var entry = onPlatform.FirstOrDefault(m => m.FftBinCount == fftBinCount) ?? onPlatform.FirstOrDefault();
            return entry?.Codes[0];
        }

        private static IReadOnlyList<MarketingEntry> Build()
        {
            var list = new List<MarketingEntry>();

            void Add(MarketingEntry m, params (HltModelCode code, bool power, TubeFamily[] families)[] codes)
            {
                foreach (var c in codes)
                {
                    m.Codes.Add(new ModelCodeEntry(c.code, m, c.power, c.families));
                }

                list.Add(m);
            }

            Add(new MarketingEntry { MarketingModel = MarketingModel.Harmony, Platform = HearingAidPlatform.DCM400, FftBinCount = 64, Manufacturer = Manufacturer.GN, HasTelecoil = true, HasStreaming = true, ExtraProgramCodes = new[] { ProgramCode.StreamingProgram } },
                (HltModelCode.HarmonyOpen, false, new[] { TubeFamily.EarHook50, TubeFamily.BiggsDispBored, TubeFamily.BiggsBored }),
                (HltModelCode.HarmonyPower, true, new[] { TubeFamily.EarHook, TubeFamily.VSTTBacklessCircular }));
            Add(new MarketingEntry { MarketingModel = MarketingModel.Harmony_DCM301, Platform = HearingAidPlatform.DCM300, FftBinCount = 64, Manufacturer = Manufacturer.GN, HasTelecoil = true },
                (HltModelCode.Harmony301, false, new[] { TubeFamily.EarHook50, TubeFamily.BiggsBored, TubeFamily.EarHook }));
            Add(new MarketingEntry { MarketingModel = MarketingModel.HarmonyFlex2, Platform = HearingAidPlatform.DCM300, FftBinCount = 128, Manufacturer = Manufacturer.GN },
                (HltModelCode.HarmonyFlex2, false, new[] { TubeFamily.EarHook50, TubeFamily.BoschBacklessCircular, TubeFamily.FinalPhaseV6 }));
            Add(new MarketingEntry { MarketingModel = MarketingModel.HarmonyFlex2_DCM401, Platform = HearingAidPlatform.DCM400, FftBinCount = 128, Manufacturer = Manufacturer.GN },
                (HltModelCode.HarmonyFlex2Dcm401, false, new[] { TubeFamily.EarHook50, TubeFamily.BoschBacklessCircular, TubeFamily.FinalPhaseV6 }));
            Add(new MarketingEntry { MarketingModel = MarketingModel.Tinnitus, Platform = HearingAidPlatform.Adonis, FftBinCount = 32, ProgramSlotCount = 2, DowngradeLevel = DowngradeLevel.CosiSoundmagicAndAdonis },
                (HltModelCode.TinnitusOpen, false, Open32));
            Add(new MarketingEntry { MarketingModel = MarketingModel.YawiL330, Platform = HearingAidPlatform.AMO, FftBinCount = 64, HasTelecoil = true, ProgramSlotCount = 8, ExtraProgramCodes = new[] { ProgramCode.PHonak } },
                (HltModelCode.YawiL330Open, false, new[] { TubeFamily.BiggsBored, TubeFamily.BiggsDispBored }),
                (HltModelCode.YawiL330Power, true, new[] { TubeFamily.EarHook }));
            Add(new MarketingEntry { MarketingModel = MarketingModel.E10, Platform = HearingAidPlatform.Wolverine, FftBinCount = 32, DowngradeLevel = DowngradeLevel.NoVP },
                (HltModelCode.E10, false, Open32));
            Add(new MarketingEntry { MarketingModel = MarketingModel.E32, Platform = HearingAidPlatform.Wolverine, FftBinCount = 32, HasTelecoil = true },
                (HltModelCode.E32Open, false, Open32),
                (HltModelCode.E32Power, true, new[] { TubeFamily.EarHook }));
            Add(new MarketingEntry { MarketingModel = MarketingModel.E64, Platform = HearingAidPlatform.Ezairo, FftBinCount = 64, HasTelecoil = true },
                (HltModelCode.E64Open, false, new[] { TubeFamily.BiggsBored, TubeFamily.BiggsDispBored, TubeFamily.EarHook50 }),
                (HltModelCode.E64Power, true, new[] { TubeFamily.EarHook, TubeFamily.VSTTBacklessCircular }));
            Add(new MarketingEntry { MarketingModel = MarketingModel.E64Plus, Platform = HearingAidPlatform.Ezairo, FftBinCount = 64, HasTelecoil = true, ExtraProgramCodes = new[] { ProgramCode.EFBI, ProgramCode.AuditoryNeuropathy } },
                (HltModelCode.E64PlusOpen, false, new[] { TubeFamily.BiggsBored, TubeFamily.EarHook50, TubeFamily.FinalPhaseV6 }),
                (HltModelCode.E64PlusPower, true, new[] { TubeFamily.EarHook, TubeFamily.BoschBacklessCircular }));
            Add(new MarketingEntry { MarketingModel = MarketingModel.IHearYouApp, Platform = HearingAidPlatform.Ezairo, FftBinCount = 64 },
                (HltModelCode.IHearYouApp, false, new[] { TubeFamily.BiggsBored, TubeFamily.EarHook50 }));
            Add(new MarketingEntry { MarketingModel = MarketingModel.X3A, Platform = HearingAidPlatform.Voyageur, FftBinCount = 64, HasTelecoil = true },
                (HltModelCode.X3A, false, new[] { TubeFamily.EarHook50, TubeFamily.BiggsBored, TubeFamily.EarHook }));
            Add(new MarketingEntry { MarketingModel = MarketingModel.ElrotoFacett, Platform = HearingAidPlatform.Voyageur, FftBinCount = 64, Manufacturer = Manufacturer.Widex },
                (HltModelCode.ElrotoFacett, false, new[] { TubeFamily.EarHook50, TubeFamily.BiggsBored }));
            Add(new MarketingEntry { MarketingModel = MarketingModel.ElrotoVirto, Platform = HearingAidPlatform.Voyageur, FftBinCount = 64, Manufacturer = Manufacturer.Widex },
                (HltModelCode.ElrotoVirto, false, new[] { TubeFamily.FinalPhaseV6, TubeFamily.EarHook50 }));
            Add(new MarketingEntry { MarketingModel = MarketingModel.X6A_Retail, Platform = HearingAidPlatform.AMO, FftBinCount = 128, HasTelecoil = true },
                (HltModelCode.X6ARetail, false, new[] { TubeFamily.EarHook50, TubeFamily.BiggsDispBored, TubeFamily.VSTTBacklessCircular }));

            return list;
        }
    }
}
