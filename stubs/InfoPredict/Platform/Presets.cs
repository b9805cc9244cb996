// Stand-in for the maker's DORRAVEL.InfoPredict library (not served): the presets of the program modules (input,
// feedback, noise reduction, sound scenes, wind, telecoil gain control).
using System;

namespace DORRAVEL.InfoPredict.Platform
{
    /// <summary>
    /// Directional pattern of the microphones.
    /// </summary>
    public enum PolarPattern
    {
        Omni,
        MediumCardioid,
        Cardioid,
        SuperCardioid,
        HyperCardioid,
        Bidirectional,
        BroadLobe,
        EndFireBidirectional
    }

    /// <summary>
    /// When an adaptive microphone falls back to omni.
    /// </summary>
    public enum OmniThreshold
    {
        SpeechInQuiet,
        AllRounder,
        SpeechInNoise,
        ActivedDelayed10sec
    }

    /// <summary>
    /// How the input module combines the microphones and the telecoil.
    /// </summary>
    public enum InputModePresets
    {
        AdvanceMcadmDescProg,
        AdvanceSmaDescProg,
        OmniSmaDescProg,
        OmniSmaProg,
        TeleAgcOff,
        MixedMode,
        Dual,
        DualAdaptive,
        DirectionalEffect
    }

    /// <summary>
    /// Environmental noise reduction strength.
    /// </summary>
    public enum EnrPresets
    {
        Off,
        Mild,
        Moderate,
        Strong
    }

    /// <summary>
    /// Impulse sound suppression strength.
    /// </summary>
    public enum IssPresets
    {
        Off,
        Soft,
        Medium,
        Strong
    }

    /// <summary>
    /// Wind noise reduction strength.
    /// </summary>
    public enum WnrPresets
    {
        Off,
        Mild,
        Strong
    }

    /// <summary>
    /// Dynamic feedback canceller mode.
    /// </summary>
    public enum DfbcPresets
    {
        Off,
        AfstvVtaDfbc,
        SlowStrongDfbc
    }

    /// <summary>
    /// Automatic gain control of the telecoil input.
    /// </summary>
    public enum TelecoilAGCPresets
    {
        Off,
        On
    }

    /// <summary>
    /// The setting of the input module: adaptive or fixed, the mode, the pattern and, for an
    /// adaptive microphone, when it falls back to omni.
    /// </summary>
    public struct InputModuleData : IEquatable<InputModuleData>
    {
        public InputModuleData(bool isAdaptive, InputModePresets inputMode, PolarPattern polarPattern, OmniThreshold? omniThreshold)
        {
            IsAdaptive = isAdaptive;
            InputMode = inputMode;
            PolarPattern = polarPattern;
            OmniThreshold = omniThreshold;
        }

        public bool IsAdaptive { get; }

        public InputModePresets InputMode { get; }

        public PolarPattern PolarPattern { get; }

        public OmniThreshold? OmniThreshold { get; }

        public bool Equals(InputModuleData other)
        {
            return IsAdaptive == other.IsAdaptive && InputMode == other.InputMode && PolarPattern == other.PolarPattern && OmniThreshold == other.OmniThreshold;
        }

        public override bool Equals(object obj)
        {
            return obj is InputModuleData other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(IsAdaptive, InputMode, PolarPattern, OmniThreshold);
        }

        public override string ToString()
        {
            return $"{(IsAdaptive ? "adaptive" : "fixed")} {InputMode} {PolarPattern} {OmniThreshold?.ToString() ?? "-"}";
        }
    }

    /// <summary>
    /// The setting of feedback reduction: adaptive feedback suppression on or off, and the
    /// feedback canceller mode.
    /// </summary>
    public struct FeedbackReductionPreset : IEquatable<FeedbackReductionPreset>
    {
        public FeedbackReductionPreset(bool afsEnabled, DfbcPresets dfbcPreset)
        {
            AfsEnabled = afsEnabled;
            DfbcPreset = dfbcPreset;
        }

        public bool AfsEnabled { get; }

        public DfbcPresets DfbcPreset { get; }

        public bool Equals(FeedbackReductionPreset other)
        {
            return AfsEnabled == other.AfsEnabled && DfbcPreset == other.DfbcPreset;
        }

        public override bool Equals(object obj)
        {
            return obj is FeedbackReductionPreset other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(AfsEnabled, DfbcPreset);
        }
    }
}
