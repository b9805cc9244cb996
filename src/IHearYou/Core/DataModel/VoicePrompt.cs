/*
 * Wraps one voice prompt property item and exposes its packed CustomId as separate event, language
 * and audio set values. Every getter decodes the current CustomId, and every setter re-encodes it
 * from the new value plus the other two values decoded from the current id, so each change
 * rewrites the whole id. Two encodings exist: a decimal one for audio set 0 and a bit-packed one
 * for sets 1 to 7. The Get…Action methods fill device actions that refer to this item, and the
 * audio data action loads an embedded sample resource whose name comes from the decoded values.
 */
namespace DORRAVEL.IHearYou.Core.DataModel
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using DORRAVEL.InfoPredict.Platform;
    using DORRAVEL.Models.Device;
    using DORRAVEL.Models.Fitting;
    using TorreVik.Eulear.EulearApi;
    using TorreVik.Eulear.EulearApi.PropertyItems;
    using PIIVoicePrompts = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;

    public class VoicePrompt
    {
        private readonly ICultureIdentifier cultureIdentifier;
        /// <summary>
        /// Decimal encoding base: languageId * 100 + eventId.
        /// </summary>
        private const int PromptIdentifierModulus_Ihy3 = 100;
        /// <summary>
        /// Bit-packed encoding: the low five bits hold the event (0 to 31), bits 5 to 7 the audio
        /// set, and bits 8 upward the language id.
        /// </summary>
        private const int Ihy5EventMask = 0x1F;
        private readonly PropertyItem VoicePromptItem;

        /// <summary>
        /// Requires a non-null item with CustomId and Volume_dB children; the Enabled child is not
        /// checked here.
        /// </summary>
        public VoicePrompt(PropertyItem voicePromptItem, ICultureIdentifier cultureIdentifier)
        {
            if (voicePromptItem.IsNull())
            {
                throw new ArgumentNullException(nameof(voicePromptItem));
            }

            if (!voicePromptItem.HasChildPropertyItem(PIIVoicePrompts.VoicePromptsPropertyItemIds.CustomId))
            {
                throw new ArgumentException(@"Voice prompt PropertyItem does not contain the expected """ + PIIVoicePrompts.VoicePromptsPropertyItemIds.CustomId + @""" child");
            }

            if (!voicePromptItem.HasChildPropertyItem(PIIVoicePrompts.VoicePromptsPropertyItemIds.Volume_dB))
            {
                throw new ArgumentException(@"Voice prompt PropertyItem does not contain the expected """ + PIIVoicePrompts.VoicePromptsPropertyItemIds.Volume_dB + @""" child");
            }

            this.VoicePromptItem = voicePromptItem;
            this.cultureIdentifier = cultureIdentifier;
        }

        public interface ICultureIdentifier
        {
            CultureInfo GetCultureInfo(int lcid);
            int GetLcid(CultureInfo cultureInfo);
        }

        /// <summary>
        /// Returns audio set 1 for one manufacturer value and 0 for every other model.
        /// </summary>
        public static int GetDefaultAudioSetForModel(Model model)
        {
            return model.Manufacturer == Manufacturer.GN ? 1 : 0;
        }

        /// <summary>
        /// Set 0 is rejected for the manufacturer whose default is set 1, and any set above 0 is
        /// rejected for the other manufacturer named here; every other model and set is accepted.
        /// </summary>
        public static bool IsAudioSetSuitableForModel(Model model, int audioSet)
        {
            if ((audioSet == 0) && (model.Manufacturer == Manufacturer.GN))
            {
                return false;
            }
            else if ((audioSet > 0) && (model.Manufacturer == Manufacturer.Widex))
            {
                return false;
            }
            return true;
        }

        public int CustomPromptId
        {
            get
            {
                return (int)this.VoicePromptItem[PIIVoicePrompts.VoicePromptsPropertyItemIds.CustomId].AsNumeric().Value;
            }
            private set
            {
                this.VoicePromptItem[PIIVoicePrompts.VoicePromptsPropertyItemIds.CustomId].SetDecimal(value);
            }
        }

        /// <summary>
        /// Setting this re-encodes VoiceEvent and LanguageCulture as decoded now, so choosing 0
        /// switches the id to the decimal form.
        /// </summary>
        public int AudioSet
        {
            get
            {
                return GetAudioSet(CustomPromptId);
            }
            set
            {
                CustomPromptId = GetCustomPromptId(VoiceEvent, LanguageCulture, value);
            }
        }

        public CultureInfo LanguageCulture
        {
            get
            {
                return GetCulture(CustomPromptId);
            }
            set
            {
                CustomPromptId = GetCustomPromptId(VoiceEvent, value, AudioSet);
            }
        }

        public VoicePromptEvent VoiceEvent
        {
            get
            {
                return GetEvent(CustomPromptId);
            }
            set
            {
                CustomPromptId = GetCustomPromptId(value, LanguageCulture, AudioSet);
            }
        }

        /// <summary>
        /// The setter accepts values from -100 to 18 inclusive and throws outside that range.
        /// </summary>
        public decimal Volume_dBFS
        {
            get
            {
                return this.VoicePromptItem[PIIVoicePrompts.VoicePromptsPropertyItemIds.Volume_dB].AsNumeric().Value;
            }
            set
            {
                if (value > 18m || value < -100m)
                {
                    throw new ArgumentOutOfRangeException();
                }

                this.VoicePromptItem[PIIVoicePrompts.VoicePromptsPropertyItemIds.Volume_dB].SetDecimal(value);
            }
        }

        public bool IsEnabled
        {
            get
            {
                return this.VoicePromptItem[PIIVoicePrompts.VoicePromptsPropertyItemIds.Enabled].AsBoolOrFalseIfNull();
            }
            set
            {
                this.VoicePromptItem[PIIVoicePrompts.VoicePromptsPropertyItemIds.Enabled].SetBool(value);
            }
        }

        public static CultureInfo DefaultCulture { get; } = new CultureInfo("en-AU");

        /// <summary>
        /// Tells the two encodings apart by the remainder modulo 100; for example 903 leaves 3,
        /// below 31, so it is read as decimal.
        /// </summary>
        private static bool IsIhy3PromptIdentifier(int promptId)
        {
            return (promptId % PromptIdentifierModulus_Ihy3) < Ihy5EventMask;
        }

        private static VoicePromptEvent GetEvent(int promptId)
        {
            if (!IsIhy3PromptIdentifier(promptId))
            {
                // For example 2371 & 0x1F gives event 3.
                return (VoicePromptEvent)(promptId & Ihy5EventMask);
            }
            
            return (VoicePromptEvent)(promptId % PromptIdentifierModulus_Ihy3);
        }

        private CultureInfo GetCulture(int promptId)
        {
            if (IsIhy3PromptIdentifier(promptId))
            {
                // Hack to support en-US in this format, as we only have US hearing aids.
                if (promptId < PromptIdentifierModulus_Ihy3)
                {
                    // An id below 100 carries no language part, so it decodes to en-US.
                    return new CultureInfo(@"en-US");
                }
                
                // For example 903 / 100 gives language id 9.
                return this.cultureIdentifier.GetCultureInfo((promptId / PromptIdentifierModulus_Ihy3));
            }
            // For example (2371 >> 8) & 0xFFFF gives language id 9.
            return this.cultureIdentifier.GetCultureInfo((promptId >> 8) & 0xFFFF);
        }

        private static int GetAudioSet(int promptId)
        {
            if (IsIhy3PromptIdentifier(promptId))
            {
                return 0;
            }
            // For example (2371 >> 5) & 0x7 gives audio set 2.
            return ((promptId >> 5) & 0x7);
        }

        /// <summary>
        /// Builds the id from its three parts. The event must be 0 to 31 and the audio set 0 to 7,
        /// otherwise it throws.
        /// </summary>
        private int GetCustomPromptId(VoicePromptEvent voiceEvent, CultureInfo culture, int audioSet)
        {
            int languageId = this.cultureIdentifier.GetLcid(culture);
            int voiceEventId = (int)voiceEvent;

            if (voiceEventId > Ihy5EventMask || voiceEventId < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(voiceEvent));
            }

            if (audioSet > 7 || audioSet < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(audioSet));
            }
            
            if (audioSet == 0)
            {
                // Hack to retain support for V20_0_S1_en-US prompts.
                if (culture.Name == "en-US")
                {
                    return voiceEventId;
                }
                else
                {
                    // For example language id 9 and event 3 give 903.
                    return (languageId * PromptIdentifierModulus_Ihy3 + voiceEventId);
                }
            }
            // For example language id 9, audio set 2 and event 3 give 2304 + 64 + 3 = 2371.
            return ((languageId << 8) + (audioSet << 5) + voiceEventId);
        }

        public bool RequiresUpdate(VoicePromptEvent promptEvent, CultureInfo culture, Model model)
        {
            // if we fail to match one of the conditions below, then we need to update
            return 
                !IsEnabled ||
                !IsAudioSetSuitableForModel(model, AudioSet) ||
                VoiceEvent != promptEvent ||
                !LanguageCulture.Equals(culture);
        }

        public PropertyItem GetSetEnabledAction(Device eulearDevice)
        {
            var action = eulearDevice.Actions[PIIVoicePrompts.VoicePromptsSetEnabledStateActionIds.Action];

            // Points the action at this prompt's item by its Identifier; the volume and write
            // actions below do the same.
            action[PIIVoicePrompts.VoicePromptsSetEnabledStateActionIds.EventNameToSetEnabledState].SetById(VoicePromptItem.Identifier);

            return action;
        }

        public PropertyItem GetSetVolumeAction(Device eulearDevice)
        {
            var action = eulearDevice.Actions[PIIVoicePrompts.VoicePromptsSetVolumeActionIds.Action];

            action[PIIVoicePrompts.VoicePromptsSetVolumeActionIds.EventNameToSetVolume].SetById(VoicePromptItem.Identifier);

            return action;
        }

        public PropertyItem GetWriteAudioDataAction(Device eulearDevice)
        {
            var action = eulearDevice.Actions[PIIVoicePrompts.VoicePromptsWriteActionIds.Action];

            action[PIIVoicePrompts.VoicePromptsWriteActionIds.EventNameToWrite].SetById(this.VoicePromptItem.Identifier);

            var audioSamples = action[PIIVoicePrompts.VoicePromptsWriteActionIds.VoicePromptSamples].AsBytes().Values;

            // The resource name is derived from the current id, so the event, culture and audio
            // set must be set before this call.
            var voiceSampleData = GetEmbeddedVoicePromptResources(VoicePromptResourceName);

            // Any bytes already in the action are cleared so that only this prompt's samples are
            // sent.
            audioSamples.Clear();
            foreach (var itemByte in voiceSampleData)
            {
                audioSamples.Add(itemByte);
            }

            return action;
        }

        internal static byte[] GetEmbeddedVoicePromptResources(string resourceName)
        {
            var assembly = typeof(VoicePrompt).GetTypeInfo().Assembly;
            // For example event 3, set 2 and culture en-AU look up the resource ending
            // "V003_S2_en-AU.voice". A missing resource throws FileNotFoundException.
            using (var stream = assembly.GetManifestResourceStream("DORRAVEL.IHearYou4.Core.Resources.VoicePrompts." + resourceName + ".voice"))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("Resource not Available");
                }

                var voicePromptData = new byte[stream.Length];
                stream.Read(voicePromptData, 0, voicePromptData.Length);
                return voicePromptData;
            }
        }

        public IEnumerable<PropertyItem> GetAllWriteActions(Device eulearDevice)
        {
            // All three actions are built when this is called, in the order enable, volume, then
            // audio data.
            return new[]
            {
                this.GetSetEnabledAction(eulearDevice),
                this.GetSetVolumeAction(eulearDevice),
                this.GetWriteAudioDataAction(eulearDevice)
            };
        }

        public static VoicePromptEvent GetPromptEventFromProgramCode(ProgramCode code)
        {
            switch (code)
            {
                case ProgramCode.BackgroundNoise:
                    return VoicePromptEvent.ProgNoisy;

                case ProgramCode.WindNoise:
                    return VoicePromptEvent.ProgWind;
                    
                case ProgramCode.Everyday:
                    return VoicePromptEvent.ProgEveryday;

                case ProgramCode.Music:
                    return VoicePromptEvent.ProgMusic;

                case ProgramCode.Phone:
                    return VoicePromptEvent.ProgTelephone;
                    
                case ProgramCode.Telecoil:
                    return VoicePromptEvent.ProgTelecoil;

                case ProgramCode.SceneClassSpeechInWind:
                    return VoicePromptEvent.ProgTheatre;

                case ProgramCode.SceneClassSpeechInQuiet:
                    return VoicePromptEvent.ProgQuiet;

                // Program codes without a case here map to the custom prompt event.
                default:
                    return VoicePromptEvent.ProgCustom;
            }
        }

        public string VoicePromptResourceName
        {
            get
            {
                return GetVoicePromptResourceName(this.VoiceEvent, this.LanguageCulture, this.AudioSet);
            }
        }

        internal static string GetVoicePromptResourceName(VoicePromptEvent promptEvent, CultureInfo culture, int audioSet)
        {
            // The event is zero-padded to three digits and the culture is written by its name, for
            // example "V003_S2_en-AU".
            return string.Format(@"V{0:D3}_S{1}_{2}", (int)promptEvent, audioSet, culture);
        }
    }
}
