/*
 * Runs the setup screen that writes starting settings to the connected hearing aids. It keeps one
 * InitialiserViewModel per ear and collects the client name, the telecoil choice, speech test
 * results, imported audiograms and tune-up files, then folds them into CanSetup, the warning flags
 * and IsSetupCorrectly. Change handlers wired in the constructor pass each change on to the flags
 * that depend on it and refresh SaveCommand. Before a write, WillWriteHearingAid loads each aid
 * through its ear's initialiser, either as a wipe or as a full setup with tune-up. Afterwards
 * HearingAidWritten activates program 1, rebuilds state and restarts the analytics session.
 */
using DORRAVEL.InfoPredict;
using DORRAVEL.InfoPredict.IO;
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou.Backup;
using DORRAVEL.IHearYou4.Core.Helpers;
using DORRAVEL.Models;
using DORRAVEL.Models.Audiology;
using DORRAVEL.Models.Fitting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using DORRAVEL.Eulear.PropertyItems;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Helpers;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using MvvmCross.Core.ViewModels;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class SetupViewModel : DorravelHearingAidViewModel
    {
        /// <summary>
        /// Fixed dataset provider given to the AudiogramExtractor below. Audiograms come back
        /// unchanged as a list, AB test records come back as an empty array, and metadata is the
        /// type's default value.
        /// </summary>
        class ArbitraryDataProvider : IAudiogramDatasetProvider
        {
            public Task<IReadOnlyCollection<ABTestRecord>> GetABTestRecordsNormalized(IEnumerable<ABTestRecord> abTestRecords)
            {
                return Task.FromResult((IReadOnlyCollection<ABTestRecord>)new ABTestRecord[] { });
            }

            public Task<AudiogramMetadata> GetAudiogramMetadata(AudiogramFileMetadata metaData)
            {
                return Task.FromResult(default(AudiogramMetadata));
            }

            public Task<IReadOnlyCollection<Audiogram>> GetAudiogramsNormalized(IEnumerable<Audiogram> audiograms)
            {
                // ToList enumerates the input once, so the returned collection does not depend on
                // deferred evaluation of the caller's sequence.
                return Task.FromResult((IReadOnlyCollection<Audiogram>)audiograms.ToList());
            }
        }

        public override AnalyticScreenNames ScreenName => AnalyticScreenNames.SetupScreen;

        public InitialiserViewModel InitLeft { get; set; }
        public InitialiserViewModel InitRight { get; set; }

        private string clientName;
        private string givenName;
        private bool _isTelecoilProgramRequested;
        private MvxCommand _importSPT;
        private MvxCommand _importMedrx;
        private MvxCommand _importOtovation;
        private MvxCommand _importUnity;

        /// <summary>
        /// Started in WillWriteHearingAid and ended in HearingAidWritten, so the time measured
        /// covers the write of the aids.
        /// </summary>
        private TimedEvent setupWipeTimer;
        private ISPTProvider SPTProvider { get; }
        private IAudiogramProvider AudiogramProvider { get; }

        public SetupViewModel(HearingAidSet data, ITaskDoer taskDoer, IDialogPresenter dialogPresenter,
            Core.Helpers.IStringResources stringResources, ISPTProvider sptProvider, IAudiogramProvider audiogramProvider)
            : base(data, taskDoer, dialogPresenter, stringResources)
        {
            // The hearing-aid set is shared with both initialisers and the base class, so Busy is
            // re-raised whenever that shared set reports a change.
            _hearingAidSet.BusyChanged += (sender, e) => RaisePropertyChanged(nameof(Busy));

            // Shared by both initialisers. A null or empty PropertyName means that all properties
            // changed, so in that case both groups of dependent flags are re-raised.
            void InitialiserPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (String.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(InitialiserViewModel.IsInitialisedCorrectly) || e.PropertyName == nameof(InitialiserViewModel.SelectedTube))
                {
                    RaisePropertyChanged(nameof(this.CanSetup));
                    RaisePropertyChanged(nameof(this.ShowTuneupWarning));
                }
                if (String.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(InitialiserViewModel.SelectedPlatformModel))
                {
                    RaisePropertyChanged(nameof(this.IsTelecoilProgramAvailable));
                    RaisePropertyChanged(nameof(this.ModelSupportsGivenName));
                }
            }

            SPTProvider = sptProvider;
            AudiogramProvider = audiogramProvider;
            // Both initialisers share the same hearing-aid set and differ only in ear. They must
            // exist before the handlers below subscribe and before any flag that reads them, such
            // as IsTelecoilSupported or TuneUpFiles, is evaluated.
            InitLeft = new InitialiserViewModel(_hearingAidSet, taskDoer, dialogPresenter, audEar.Left, stringResources);
            InitRight = new InitialiserViewModel(_hearingAidSet, taskDoer, dialogPresenter, audEar.Right, stringResources);
            InitLeft.PropertyChanged += InitialiserPropertyChanged;
            InitRight.PropertyChanged += InitialiserPropertyChanged;

            // Dependent flags are chained through this view model's own notifications: ClientName
            // raises ShowNameWarning, and HTLs or BCLs raise ShowAudiogramWarning. Those warnings
            // and CanSetup in turn raise IsSetupCorrectly and refresh SaveCommand. The chain only
            // starts when a notification names one of these properties.
            PropertyChanged += ((sender, e) =>
            {
                switch (e.PropertyName)
                {
                    case nameof(this.ClientName):
                        RaisePropertyChanged(nameof(ShowNameWarning));
                        break;
                    case nameof(this.HTLs):
                    case nameof(this.BCLs):
                        RaisePropertyChanged(nameof(ShowAudiogramWarning));
                        break;
                    case nameof(this.ShowNameWarning):
                    case nameof(this.ShowAudiogramWarning):
                    case nameof(this.CanSetup):
                        RaisePropertyChanged(nameof(IsSetupCorrectly));
                        (this.SaveCommand as MvxCommand)?.RaiseCanExecuteChanged();
                        break;
                }
            });
        }

        protected override void StartImplementation()
        {
            base.StartImplementation();
            // Runs after the base start, so every start rebuilds both initialisers and the derived
            // state from the aids connected at that moment.
            Reset();
        }

        private void Reset()
        {
            InitLeft.Reset();
            InitRight.Reset();

            // The telecoil request defaults to the detected support, so a supporting pair starts
            // with the telecoil program requested.
            _isTelecoilProgramRequested = IsTelecoilSupported;
            UpdateClientName();
            this.RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Same as Reset but keeps the initialisers' state and the telecoil choice. It is used
        /// after a normal setup write, while a wipe goes through Reset.
        /// </summary>
        private void Refresh()
        {
            UpdateClientName();
            this.RaiseAllPropertiesChanged();
        }

        private void UpdateClientName()
        {
            // Returns the value only when exactly one distinct entry exists; otherwise it returns
            // null. Example: ["Ann","Ann"] becomes ["Ann"] and gives "Ann"; ["Ann","Bo"] gives
            // null; no connected aids gives null. A null name counts as a distinct entry, so
            // [null,"Ann"] also gives null.
            string UniqueName(IEnumerable<string> names) => names.Skip(1).Any() ? null : names.SingleOrDefault();

            clientName = UniqueName(_hearingAidSet.ConnectedHearingAids.Select(ha => ha.ClientName).Distinct());
            givenName = UniqueName(_hearingAidSet.ConnectedHearingAids.Select(ha => ha.GivenName).Distinct());
        }

        public override HAStatus? PreferredStatus => HAStatus.Mute;

        public string ClientName
        {
            get { return clientName; }
            set
            {
                // Setting the client name also derives givenName from its first word. This writes
                // the field directly, so the model check in the GivenName setter is not applied
                // here.
                clientName = value;
                givenName = GetGivenName(value);
                RaisePropertyChanged(nameof(GivenName));
                RaisePropertyChanged(nameof(ClientName));
            }
        }

        /// <summary>
        /// Example: "  Ann Marie Smith " is trimmed to "Ann Marie Smith" and split on spaces,
        /// giving "Ann". An empty string gives "". A null name throws when Trim is called.
        /// </summary>
        internal static string GetGivenName(string userName)
        {
            return userName.Trim().Split(' ').First();
        }

        public bool ModelSupportsGivenName
        {
            get
            {
                // Without this guard, All over an empty sequence would return true.
                if (!_hearingAidSet.ConnectedSides.Any())
                {
                    return false;
                }

                // True only when every connected aid reports the one marketing model tested here.
                return _hearingAidSet.ConnectedHearingAids.All(ha => ha.PlatformModel.MarketingModel == DORRAVEL.Models.Device.MarketingModel.Harmony);
            }
        }

        public string GivenName
        {
            get { return givenName; }
            set
            {
                givenName = value;
                // Setting a given name is refused with NotSupportedException unless every
                // connected aid supports it.
                if (!ModelSupportsGivenName)
                {
                    throw new NotSupportedException($"{nameof(this.GivenName)}: {value} is not supported for this Model, Only for Model with Streaming");
                }
                RaisePropertyChanged(nameof(GivenName));
            }
        }

        /// <summary>
        /// Uses lifted bool? logic. If both sides are known the result is their AND; otherwise it
        /// falls back to whichever side is known, then to false. Example: left true and right null
        /// gives true &amp; null = null, then falls back to left, giving true. Left false and right
        /// null gives false directly. Both null gives false.
        /// </summary>
        bool IsTelecoilSupported => (InitLeft.IsTelecoilSupported & InitRight.IsTelecoilSupported) ?? InitLeft.IsTelecoilSupported ?? InitRight.IsTelecoilSupported ?? false;

        /// <summary>
        /// Loading any tune-up file makes the telecoil program unavailable, even on supporting
        /// aids.
        /// </summary>
        public bool IsTelecoilProgramAvailable => IsTelecoilSupported && !TuneUpFiles.Any();

        public bool IsTelecoilProgramRequested
        {
            get { return _isTelecoilProgramRequested; }
            set
            {
                // The analytics event is sent on every set, even when the value does not change,
                // and no property change is raised.
                AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, SetupAnalyticActions.CreateTelecoilUpdated.ToString());
                _isTelecoilProgramRequested = value;
            }
        }

        /// <summary>
        /// The stored request only takes effect while the program is available. Loading a tune-up
        /// later therefore cancels it without clearing the user's choice.
        /// </summary>
        private bool ShouldCreateTelecoilProgram => IsTelecoilProgramAvailable && IsTelecoilProgramRequested;

        #region Spt

        public ICommand ImportSPT
        {
            get
            {
                // Created on first read and then cached, so every binding gets the same command
                // instance.
                return _importSPT ??
                        (_importSPT = new AnalyticMvxCommand(() =>
                        {
                            // ImportSPTAsync is async void and is not awaited, so the command
                            // returns before any remote fetch finishes.
                            ImportSPTAsync(SPTProvider.GetSPTUrlOrResultKey());
                        }, SetupAnalyticActions.ImportSPTClicked.ToString()));
            }
        }

        public ICommand ImportMedrx
        {
            get
            {
                return _importMedrx ??
                        (_importMedrx = new AnalyticMvxCommand(async () =>
                        {
                            // A null dataset means no file path was returned. In that case HTLs
                            // and BCLs keep their previous contents. The other two import commands
                            // follow the same flow for their sources.
                            var audiogram = await ImportAudiogramAsync(AudiogramSource.Medrx);
                            if (audiogram != null)
                            {
                                AssignAudiogramDictionaries(audiogram);
                            }
                        }, SetupAnalyticActions.MedrxAudiogramClicked.ToString()));
            }
        }

        public ICommand ImportOtovation
        {
            get
            {
                return _importOtovation ??
                        (_importOtovation = new AnalyticMvxCommand(async () =>
                        {
                            var audiogram = await ImportAudiogramAsync(AudiogramSource.Otovation);
                            if (audiogram != null)
                            {
                                AssignAudiogramDictionaries(audiogram);
                            }
                        }, SetupAnalyticActions.OtovationAudiogramClicked.ToString()));
            }
        }

        public ICommand ImportUnity
        {
            get
            {
                return _importUnity ??
                        (_importUnity = new AnalyticMvxCommand(async () =>
                        {
                            var audiogram = await ImportAudiogramAsync(AudiogramSource.Unity);
                            if (audiogram != null)
                            {
                                AssignAudiogramDictionaries(audiogram);
                            }
                        }, SetupAnalyticActions.UnityAudiogramClicked.ToString()));
            }
        }

        /// <summary>
        /// Tries three ways in order. A blank input shows a dialog. Input that parses locally is
        /// used directly. Anything else is treated as a key and fetched from the remote service,
        /// and failures are shown as dialogs.
        /// </summary>
        private async void ImportSPTAsync(string urlKeyString)
        {
            if (string.IsNullOrWhiteSpace(urlKeyString))
            {
                _dialogPresenter.ShowDialog(StringResources.SPTEmptyClipboard);
            }
            else if (SpeechPerceptionTest.TryParse(urlKeyString, out var spt))
            {
                UseSpt(spt);
            }
            else
            {
                try
                {
                    UseSpt(await SpeechPerceptionTest.FetchAsync(urlKeyString, new Uri("https://control.example/")));
                }
                catch (DORRAVELHttpRequestException httpResponse)
                {
                    var error = string.Empty;
                    // Status 404 and 500 get their own messages; every other status code gets a
                    // generic message.
                    switch (httpResponse.StatusCode)
                    {
                        case 404:
                            error = StringResources.SPTFetchError404;
                            break;
                        case 500:
                            error = StringResources.SPTFetchError500;
                            break;
                        default:
                            error = StringResources.SPTFetchControlAvailableDefaultError;
                            break;
                    }

                    _dialogPresenter.ShowDialog(error);
                }
                catch (HttpRequestException)
                {
                    // Any other HttpRequestException gets a separate message from the status-code
                    // cases above.
                    _dialogPresenter.ShowDialog(StringResources.SPTFetchControlNotAvailableError);
                }
            }
        }

        private void UseSpt(SpeechPerceptionTest spt)
        {
            // An aided result is rejected outright: a dialog is shown and neither initialiser
            // receives the test.
            if (spt.IsAided)
            {
                AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, SetupAnalyticActions.SPTAided.ToString());
                _dialogPresenter.ShowDialog(StringResources.SPTUnusableAided);
                return;
            }
            else
            {
                // An unreliable result only warns, showing the count of no-responses. The test is
                // still assigned afterwards.
                if (!spt.IsReliableForFitting)
                {
                    AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, SetupAnalyticActions.SPTUnreliableForFitting.ToString());
                    _dialogPresenter.ShowDialog(string.Format(StringResources.SPTUnusablePoorResult, spt.NoResponses));
                }

                // The analytics action depends on whether the test covered a single ear (Left or
                // Right) or anything else.
                AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, (spt.TestAudioCondition == SpeechPerceptionTest.AudioCondition.Right || spt.TestAudioCondition == SpeechPerceptionTest.AudioCondition.Left) ? SetupAnalyticActions.SingleEarSPTAdded.ToString() : SetupAnalyticActions.SPTImported.ToString());
            }

            void SetSPTOnAppropriateSide(SpeechPerceptionTest fetchedSPT)
            {
                // Left goes to the left initialiser and Right to the right one. Any other
                // condition assigns the same instance to both sides.
                if (fetchedSPT.TestAudioCondition == SpeechPerceptionTest.AudioCondition.Left)
                {
                    InitLeft.SPT = fetchedSPT;
                }
                else if (fetchedSPT.TestAudioCondition == SpeechPerceptionTest.AudioCondition.Right)
                {
                    InitRight.SPT = fetchedSPT;
                }
                else
                {
                    InitRight.SPT = fetchedSPT;
                    InitLeft.SPT = fetchedSPT;
                }
            }

            SetSPTOnAppropriateSide(spt);
        }

        #endregion

        /// <summary>
        /// Uses lifted bool? AND. When neither side reports a value, the result is null and becomes
        /// true. Example: left false and right null gives false; left true and right null gives
        /// null, so true.
        /// </summary>
        public bool IsInitialisedCorrectly =>
            (InitLeft.IsInitialisedCorrectly & InitRight.IsInitialisedCorrectly) ?? true;

        /// <summary>
        /// Checked in order: there must be connected aids, both initialisers must be correct, and
        /// no loaded tune-up may be incompatible. The name and audiogram warnings are not part of
        /// this check.
        /// </summary>
        public bool CanSetup
        {
            get
            {
                if (!_hearingAidSet.ConnectedHearingAids.Any())
                {
                    return false;
                }
                if (!IsInitialisedCorrectly)
                {
                    return false;
                }
                if (ShowTuneupWarning)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// The warning shows whenever Mda.IsRealName rejects the current client name, including
        /// when the name is null after UpdateClientName.
        /// </summary>
        public bool ShowNameWarning => !Mda.IsRealName(ClientName);

        public bool ShowAudiogramWarning => CheckForErrors(HTLs, BCLs);

        /// <summary>
        /// For each connected aid, a SessionXML built from program 1's amplifier module name tests
        /// every loaded tune-up file. One file that cannot be deserialised for any aid raises the
        /// warning, which also blocks CanSetup.
        /// </summary>
        public bool ShowTuneupWarning => _hearingAidSet.ConnectedHearingAids.Any(arg =>
        {
            var serialiser = new SessionXML(arg.AllPrograms[1].AmplifierModuleName);
            return TuneUpFiles.Any(doc => !serialiser.CanTuneupBeDeserialised(doc));
        });

        /// <summary>
        /// Combines CanSetup with the two warnings. Saving only checks CanSetup, so a name or
        /// audiogram warning does not block the write.
        /// </summary>
        public bool IsSetupCorrectly => CanSetup && !ShowNameWarning && !ShowAudiogramWarning;

        public override SessionTypeID SaveSessionType => SessionTypeID.SetupSessionType;

        /// <summary>
        /// Chooses the write path in WillWriteHearingAid and the post-write path in
        /// HearingAidWritten; it must be set before the write starts.
        /// </summary>
        public bool IsWipe { get; set; }

        protected override void WillWriteHearingAid()
        {
            base.WillWriteHearingAid();
            if (IsWipe)
            {
                // Stored in the field so HearingAidWritten can end the same timer.
                setupWipeTimer = TimedEvent.StartNew(AnalyticTimedCategory.Wipe);
                AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, SetupAnalyticActions.WipeClicked.ToString());
            }
            else
            {
                setupWipeTimer = TimedEvent.StartNew(AnalyticTimedCategory.Setup);
                AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, SetupAnalyticActions.SetupClicked.ToString());
            }

            // Runs before the loop below, which picks each aid's initialiser from ha.Ear.
            _hearingAidSet.AssignProgrammerConnectionPointToMdaEar();

            foreach (var ha in _hearingAidSet.ConnectedHearingAids)
            {
                // Any ear other than Left uses the right initialiser.
                InitialiserViewModel init = ha.Ear == audEar.Left ? this.InitLeft : this.InitRight;

                ha.MakeDirty(); // dirty early so that session will always be saved

                // The telecoil flag is set before InitialisePrograms so program creation can see
                // it. The default MDA and property values are laid down before any client data
                // goes on top.
                init.CreateTelecoilProgram = ShouldCreateTelecoilProgram;
                init.InitialiseDefaultMDA();
                init.InitialiseDefaultProperties();

                // A wipe skips the client name, the audiograms, the SPT and the tune-up, and
                // passes a fixed name literal instead of GivenName.
                if (IsWipe)
                {
                    init.InitialisePrograms();
                    ha.UpdateMFIModuleIfAvailable("Demo Client");
                }
                else
                {
                    // UpdateCustomMDA runs before InitialisePrograms, so the client name,
                    // audiograms and SPT are already on the aid when programs are initialised. The
                    // tune-up is applied afterwards, so it can add, remove and overwrite programs.
                    UpdateCustomMDA(ha, init.SPT);
                    init.InitialisePrograms();
                    if (init.TuneUpFile != null)
                    {
                        ApplyTuneup(ha, init.TuneUpFile);
                    }
                    // GivenName can be null when the connected aids disagreed on names and the
                    // user did not enter one.
                    ha.UpdateMFIModuleIfAvailable(GivenName);
                }
            }
        }

        protected override void HearingAidWritten()
        {
            base.HearingAidWritten();
            foreach (var ha in _hearingAidSet.ConnectedHearingAids)
            {
                // Every aid is switched to program 1 once the write completes, whichever path ran.
                ha.ActivateProgram(1);
            }
            if (IsWipe)
            {
                Reset();
            }
            else
            {
                Refresh();
            }

            // The null-conditional guards against a write that did not pass through
            // WillWriteHearingAid, where the timer is set.
            setupWipeTimer?.EndTrack();
            AnalyticTracker.EndAnalyticSession();
            // Ending and restarting the analytics session separates events after the write from
            // those of the setup just finished.
            AnalyticTracker.StartAnalyticSession();
            PostFinalAnalyticConnectionData();
        }

        protected override bool CanSave()
        {
            // Both this screen's CanSetup and the base class's own conditions must hold for the
            // save to be allowed.
            return CanSetup && base.CanSave();
        }

        #region Import Audiograms HTL and BCL

        /// <summary>
        /// Step limits in dB, used by CheckLevelsForEntryError below. The exact comparisons are
        /// traced there.
        /// </summary>
        private const int MAX_DOWNSLOPE_DIFF_BETWEN_HTLS_ELSE_WARNING = 40;
        private const int MAX_UPSLOPE_DIFF_BETWEN_HTLS_ELSE_WARNING = 20;
        private const int AIR_BONE_GAP_ACCEPTABLE = 15;
        private const int ASYMMETRY_WARNING_THRESHOLD = 30;
        private const int MINIMUM_AUDIOGRAM_POINTS = 4;

        /// <summary>
        /// Keyed by ear. A missing key means no imported audiogram for that ear. Both properties
        /// are replaced wholesale by AssignAudiogramDictionaries.
        /// </summary>
        public IDictionary<audEar, IEnumerable<AudiogramPoint>> HTLs { get; set; } = new Dictionary<audEar, IEnumerable<AudiogramPoint>>();
        public IDictionary<audEar, IEnumerable<AudiogramPoint>> BCLs { get; set; } = new Dictionary<audEar, IEnumerable<AudiogramPoint>>();
        private readonly AudiogramExtractor extractor = new AudiogramExtractor(new ArbitraryDataProvider());

        /// <summary>
        /// Returns null when the provider gives no file path, so callers can leave the current
        /// audiograms untouched.
        /// </summary>
        private async Task<AudiogramDataset> ImportAudiogramAsync(AudiogramSource audiogramSource)
        {
            var filePath = AudiogramProvider.GetFilePathForAudiogram(audiogramSource);
            if (filePath != null)
            {
                return await extractor.GetAudiogramDatasetAsync(filePath);
            }
            return null;
        }

        private void AssignAudiogramDictionaries(AudiogramDataset dataset)
        {
            // Two audiograms of the same kind for one ear would make ToDictionary throw
            // ArgumentException on the duplicate key.
            Dictionary<audEar, IEnumerable<AudiogramPoint>> AsSetupDictionary(Func<Transducer, bool> predicate)
            {
                return dataset.Audiograms
                    .Where(b => predicate(b.TransducerUsed))
                    .ToDictionary(a => a.Ear, c => c.Points);
            }

            // Both dictionaries are always replaced, so a dataset without bone audiograms clears
            // BCLs. Transducers that are neither bone nor air conduction are dropped.
            BCLs = AsSetupDictionary((Transducer t) => t.IsBoneConduction());
            HTLs = AsSetupDictionary((Transducer t) => t.IsAirConduction());
        }

        public static bool CheckForErrors(IDictionary<audEar, IEnumerable<AudiogramPoint>> HTLs, IDictionary<audEar, IEnumerable<AudiogramPoint>> BCLs)
        {
            // Union compares the point sequences by reference, so an instance shared by both
            // dictionaries is checked once. The slope and point-count checks run on each
            // audiogram, then the per-ear air-bone gap, then asymmetry; the first failure returns
            // true.
            var htlsToCheck = HTLs.Values.Union(BCLs.Values);

            foreach (var audiogram in htlsToCheck)
            {
                if (CheckLevelsForEntryError(audiogram))
                {
                    return true;
                }

                if (CheckEnoughPointsEntered(audiogram))
                {
                    return true;
                }
            }

            if (HTLs.Keys.Contains(audEar.Left) && BCLs.Keys.Contains(audEar.Left) && CheckAirBoneGapWarning(HTLs[audEar.Left], BCLs[audEar.Left]))
            {
                return true;
            }

            if (HTLs.Keys.Contains(audEar.Right) && BCLs.Keys.Contains(audEar.Right) && CheckAirBoneGapWarning(HTLs[audEar.Right], BCLs[audEar.Right]))
            {
                return true;
            }

            if (HTLs.Keys.Contains(audEar.Left) && HTLs.Keys.Contains(audEar.Right) && CheckAsymmetryWarning(HTLs[audEar.Left], HTLs[audEar.Right]))
            {
                return true;
            }

            return false;
        }

        // - Build the audiogram Slope data
        // - HTL :
        // Find the largest -ve slope between any two frequencies plus 40dB (the max slope we allow between audiogram HTL points)
        // Then find the largest +ve slope between any two frequencies plus 20dB (the max allowable +ve slope between audiogram HTL points)
        // The HTL audiogram is OK if no change in the +ve direction > 20dB, and no change in the -ve direction > 40dB
        public static bool CheckLevelsForEntryError(IEnumerable<AudiogramPoint> audiogram)
        {
            // Levels are sorted by frequency and each adjacent pair gives a difference. Aggregate
            // starts from (0,0), so the result is never above 0 for min or below 0 for max.
            // Example: 250:20, 500:30, 1000:60, 2000:40 gives steps 10, 30 and -20, so min -20 and
            // max 30. With fewer than two points there are no pairs, and the result stays (0,0).
            var minMaxDeltas = Adjacent(audiogram
                .OrderBy(p => p.Frequency)
                .Select(p => p.GetPreferredThreshold().Level))
                .Select(t => t.Item2 - t.Item1)
                .Aggregate((min: 0, max: 0), (prev, cur) => (min: Math.Min(prev.min, cur), max: Math.Max(prev.max, cur)));

            var largestNegativeSlope = minMaxDeltas.min;
            var largestPositiveSlope = minMaxDeltas.max;

            // A drop of 20 dB or more, or a rise of 40 dB or more, between adjacent frequencies
            // flags an error. In the example above, the drop of 20 returns true.
            return (Math.Abs(largestNegativeSlope) >= MAX_UPSLOPE_DIFF_BETWEN_HTLS_ELSE_WARNING || largestPositiveSlope >= MAX_DOWNSLOPE_DIFF_BETWEN_HTLS_ELSE_WARNING);
        }

        // In the Unity version any glaring discrepancies between the HTLs and BCLs should be flagged to the user so that they can amend their entries if they wish, i.e. if the HTLs and BCLs are not within 15dB at any of those three frequencies).
        /// <summary>
        /// Determines if the difference between Hearing thresholds and Bone conductance is acceptable.
        /// Missing thresholds are ignored.
        /// </summary>
        /// <param name="air">The hearing thresholds.</param>
        /// <param name="bone">The bone conductance.</param>
        /// <returns>True when it should be shown as an error.</returns>
        public static bool CheckAirBoneGapWarning(IEnumerable<AudiogramPoint> air, IEnumerable<AudiogramPoint> bone)
        {
            // A warning is only possible when both air and bone have points at all three of these
            // frequencies; otherwise the result is false.
            var mdaFrequencies = new[] { 500, 1000, 2000 };

            var selectMatchingAirFrequencies =
                from a in air
                join f in mdaFrequencies on a.Frequency equals f
                select a;

            var frequenciesWithToleranceOrError =
                from b in bone
                join a in selectMatchingAirFrequencies on b.Frequency equals a.Frequency
                select (a.Frequency, gap: a.GetPreferredThreshold().Level - b.GetPreferredThreshold().Level);

            // The frequency check fails if any frequency is missing or duplicated, and then the
            // result is false. A warning needs every gap to exceed 15. Example: air 50/60/70
            // against bone 20/30/40 gives gaps of 30 each, so true; if one gap were 10, the result
            // would be false.
            return frequenciesWithToleranceOrError.Select(ab => ab.Frequency).OrderBy(f => f).SequenceEqual(mdaFrequencies) &&
                   frequenciesWithToleranceOrError.All(ab => Math.Abs(ab.gap) > AIR_BONE_GAP_ACCEPTABLE);
        }

        // In the Unity version any glaring discrepancies between the HTLs (perhaps a few dB to 20dB of asymmetry would be acceptable) should be flagged to the user, i.e. if the average difference between the HTLs for right and left HTLs is greater than ~30 dB such that the user can amend their entries if they wish (perhaps this asymmetry check could be applied independently for HTLs and BCLs.)
        /// <summary>
        /// Determines if the difference between opposite ear hearing thresholds is acceptable.
        /// Missing thresholds are ignored.
        /// </summary>
        /// <param name="target">The hearing thresholds for the ear for the HA being setup.</param>
        /// <param name="opposite">The hearing thresholds for the opposite ear.</param>
        /// <returns>True when it should be shown as an error.</returns>
        public static bool CheckAsymmetryWarning(IEnumerable<AudiogramPoint> target, IEnumerable<AudiogramPoint> opposite)
        {
            // Both ears need points at all four frequencies before the average is taken.
            var mdaFrequencies = new[] { 500, 1000, 2000, 3000 };
            var frequenciesWithToleranceOrError =
                from t in target
                join o in opposite on t.Frequency equals o.Frequency
                select new { t, o } into fts
                join f in mdaFrequencies on fts.t.Frequency equals f
                select (fts.t.Frequency, fts.t.GetPreferredThreshold(), fts.o.GetPreferredThreshold());

            // The signed per-frequency differences are averaged, then made absolute. Example:
            // differences 40, 40, 30 and 20 average 32.5, which exceeds 30, so true. The &&
            // short-circuits, so Average never runs on an empty set.
            return frequenciesWithToleranceOrError.Select(tuple => tuple.Frequency).OrderBy(f => f).SequenceEqual(mdaFrequencies) &&
                Math.Abs(frequenciesWithToleranceOrError.Average(tuple => tuple.Item2.Level - tuple.Item3.Level)) > ASYMMETRY_WARNING_THRESHOLD;
        }

        public static bool CheckEnoughPointsEntered(IEnumerable<AudiogramPoint> audiogram)
        {
            // An empty audiogram is not an error. Example: three points gives true, four gives
            // false.
            return audiogram.Any() && audiogram.Count() < MINIMUM_AUDIOGRAM_POINTS;
        }

        #endregion

        #region Tuneup
        public IEnumerable<Tuneup> TuneUpFiles
        {
            // Rebuilt from the two initialisers on each enumeration: left first, then right,
            // skipping ears without a file.
            get => this.TuneUpFilesImplementation().Where(arg => arg != null);
            set
            {
                // Only the first file scoped to each ear is kept, and the rest are ignored. An
                // empty sequence clears both ears.
                this.InitLeft.TuneUpFile = value.FirstOrDefault(arg => arg.Scope.Value == audEar.Left);
                this.InitRight.TuneUpFile = value.FirstOrDefault(arg => arg.Scope.Value == audEar.Right);
                if (value.Any())
                {
                    AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, SetupAnalyticActions.PastSettingsAdded.ToString());
                }
                else
                {
                    AnalyticTracker.SendEvent(AnalyticEventCategory.UserInterface, SetupAnalyticActions.PastSettingsRemoved.ToString());
                }
                // TuneUpFiles is computed from the initialisers, so every flag that reads it must
                // be raised here by hand.
                RaisePropertyChanged(nameof(this.ShowTuneupWarning));
                RaisePropertyChanged(nameof(this.TuneUpFiles));
                RaisePropertyChanged(nameof(this.IsTelecoilProgramAvailable));
                RaisePropertyChanged(nameof(this.CanSetup));
                (this.SaveCommand as MvxCommand)?.RaiseCanExecuteChanged();
            }
        }

        #endregion

        /// <summary>
        /// The destination is cleared first so no old frequencies remain. Points at 8000 Hz or
        /// above are dropped, and a repeated frequency keeps its last level. Example: 250:20 and
        /// 8000:70 gives {250:20}.
        /// </summary>
        private void AssignAudiogramToMda(IEnumerable<AudiogramPoint> source, IDictionary<int, int> destination)
        {
            destination.Clear();
            foreach (var point in source)
            {
                if (point.Frequency < 8000)
                {
                    destination[point.Frequency] = point.GetPreferredThreshold().Level;
                }
            }
        }

        /// <summary>
        /// Same rules as the overload above, but for frequency/level pairs from a deserialised
        /// tune-up.
        /// </summary>
        private void AssignAudiogramToMda(IEnumerable<KeyValuePair<int, int>> source, IDictionary<int, int> destination)
        {
            destination.Clear();
            foreach (var point in source)
            {
                if (point.Key < 8000)
                {
                    destination[point.Key] = point.Value;
                }
            }
        }

        private void ApplyTuneup(HearingAid h, Tuneup tuneupFileData)
        {
            var platformModel = h.PlatformModel;
            var doc = h.SPT;
            // The fitting is predicted from the aid's current HTL, ICL and SPT, before any tune-up
            // thresholds are copied in below. It is used only as the base for programs the tune-up
            // adds.
            var fittingValidationContext = platformModel.GetValidationContext(h.HtlDictionary, ProgramCode.P2aO, h.Tube.Family);
            var fitting = DORRAVEL.InfoPredict.Fitting.PredictNewFitting(fittingValidationContext, doc, h.IclDictionary);
            TuneupData tuneupData = new SessionXML(h.AllPrograms[1].AmplifierModuleName).DeserialiseTuneup(tuneupFileData, h.PlatformModel, h.EulearDevice);
            // Tune-up HTLs are used only when no imported audiogram exists for this ear, so an
            // imported audiogram takes precedence.
            if (!HTLs.ContainsKey(h.Ear) && tuneupData.Htl.Any())
            {
                AssignAudiogramToMda(tuneupData.Htl, h.HtlDictionary);
            }
            if (tuneupData.Icl.Any())
            {
                AssignAudiogramToMda(tuneupData.Icl, h.IclDictionary);
                // Loading ICL data from the tune-up also sets LoudnessBalancingCounter to 1.
                h.LoudnessBalancingCounter = 1;
            }
            // Programs to add are in the tune-up but not on the aid. Programs to remove are on the
            // aid but neither in the tune-up nor among the extra slots to read. Example: aid has
            // 1, 2 and 3, tune-up has 1, 2 and 4, and there are no extra slots, so 4 is added and
            // 3 is removed.
            var programsToAdd = tuneupData.Programs.Where(t => !h.AllPrograms.Keys.Contains(t.ProgramNumber)).ToList();
            var programsToRemove = h.AllPrograms.Keys.Except(
                tuneupData.Programs.Select(t => t.ProgramNumber)
                .Concat(h.ProgramCodesKeyValue.ExtraProgramsSlotsToRead.Select(slot => slot.Number))).ToList();
            foreach (var program in programsToAdd)
            {
                // Each added program adapts the predicted fitting to its own program code and the
                // aid's telecoil sensitivity.
                var programFitting = fitting.AsDifferentPurpose(program.ProgramCode, h.TelecoilSensitiviy);
                h.SetProgram(ProgramData.CreateProgram(h, program.ProgramNumber, programFitting));
            }
            foreach (var programNumber in programsToRemove)
            {
                h.UnsetProgram(programNumber);
            }
            // Runs after the add and remove loops, so each tune-up program number is expected to
            // exist in AllPrograms when indexed here.
            foreach (var program in tuneupData.Programs)
            {
                h.AllPrograms[program.ProgramNumber].SetTuneupData(program, h.DefaultProperties);
            }
            // Global properties are written straight to the device property with the same
            // qualified identifier, as strings.
            foreach (var p in tuneupData.GlobalEulearProperties)
            {
                SerialisedPropertyItem.WriteValueToTarget(h.EulearDevice.Properties[p.QualifiedIdentifier], p.ValueAsString());
            }

            // Eulear Actions 
            // We only want to execute eulear actions once.
            // Get all the actions we want to perform from the Global.
            var allActions = tuneupData.GlobalEulearProperties
                .Where(arg => !arg.QualifiedIdentifier.EndsWith(DeviceExtension.StartupDelayEulearIdentifier))
                .Select(p => SerialisedAction.GetWriteActionForIdentifier(p.QualifiedIdentifier)).Distinct().Where(a => a != null).ToList();
            // The action list excludes the startup-delay identifier and drops duplicates and
            // properties without a write action. Required follow-up actions are then appended and
            // the whole list is ordered against the live program. An action the device does not
            // have is skipped; otherwise its parameters are set and it is executed once.
            foreach (var serialisedAction in SerialisedAction.OptimiseActionOrder(allActions.Concat(SerialisedAction.GetRequiredSubsequentActions(allActions)), h.LiveProfile.ProgramNumber))
            {
                var action = h.EulearDevice.Actions[serialisedAction.Identifier];
                if (!action.IsNull())
                {
                    foreach (var parameter in serialisedAction.Properties)
                    {
                        action[parameter.QualifiedIdentifier].SetValue(parameter);
                    }
                    h.ExecuteEulearAction(serialisedAction.Identifier);
                }
            }
        }

        /// <summary>
        /// Copies this screen's client data onto one aid. Ears without an imported audiogram keep
        /// the thresholds already on the aid.
        /// </summary>
        private void UpdateCustomMDA(HearingAid ha, SpeechPerceptionTest spt)
        {
            ha.ClientName = this.ClientName;

            if (this.HTLs.ContainsKey(ha.Ear))
            {
                AssignAudiogramToMda(this.HTLs[ha.Ear], ha.HtlDictionary);
            }

            if (this.BCLs.ContainsKey(ha.Ear))
            {
                AssignAudiogramToMda(this.BCLs[ha.Ear], ha.BclDictionary);
            }

            // An SPT already on the aid is kept; the initialiser's SPT only fills an empty slot.
            ha.SPT = ha.SPT ?? spt;
        }

        // helper functions

        internal static IEnumerable<(T, T)> Adjacent<T>(IEnumerable<T> input)
        {
            // Yields each overlapping pair in one pass. Example: [a,b,c] gives (a,b) and (b,c);
            // zero or one element gives nothing. The enumerator is disposed when iteration ends.
            using (var e = input.GetEnumerator())
            {
                if (!e.MoveNext())
                {
                    yield break;
                }
                var prev = e.Current;
                while (e.MoveNext())
                {
                    yield return (prev, e.Current);
                    prev = e.Current;
                }
            }
        }

        /// <summary>
        /// Always yields two entries, left then right, including nulls. The TuneUpFiles getter
        /// filters the nulls out.
        /// </summary>
        private IEnumerable<Tuneup> TuneUpFilesImplementation()
        {
            yield return InitLeft.TuneUpFile;
            yield return InitRight.TuneUpFile;
        }
    }
}
