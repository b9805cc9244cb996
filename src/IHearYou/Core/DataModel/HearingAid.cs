using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using DORRAVEL.Comms.Managed;
using DORRAVEL.Eulear.PropertyItems;
using DORRAVEL.InfoPredict;
using DORRAVEL.InfoPredict.Defaults;
using DORRAVEL.InfoPredict.Platform;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MDA;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MFI;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MTS;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TelecoilCalibration;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.TuneAlerts;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.UsageLogging;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.VoicePrompts;
using TorreVik.Eulear.Utilities;
using MvvmCross.Platform;
using DORRAVEL.IHearYou.Backup;
using DORRAVEL.IHearYou4.Core.Analytics;
using DORRAVEL.IHearYou4.Core.Helpers;
using DORRAVEL.Models.Audiology;
using DORRAVEL.Models.Device;
using DORRAVEL.Models.Device.Errors;
using DORRAVEL.Models.Fitting;
using PropertyItemIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds;

namespace DORRAVEL.IHearYou.Core.DataModel
{
    public class HearingAid
    {
        private bool _IsDirty; //not everthing in HA is tracked, only the data that is in the EULear object (doesn't include IR scan)

        private PropertyGroup GlobalProgramItems;

        /// <summary>
        /// Returns true if there are unwritten changes to the hearing aid.
        /// </summary>
        public bool IsDirty => _IsDirty;
        public void MakeDirty() => _IsDirty = true;
        private void CleanHA() => _IsDirty = false;

        /// <summary>
        /// Gets the list of program indices supported by the hearing aid.
        /// </summary>
        public IEnumerable<int> IndicesSupportedByModel()
        {
            return ProgramCodesKeyValue.ProgramSlotsSupported.Select(arg => arg.Index);
        }

        public class UnfinishedReadResult
        {
            internal HearingAid UnfinishedHearingAid { get; }

            public UnfinishedReadResult(HearingAid unfinishedHearingAid)
            {
                UnfinishedHearingAid = unfinishedHearingAid;
            }
        }

        public static UnfinishedReadResult PerformInitialConnection(HearingAidSet parent, Device d, HearingAidPlatform platform)
        {
            // Only calibration is read and the aid is muted here. The rest of the read happens in
            // CompleteInitialRead, so callers can act between the two steps, for example by
            // showing the calibration result.
            var unfinishedHa = new HearingAid(parent, d, platform);
            unfinishedHa.ReadCalibration();
            unfinishedHa.Mute();
            return new UnfinishedReadResult(unfinishedHa);
        }

        public static HearingAid CompleteInitialRead(UnfinishedReadResult r)
        {
            HearingAid ha = r.UnfinishedHearingAid;
            Device d = ha.EulearDevice;
            var execLambda = new Func<string, Device, IEnumerable<PropertyItem>>(ha.Parent.SafeExecuteEulearAction);
            var programsPropertyItems = d.Properties[StandardPropertyItemIds.Programs] as IEnumerable<PropertyItem>;

            execLambda(ReadGlobalProgramDataActionIds.Action, d);
            //Reads IR Scan
            execLambda(ReadLoggingAndGlobalModuleDataActionIds.Action, d);
            //TO READ ALL MODULES
            execLambda(ReadGlobalModuleDataActionIds.Action, d);
            execLambda(UsageLoggingReadActionIds.Action, d);


            ha.ExecuteEulearActionIfAvailable(PropertyItemIds.VolumeLearning.VolumeLearningReadActionIds.Action);
            ha.ExecuteEulearActionIfAvailable(PropertyItemIds.CASAcclimatisation.CasAcclimatisationReadActionIds.Action);
            ha.ExecuteEulearActionIfAvailable(PropertyItemIds.Standby.StandbyReadActionIds.Action);
            ha.ExecuteEulearActionIfAvailable(PropertyItemIds.RockerSwitch.RockerSwitchReadActionIds.Action);
            ha.ExecuteEulearActionIfAvailable(PropertyItemIds.DeviceConfig.DeviceConfigReadActionIds.Action);
            ha.ExecuteEulearActionIfAvailable(PropertyItemIds.TelecoilCalibration.TelecoilCalibrationReadActionIds.Action);
            ha.ExecuteEulearActionIfAvailable(PropertyItemIds.MFI.MfiReadActionIds.Action);

            //Read Tune Alerts
            var readHeaderAction = ha.EulearDevice.Actions[PropertyItemIds.TuneAlerts.TuneAlertsReadHeaderActionIds.Action];
            if (readHeaderAction.IsNotNull())
            {
                // Every header event in the choice list is read in turn. The same action object is
                // reused, so the choice must be set before each execute.
                var readHeaderPropItems = readHeaderAction[PropertyItemIds.TuneAlerts.TuneAlertsReadHeaderActionIds.EventNameToRead].AsChoice();
                foreach (var item in readHeaderPropItems.Choices)
                {
                    readHeaderPropItems.SetByChoice(item);
                    ha.ExecuteEulearAction(readHeaderAction.Identifier);
                }

                ha.ExecuteEulearActionIfAvailable(PropertyItemIds.TuneAlerts.TuneAlertsReadConfigActionIds.Action);
            }

            //Read Voice Prompts
            if (d.Actions.HasChildPropertyItem(PropertyItemIds.VoicePrompts.VoicePromptsReadHeaderActionIds.Action))
            {
                var readHeaderAct = d.Actions[PropertyItemIds.VoicePrompts.VoicePromptsReadHeaderActionIds.Action];
                var voicePromptsModule = d.Properties[PropertyItemIds.VoicePrompts.VoicePromptsPropertyItemIds.VoicePromptsModule] as PropertyGroup;
                var voicePromptItemsRead = voicePromptsModule.Where(p => p.HasChildPropertyItem(PropertyItemIds.VoicePrompts.VoicePromptsPropertyItemIds.Enabled));
                IEnumerable<PropertyItem> voicePromptItemsWritten;
                if (d.Actions.HasChildPropertyItem(PropertyItemIds.VoicePrompts.VoicePromptsGetInfoActionIds.Action))
                {
                    // Devices with a get-info action report which prompt events were actually
                    // written. Without it, every readable prompt is treated as written.
                    voicePromptItemsWritten = execLambda(PropertyItemIds.VoicePrompts.VoicePromptsGetInfoActionIds.Action, d)
                            .Single(p => p.Identifier == PropertyItemIds.VoicePrompts.VoicePromptsGetInfoActionIds.Out.WrittenEvents) as PropertyGroup;
                }
                else
                {
                    voicePromptItemsWritten = voicePromptItemsRead;
                }

                // All readable prompts are marked disabled first. Only the events that come back
                // as written are then re-read, so a prompt that was never written stays disabled
                // instead of keeping a stale enabled flag.
                foreach (var voicePromptsItem in voicePromptItemsRead)
                {
                    voicePromptsItem[PropertyItemIds.VoicePrompts.VoicePromptsPropertyItemIds.Enabled].SetBool(false);
                }

                foreach (var voicePromptsItem in voicePromptItemsWritten)
                {
                    readHeaderAct[PropertyItemIds.VoicePrompts.VoicePromptsReadHeaderActionIds.EventNameToRead].SetById(voicePromptsItem.Identifier);
                    execLambda(readHeaderAct.Identifier, d);
                }
            }
            ha.ExecuteEulearActionIfAvailable(PropertyItemIds.VoicePrompts.VoicePromptsReadInputInjectActionIds.Action);

            var validPrograms = execLambda(GetGlobalProgramDataAndValidProgramsActionIds.Action, d).Single(p => p.Identifier == GetGlobalProgramDataAndValidProgramsActionIds.Out.EnabledProgramIndices).AsNumericCollection();
            // Indices are visited in reverse of the enabled list plus extra slots, after Distinct.
            // The last supported index visited becomes the live program number, so reordering
            // changes which program starts live.
            IEnumerable<int> programIndiciesToRead = validPrograms.Values.Select(idx => (int)decimal.Floor(idx))
                .Concat(ha.ProgramCodesKeyValue.ExtraProgramsSlotsToRead.Select(arg => arg.Index)).Distinct().Reverse(); //Right to left

            // Any program slot not in the read list has its enabled flag cleared in the device
            // model first. The read loop below only touches the listed slots, so stale flags
            // elsewhere would otherwise survive.
            foreach (var item in programsPropertyItems.Where(p => p.HasChildPropertyItem(StandardPropertyItemIds.ProgramEnabled) && !programIndiciesToRead.Contains(int.Parse(p.Identifier))))
            {
                item[StandardPropertyItemIds.ProgramEnabled].SetBool(false);
            }

            var readProgramAction = d.Actions[ReadProgramActionIds.Action];
            foreach (var idx in programIndiciesToRead)
            {
                if (ha.IndicesSupportedByModel().Contains(idx))
                {
                    readProgramAction[ReadProgramActionIds.ProgramIndexToRead].SetDecimal(idx);
                    execLambda(readProgramAction.Identifier, d);
                    // A program's number is its slot index plus one. Index 0 becomes program 1,
                    // and the rest of this class relies on that offset, for example in Write and
                    // RemoveProgramFromHearingAid.
                    var prog = new ProgramData(d.Properties[StandardPropertyItemIds.Programs][idx.ToString()], idx +1, ha.PlatformModel.FftBinCount);
                    //we've just read the program, so set ProgramCode correctly without overwriting
                    prog.ProgramCode = ha.ProgramCodesKeyValue[ProgramSlotKey.FromIndex(idx)];
                    ha.SetProgram(prog);
                    // Each supported slot overwrites the live number, so after the loop it holds
                    // the last slot visited in right-to-left order.
                    ha._liveProgramNumber = prog.ProgramNumber;
                }
                else
                {
                    // The listed index is not supported by this model, so the slot is disabled and
                    // written back at once. This clears it on the device rather than leaving an
                    // enabled program that no ProgramData represents.
                    d.Properties[StandardPropertyItemIds.Programs][idx.ToString()][StandardPropertyItemIds.ProgramEnabled].SetBool(false);
                    d.Actions[WriteProgramActionIds.Action][WriteProgramActionIds.ProgramIndexToWrite].SetDecimal(idx);
                    execLambda(WriteProgramActionIds.Action, d);
                }
            }

            return ha;
        }

        private HearingAid(HearingAidSet parent, Device d, HearingAidPlatform platform)
        {
            Parent = parent;
            EulearDevice = d;
            // A null device gives a disconnected instance with no model, lookup or MDA. Members
            // that use EulearDevice, Mda or PlatformModel will then fail, except GlobalProperties,
            // which returns empty.
            if (d == null)
            {
                ConnectionStatus = HAConnection.Disconnected;
                GlobalProgramItems = null;
                return;
            }
            var programsPropertyGroup = d.Properties[StandardPropertyItemIds.Programs] as PropertyGroup;
            // Only the non-group children of the Programs group are kept here, meaning the
            // program-wide settings. Per-program subgroups are reached through ProgramData.
            GlobalProgramItems = new PropertyGroup(programsPropertyGroup.Identifier, 
                programsPropertyGroup.Except(programsPropertyGroup.OfType<PropertyGroup>()));
            ConnectionStatus = HAConnection.Connected;
            //This is the only action we need to do while connected to a bare hearing aid, to determine the DSP/Platform/Model
            var fwInfo = Parent.SafeExecuteEulearAction(GetFirmwareInfoActionIds.Action, d);
            Parent.SafeExecuteEulearAction(MdaReadActionIds.Action, d);
            // The MDA must be read before Model and ProgramCodesLookup are built, because both
            // take it as input.
            Mda = Mda.FromBytes(d.Properties[MdaPropertyItemIds.MdaModule][MdaPropertyItemIds.MdaData].AsBytes().Values);
            PlatformModel = new Model(platform, fwInfo, Mda);
            ProgramCodesKeyValue = new ProgramCodesLookup(PlatformModel, Mda);
        }

        internal static HearingAid CreateDisconnectedHearingAid(HearingAidSet parent)
        {
            return new HearingAid(parent, null, HearingAidPlatform.Unknown) {ConnectionStatus = HAConnection.Disconnected};
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties Access

        /// <summary>
        /// Gets a flattened enumerable of the global properties in the hearing aid, including all Program 0 properties, but 
        /// excluding all other program-specific properties. Use <see cref="AllProperties"/> if you need program-specific properties.
        /// </summary>
        public IEnumerable<KeyValuePair<string, PropertyItem>> GlobalProperties
        {
            get
            {
                if (EulearDevice == null || GlobalProgramItems == null)
                {
                    return Enumerable.Empty<KeyValuePair<string, PropertyItem>>();
                }
                return EulearDevice.Properties.Where(i => i.Identifier != StandardPropertyItemIds.Programs)
                    .Cast<PropertyGroup>().SelectMany(g => g.Flatten(g.Identifier))
                    .Concat(GlobalProgramItems.Flatten(GlobalProgramItems.Identifier));
            }
        }

        /// <summary>
        /// Returns a <see cref="PropertyGroup"/> of all global properties. Because this returns a copy, it is okay to modify the result without affecting this object.
        /// All the objects that compose this PropertyGroup are copies. 
        /// </summary>
        public PropertyGroup GetGlobalPropertyGroup()
        {
            return new PropertyGroup("GlobalProperties", EulearDevice.Properties.Where(p => p.Identifier != StandardPropertyItemIds.Programs)
                .Concat(new[] {new PropertyGroup(StandardPropertyItemIds.Programs, GlobalProgramItems)}));
        }

        /// <summary>
        /// Gets a flatted enumerable of all the properties in the hearing aid. This includes all global and all program specific properties for all programs.
        /// The property key names will not overlap. For example, even though "Mode" is a property of all programs it will be listed as e.g. "Programs.0.Mode" where 0 is the program index.
        /// </summary>
        public IEnumerable<KeyValuePair<string, PropertyItem>> AllProperties =>
            GlobalProperties.Concat(AllPrograms.Values.SelectMany(prog => prog.GetEulearProperties(true)));

        /// <summary>
        /// Sets the value of the passed properties in the hearing aid.
        /// </summary>
        /// <param name="values">The values passed must be .CloneXXX copies of the Properties that come from <see cref="AllProperties"/>.
        /// Typically use AllProperties.Select(p => new Key(p.Key, p.Value.Clone())).</param>
        /// <exception cref="Exception">If anything fails, the hearing aid will be restored to a clean state and the exception rethrown.</exception>
        public void SetProperties(IEnumerable<KeyValuePair<string, PropertyItem>> values)
        {
            // A snapshot of every property is cloned before any change, so that a failure part way
            // through can roll back the values already set.
            var restore = AllProperties.Select(p => new KeyValuePair<string, PropertyItem>(p.Key, p.Value.Clone())).ToArray();
            try
            {
                foreach (var item in values)
                {
                    EulearDevice.Properties[item.Key].SetValue(item.Value);
                }
            }
            catch
            {
                try
                {
                    // Rollback sets the snapshot directly, taking no new snapshot, so a value that
                    // fails again ends the rollback. A failure during rollback is swallowed so that
                    // the original exception, not the rollback one, is the one rethrown.
                    foreach (var item in restore)
                    {
                        EulearDevice.Properties[item.Key].SetValue(item.Value);
                    }
                }
                catch
                {
                }
                throw;
            }
        }
        #endregion Properties Access

        /// <summary>
        /// Gets the underlying DORRAVEL.InfoPredict.Model of the attached hearing aid (or the assumed model if not attached)/
        /// </summary>
        public Model PlatformModel { get; private set; }

        /// <summary>
        /// Gets a <see cref="EulearDefaults"/> with default values for this model of hearing aid.
        /// </summary>
        public EulearDefaults DefaultProperties => EulearDefaults.GetDefaults(PlatformModel);

        public CalibrationValidation CalibrationValidation { get; private set; }

        public HearingAidSet Parent { get; private set; }

        public Device EulearDevice { get; }

        /// <summary>
        /// Executes an Eulear action. See property item actions for details.
        /// </summary>
        /// <param name="actionName">Name of the user action to execute.</param>
        /// <returns>If the action succeeds, returns the action's returned properties as defined by the action. In general it's preferred to use the other Action calls.</returns>
        /// <exception cref="EulearException">If the communication or action fail. Also if already disconnected.</exception>
        public IEnumerable<PropertyItem> ExecuteEulearAction(string actionName)
        {
            if (ConnectionStatus == HAConnection.Disconnected)
            {
                throw new InvalidOperationException("Cannot execute action on a disconnected hearing aid");
            }
            return Parent.SafeExecuteEulearAction(actionName, EulearDevice);
        }

        /// <summary>
        /// Executes a particular eulear action if the hearing aid supports it, but otherwise it's a no-op
        /// </summary>
        /// <param name="actionName">Name of the user action to execute.</param>
        /// <returns>Null if the action did not exec due to unsupported, or if the action succeeds returns the action's returned properties as defined by the action. 
        /// In general it's preferred to use the other Action calls.</returns>
        /// <exception cref="EulearException">If the communication or action fail. Also if already disconnected.</exception>
        public IEnumerable<PropertyItem> ExecuteEulearActionIfAvailable(string actionName)
        {
            if (EulearDevice.Actions.HasChildPropertyItem(actionName))
            {
                return ExecuteEulearAction(actionName);
            }
            return null;
        }

        internal void Disconnect()
        {
            Parent.CloseEulearDevice(EulearDevice);
            ConnectionStatus = HAConnection.Disconnected;
        }

        public void ChangeTube(Tube nextTube)
        {
            // Offsets are taken from the current tube to the next one. Tube must still hold the
            // old value here, which is why it is assigned only after the write succeeds.
            var offsets = CalibrationOffsets.GetOffsets(Tube, nextTube, PlatformModel.FftBinCount);
            string OutputCalibrationProp = CalibrationScheme2PropertyItemIds.Output_dB;
            string InputCalibrationProp = CalibrationScheme2PropertyItemIds.FrontInput_dB;
            var calModule = EulearDevice.Properties[StandardPropertyItemIds.CalibrationModule];
            
            // Two calibration layouts are handled: numbered collections "1" and "2", or named
            // point sets. Any other layout throws before anything is changed.
            if (calModule.HasChildPropertyItem("1") && calModule.HasChildPropertyItem("2"))
            {
                ApplyCalibrationOffsets(offsets, calModule["1"].AsNumericCollection(), calModule["2"].AsNumericCollection());
            } 
            else if (calModule.HasChildPropertyItem(OutputCalibrationProp) && calModule.HasChildPropertyItem(InputCalibrationProp))
            {
                ApplyCalibrationOffsets(offsets, calModule[OutputCalibrationProp].AsPoints(), calModule[InputCalibrationProp].AsPoints());
            }
            else
            {
                throw new InvalidOperationException("Expected calibration properties were not found in the calibration module");
            }

            // The suggested model for the new tube family is used when there is one. A null
            // suggestion keeps the current model.
            Mda.Model = PlatformModel.GetSuggestedModel(nextTube.Family) ?? Mda.Model;
            // If WriteCalibration throws, Tube stays unchanged, but the calibration values in
            // memory and Mda.Model have already been modified.
            WriteCalibration();

            Tube = nextTube;
        }

        /// <summary>
        /// Adds the sums of the supplied Output and Input gain offset values to the relevant calibration offset properties.
        /// </summary>
        /// <param name="calibrationOffsets">A set of calibration offsets.</param>
        internal static void ApplyCalibrationOffsets(IEnumerable<CalOffset> calibrationOffsets, PointsPropertyItem outputCals, PointsPropertyItem inputCals)
        {
            int i = 0;
            var outputPoints = outputCals.Value;
            var inputPoints = inputCals.Value;
            // Offsets are applied by position. The point arrays must have at least as many entries
            // as there are offsets, or indexing throws after some points have already been
            // shifted.
            foreach (var offset in calibrationOffsets)
            {
                outputPoints[i].Y = outputPoints[i].Y + offset.Output;
                inputPoints[i].Y = inputPoints[i].Y + offset.Input;
                ++i;
            }
        }

        private static void ApplyCalibrationOffsets(IEnumerable<CalOffset> calibrationOffsets, NumericCollectionPropertyItem outputCals, NumericCollectionPropertyItem gainCals)
        {
            var offsetsEnum = calibrationOffsets.GetEnumerator();
            int count = 0;
            var outputs = outputCals.Values;
            var gains = gainCals.Values;
            // Like the points overload, but the second collection takes the Gain field, not Input.
            // Both collections must be at least as long as the offsets sequence.
            while (offsetsEnum.MoveNext())
            {
                var offset = offsetsEnum.Current;
                outputs[count] += offset.Output;
                gains[count] += offset.Gain;
                count++;
            }
        }

        /// <summary>
        /// Executes a Read Calibration command on the hearingaid. This does not apply those calibration values to the hearing aid.
        /// That is, if you read the HA and then change the calibration, you will need to call <see cref="WriteCalibration"/> for those
        /// changes to take effect.
        /// </summary>
        public void ReadCalibration()
        {
            Parent.SafeExecuteEulearAction(ReadCalibrationActionIds.Action, EulearDevice);
            CalibrationValidation = CalibrationValidation.Validate(
                EulearDevice.Properties[StandardPropertyItemIds.CalibrationModule] as PropertyGroup);
        }

        /// <summary>
        /// Executes a Write Calibration command on the hearingaid and then immeditely does a Read Calibration command.
        /// </summary>
        public void WriteCalibration()
        {
            ExecuteEulearAction(WriteCalibrationActionIds.Action);
            // Only DCM400 re-reads calibration after writing and validates it. On other platforms
            // a bad write is not detected here.
            if (PlatformModel.DspPlatform == HearingAidPlatform.DCM400 /*Harmony 1*/)
            {
                ReadCalibration(); //Harmony 1 needs to read calibration to enable the gain settings.
                if (!CalibrationValidation.IsCalibrationValid)
                {
                    throw CalibrationValidation.CreateException();
                }
            }
        }

        public event EventHandler<EventArgs> StatusChanged;

        private HAConnection _connectionStatus;

        private HAStatus _hearingAidStatus;

        /// <summary>
        /// Gets the connection status of the hearing aid.
        /// </summary>
        public HAConnection ConnectionStatus
        {
            get => _connectionStatus;

            private set
            {
                _connectionStatus = value;
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public HAStatus HearingAidStatus
        {
            get => _hearingAidStatus;

            private set
            {
                _hearingAidStatus = value;
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IReadOnlyDictionary<int, ProgramData> AllPrograms
        {
            get
            {
                // The read-only view wraps the same dictionary, so changes made through SetProgram
                // and UnsetProgram show through it.
                if(_allProgramsReadOnly == null) _allProgramsReadOnly = _allProgramsMutable;
                return _allProgramsReadOnly;
            }
        }

        readonly Dictionary<int, ProgramData> _allProgramsMutable = new Dictionary<int, ProgramData>();

        IReadOnlyDictionary<int, ProgramData> _allProgramsReadOnly;

        public int NumPrograms => AllPrograms.Count;

        public event EventHandler<EventArgs> LiveProgramChanged;


        private int _liveProgramNumber;

        public int LiveProgramNumber => _liveProgramNumber;

        public void ActivateProgram(int programNumber)
        {
            WriteProgramToRAM(AllPrograms[programNumber]);
            _liveProgramNumber = programNumber;
            LiveProgramChanged?.Invoke(this, EventArgs.Empty);
        }

        public ProgramData LiveProfile => AllPrograms[LiveProgramNumber];

        private void ProgramCodeChanged(object sender, ProgramEventArgs e)
        {
            ProgramCodesKeyValue[ProgramSlotKey.FromNumber(e.ProgramNumber)] = e.ProgramType;
        }

        /// <summary>
        /// Adds or updates the profiles on the hearing aid at the specified program number.
        /// </summary>
        /// <param name="p">Profile to set on the hearing aid.</param>
        public void SetProgram(ProgramData p)
        {
            // Replacing an existing program number does not unhook the old ProgramData's
            // ProgramCodeChanged handler, so the old instance can still update the lookup.
            _allProgramsMutable[p.ProgramNumber] = p;
            p.Parent = this;
            p.ProgramCodeChanged += ProgramCodeChanged;
        }

        /// <summary>
        /// Removes the profile at the specified program number from the hearing aid.
        /// </summary>
        /// <param name="programNumber">The program number to unset.</param>
        public void UnsetProgram(int programNumber)
        {
            if (_allProgramsMutable.TryGetValue(programNumber, out ProgramData p))
            {
                p.ProgramCodeChanged -= ProgramCodeChanged;
            }

            // Removing the live program switches to the lowest remaining number. If no programs
            // are left, First throws.
            _allProgramsMutable.Remove(programNumber);
            if (programNumber == LiveProgramNumber)
            {
                ActivateProgram(AllPrograms.Keys.OrderBy(k => k).First());
            }
        }

        public void Mute()
        {
            ExecuteEulearAction(MuteActionIds.Action);
            HearingAidStatus = HAStatus.Mute;
        }

        public void Activate()
        {
            ExecuteEulearAction(ActivateActionIds.Action);
            HearingAidStatus = HAStatus.Active;
        }

        public void Stimulate(int centreFreq, int level)
        {
            // The side tones are centre plus or minus a delta. For example, 1000 Hz gives 875 and
            // 1125; 2000 Hz gives 1750 and 2250; 125 Hz or below gives three equal tones.
            int[] SideFreqs = getMultitoneSideFreqs(centreFreq);
            // The aid is muted before the stimulus and stays muted afterwards. The tone is
            // produced by the stimulate action.
            Mute();
            var stimulateAction = EulearDevice.Actions[MtsStimulateActionIds.Action];
            stimulateAction[MtsStimulateActionIds.ReferenceTone_Hz].SetDecimal(centreFreq);
            stimulateAction[MtsStimulateActionIds.SecondTone_Hz].SetDecimal(SideFreqs[0]);
            stimulateAction[MtsStimulateActionIds.ThirdTone_Hz].SetDecimal(SideFreqs[1]);
            stimulateAction[MtsStimulateActionIds.Duration_ms].SetDecimal(DefaultStimulusDuration_ms);
            stimulateAction[MtsStimulateActionIds.Level_dB].SetDecimal(level);
            Parent.SafeExecuteEulearAction(MtsStimulateActionIds.Action, EulearDevice);
        }
        const int DefaultStimulusDuration_ms = 500;
        static int[] getMultitoneSideFreqs(int centreFreq)
        {
            int freqDelta;
            if (centreFreq <= 125)
            {
                freqDelta = 0;
            }
            else if (centreFreq <= 1000)
            {
                freqDelta = 125;
            }
            else
            {
                freqDelta = 250;
            }

            return new[]{centreFreq - freqDelta, centreFreq + freqDelta};
        }

        /// <summary>
        /// Applies/merges the specified DORRAVEL.InfoPredict.Fitting to all programs in the hearing aid.
        /// </summary>
        /// <param name="newFitting">New fitting to merge with all programs in the hearing aid.</param>
        /// <exception cref="ArgumentNullException">If newFitting is null.</exception>
        public void ApplyFitting(IFitting newFitting)
        {
            if (newFitting == null)
            {
                throw new ArgumentNullException(nameof(newFitting));
            }

            foreach (var prog in AllPrograms.Values)
            {
                // Each program gets its own variant of the fitting according to its program code,
                // with telecoil sensitivity passed in, so programs differ even though they come
                // from one fitting.
                prog.Fitting = newFitting.AsDifferentPurpose(prog.ProgramCode, TelecoilSensitiviy);
            }
        }

        /// <summary>
        /// Writes a voice prompt's event, and if necessary enables the prompt on the hearingaid based on the program's program code/audiset.
        /// </summary>
        /// <param name="programNumber">Program number.</param>
        void EnsureVoicePrompt(int programNumber)
        {
            EnsureVoicePrompt(programNumber, false);
        }

        void EnsureVoicePrompt(int programNumber, bool forceWrite)
        {
            // Voice prompt identifiers are zero-based, while program numbers are one-based.
            string identifier = VoicePromptsPropertyItemIds.Program(programNumber - 1);
            EnsureVoicePrompt(identifier, VoicePrompt.GetPromptEventFromProgramCode(AllPrograms[programNumber].ProgramCode), forceWrite);
        }

        void EnsureVoicePrompt(string voicePromptIdentifier, VoicePromptEvent expectedEvent, bool forceWrite)
        {
            var module = EulearDevice.Properties[VoicePromptsPropertyItemIds.VoicePromptsModule];
            if (module.IsNull())
            {
                return;
            }

            var voicePromptProperty = module[voicePromptIdentifier];
            var cultureId = Mvx.Resolve<VoicePrompt.ICultureIdentifier>();
            var prompt = new VoicePrompt(voicePromptProperty, cultureId);
            // On models with voice prompts downgraded off, an enabled prompt is only disabled. It
            // is never written or enabled.
            if (PlatformModel.DowngradeLevel == DowngradeLevel.NoVP)
            {
                if (prompt.IsEnabled)
                {
                    prompt.IsEnabled = false;
                    var enableDisble = prompt.GetSetEnabledAction(EulearDevice);
                    ExecuteEulearAction(enableDisble.Identifier);
                }
            }
            else if (prompt.RequiresUpdate(expectedEvent, VoicePrompt.DefaultCulture, PlatformModel) || forceWrite)
            {
                prompt.IsEnabled = true;
                prompt.LanguageCulture = VoicePrompt.DefaultCulture;
                prompt.VoiceEvent = expectedEvent;
                // The audio set is replaced only when the current one does not suit the model, so
                // a suitable custom set is kept.
                if (!VoicePrompt.IsAudioSetSuitableForModel(PlatformModel, prompt.AudioSet))
                {
                    prompt.AudioSet = VoicePrompt.GetDefaultAudioSetForModel(PlatformModel);
                }
                prompt.Volume_dBFS = EulearDevice.GetTypicalVoicePromptVolume();

                var writeActions = prompt.GetAllWriteActions(EulearDevice);
                foreach (var action in writeActions)
                {
                    ExecuteEulearAction(action.Identifier);
                }
            }
        }

        void EnsureVoicePromptsAreEnabledAndDisabled()
        {
            var module = EulearDevice.Properties[VoicePromptsPropertyItemIds.VoicePromptsModule] as PropertyGroup;
            if (module == null)
            {
                return;
            }

            IEnumerable<PropertyItem> writtenVoicePromptsEvents;
            if (EulearDevice.Actions.HasChildPropertyItem(VoicePromptsGetInfoActionIds.Action))
            {
                // If the written-events group is missing, SingleOrDefault yields null and Select
                // on it throws.
                writtenVoicePromptsEvents = (ExecuteEulearAction(VoicePromptsGetInfoActionIds.Action)?
                    .SingleOrDefault(p => p.Identifier == VoicePromptsGetInfoActionIds.Out.WrittenEvents) as PropertyGroup)
                    .Select(i => module[i.Identifier]);
            }
            else
            {
                writtenVoicePromptsEvents = module;
            }

            var action = EulearDevice.Actions[PropertyItemIds.VoicePrompts.VoicePromptsSetEnabledStateActionIds.Action];
            foreach (var voicePromptsItem in writtenVoicePromptsEvents)
            {
                // Only program prompts, named Program followed by digits, are handled here. Other
                // events such as low battery are left to EnsureVoicePrompt.
                var match = Regex.Match(voicePromptsItem.Identifier, @"^Program(\d+)$");
                if (match.Success)
                {
                    int programNumber = int.Parse(match.Groups[1].Value);
                    if (PlatformModel.DowngradeLevel == DowngradeLevel.NoVP || !ProgramCodesKeyValue.ProgramSlotSupportsVoicePrompt(ProgramSlotKey.FromIndex(programNumber)))
                    {
                        voicePromptsItem[VoicePromptsPropertyItemIds.Enabled].SetBool(false);
                    }
                    else
                    {
                        // Identifier digits are zero-based, so the prompt is enabled only if
                        // program number digits plus one exists.
                        voicePromptsItem[VoicePromptsPropertyItemIds.Enabled].SetBool(AllPrograms.ContainsKey(programNumber + 1));
                    }
                    action[PropertyItemIds.VoicePrompts.VoicePromptsSetEnabledStateActionIds.EventNameToSetEnabledState].SetById(voicePromptsItem.Identifier);
                    ExecuteEulearAction(action.Identifier);
                }
            }
        }

        #region Params

        /// <summary>
        /// Gets the telecoil sesitivity value.
        /// </summary>
        public decimal TelecoilSensitiviy
        {
            get
            {
                var calModule = EulearDevice.Properties[CalibrationScheme2PropertyItemIds.CalibrationModule];
                if (!calModule.HasChildPropertyItem(CalibrationScheme2PropertyItemIds.TelecoilSensitivity_dB))
                    return calModule["7"].AsNumericCollection().Values[0];

                return calModule[CalibrationScheme2PropertyItemIds.TelecoilSensitivity_dB].AsNumeric().Value;
            }
        }

        /// <summary>
        /// Enables programmatic access to the entire (and unpublished) MDA datagram.
        /// </summary>
        Mda Mda { get; set; }

        /// <summary>
        /// Sets the <see cref="Mda"/> property without modifying any on-board hearing aid memory.
        /// </summary>
        /// <param name="value">Value to set on the <see cref="Mda"/> property.</param>
        internal void SetMDA(Mda value)
        {
            this.Mda = value;
            // Firmware info is read again from the device to rebuild the model and program lookup
            // around the new MDA. This needs a connected device, even though no memory is written.
            var fwInfo = Parent.SafeExecuteEulearAction(GetFirmwareInfoActionIds.Action, EulearDevice);
            PlatformModel = new Model(PlatformModel.DspPlatform, fwInfo, Mda);
            ProgramCodesKeyValue = new ProgramCodesLookup(PlatformModel, Mda);
        }

        /// <summary>
        /// Gets or sets the client name.
        /// </summary>
        public string ClientName { get => Mda.ClientName; set => Mda.ClientName = value; }

        /// <summary>
        /// Gets the first name of the client, or if the client name is anonymisd, the given serial.
        /// </summary>
        public string GivenName => Mda.UserGivenName;
        public bool IsRealName => Mda.IsRealClientName;

        /// <summary>
        /// Gets the serial (barcode) code of the hearingaid.
        /// </summary>
        public string Serial => Mda.Serial;

        /// <summary>
        /// gets or sets the side that the hearingaid is supposed to be fitted/configured for.
        /// </summary>
        public audEar Ear
        {
            get => (audEar)Mda.Side;

            set => Mda.Side = (int)value;
        }

        public Tube Tube
        {
            get => Mda.Tube;
            private set => Mda.Tube = value;
        }

        public void UpdateMFIModuleIfAvailable(string givenName)
        {
            if (PlatformModel.MarketingModel == MarketingModel.Harmony)
            {
                Mda.UserGivenName = givenName;
                Mda.ManufacturerName = "Example Hearing Co";
                Mda.ModelName = "Harmony";
            }
        }
        public ProgramCodesLookup ProgramCodesKeyValue { get; private set; }
        public IDictionary<int, int> HtlDictionary => Mda.HearingThresholdLevels;
        public IDictionary<int, int> BclDictionary => Mda.BoneConductionLevels;
        public IDictionary<int, int> IclDictionary { get => Mda.InsituComfortLevels; set => Mda.InsituComfortLevels = value; }
        public int LoudnessBalancingCounter { get => Mda.LoudnessBalancingCount; set => Mda.LoudnessBalancingCount = value; }
        public SpeechPerceptionTest SPT { get => Mda.SpeechPerceptionTest; set => Mda.SpeechPerceptionTest = value; }

        #endregion Params

        private HearingAid()
        {
        }

        /// <summary>
        /// Writes tuning alerts used by Hakumai version 5.40 or later.
        /// </summary>
        public void WriteTuneAlerts()
        {
            var DSTAction = EulearDevice.Actions[TuneAlertsWriteActionIds.Action];
            if (DSTAction.IsNotNull())
            {
                var DSTPropItems = EulearDevice.Actions[TuneAlertsWriteActionIds.Action][TuneAlertsWriteActionIds.EventNameToWrite].AsChoice();
                foreach (var evt in DSTPropItems.Choices)
                {
                    DSTAction[TuneAlertsWriteActionIds.EventNameToWrite].SetByChoice(evt);
                    ExecuteEulearAction(DSTAction.Identifier);
                }
            }
        }

        /// <summary>
        /// Writes all global module data to the hearing aid.
        /// </summary>
        public void WriteAllGlobalData()
        {
            ExecuteEulearActionIfAvailable(PropertyItemIds.VolumeLearning.VolumeLearningWriteActionIds.Action);
            ExecuteEulearActionIfAvailable(PropertyItemIds.NoiseQuietLogging.NoiseQuietLoggingWriteActionIds.Action);
            ExecuteEulearActionIfAvailable(PropertyItemIds.OmniDirectionalLogging.OmniDirectionalLoggingWriteActionIds.Action);
            ExecuteEulearActionIfAvailable(PropertyItemIds.CASAcclimatisation.CasAcclimatisationWriteActionIds.Action);
            ExecuteEulearActionIfAvailable(PropertyItemIds.DeviceConfig.DeviceConfigWriteActionIds.Action);
            ExecuteEulearActionIfAvailable(PropertyItemIds.RockerSwitch.RockerSwitchWriteActionIds.Action);
            ExecuteEulearActionIfAvailable(PropertyItemIds.Standby.StandbyWriteActionIds.Action);
            ExecuteEulearActionIfAvailable(TelecoilCalibrationWriteActionIds.Action);
            ExecuteEulearActionIfAvailable(MfiWriteActionIds.Action);

            // The logging write and the combined logging-and-global write only run when usage
            // logging is supported. The global module write below always runs.
            if (EulearDevice.Actions.HasChildPropertyItem(UsageLoggingWriteActionIds.Action))
            {
                ExecuteEulearAction(UsageLoggingWriteActionIds.Action);
                ExecuteEulearAction(WriteLoggingAndGlobalModuleDataActionIds.Action);
            }

            ExecuteEulearAction(WriteGlobalModuleDataActionIds.Action);

            // DCM300 also writes calibration as part of global data.
            if (PlatformModel.DspPlatform == HearingAidPlatform.DCM300)
            {
                WriteCalibration();
            }
        }

        /// <summary>
        /// Writes the hearing aid programs, voice prompts and MDA data.
        /// </summary>
        internal bool Write()
        {
            Mute();

            // If the live program was removed, the lowest remaining program becomes live. Write
            // throws when no programs exist.
            if (!AllPrograms.ContainsKey(_liveProgramNumber))
            {
                _liveProgramNumber = AllPrograms.Keys.OrderBy(k => k).First();
            }

            // The live program is skipped in this loop and written last after all the others, so
            // it is what the device holds last.
            foreach (var indexSupported in IndicesSupportedByModel().ToList()) // .ToList() required to avoid lazy evaluation chain which accesses EEPROM on a good refresh
            {
                var hearingAidProgramNumber = indexSupported + 1;

                if(AllPrograms.ContainsKey(hearingAidProgramNumber))
                {
                    if(hearingAidProgramNumber != _liveProgramNumber)
                        AddProgramToHearingAid(AllPrograms[hearingAidProgramNumber]);
                }
                else
                {
                    RemoveProgramFromHearingAid(hearingAidProgramNumber);
                }
            }

            AddProgramToHearingAid(AllPrograms[_liveProgramNumber]);

            var sw = TimedEvent.StartNew(AnalyticTimedCategory.Save);
            EnsureVoicePromptsAreEnabledAndDisabled();
            EnsureVoicePrompt(PropertyItemIds.VoicePrompts.VoicePromptsPropertyItemIds.LowBatteryWarning, VoicePromptEvent.FlatBattery, false);

            if (CurrentModelSupportsShutdownBatteryVociePrompt)
            {
                EnsureVoicePrompt(VoicePromptsPropertyItemIds.Custom(0), VoicePromptEvent.ShuttingDown, false);
            }

            sw.EndTrack(AnalyticSaveType.VoicePrompts.ToString());

            var toc = TimedEvent.StartNew(AnalyticTimedCategory.Save);
            WriteMdaImpl();
            toc.EndTrack(AnalyticSaveType.MDAWrite.ToString());
            // The dirty flag is cleared only after every write has succeeded. An exception leaves
            // the aid marked dirty.
            CleanHA();

            return true;
        }

        private bool CurrentModelSupportsShutdownBatteryVociePrompt
        {
            get
            {
                switch (PlatformModel.MarketingModel)
                {
                    case MarketingModel.HarmonyFlex2_DCM401:
                    case MarketingModel.HarmonyFlex2:
                    case MarketingModel.Harmony:
                    case MarketingModel.Harmony_DCM301:
                        return true;
                    default:
                        return false;
                }
            }
        }

        private void AddProgramToHearingAid(ProgramData program)
        {
            var sw = TimedEvent.StartNew(AnalyticTimedCategory.Save);
            // The lookup is updated before the EEPROM write, so the voice prompt check below sees
            // the new code for this slot.
            ProgramCodesKeyValue[ProgramSlotKey.FromNumber(program.ProgramNumber)] = program.ProgramCode;

            program.WriteToEEPROM(); //DCM400 will also update the device state

            if (ProgramCodesKeyValue.ProgramSlotSupportsVoicePrompt(ProgramSlotKey.FromNumber(program.ProgramNumber)))
            {
                EnsureVoicePrompt(program.ProgramNumber);
            }
            sw.EndTrack(AnalyticSaveType.AddProgram.ToString());

        }

        private void RemoveProgramFromHearingAid(int programNumber)
        {
            var sw = TimedEvent.StartNew(AnalyticTimedCategory.Save);

            // Removal marks the slot NA, disables it and writes the zero-based index. This mirrors
            // the unsupported-slot handling in CompleteInitialRead.
            ProgramCodesKeyValue[ProgramSlotKey.FromNumber(programNumber)] = ProgramCode.NA;
            EulearDevice.Properties[StandardPropertyItemIds.Programs][(programNumber - 1).ToString()][StandardPropertyItemIds.ProgramEnabled].SetBool(false);

            var writeProgramAction = EulearDevice.Actions[WriteProgramActionIds.Action];
            writeProgramAction[WriteProgramActionIds.ProgramIndexToWrite].SetDecimal(programNumber - 1);
            ExecuteEulearAction(writeProgramAction.Identifier);

            sw.EndTrack(AnalyticSaveType.RemoveProgram.ToString());
        }

        /// <summary>
        /// Writes the program to the hearing aid's RAM, keeping the hearing aid active if it was active before.
        /// </summary>
        public void WriteProgramToRAM(ProgramData program)
        {
            // The status is captured before muting, because Mute overwrites HearingAidStatus.
            var currentMode = HearingAidStatus;

            // The aid is muted while RAM is written. It is reactivated only if it was active
            // before, otherwise it is left muted.
            Mute();

            program.WriteToRAM();

            if (currentMode == HAStatus.Active)
            {
                Activate();
            }
            else
            {
                Mute();
            }
        }
        

        #region Logging
        private void WriteMdaImpl()
        {
            // The MDA bytes are staged on the device before the write action sends them.
            EulearDevice.SetBytesForMDA(Mda.Data);
            ExecuteEulearAction(MdaWriteActionIds.Action);
        }

        public int LoggingActivations
        {
            get
            {
                return (int) EulearDevice.Properties[StandardPropertyItemIds.LoggingModules][UsageLoggingPropertyItemIds.UsageLoggingModule][UsageLoggingPropertyItemIds.ActivationCount].AsNumeric().Value;
            }
        }
        public int LoggingMinutesTotal
        {
            get
            {
                return (int) EulearDevice.Properties[StandardPropertyItemIds.LoggingModules][UsageLoggingPropertyItemIds.UsageLoggingModule][UsageLoggingPropertyItemIds.TotalTime_mins].AsNumeric().Value;
            }
        }

        #endregion Logging
    }
}
