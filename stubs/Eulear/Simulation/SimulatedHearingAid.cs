// Stand-in for a real hearing aid behind the chip vendor's TorreVik.Eulear API (not served): a plain simulation that
// keeps what is written to it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using DORRAVEL.Comms;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.Simulation
{
    /// <summary>
    /// Whether the simulated aid's output is on.
    /// </summary>
    public enum SimulatedAidStatus
    {
        Active,
        Muted
    }

    /// <summary>
    /// One action the aid was sent, with its parameter values in text form.
    /// </summary>
    public sealed class SentAction
    {
        internal SentAction(string actionId, IReadOnlyDictionary<string, string> parameters)
        {
            ActionId = actionId;
            Parameters = parameters;
        }

        public string ActionId { get; }

        public IReadOnlyDictionary<string, string> Parameters { get; }

        public override string ToString() =>
            Parameters.Count == 0 ? ActionId : ActionId + " " + string.Join(", ", Parameters.Select(p => p.Key + "=" + p.Value));
    }

    /// <summary>
    /// A simulated hearing aid. <see cref="Memory"/> is its stored (EEPROM) property tree, with the shape of
    /// <see cref="Device.Properties"/>; it survives closing the device, so a new connection reads back what the last
    /// one wrote. The aid also holds the voice-prompt audio, its live (RAM) program and its output status, and keeps
    /// the list of actions it was sent. What each action does is set out in <see cref="DeviceLayout"/>.
    /// </summary>
    public class SimulatedHearingAid
    {
        private readonly object sync = new object();
        private readonly List<SentAction> sent = new List<SentAction>();
        private readonly Dictionary<string, byte[]> voicePromptAudio = new Dictionary<string, byte[]>(StringComparer.Ordinal);

        public SimulatedHearingAid(HearingAidPlatform platform, PropertyGroup memory)
        {
            Platform = platform;
            Memory = memory ?? throw new ArgumentNullException(nameof(memory));
            // Every prompt that has an id was written at the factory, so it already holds its audio.
            foreach (var prompt in DeviceLayout.VoicePrompts(memory).Where(p => p[DeviceLayout.PromptCustomId].GetOptionalDecimal() > 0))
                voicePromptAudio[prompt.Identifier] = new byte[0];
        }

        public HearingAidPlatform Platform { get; }

        /// <summary>
        /// The stored (EEPROM) property tree.
        /// </summary>
        public PropertyGroup Memory { get; }

        /// <summary>
        /// The firmware version the GetFirmwareInfo action reports.
        /// </summary>
        public decimal FirmwareVersion { get; } = 3m;

        /// <summary>
        /// Once set, opening the aid and every action throw <see cref="HearingAidDisconnectionException"/>, as when
        /// the aid is taken off its cable.
        /// </summary>
        public bool Unplugged { get; set; }

        public SimulatedAidStatus Status { get; private set; } = SimulatedAidStatus.Active;

        /// <summary>
        /// The zero-based index of the program last written to RAM; null until one is.
        /// </summary>
        public int? LiveProgramIndex { get; private set; }

        /// <summary>
        /// A copy of the program last written to RAM; null until one is.
        /// </summary>
        public PropertyGroup LiveProgram { get; private set; }

        /// <summary>
        /// The audio each voice prompt holds, by prompt identifier.
        /// </summary>
        public IReadOnlyDictionary<string, byte[]> VoicePromptAudio
        {
            get
            {
                lock (sync)
                    return new Dictionary<string, byte[]>(voicePromptAudio);
            }
        }

        /// <summary>
        /// Every action the aid was sent, oldest first.
        /// </summary>
        public IReadOnlyList<SentAction> Sent
        {
            get
            {
                lock (sync)
                    return new ReadOnlyCollection<SentAction>(sent.ToList());
            }
        }

        /// <summary>
        /// Set by the programmer the aid sits on: false while the programmer cannot be reached.
        /// </summary>
        internal Func<bool> IsLinkUp { get; set; }

        internal Device Open()
        {
            lock (sync)
            {
                CheckReachable();
                return new Device((PropertyGroup)Memory.Clone(), DeviceLayout.BuildActions(Memory), this);
            }
        }

        internal IEnumerable<PropertyItem> Execute(string actionName, Device device)
        {
            lock (sync)
            {
                CheckReachable();
                var layout = DeviceLayout.FindAction(actionName)
                    ?? throw new ArgumentException($"The hearing aid has no action \"{actionName}\"", nameof(actionName));
                var action = device.Actions[actionName] as PropertyGroup
                    ?? throw new ArgumentException($"The device has no action \"{actionName}\"", nameof(actionName));
                var run = new ActionRun(this, device, action);
                sent.Add(new SentAction(actionName, action.Flatten().ToDictionary(p => p.Key, p => p.Value.ValueAsString())));

                foreach (var path in layout.Reads.SelectMany(run.ResolvePaths))
                    Find(device.Properties, path).CopyValueFrom(Find(Memory, path));
                foreach (var path in layout.Writes.SelectMany(run.ResolvePaths))
                    Find(Memory, path).CopyValueFrom(Find(device.Properties, path));
                return (layout.Run?.Invoke(run) ?? Enumerable.Empty<PropertyItem>()).ToList();
            }
        }

        internal void SetStatus(SimulatedAidStatus status) => Status = status;

        internal void SetLiveProgram(int index, PropertyGroup program)
        {
            LiveProgramIndex = index;
            LiveProgram = (PropertyGroup)program.Clone();
        }

        internal void StoreVoicePromptAudio(string prompt, IEnumerable<byte> audio) => voicePromptAudio[prompt] = audio.ToArray();

        internal IEnumerable<string> PromptsHoldingAudio => voicePromptAudio.Keys.ToList();

        private static PropertyItem Find(PropertyGroup root, string path) =>
            root[path] ?? throw new ArgumentException($"The hearing aid has no property \"{path}\"");

        private void CheckReachable()
        {
            if (!IsLinkUp())
                throw new IOException("The programmer does not answer");
            if (Unplugged)
                throw new HearingAidDisconnectionException("The hearing aid is not on its cable");
        }
    }

    /// <summary>
    /// One run of an action: the aid, the device and the action's staged parameters.
    /// </summary>
    public sealed class ActionRun
    {
        internal ActionRun(SimulatedHearingAid aid, Device device, PropertyGroup action)
        {
            Aid = aid;
            Device = device;
            Action = action;
        }

        public SimulatedHearingAid Aid { get; }

        public Device Device { get; }

        public PropertyGroup Action { get; }

        /// <summary>
        /// A parameter's value as text: a numeric parameter as its whole part, a choice as its identifier.
        /// </summary>
        public string Parameter(string parameterId)
        {
            var item = Action[parameterId] ?? throw new ArgumentException($"The action {Action.Identifier} has no parameter {parameterId}");
            return item is NumericPropertyItem numeric
                ? ((int)decimal.Floor(numeric.Value)).ToString(System.Globalization.CultureInfo.InvariantCulture)
                : item.ValueAsString();
        }

        public int Index(string parameterId) => int.Parse(Parameter(parameterId), System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// The paths a read or write path template stands for: "{Parameter}" is replaced by that parameter's value,
        /// and <see cref="DeviceLayout.ProgramWideLeaves"/> by every leaf directly under Programs.
        /// </summary>
        internal IEnumerable<string> ResolvePaths(string template)
        {
            if (template == DeviceLayout.ProgramWideLeaves)
            {
                return ((PropertyGroup)Aid.Memory[DeviceLayout.ProgramsId])
                    .Where(p => !(p is PropertyGroup))
                    .Select(p => DeviceLayout.ProgramsId + "." + p.Identifier)
                    .ToList();
            }
            var path = template;
            foreach (var parameter in Action)
                path = path.Replace("{" + parameter.Identifier + "}", Parameter(parameter.Identifier));
            return new[] { path };
        }
    }
}
