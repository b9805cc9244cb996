/*
 * Console implementations of the services the core asks the platform for: dialogs, string
 * resources, settings, device capabilities, the side menu, handling a missing device, file and
 * clipboard input, backup choice, reconnection, usage records, crash reports and culture lookup.
 * Every question goes through ConsoleIO.Ask, where null means input has ended. Each answer is read
 * leniently, falling back to a default rather than asking again. The proxy for string resources
 * answers every member from one Invoke, either with a template or with its name spelt out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DORRAVEL.Comms.Managed;
using DORRAVEL.IHearYou.Backup;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.ViewModel;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.IHearYou4.Core.Crashlytics;
using DORRAVEL.IHearYou4.Core.Models;
using DORRAVEL.IHearYou.Core.Enums;
using DORRAVEL.IHearYou4.Core.Helpers;
using DORRAVEL.Logger;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;

namespace DORRAVEL.IHearYou.Host
{
    /// <summary>Dialogs print their text; questions read the answer from the input.</summary>
    public class ConsoleDialogPresenter : IDialogPresenter
    {
        private readonly ConsoleIO _io;

        public ConsoleDialogPresenter(ConsoleIO io)
        {
            _io = io;
        }

        public void ShowDialog(string msg) => _io.WriteLine($"[dialog] {msg}");

        public void ShowDialog(string title, string msg) => _io.WriteLine($"[dialog] {title}: {msg}");

        public void ShowDialogTurnOnBluetoothSettings(string title, string message) => _io.WriteLine($"[dialog] {title}: {message} (Bluetooth settings)");

        /// <summary>y or n; anything else, or the end of input, dismisses the dialog (null).</summary>
        public Task<bool?> ShowYesNoDialog(string msg)
        {
            // Trimming and lower-casing make "Y " count as yes. The null-conditional keeps end of
            // input as null, which gives the dismissed result.
            var answer = _io.Ask($"[question] {msg} (y/n) ")?.Trim().ToLowerInvariant();
            return Task.FromResult(answer == "y" ? true : answer == "n" ? false : (bool?)null);
        }

        /// <summary>1 picks the first button; anything else picks the second.</summary>
        public Task<TResult> ShowDialog<TResult>(string title, string body, Tuple<string, TResult> positiveButton, Tuple<string, TResult> negativeButton)
        {
            var answer = _io.Ask($"[question] {title}: {body} (1 = {positiveButton.Item1}, 2 = {negativeButton.Item1}) ")?.Trim();
            // Anything other than "1", including end of input, returns the second button's value.
            return Task.FromResult(answer == "1" ? positiveButton.Item2 : negativeButton.Item2);
        }

        /// <summary>The option's number; blank picks the first.</summary>
        public Task<string> ShowChoiceDialog(string title, IEnumerable<string> options)
        {
            var list = options.ToList();
            for (int i = 0; i < list.Count; i++)
                _io.WriteLine($"  {i + 1}) {list[i]}");
            var answer = _io.Ask($"[question] {title} (number) ");
            // Numbers start at 1, so "2" with options ["a", "b"] gives "b". A non-number, an
            // out-of-range number or end of input gives the first option, or null when there are
            // no options.
            return Task.FromResult(int.TryParse(answer, out var n) && n >= 1 && n <= list.Count ? list[n - 1] : list.FirstOrDefault());
        }
    }

    /// <summary>
    /// Plain English text for every resource: the templates get their placeholders, every other string is its
    /// member name spelt out.
    /// </summary>
    public class ConsoleStringResources : DispatchProxy
    {
        /// <summary>
        /// Each template is returned with its placeholders still in place, so the text is shaped by
        /// whoever fills them.
        /// </summary>
        private static readonly Dictionary<string, string> Templates = new Dictionary<string, string>
        {
            ["ChooseBackupPromptMessage"] = "Back up the hearing aid settings online?{0}They are sent to the control server.",
            ["ErrorWhileSavingMessage"] = "Error while saving.{0}{1}",
            ["ErrorInCommunication"] = "Communication error.{0}{1}",
            ["ErrorBadHearingAidSettingTechMode"] = "Bad hearing aid setting: {0}",
            ["ErrorHearingAidEarDoesntMatchConnection"] = "A hearing aid is on the wrong cable.{0}The {1} aid is on the {2} cable.",
            ["SPTUnusablePoorResult"] = "The speech test result is unusable ({0} responses).",
            ["LocalBackupCreated"] = "Local backup created: {0}",
            ["MatchingBackupMessage"] = "Also select the matching backup for the {0} ear?",
            ["RemoveProgramConfirmationTemplate"] = "Remove program {0}?",
            ["MFIMicLevelExplainTextTemplate"] = "Streaming microphone level: {0}",
        };

        /// <summary>
        /// DispatchProxy builds an IStringResources object whose every member call arrives in
        /// Invoke.
        /// </summary>
        public static IStringResources Create() => Create<IStringResources, ConsoleStringResources>();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            // Property reads arrive as get_Name; removing the prefix lets properties and methods
            // be looked up by the same bare name.
            var name = targetMethod.Name.StartsWith("get_") ? targetMethod.Name.Substring(4) : targetMethod.Name;
            if (Templates.TryGetValue(name, out var template))
                return template;
            // A space goes before each capital that follows a lower-case letter or a digit, and
            // everything after the first character is then lower-cased. "ErrorWhileSaving" becomes
            // "Error while saving".
            var words = Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])", " ");
            return words.Substring(0, 1) + words.Substring(1).ToLowerInvariant();
        }
    }

    /// <summary>Kept in memory for the run; the first save asks about online backup.</summary>
    public class HostSettings : IIHearYouSettings
    {
        public bool? IsOnlineBackupEnabled { get; set; }
        public bool IsTechMode { get; set; }
    }

    public class HostDeviceCapabilities : IDeviceCapabilities
    {
        public bool IsTelephonySupported => false;
    }

    /// <summary>The side-menu sections that have a screen.</summary>
    public class HostMenuItems : IMenuItems
    {
        public IEnumerable<NavigationViewModel.Section> MenuItems { get; } = new[]
        {
            NavigationViewModel.Section.Home, NavigationViewModel.Section.Volume, NavigationViewModel.Section.Stimulate,
            NavigationViewModel.Section.Enhancement, NavigationViewModel.Section.AdvancedFineTuning,
            NavigationViewModel.Section.SwitchPrograms, NavigationViewModel.Section.ChangingTubes,
            NavigationViewModel.Section.BackupRestore, NavigationViewModel.Section.ProgramSettings,
            NavigationViewModel.Section.GlobalSettings, NavigationViewModel.Section.SetUp, NavigationViewModel.Section.About,
        };
    }

    public class ConsoleBluetoothMissingHandler : IBluetoothMissingHandlerStrategy
    {
        private readonly ConsoleIO _io;

        public ConsoleBluetoothMissingHandler(ConsoleIO io)
        {
            _io = io;
        }

        /// <summary>With Bluetooth on, the user is taken to the Bluetooth screen to find and pair an Incus.</summary>
        public void ExecuteMissingHandlerStrategy(ICommsAdapter bluetoothAdapter)
        {
            _io.WriteLine($"[platform] no Incus connected (Bluetooth on: {bluetoothAdapter.IsPlatformAvailable}, paired devices: {bluetoothAdapter.AvailableDevices.Count})");
            // Nothing further happens when Bluetooth is off. Otherwise the Bluetooth screen is
            // requested through the view dispatcher taken from the container, with the sidebar
            // navigation bundle.
            if (bluetoothAdapter.IsPlatformAvailable)
                Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(new MvxViewModelRequest(typeof(BluetoothManagementViewModel), DORRAVELBundle.GetBundle(PrimaryNavigation.Sidebar), null, null));
        }
    }

    /// <summary>Reads the path of an audiogram file; blank cancels.</summary>
    public class ConsoleAudiogramProvider : IAudiogramProvider
    {
        private readonly ConsoleIO _io;

        public ConsoleAudiogramProvider(ConsoleIO io)
        {
            _io = io;
        }

        public string GetFilePathForAudiogram(AudiogramSource source)
        {
            var path = _io.Ask($"[file] {source} audiogram file path: ")?.Trim();
            // A blank or whitespace-only answer, or end of input, returns null, which stands for a
            // cancelled pick.
            return string.IsNullOrEmpty(path) ? null : path;
        }
    }

    /// <summary>Reads a speech-test result key or URL, as a paste from the clipboard would give.</summary>
    public class ConsoleSptProvider : ISPTProvider
    {
        private readonly ConsoleIO _io;

        public ConsoleSptProvider(ConsoleIO io)
        {
            _io = io;
        }

        /// <summary>
        /// The answer is returned as typed, without trimming, and is null at end of input.
        /// </summary>
        public string GetSPTUrlOrResultKey() => _io.Ask("[clipboard] speech test result key or URL: ");
    }

    /// <summary>Lists the backups, newest first; blank picks the newest, c cancels.</summary>
    public class ConsoleBackupSelector : IBackupSelector
    {
        private readonly ConsoleIO _io;

        public ConsoleBackupSelector(ConsoleIO io)
        {
            _io = io;
        }

        public Task<BackupSummary> GetBackupDataSelected(IEnumerable<BackupSummary> allData)
        {
            var list = allData.ToList();
            for (int i = 0; i < list.Count; i++)
                _io.WriteLine($"  {i + 1}) {list[i].Ear} {list[i].MarketingModel} {list[i].SerialId} {list[i].SessionType} {list[i].BackupTimeInUTC.ToLocalTime()}");
            var answer = _io.Ask("[question] backup number (blank = newest, c = cancel) ")?.Trim();
            // End of input cancels just as c does. A blank answer, a non-number or an out-of-range
            // number picks the first listed backup.
            if (answer == "c" || answer == null)
                return Task.FromResult<BackupSummary>(null);
            return Task.FromResult(int.TryParse(answer, out var n) && n >= 1 && n <= list.Count ? list[n - 1] : list.FirstOrDefault());
        }
    }

    /// <summary>After a firmware update the programmer reboots; it is found again by its address.</summary>
    public class HostConnectionModel : ConnectionModel
    {
        private readonly ICommsAdapter _adapter;

        public HostConnectionModel(ICommsAdapter bluetoothAdapter, IncusUsageStore incusUsageStore, CoreCrashReporter crashReporter)
            : base(bluetoothAdapter, incusUsageStore, crashReporter)
        {
            _adapter = bluetoothAdapter;
        }

        public override async Task<ICommsDevice> ReconnectAfterDisconnection(ICommsDevice disconnectingIncus)
        {
            for (int attempt = 0; attempt < 5; attempt++)
            {
                // Up to five lookups by address, with a 200 ms pause after each miss, so about one
                // second in all. If the device never comes back, the old device object is
                // returned.
                var device = _adapter.AcquireDevice(disconnectingIncus.Address);
                if (device != null)
                    return device;
                await Task.Delay(200);
            }
            return disconnectingIncus;
        }
    }

    /// <summary>Usage records kept one per line in a text file.</summary>
    public class FileIncusUsageStore : IncusUsageStore
    {
        private readonly string _path;
        private readonly List<string> _records;

        public FileIncusUsageStore(string path)
        {
            _path = path;
            // The file is read once, one record per line; changes then stay in memory until
            // SaveSerialisedRecords rewrites the whole file.
            _records = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
        }

        protected override int SerialisedRecordCount => _records.Count;
        protected override string GetSerialisedRecordAtIndex(int index) => _records[index];
        protected override void SetSerialisedRecordAtIndex(int index, string value) => _records[index] = value;
        protected override void RemoveSerialisedRecordAtIndex(int index) => _records.RemoveAt(index);
        protected override void AddSerialisedRecord(string record) => _records.Add(record);
        protected override void SaveSerialisedRecords() => File.WriteAllLines(_path, _records);
    }

    /// <summary>Writes each report, with the last log lines attached, to the error output.</summary>
    public class ConsoleCrashReporter : CoreCrashReporter
    {
        private readonly TextWriter _error;

        public ConsoleCrashReporter(ILogger logger, HearingAidSet currentAids, ApplicationMetadata currentAppMetadata, IIHearYouSettings settings, TextWriter error)
            : base(logger, currentAids, currentAppMetadata, settings)
        {
            // The synchronized wrapper keeps reports written from different threads from mixing
            // within one write.
            _error = TextWriter.Synchronized(error);
        }

        /// <summary>
        /// Crash reporting always reads as enabled and analytics as disabled; the two Enable calls
        /// change nothing.
        /// </summary>
        public override Task<bool> IsCrashEnabled => Task.FromResult(true);
        public override Task<bool> IsAppCenterAnalyticsEnabled => Task.FromResult(false);
        public override Task EnableCrashes(bool enabled) => Task.CompletedTask;
        public override Task EnableAppCenterAnalytics(bool enabled) => Task.CompletedTask;

        protected override void ReportError(Exception exception, string logs)
        {
            // Only the last five non-empty log lines are attached: logs "a\nb\n" give "a" and "b".
            var lastLines = logs.Split('\n').Where(l => l.Length > 0).TakeLast(5);
            _error.WriteLine($"[crash report] {exception.GetType().Name}: {exception.Message}{Environment.NewLine}  {string.Join(Environment.NewLine + "  ", lastLines)}");
        }
    }

    /// <summary>Voice-prompt languages: a fixed two-way table; an unknown id or culture falls back to en-US.</summary>
    public class HostCultureIdentifier : VoicePrompt.ICultureIdentifier
    {
        private static readonly Dictionary<int, string> Cultures = new Dictionary<int, string> { [1] = "en-US", [2] = "en-GB", [9] = "en-AU" };

        public CultureInfo GetCultureInfo(int lcid) => new CultureInfo(Cultures.TryGetValue(lcid, out var name) ? name : "en-US");

        /// <summary>
        /// The reverse lookup goes by exact culture name: en-GB gives 2, while an unlisted name
        /// such as fr-FR gives 1, the id for en-US.
        /// </summary>
        public int GetLcid(CultureInfo cultureInfo) => Cultures.Where(c => c.Value == cultureInfo.Name).Select(c => c.Key).DefaultIfEmpty(1).First();
    }
}
