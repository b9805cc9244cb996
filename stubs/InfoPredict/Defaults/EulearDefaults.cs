// Stand-in for the maker's DORRAVEL.InfoPredict library (not served): the default settings of a model (per program
// code and device-wide), the ids that are per device and never defaulted, the tune-alert level encoding and the
// program module presets. Everything is derived from the simulated aid's layout (DeviceLayout), so ids always agree.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.Models.Device;
using DORRAVEL.Models.Fitting;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DDM;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DFBC;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.ENR;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCADM;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MDA;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MFI;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WNR;
using TorreVik.Eulear.Simulation;

namespace DORRAVEL.InfoPredict.Defaults
{
    /// <summary>
    /// Ids of the program-module settings the presets write (the stand-in's own leaves, added to
    /// the simulated aid's layout).
    /// </summary>
    internal static class PresetIds
    {
        internal const string MicrophoneModule = "MicrophoneModule";
        internal const string Adaptive = "Adaptive";
        internal const string InputMode = "InputMode";
        internal const string PolarPattern = "PolarPattern";
        internal const string OmniThreshold = "OmniThreshold";
        internal const string AfsModule = "AfsModule";
        internal const string Enabled = "Enabled";
        internal const string Mode = "Mode";
        internal const string IssModule = "IssModule";
        internal const string Strength_dB = "Strength_dB";
        internal const string TelecoilAgcModule = "TelecoilAgcModule";

        /// <summary>
        /// The value of <see cref="OmniThreshold"/> for a microphone that never falls back to omni.
        /// </summary>
        internal const int NoOmniThreshold = -1;

        /// <summary>
        /// Choice id of <c>InputModule</c> for the omni and telecoil modes (the directional modes
        /// use the DDM and MCADM module ids).
        /// </summary>
        internal const string OmniInput = "OmniModule";
    }

    /// <summary>
    /// The defaults of one model.
    /// </summary>
    public class EulearDefaults
    {
        /// <summary>
        /// Tune level a new aid gets (dB).
        /// </summary>
        internal const int DefaultTuneLevel = 3;

        /// <summary>
        /// A tune custom id is event index * <see cref="TuneIdStride"/> + level, for levels from
        /// -<see cref="TuneLevelBias"/> to <see cref="TuneIdStride"/> - <see cref="TuneLevelBias"/> - 1.
        /// </summary>
        internal const int TuneIdStride = 1000;

        internal const int TuneLevelBias = 500;

        /// <summary>
        /// Id segments of settings that belong to one device and are never defaulted: calibration,
        /// the MDA record, usage logging and streaming pairing.
        /// </summary>
        private static readonly string[] IgnoredSegments =
        {
            StandardPropertyItemIds.CalibrationModule,
            MdaPropertyItemIds.MdaModule,
            StandardPropertyItemIds.LoggingModules,
            MfiPropertyItemIds.PairingVersionIdentifierPart1,
            MfiPropertyItemIds.PairingVersionIdentifierPart2,
            MfiPropertyItemIds.DeviceSide
        };

        private static readonly ProgramCode[] NoisyPrograms =
        {
            ProgramCode.BackgroundNoise, ProgramCode.SpeechInNoise, ProgramCode.Restaurant, ProgramCode.Car, ProgramCode.SceneClassSpeechInWind
        };

        private static readonly ConcurrentDictionary<(HltModelCode, HearingAidPlatform, int), EulearDefaults> Cache =
            new ConcurrentDictionary<(HltModelCode, HearingAidPlatform, int), EulearDefaults>();

        private readonly IReadOnlyList<string> tuneEvents;

        private EulearDefaults(Model model)
        {
            Model = model;
            var layout = DeviceLayoutFor(model);
            var programGroup = (PropertyGroup)layout[StandardPropertyItemIds.Programs + ".0"];
            var programLeaves = programGroup.Flatten().ToDictionary(kv => kv.Key, kv => kv.Value.ValueAsString());

            var tuneModule = (PropertyGroup)layout[StandardPropertyItemIds.GlobalModules + "." + TuneAlertsPropertyItemIds.TuneAlertsModule];
            tuneEvents = tuneModule.OfType<PropertyGroup>().Select(g => g.Identifier).ToList();

            bool Has(string id) => programLeaves.ContainsKey(id);

            InputModule = new PresetModule<InputModuleData>(AllInputPresets(), DefaultInputPreset, InputSettings, IsInputPresetSupported, Has(PresetIds.MicrophoneModule + "." + PresetIds.InputMode));
            FeedbackReductionModule = new PresetModule<FeedbackReductionPreset>(
                from afs in new[] { false, true } from dfbc in (DfbcPresets[])Enum.GetValues(typeof(DfbcPresets)) select new FeedbackReductionPreset(afs, dfbc),
                DefaultFeedbackPreset, FeedbackSettings, p => true, Has(DfbcPropertyItemIds.DfbcModule + "." + PresetIds.Mode));
            var enrChannels = programLeaves.Keys
                .Where(k => k.StartsWith(EnrPropertyItemIds.EnrModule + "." + EnrPropertyItemIds.Channels + ".", StringComparison.Ordinal) && k.EndsWith("." + EnrPropertyItemIds.MaxAttenuation_dB, StringComparison.Ordinal))
                .ToList();
            ENRModule = new PresetModule<EnrPresets>((EnrPresets[])Enum.GetValues(typeof(EnrPresets)), DefaultEnrPreset,
                p => enrChannels.Select(k => Setting(k, EnrAttenuation(p))), p => true, enrChannels.Count > 0);
            ISSModule = new PresetModule<IssPresets>((IssPresets[])Enum.GetValues(typeof(IssPresets)), DefaultIssPreset,
                p => new[] { Setting(PresetIds.IssModule + "." + PresetIds.Strength_dB, IssStrength(p)) }, p => true, Has(PresetIds.IssModule + "." + PresetIds.Strength_dB));
            WnrModule = new PresetModule<WnrPresets>((WnrPresets[])Enum.GetValues(typeof(WnrPresets)), DefaultWnrPreset,
                p => new[] { Setting(WnrPropertyItemIds.WnrModule + "." + PresetIds.Strength_dB, WnrStrength(p)) }, p => true, Has(WnrPropertyItemIds.WnrModule + "." + PresetIds.Strength_dB));
            TelecoilAgcModule = new PresetModule<TelecoilAGCPresets>((TelecoilAGCPresets[])Enum.GetValues(typeof(TelecoilAGCPresets)), c => c == ProgramCode.Telecoil ? TelecoilAGCPresets.On : TelecoilAGCPresets.Off,
                p => new[] { Setting(PresetIds.TelecoilAgcModule + "." + PresetIds.Enabled, p == TelecoilAGCPresets.On) }, p => true, model.HasTelecoil && Has(PresetIds.TelecoilAgcModule + "." + PresetIds.Enabled));

            var modules = new Func<ProgramCode, IEnumerable<KeyValuePair<string, string>>>[]
            {
                c => InputModule.IsModuleSupported ? InputModule.DefaultsFor(c) : Enumerable.Empty<KeyValuePair<string, string>>(),
                c => FeedbackReductionModule.IsModuleSupported ? FeedbackReductionModule.DefaultsFor(c) : Enumerable.Empty<KeyValuePair<string, string>>(),
                c => ENRModule.IsModuleSupported ? ENRModule.DefaultsFor(c) : Enumerable.Empty<KeyValuePair<string, string>>(),
                c => ISSModule.IsModuleSupported ? ISSModule.DefaultsFor(c) : Enumerable.Empty<KeyValuePair<string, string>>(),
                c => WnrModule.IsModuleSupported ? WnrModule.DefaultsFor(c) : Enumerable.Empty<KeyValuePair<string, string>>(),
                c => TelecoilAgcModule.IsModuleSupported ? TelecoilAgcModule.DefaultsFor(c) : Enumerable.Empty<KeyValuePair<string, string>>()
            };

            var programDefaults = new Dictionary<ProgramCode, IEnumerable<KeyValuePair<string, string>>>();
            foreach (var code in ((ProgramCode[])Enum.GetValues(typeof(ProgramCode))).Distinct().Where(c => c != ProgramCode.NA && c != ProgramCode.NotKnown && c != ProgramCode.Off))
            {
                var values = new Dictionary<string, string>(programLeaves)
                {
                    // Creating a program switches it on.
                    [StandardPropertyItemIds.ProgramEnabled] = BooleanChoice.True.ChoiceIdentifier
                };
                foreach (var setting in modules.SelectMany(m => m(code)).Where(s => values.ContainsKey(s.Key)))
                {
                    values[setting.Key] = setting.Value;
                }

                programDefaults[code] = values.ToList();
            }

            ProgramDefaults = programDefaults;

            var globalGroup = new PropertyGroup("GlobalProperties", layout.Where(p => p.Identifier != StandardPropertyItemIds.Programs)
                .Concat(new[] { new PropertyGroup(StandardPropertyItemIds.Programs, ((PropertyGroup)layout[StandardPropertyItemIds.Programs]).Where(p => !(p is PropertyGroup))) }));
            var globals = globalGroup.Flatten()
                .Where(kv => !IsQualifiedIdentifierIgnored(kv.Key))
                .ToDictionary(kv => kv.Key, kv => kv.Value.ValueAsString());
            foreach (var tune in GetDefaultTunesAtLevel(DefaultTuneLevel).Where(t => globals.ContainsKey(t.Key)))
            {
                globals[tune.Key] = tune.Value;
            }

            GlobalDefaults = globals.ToList();
        }

        /// <summary>
        /// The defaults of a model (made once per model code and hardware).
        /// </summary>
        public static EulearDefaults GetDefaults(Model model)
        {
            return Cache.GetOrAdd((model.ModelCode, model.DspPlatform, model.FftBinCount), _ => new EulearDefaults(model));
        }

        public Model Model { get; }

        /// <summary>
        /// For each program code: every setting of a program group (id relative to the group) and
        /// its value. The code's presets decide the program-module settings, and the program is
        /// switched on.
        /// </summary>
        public IReadOnlyDictionary<ProgramCode, IEnumerable<KeyValuePair<string, string>>> ProgramDefaults { get; }

        /// <summary>
        /// Every device-wide setting that is not per device (id relative to the group of global
        /// properties: top-level modules and the program-wide settings under Programs) and its value.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GlobalDefaults { get; }

        public PresetModule<EnrPresets> ENRModule { get; }

        public PresetModule<FeedbackReductionPreset> FeedbackReductionModule { get; }

        public PresetModule<IssPresets> ISSModule { get; }

        public PresetModule<WnrPresets> WnrModule { get; }

        public PresetModule<InputModuleData> InputModule { get; }

        public PresetModule<TelecoilAGCPresets> TelecoilAgcModule { get; }

        /// <summary>
        /// True for settings that belong to one device (calibration, MDA record, usage logging,
        /// streaming pairing), matched on any segment of the id.
        /// </summary>
        public bool IsQualifiedIdentifierIgnored(string qualifiedIdentifier)
        {
            return !string.IsNullOrEmpty(qualifiedIdentifier) && qualifiedIdentifier.Split('.').Any(s => IgnoredSegments.Contains(s));
        }

        /// <summary>
        /// The custom id of every tune alert set to play at <paramref name="level"/> (ids relative
        /// to the device root).
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetDefaultTunesAtLevel(int level)
        {
            if (level < -TuneLevelBias || level >= TuneIdStride - TuneLevelBias)
            {
                throw new ArgumentOutOfRangeException(nameof(level));
            }

            return tuneEvents.Select((e, i) => new KeyValuePair<string, string>(
                $"{StandardPropertyItemIds.GlobalModules}.{TuneAlertsPropertyItemIds.TuneAlertsModule}.{e}.{TuneAlertsPropertyItemIds.CustomId}",
                (i * TuneIdStride + level).ToString(CultureInfo.CurrentCulture))).ToList();
        }

        /// <summary>
        /// The level a tune custom id plays at; the inverse of <see cref="GetDefaultTunesAtLevel"/>.
        /// </summary>
        public static int GetTuneLevelFromCustomId(decimal customId)
        {
            var id = (int)decimal.Truncate(customId) + TuneLevelBias;
            return ((id % TuneIdStride) + TuneIdStride) % TuneIdStride - TuneLevelBias;
        }

        private static KeyValuePair<string, string> Setting(string id, decimal value)
        {
            return new KeyValuePair<string, string>(id, value.ToString(CultureInfo.CurrentCulture));
        }

        private static KeyValuePair<string, string> Setting(string id, bool value)
        {
            return new KeyValuePair<string, string>(id, BooleanChoice.From(value).ChoiceIdentifier);
        }

        private static KeyValuePair<string, string> Setting(string id, string value)
        {
            return new KeyValuePair<string, string>(id, value);
        }

        private static IEnumerable<InputModuleData> AllInputPresets()
        {
            var thresholds = new OmniThreshold?[] { null }.Concat(((OmniThreshold[])Enum.GetValues(typeof(OmniThreshold))).Cast<OmniThreshold?>()).ToList();
            return from adaptive in new[] { false, true }
                   from mode in (InputModePresets[])Enum.GetValues(typeof(InputModePresets))
                   from pattern in (PolarPattern[])Enum.GetValues(typeof(PolarPattern))
                   from threshold in thresholds
                   select new InputModuleData(adaptive, mode, pattern, threshold);
        }

        private InputModuleData DefaultInputPreset(ProgramCode code)
        {
            switch (code)
            {
                case ProgramCode.Telecoil:
                    return new InputModuleData(false, InputModePresets.TeleAgcOff, PolarPattern.Omni, null);
                case ProgramCode.Music:
                    return new InputModuleData(false, InputModePresets.OmniSmaProg, PolarPattern.Omni, null);
                case ProgramCode.EFBI:
                    return new InputModuleData(false, InputModePresets.AdvanceSmaDescProg, PolarPattern.BroadLobe, null);
                default:
                    if (NoisyPrograms.Contains(code))
                    {
                        var mode = IsInputPresetSupported(new InputModuleData(true, InputModePresets.AdvanceMcadmDescProg, PolarPattern.MediumCardioid, null))
                            ? InputModePresets.AdvanceMcadmDescProg
                            : InputModePresets.AdvanceSmaDescProg;
                        return new InputModuleData(true, mode, PolarPattern.MediumCardioid, OmniThreshold.AllRounder);
                    }

                    return new InputModuleData(false, InputModePresets.OmniSmaDescProg, PolarPattern.Omni, null);
            }
        }

        /// <summary>
        /// MCADM needs 64 or more FFT bins, the telecoil modes a telecoil, and the delayed omni
        /// switch 128 bins.
        /// </summary>
        private bool IsInputPresetSupported(InputModuleData preset)
        {
            switch (preset.InputMode)
            {
                case InputModePresets.AdvanceMcadmDescProg:
                    if (Model.FftBinCount < 64)
                    {
                        return false;
                    }

                    break;
                case InputModePresets.TeleAgcOff:
                case InputModePresets.MixedMode:
                    if (!Model.HasTelecoil)
                    {
                        return false;
                    }

                    break;
            }

            return preset.OmniThreshold != OmniThreshold.ActivedDelayed10sec || Model.FftBinCount >= 128;
        }

        private static IEnumerable<KeyValuePair<string, string>> InputSettings(InputModuleData preset)
        {
            string inputModule;
            switch (preset.InputMode)
            {
                case InputModePresets.AdvanceMcadmDescProg:
                    inputModule = McadmPropertyItemIds.McadmModule;
                    break;
                case InputModePresets.AdvanceSmaDescProg:
                case InputModePresets.Dual:
                case InputModePresets.DualAdaptive:
                case InputModePresets.DirectionalEffect:
                    inputModule = DdmPropertyItemIds.DdmModule;
                    break;
                default:
                    inputModule = PresetIds.OmniInput;
                    break;
            }

            var prefix = PresetIds.MicrophoneModule + ".";
            return new[]
            {
                Setting(StandardPropertyItemIds.InputModule, inputModule),
                Setting(prefix + PresetIds.Adaptive, preset.IsAdaptive),
                Setting(prefix + PresetIds.InputMode, (int)preset.InputMode),
                Setting(prefix + PresetIds.PolarPattern, (int)preset.PolarPattern),
                Setting(prefix + PresetIds.OmniThreshold, preset.OmniThreshold.HasValue ? (int)preset.OmniThreshold.Value : PresetIds.NoOmniThreshold)
            };
        }

        private static FeedbackReductionPreset DefaultFeedbackPreset(ProgramCode code)
        {
            switch (code)
            {
                case ProgramCode.Music:
                    return new FeedbackReductionPreset(false, DfbcPresets.SlowStrongDfbc);
                case ProgramCode.MuteProgram:
                    return new FeedbackReductionPreset(false, DfbcPresets.Off);
                default:
                    return new FeedbackReductionPreset(true, DfbcPresets.AfstvVtaDfbc);
            }
        }

        private static IEnumerable<KeyValuePair<string, string>> FeedbackSettings(FeedbackReductionPreset preset)
        {
            return new[]
            {
                Setting(PresetIds.AfsModule + "." + PresetIds.Enabled, preset.AfsEnabled),
                Setting(DfbcPropertyItemIds.DfbcModule + "." + PresetIds.Mode, (int)preset.DfbcPreset)
            };
        }

        private static EnrPresets DefaultEnrPreset(ProgramCode code)
        {
            if (NoisyPrograms.Contains(code))
            {
                return EnrPresets.Strong;
            }

            return code == ProgramCode.Music || code == ProgramCode.Telecoil ? EnrPresets.Off : EnrPresets.Mild;
        }

        private static decimal EnrAttenuation(EnrPresets preset)
        {
            switch (preset)
            {
                case EnrPresets.Mild:
                    return 6;
                case EnrPresets.Moderate:
                    return 10;
                case EnrPresets.Strong:
                    return 14;
                default:
                    return 0;
            }
        }

        private static IssPresets DefaultIssPreset(ProgramCode code)
        {
            if (NoisyPrograms.Contains(code))
            {
                return IssPresets.Medium;
            }

            return code == ProgramCode.Music ? IssPresets.Off : IssPresets.Soft;
        }

        private static decimal IssStrength(IssPresets preset)
        {
            switch (preset)
            {
                case IssPresets.Soft:
                    return 4;
                case IssPresets.Medium:
                    return 8;
                case IssPresets.Strong:
                    return 12;
                default:
                    return 0;
            }
        }

        private static WnrPresets DefaultWnrPreset(ProgramCode code)
        {
            switch (code)
            {
                case ProgramCode.WindNoise:
                case ProgramCode.SceneClassSpeechInWind:
                    return WnrPresets.Strong;
                case ProgramCode.Music:
                    return WnrPresets.Off;
                default:
                    return WnrPresets.Mild;
            }
        }

        private static decimal WnrStrength(WnrPresets preset)
        {
            switch (preset)
            {
                case WnrPresets.Mild:
                    return 6;
                case WnrPresets.Strong:
                    return 12;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The default memory tree of an aid of this model with every optional module (so every
        /// device-wide setting an aid of the model may have gets a default).
        /// </summary>
        private static PropertyGroup DeviceLayoutFor(Model model)
        {
            var features = DeviceFeatures.All;
            features.ProgramSlots = model.ProgramSlotCount;
            return DeviceLayout.Build(model.DspPlatform, model.FftBinCount, features);
        }
    }
}
