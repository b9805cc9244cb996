// Stand-in for the maker's DORRAVEL.InfoPredict library (not served): a hearing-aid model as the catalogue describes
// it (platform, FFT size, marketing model, tubes, programs, features), its serial rules and fitting limits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DORRAVEL.InfoPredict.Adjustment;
using DORRAVEL.Models.Device;
using DORRAVEL.Models.Fitting;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace DORRAVEL.InfoPredict.Platform
{
    /// <summary>
    /// A hearing-aid model: the catalogue entry of one model code on one platform.
    /// </summary>
    public class Model : IModel
    {
        /// <summary>
        /// Firmware version shown when the aid reports none.
        /// </summary>
        internal const string UnknownFirmware = "unknown";

        /// <summary>
        /// Identifier of the firmware-info item that holds the firmware version.
        /// </summary>
        internal const string FirmwareVersionIdentifier = "FirmwareVersion";

        /// <summary>
        /// Families that close the ear canal, treated as power fits when no model code says otherwise.
        /// </summary>
        private static readonly TubeFamily[] ClosedFitFamilies = { TubeFamily.EarHook, TubeFamily.VSTTBacklessCircular };

        private static readonly ProgramCode[] CommonProgramCodes =
        {
            ProgramCode.QuietProgram, ProgramCode.Everyday, ProgramCode.BackgroundNoise, ProgramCode.SpeechInNoise,
            ProgramCode.Restaurant, ProgramCode.Car, ProgramCode.WindNoise, ProgramCode.Music, ProgramCode.Phone,
            ProgramCode.SceneClassSpeechInQuiet, ProgramCode.SceneClassSpeechInWind, ProgramCode.MuteProgram
        };

        private static readonly Regex SerialPattern = new Regex("^[A-Za-z0-9-]{4,16}$");

        private readonly ModelCodeEntry entry;

        /// <summary>
        /// The model of a connected aid: identified by the model code in its MDA record (the
        /// platform's first model when the record has none), with the firmware version read from
        /// <paramref name="firmwareInfo"/> (which may be null).
        /// </summary>
        public Model(HearingAidPlatform platform, IEnumerable<PropertyItem> firmwareInfo, Mda mda)
        {
            DspPlatform = platform;
            var code = mda?.Model ?? HltModelCode.Unknown;
            entry = SimulatedModels.Codes.TryGetValue(code, out var e) ? e : SimulatedModels.DefaultFor(platform, null)
                ?? throw new ArgumentException($"No model is known for the platform {platform}", nameof(platform));
            FftBinCount = entry.Marketing.FftBinCount;
            Manufacturer = entry.Marketing.Manufacturer;
            FirmwareVersion = ReadFirmwareVersion(firmwareInfo);
        }

        /// <summary>
        /// A model with the given code on the given hardware; a null code gives the platform's
        /// first model with that FFT size.
        /// </summary>
        public Model(HearingAidPlatform dspPlatform, string firmwareVersion, Manufacturer manufacturer, int fftBinCount, HltModelCode? model)
        {
            DspPlatform = dspPlatform;
            FirmwareVersion = firmwareVersion ?? UnknownFirmware;
            FftBinCount = fftBinCount;
            if (model.HasValue && SimulatedModels.Codes.TryGetValue(model.Value, out var e))
            {
                entry = e;
                Manufacturer = e.Marketing.Manufacturer;
            }
            else
            {
                entry = SimulatedModels.DefaultFor(dspPlatform, fftBinCount)
                    ?? throw new ArgumentException($"No model is known for the platform {dspPlatform}", nameof(dspPlatform));
                Manufacturer = manufacturer;
            }
        }

        public HearingAidPlatform DspPlatform { get; }

        public string FirmwareVersion { get; }

        public Manufacturer Manufacturer { get; }

        public int FftBinCount { get; }

        public MarketingModel MarketingModel => entry.Marketing.MarketingModel;

        /// <summary>
        /// The model code (marketing model and tube group) of this model.
        /// </summary>
        internal HltModelCode ModelCode => entry.Code;

        /// <summary>
        /// The marketing models an aid of this hardware may be set up as: those on the same
        /// platform with the same FFT size.
        /// </summary>
        public IEnumerable<MarketingModel> AvailableAlternateModels =>
            SimulatedModels.MarketingModels.Where(m => m.Platform == DspPlatform && m.FftBinCount == FftBinCount).Select(m => m.MarketingModel).ToList();

        /// <summary>
        /// The tube families of every code of this marketing model.
        /// </summary>
        public IEnumerable<TubeFamily> SupportedTubeFamilies => entry.Marketing.Codes.SelectMany(c => c.TubeFamilies).Distinct().ToList();

        public bool HasTelecoil => entry.Marketing.HasTelecoil;

        public DowngradeLevel DowngradeLevel => entry.Marketing.DowngradeLevel;

        /// <summary>
        /// The program codes a user may create on this model.
        /// </summary>
        public IEnumerable<ProgramCode> AvailableProgramCodes
        {
            get
            {
                var codes = CommonProgramCodes.Concat(entry.Marketing.ExtraProgramCodes);
                if (HasTelecoil)
                {
                    codes = codes.Concat(new[] { ProgramCode.Telecoil });
                }

                return codes.Distinct().ToList();
            }
        }

        /// <summary>
        /// Number of program slots (program groups) the model has.
        /// </summary>
        internal int ProgramSlotCount => entry.Marketing.ProgramSlotCount;

        /// <summary>
        /// True when the model streams (and so has a streaming module).
        /// </summary>
        internal bool HasStreaming => entry.Marketing.HasStreaming;

        /// <summary>
        /// True unless the model's voice prompts are switched off.
        /// </summary>
        internal bool HasVoicePrompts => DowngradeLevel != DowngradeLevel.NoVP;

        /// <summary>
        /// The tube an aid of this model leaves the factory with: the first size of the first family.
        /// </summary>
        internal Tube DefaultTube
        {
            get
            {
                var family = entry.TubeFamilies[0];
                return new Tube(family, family.AvailableSizes().First());
            }
        }

        public string DebugName => $"{MarketingModel}/{ModelCode}/{DspPlatform}/{FftBinCount}";

        /// <summary>
        /// The default serial is not a valid one for setup.
        /// </summary>
        public bool IsValidSerial(string serial)
        {
            return serial != null && SerialPattern.IsMatch(serial);
        }

        public bool IsDefaultSerial(string serial)
        {
            return serial == Mda.DefaultSerial;
        }

        /// <summary>
        /// The code of this marketing model that fits <paramref name="family"/>; null when none does.
        /// </summary>
        public HltModelCode? GetSuggestedModel(TubeFamily family)
        {
            return entry.Marketing.Codes.FirstOrDefault(c => c.TubeFamilies.Contains(family))?.Code;
        }

        /// <summary>
        /// The code of <paramref name="model"/> that fits <paramref name="family"/>, or its first
        /// code when none does; null for a marketing model the catalogue lacks.
        /// </summary>
        public HltModelCode? GetSuggestedModel(MarketingModel model, TubeFamily family)
        {
            var marketing = SimulatedModels.MarketingModels.FirstOrDefault(m => m.MarketingModel == model);
            if (marketing == null)
            {
                return null;
            }

            return (marketing.Codes.FirstOrDefault(c => c.TubeFamilies.Contains(family)) ?? marketing.Codes[0]).Code;
        }

        /// <summary>
        /// The fitting limits for a client's thresholds, a program purpose and a tube.
        /// </summary>
        public FittingValidationContext GetValidationContext(IDictionary<int, int> htl, ProgramCode purpose, TubeFamily family)
        {
            return new FittingValidationContext(htl ?? new Dictionary<int, int>(), purpose, IsHighPowerAid(family));
        }

        /// <summary>
        /// True when this model fitted with <paramref name="family"/> is a power (closed) fit.
        /// </summary>
        public bool IsHighPowerAid(TubeFamily family)
        {
            var code = entry.Marketing.Codes.FirstOrDefault(c => c.TubeFamilies.Contains(family));
            return code?.IsPowerFit ?? ClosedFitFamilies.Contains(family);
        }

        public override string ToString()
        {
            return DebugName;
        }

        private static string ReadFirmwareVersion(IEnumerable<PropertyItem> firmwareInfo)
        {
            var item = firmwareInfo?.FirstOrDefault(i => i != null && i.Identifier == FirmwareVersionIdentifier) as NumericPropertyItem;
            return item == null ? UnknownFirmware : item.Value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
