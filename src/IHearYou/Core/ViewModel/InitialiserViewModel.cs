/*
 * Holds the setup choices for one ear's hearing aid and writes them to the device. The constructor
 * takes that ear's aid from the set and calls Reset, which copies the serial, platform model, tube
 * and marketing model from a connected aid. Changing the tube or the marketing model rebuilds
 * SelectedPlatformModel through UpdateSelectedModel, which raises notifications for the properties
 * derived from the model. The three Initialise methods then push default properties, the MDA and
 * the programs onto the aid. InitialisePrograms builds its fitting from the aid's own tube, SPT
 * and dictionaries rather than from this view model's selections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DORRAVEL.Models.Audiology;
using DORRAVEL.Models.Device;
using DORRAVEL.Models.Fitting;
using DORRAVEL.InfoPredict;
using DORRAVEL.Comms.Managed.Protocols;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.Enums;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.Models.Response;
using DORRAVEL.IHearYou.Helpers;
using DORRAVEL.InfoPredict.Core;
using DORRAVEL.InfoPredict.Platform;
using DORRAVEL.Models;
using DORRAVEL.IHearYou4.Core.Helpers;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using EulearDefaults = DORRAVEL.InfoPredict.Defaults.EulearDefaults;
using MvvmCross.Core.ViewModels;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class InitialiserViewModel : DorravelHearingAidViewModel
    {
        /// <summary>
        /// The aid for InitialiserEar, looked up once at construction. IsInitialisedCorrectly looks
        /// the aid up in the set again instead of using this field.
        /// </summary>
        private readonly HearingAid ha;
        private string serial;
        private Tube selectedTube;

        private MvxCommand _clearSPT;
        public audEar InitialiserEar { get; }

        private Tuneup tuneUpFile;
        private SpeechPerceptionTest speechPerceptionTest;
        /// <summary>
        /// Starts true, but Reset replaces it with the model's telecoil support, or true when that
        /// is unknown.
        /// </summary>
        private bool createTelecoilProgram = true;

        /// <summary>
        /// Written to ha.ClientName by InitialiseDefaultMDA.
        /// </summary>
        internal const string DefaultClientName = "Demo Client";

        public InitialiserViewModel(HearingAidSet data, ITaskDoer taskDoer, IDialogPresenter dialogPresenter,
            audEar ear, IStringResources stringResources)
            : base(data, taskDoer, dialogPresenter, stringResources)
        {
            _hearingAidSet.BusyChanged += (sender, e) => RaisePropertyChanged(nameof(Busy));
            InitialiserEar = ear;
            ha = data[InitialiserEar];
            Reset();
        }

        public void Reset()
        {
            // Only a connected aid has values to copy. Otherwise the model is cleared, which
            // empties AvailableTubes and AvailableMarketingModels and makes IsTelecoilSupported
            // null.
            if (ha.ConnectionStatus == HAConnection.Connected)
            {
                Serial = ha.Serial;
                // The setter raises no notification; RaiseAllPropertiesChanged below covers it.
                SelectedPlatformModel = ha.PlatformModel;
                // The tube goes first: the marketing model's suggestion reads its family, and a
                // tube set later would suggest the model again.
                SelectedTube = ha.Tube;
                SelectedMarketingModel = ha.PlatformModel.MarketingModel;
                // Null support (unknown) defaults the option to on.
                CreateTelecoilProgram = IsTelecoilSupported ?? true;
                RaiseAllPropertiesChanged();
            } else SelectedPlatformModel = null;
        }

        public string Serial
        {
            get => serial;
            set
            {
                serial = value;
                RaisePropertyChanged(nameof(Serial));
                RaisePropertyChanged(nameof(IsSerialNumberValid));
                RaisePropertyChanged(nameof(IsInitialisedCorrectly));
            }
        }

        /// <summary>
        /// A null or empty serial counts as valid. Any other serial needs SelectedPlatformModel
        /// set, must be valid for that model and must not be its default serial.
        /// </summary>
        public bool IsSerialNumberValid => string.IsNullOrEmpty(this.Serial) ||
                       (this.SelectedPlatformModel.IsValidSerial(this.Serial) &&
                        !this.SelectedPlatformModel.IsDefaultSerial(this.Serial));

        public DORRAVEL.InfoPredict.Platform.Model SelectedPlatformModel { get; private set; }


        /// <summary>
        /// Builds a new Model that copies platform, firmware, manufacturer and FFT bin count from
        /// the current one and swaps in newModel, so SelectedPlatformModel must be non-null. It
        /// then notifies the tube, telecoil and serial properties that read the model.
        /// </summary>
        private void UpdateSelectedModel(HltModelCode? newModel)
        {
            SelectedPlatformModel = new DORRAVEL.InfoPredict.Platform.Model(SelectedPlatformModel.DspPlatform, SelectedPlatformModel.FirmwareVersion,
                SelectedPlatformModel.Manufacturer, SelectedPlatformModel.FftBinCount, newModel);
            RaisePropertyChanged(nameof(SelectedPlatformModel));
            RaisePropertyChanged(nameof(AvailableTubes));
            RaisePropertyChanged(nameof(IsTelecoilSupported));
            RaisePropertyChanged(nameof(IsSerialNumberValid));
        }

        /// <summary>
        /// Empty rather than null when no model is selected.
        /// </summary>
        public IEnumerable<MarketingModel> AvailableMarketingModels => SelectedPlatformModel?.AvailableAlternateModels
                                                                       ?? Enumerable.Empty<MarketingModel>();

        public MarketingModel? SelectedMarketingModel
        {
            get => SelectedPlatformModel?.MarketingModel;
            set
            {
                // Null cannot be turned into a suggested model, so clearing is an error rather
                // than a no-op.
                if (value == null) throw new InvalidOperationException("The selected marketing model property may not be cleared");
                // The stored model is what GetSuggestedModel returns for the value and the current
                // tube family, not necessarily the value itself. This reads SelectedTube, so a
                // tube must already be set.
                UpdateSelectedModel(SelectedPlatformModel.GetSuggestedModel(value.Value, SelectedTube.Family));
            }
        }

        public IEnumerable<Tube> AvailableTubes => GetAvailableTubes();

        private IEnumerable<Tube> GetAvailableTubes()
        {
            if (SelectedPlatformModel == null)
            {
                return Enumerable.Empty<Tube>();
            }

            var families = SelectedPlatformModel.SupportedTubeFamilies;
            // CP100 tubes are offered only while the selected tube is already CP100; for any other
            // family they are removed even when the model supports them.
            if (SelectedTube.Family != TubeFamily.CP100)
                families = families.Except(new List<TubeFamily> {TubeFamily.CP100});
            // Gives one Tube per family and size, e.g. two families with three sizes each give six
            // entries.
            return families.SelectMany(fam => fam.AvailableSizes().Select(size => new Tube(fam, size)));
        }

        public Tube SelectedTube
        {
            get => selectedTube;
            set
            {
                var oldValue = selectedTube;
                // Stored before the model is re-suggested, so the rebuild sees the new tube.
                // Assigning an equal tube changes nothing and raises nothing.
                selectedTube = value;
                if (oldValue != value)
                {
                    // Only the family feeds the suggestion, yet a size change within the same
                    // family still rebuilds the model.
                    UpdateSelectedModel(SelectedPlatformModel.GetSuggestedModel(value.Family));
                }
            }
        }

        /// <summary>
        /// Created on first read and cached. It clears the SPT and is tagged with the left or right
        /// analytic action name depending on InitialiserEar.
        /// </summary>
        public ICommand ClearSPT =>
            _clearSPT ?? (_clearSPT = new AnalyticMvxCommand(() => SPT = null,
                                                             (InitialiserEar == audEar.Left) ? SetupAnalyticActions.LeftSPTCleared.ToString() : SetupAnalyticActions.RightSPTCleared.ToString()
                                                            )
                          );

        /// <summary>
        /// Null, not empty, when no tuneup file is loaded.
        /// </summary>
        public IEnumerable<ProgramCode> TuneupPrograms => TuneUpFile?.HearingAidInfo.Programs.Select(arg => arg.ProgramCode);


        public Tuneup TuneUpFile
        {
            get => tuneUpFile;
            set
            {
                tuneUpFile = value;
                RaisePropertyChanged(nameof(TuneUpFile));
                RaisePropertyChanged(nameof(TuneupPrograms));
            }
        }

        public SpeechPerceptionTest SPT
        {
            get => speechPerceptionTest;
            set
            {
                // Setting null makes IsSPTValid true, since a missing test is allowed.
                speechPerceptionTest = value;
                RaisePropertyChanged(nameof(SPT));
                RaisePropertyChanged(nameof(IsSPTValid));
                RaisePropertyChanged(nameof(IsInitialisedCorrectly));
            }
        }

        public bool? IsTelecoilSupported => SelectedPlatformModel?.HasTelecoil;

        public bool CreateTelecoilProgram
        {
            get => createTelecoilProgram;
            set
            {
                createTelecoilProgram = value;
                RaisePropertyChanged(nameof(CreateTelecoilProgram));
            }
        }


        /// <summary>
        /// Copies the global defaults into the aid's global property group. It throws on the first
        /// property that has no default and is not on the defaults' ignore list; names returned in
        /// missingEmpty are not checked. A device with a streaming module then has streaming
        /// enabled, is reset for a new pairing and is bound to this ear.
        /// </summary>
        public void InitialiseDefaultProperties()
        {
            EulearDefaults defaults = ha.DefaultProperties;

            ISet<string> missingProps, missingEmpty;
            PropertyGroup hearingAidProperties = ha.GetGlobalPropertyGroup();

            defaults.GlobalDefaults.ApplyAllValuesIntoGroup(hearingAidProperties, out missingEmpty, out missingProps);

            // FirstOrDefault gives null when every missing property is ignored, which passes the
            // check below.
            string missing = missingProps.ToList().Where(identifier => !defaults.IsQualifiedIdentifierIgnored(identifier))
                                         .FirstOrDefault();
            if (!string.IsNullOrEmpty(missing))
            {
                throw new InvalidOperationException($"No default value was found for the property {missing}");
            }

            MFIModel module;
            bool foundStreamingModule = MFIModel.TryGetMFIModel(ha.EulearDevice, out module);
            // A device without a streaming module skips this step.
            if (foundStreamingModule)
            {
                module.StreamingEnabled = true;
                module.ResetStreamingModuleForNewPairing();
                module.CurrentBluetoothSide = InitialiserEar;
            }
        }

        /// <summary>
        /// Starts from the model's default MDA and hands it to the aid, then applies the selected
        /// tube and fills in the serial, the fixed client name and the ear.
        /// </summary>
        public void InitialiseDefaultMDA()
        {
            Mda mda = Mda.GetDefault(SelectedPlatformModel);
            mda.Tube = ha.Tube;
            ha.SetMDA(mda);
            ha.ChangeTube(SelectedTube);
            mda.Serial = Serial.ToString();
            ha.ClientName = DefaultClientName;
            ha.Ear = InitialiserEar;
        }

        /// <summary>
        /// Predicts one base fitting from the aid's HtlDictionary, SPT and IclDictionary, using the
        /// quiet program's validation context and the aid's tube family. Each program is then
        /// derived from it with AsDifferentPurpose.
        /// </summary>
        public void InitialisePrograms()
        {
            IFitting fitting = DORRAVEL.InfoPredict.Fitting.PredictNewFitting(
                ha.PlatformModel.GetValidationContext(ha.HtlDictionary, ProgramCode.QuietProgram, ha.Tube.Family),
                ha.SPT, ha.IclDictionary);

            foreach (var kv in ProgramsToCreate)
            {
                // The value of each entry is the program purpose and the key is the program slot
                // passed to CreateProgram. The aid's TelecoilSensitiviy is passed in as well.
                IFitting progFit = fitting.AsDifferentPurpose(kv.Value, ha.TelecoilSensitiviy);
                var prog = ProgramData.CreateProgram(ha, kv.Key, progFit);
                ha.SetProgram(prog);
            }

            {
                // Remove any now-unusable programs
                var progsToRemove = ha.AllPrograms.Keys.Except(ProgramsToCreate.Select(kv => kv.Key)).ToList();
                // The keys are materialised with ToList first, so the loop does not enumerate
                // AllPrograms while UnsetProgram runs. For example, an aid holding slots 1, 2 and
                // 5 with no telecoil program wanted loses 2 and 5.
                foreach (var key in progsToRemove)
                {
                    ha.UnsetProgram(key);
                }
            }

            // Runs after all program changes, so the data written reflects the final program set.
            ha.WriteTuneAlerts();

            ha.WriteAllGlobalData();
        }

        /// <summary>
        /// A lazy sequence of slot and program code. Slot 1 is always quiet. Slot 2 (telecoil) is
        /// added only when the model has a telecoil and the option is on, and slot 8 only for
        /// YawiL330. It is re-evaluated on each enumeration; InitialisePrograms enumerates it
        /// twice.
        /// </summary>
        private IEnumerable<KeyValuePair<int, ProgramCode>> ProgramsToCreate
        {
            get
            {
                yield return new KeyValuePair<int, ProgramCode>(1, ProgramCode.QuietProgram);
                if (IsTelecoilSupported.GetValueOrDefault() && CreateTelecoilProgram)
                {
                    yield return new KeyValuePair<int, ProgramCode>(2, ProgramCode.Tcoil);
                }

                // Requires SelectedPlatformModel non-null.
                if (SelectedPlatformModel.MarketingModel == MarketingModel.YawiL330)
                {
                    yield return new KeyValuePair<int, ProgramCode>(8, ProgramCode.PHonak);
                }
            }
        }

        /// <summary>
        /// Null while the aid is disconnected, which separates unknown from invalid. Otherwise it
        /// is true only when both the serial and SPT checks pass.
        /// </summary>
        public bool? IsInitialisedCorrectly
        {
            get
            {
                if (_hearingAidSet[InitialiserEar].ConnectionStatus != HAConnection.Connected) return null;

                return IsSerialNumberValid
                       && IsSPTValid;
            }
        }

        public bool IsSPTValid
        {
            get
            {
                // No test is acceptable. A present test must be reliable for fitting and not
                // aided.
                if (SPT == null) return true;
                return SPT.IsReliableForFitting && !SPT.IsAided;
            }
        }
    }
}
