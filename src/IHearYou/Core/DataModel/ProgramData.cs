using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.Framework;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.CAS;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.ENR;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MixedMode;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WNR;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.DDM;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.MCADM;
using DORRAVEL.Eulear.PropertyItems;
using DORRAVEL.IHearYou.Backup;
using DORRAVEL.Models.Fitting;
using DORRAVEL.InfoPredict;
using DORRAVEL.InfoPredict.Adjustment;
using DORRAVEL.InfoPredict.Creation;
using DORRAVEL.InfoPredict.Defaults;
using DORRAVEL.Models.Device;
using DORRAVEL.InfoPredict.Platform;
using TorreVik.Eulear.Utilities;
using System.Collections;

namespace DORRAVEL.IHearYou.Core.DataModel
{
/// <summary>
/// Represents data stored on the hearing aid
/// </summary>
public class ProgramData
{
    private readonly PropertyGroup ProgramPropertyItem;
    private HearingAid parent;
    private ProgramCode _programCode;
    private ProgramEnhancement _appliedEnhancement; // One may fit in up to 10 enhancements, this only shows what the latest enhancement was

    /// <summary>
    /// Stores the output created by <see cref="Fitting"/>
    /// </summary>
    private readonly Lazy<EulearFitting> fitting;

    public void Disable()
    {
        ProgramPropertyItem[StandardPropertyItemIds.ProgramEnabled].SetBool(false);
    }

    public static ProgramData CreateProgram(HearingAid host, int programNumber, IFitting fitting)
    {
        return CreateProgram(host.EulearDevice, programNumber, fitting, host.DefaultProperties);
    }

    public static ProgramData CreateProgram(Device device, int programNumber, IFitting fitting, EulearDefaults defaultProperties)
    {
        // Program numbers are 1-based, while the child identifiers under Programs are 0-based. For
        // example, program 3 reads child "2".
        return CreateProgram(device.Properties[StandardPropertyItemIds.Programs][(programNumber - 1).ToString()] as PropertyGroup, fitting, defaultProperties);
    }

    public static ProgramData CreateProgram(PropertyGroup programPropertyItem, IFitting fitting, EulearDefaults defaultProperties)
    {
        // The purpose must have an entry in ProgramDefaults, because the defaults for that code
        // are applied below.
        if (!defaultProperties.ProgramDefaults.ContainsKey(fitting.FittingPurpose))
            throw new ArgumentException(string.Format("Cannot create a new program of type {0}", fitting.FittingPurpose));

        int programIndex;
        // The group's identifier is the 0-based program index, so "0" becomes program number 1.
        if (!int.TryParse(programPropertyItem.Identifier, out programIndex))
            throw new ArgumentException("Argument programPropertyItem has a non-numeric identifier " + programPropertyItem.Identifier + ". You may not be passing the correct property item.");

        var program = new ProgramData(programPropertyItem, programIndex + 1, defaultProperties.Model.FftBinCount);
        program.ProgramCode = fitting.FittingPurpose;

        ISet<string> propertiesWithoutDefault, defaultsWithoutProperty;
        EulearExtensions.ApplyAllValuesIntoGroup(defaultProperties.ProgramDefaults[program.ProgramCode], programPropertyItem, out defaultsWithoutProperty, out propertiesWithoutDefault);

        // propertiesWithoutDefault holds the group's properties that got no default,
        // defaultsWithoutProperty the defaults whose property the group lacks. A property without
        // a default is reported first, unless its identifier is ignored; then a default whose
        // property is missing.
        string propertyWithoutDefault = propertiesWithoutDefault.FirstOrDefault(i => !defaultProperties.IsQualifiedIdentifierIgnored(i));
        if (!string.IsNullOrEmpty(propertyWithoutDefault))
            throw new InvalidOperationException("No default was specified for the property " + propertyWithoutDefault);

        string missingIdentifier = defaultsWithoutProperty.FirstOrDefault();
        if (!string.IsNullOrEmpty(missingIdentifier))
            throw new InvalidOperationException("The expected property " + missingIdentifier + " was not found in the property group");

        // Fitting is assigned last, after ProgramCode has been set, because its setter rejects a
        // fitting whose purpose differs from ProgramCode.
        program.Fitting = fitting;
        return program;
    }

    public string _name = "Unknown";

    /// <summary>
    /// Creates a new Program instance
    /// </summary>
    /// <param name="programPropertyItem">A programs item, e.g. the item at path <see cref="StandardPropertyItemIds.Programs"/>.0</param>
    /// <param name="programNumber">1-based program number</param>
    /// <param name="FftBinCount"></param>
    public ProgramData(PropertyItem programPropertyItem, int programNumber, int FftBinCount)
    {
        ProgramPropertyItem = programPropertyItem as PropertyGroup;
        ProgramNumber = programNumber;
        ExplicitFftBinCount = FftBinCount;

        // Modules are tried in the order given in KnownCasImplementationModules, and the first one
        // present is used. If none is present, the indexer receives null, and the IsNull check
        // below reports the failure.
        AmplifierModule = ProgramPropertyItem[(from m in KnownCasImplementationModules
                                          where ProgramPropertyItem.HasChildPropertyItem(m)
                                          select m).FirstOrDefault()];

        if (AmplifierModule.IsNull())
            throw new InvalidOperationException("Unable to locate an amplifier module which implements the Compatible Amplifier Specification");

        // The fitting is created lazily because EulearFitting reads the amplifier module's points
        // when it is constructed. It also captures ProgramCode through a delegate, so later code
        // changes are seen.
        fitting = new Lazy<EulearFitting>(() => { return CreateEulearFitting(); });
    }

    /// <summary>
    /// The "amplifier module" - compatible amplifier interface module in which all fitting data resides
    /// </summary>
    private PropertyItem AmplifierModule { get; }

    public string AmplifierModuleName { get { return AmplifierModule.Identifier; } }

    /// <summary>
    /// The size of the FFT of the target device
    /// </summary>
    public int ExplicitFftBinCount { get; }

    public HearingAid Parent
    {
        get { return parent; }
        set
        {
            // The bin count is compared against the parent being assigned.
            if(value != null && value.PlatformModel.FftBinCount != ExplicitFftBinCount)
                throw new InvalidOperationException(string.Format("The parent's FFT bin count {0} does not match the expected value of {1}", value.PlatformModel.FftBinCount, ExplicitFftBinCount));
            parent = value; 
            var platformModel = Parent.PlatformModel;

            // Real ear programs get an empty HTL lookup. All other codes validate against the
            // parent's HtlDictionary.
            var htlLookup = (ProgramCode != ProgramCode.RealEar) ? Parent.HtlDictionary : new Dictionary<int, int>();

            // The validation context is rebuilt only when Parent is assigned, so a later change to
            // ProgramCode does not refresh it.
            FittingValidationContext = platformModel.GetValidationContext(htlLookup, ProgramCode, Parent.Tube.Family);
        }
    }
    
    public string Name { get; set; }
    

    private audEar Ear { get { return Parent.Ear; } }


    public ProgramCode ProgramCode
    {
        get
        {
            return _programCode;
        }
        set
        {
            _programCode = value;

            // Handlers are raised on every assignment, even when the value is unchanged.
            if(ProgramCodeChanged != null)
                ProgramCodeChanged(this, new ProgramEventArgs(ProgramNumber, value));
        }
    }

    public int ProgramNumber { get; set; }
    
    public event EventHandler<ProgramEventArgs> ProgramCodeChanged;
    
    public FittingValidationContext FittingValidationContext { get; private set; }

    static readonly IEnumerable<string> KnownCasImplementationModules = new [] {
        //up to version 3.0
        CasPropertyItemIds.AdroModule,
        //New in version 4.0
        CasPropertyItemIds.Amplifier3Module
    };

    /// <summary>
    /// The SNR, MIC_Input_Scale and VolumeMin property values can legally evaluate zero, and it is possible to set this zero in the DORRAVEL software
    /// Prior to v5.1, there were bugs in the DORRAVEL software which would allow a user to deserialise a zero value for any numeric property replacing a default that was legally none-zero
    /// To stop these zeros being written off the back of old software, we check the property identifier against these known-good property identifiers
    /// </summary>
    static IEnumerable<string> NumericPropertiesWhichMayBeZero { get; } = new []
    {
        CasPropertyItemIds.SnrThreshold_dB,
        EnrPropertyItemIds.NoiseReductionRatio_dB_Per_dBSPL,
        MixedModePropertyItemIds.MicInputScale_dB,
        ProgramConfigPropertyItemIds.VolumeMax_dB,
        ProgramConfigPropertyItemIds.VolumeMin_dB,
    };
    
    /// <summary>
    /// Apply a custom profile to a program on this hearing aid
    /// </summary>
    /// <param name="data">Profile data to apply to the program</param>
    /// <param name="defaults">Used for getting default values for properties which are legally zero but which are set in the profile data as zero</param>
    /// <see cref="NumericPropertiesWhichMayBeZero"/>
    public void SetTuneupData(TuneupProgram data, EulearDefaults defaults)
    {
        // ProgramCode is set first so that the fitting's purpose accessor and any
        // ProgramCodeChanged handlers see the profile's code before any values are written.
        ProgramCode = data.ProgramCode;
        ProgramPropertyItem[StandardPropertyItemIds.ProgramEnabled].SetBool(true);
        
        // CAS points are copied in before the generic property loop. Touching fitting.Value here
        // also forces the lazy EulearFitting to be created against the amplifier module.
        fitting.Value.SetPropertyValues(data.CasParameters);

        foreach (var ds in data.EulearProperties)
        {
            PropertyItem targetItem;
            PropertyItem valueToWrite = ds;
            string identifierToCheckAgainstLegalZeros = null;
            if(ds is DatabaseSerialisedPropertyItem)
            {
                //DORRAVEL versions prior to 5.2 would serialise "foo.bar.SNR" as just "SNR". Test for this scenario and reset identifier to qualified
                var serialisedItem = ds as DatabaseSerialisedPropertyItem;
                targetItem = ProgramPropertyItem[serialisedItem.QualifiedIdentifier];
                // Only an exact decimal zero marks the item for the legal-zero check. A null
                // identifier means the value is written as supplied.
                identifierToCheckAgainstLegalZeros = serialisedItem.SerialisedValue==0.0M ? serialisedItem.QualifiedIdentifier : null;
            } 
            else if(ds is SerialisedPropertyItem)
            {
                //DORRAVEL versions prior to 5.2 would serialise "foo.bar.SNR" as just "SNR". Test for this scenario and reset identifier to qualified
                var serialisedItem = ds as SerialisedPropertyItem;
                targetItem = ProgramPropertyItem[serialisedItem.QualifiedIdentifier];
                // The serialised form is compared as the literal text "0", so spellings such as
                // "0.0" or "-0" are not caught and are written as they are.
                identifierToCheckAgainstLegalZeros = serialisedItem.SerialisedValue=="0" ? serialisedItem.QualifiedIdentifier : null;

            }
            else //none serialised property item.
            {
                // Items that are not serialised are looked up by their plain Identifier. The
                // serialised branches use QualifiedIdentifier instead.
                targetItem = ProgramPropertyItem[ds.Identifier];
            }

            // Items whose identifier has no matching property in this program are skipped without
            // an error.
            if (targetItem.IsNotNull())
            {
                // A deserialised zero is replaced by the program default only when the target is
                // numeric and its qualified identifier does not end with one of the identifiers in
                // NumericPropertiesWhichMayBeZero. Matching is by suffix, so a qualified
                // "x.y.SnrThreshold_dB" keeps its zero.
                if (targetItem is NumericPropertyItem && !string.IsNullOrEmpty(identifierToCheckAgainstLegalZeros) && !NumericPropertiesWhichMayBeZero.Any(p => identifierToCheckAgainstLegalZeros.EndsWith(p)))
                {
                    //there were bugs prior to 5.1 which would let you serialise / write thes values as zero. In these cases substitute the supplied zero with the default hardcodeo
                    var dpItem = defaults.ProgramDefaults[data.ProgramCode].FirstOrDefault(i => i.Key == identifierToCheckAgainstLegalZeros);
                    // A KeyValuePair returned by FirstOrDefault on no match has a null Key, which
                    // is how a missing default is detected here.
                    if (string.IsNullOrEmpty(dpItem.Key))
                        throw new InvalidOperationException("A deserialised zero value for " + identifierToCheckAgainstLegalZeros + " appears to be bad data, but no default value could be found");
                    valueToWrite = new SerialisedPropertyItem(dpItem.Key, dpItem.Value);
                }
                targetItem.SetValue(valueToWrite);
            }
        }

        //0.0.0.35: If you turn on DualMicMode, then put your HA in das mode, you then cannot go back to hom mode because you get a validation error.
        //0.0.0.35: This piece of code ensures that DualMicsMode can only be true when in homMode
        var dualMicMode = ProgramPropertyItem[WnrPropertyItemIds.WnrModule][WnrPropertyItemIds.DualMicModeEnabled];
        if(dualMicMode.IsNotNull())
        {
            // The input module counts as hom mode only when the chosen module is DDM or MCADM. For
            // any other module, dual mic mode is forced off.
            var inputModuleId = ProgramPropertyItem[StandardPropertyItemIds.InputModule].AsChoice().Value.ChoiceIdentifier;
            var inputModuleIsInHomMode = inputModuleId == DdmPropertyItemIds.DdmModule || inputModuleId == McadmPropertyItemIds.McadmModule;
            // This runs after every profile value is written, so a profile that enables dual mic
            // mode under another input module still ends with it false.
            dualMicMode.SetBool(dualMicMode.AsBool() & inputModuleIsInHomMode);
        }
    }

    private EulearFitting CreateEulearFitting()
    {
        return new EulearFitting(AmplifierModule, () => ProgramCode, ExplicitFftBinCount);
    }

    /// <summary>
    /// Access the targets / MPOs etc. of this program
    /// <para>Setting is allowed, but you must supply targets for all 11 programs</param>
    /// </summary>
    /// <remarks>The active values for REN, MPO and Max Gain depend upon the compression algorithm being used:
    /// SIED - REN only
    /// HC / KendallSIED - Max gains, MPOs and REN
    /// </remarks>
    public IFitting Fitting
    {
        get
        {
            if (AmplifierModule == null)
                return null;

            return fitting.Value;
        }
        set
        {
            if (value == null)
                throw new ArgumentNullException();

            if (value.FittingPurpose != ProgramCode)
                throw new ArgumentException("The assigned Fitting object's purpose must match the program code of the program");

            // Points are copied one frequency at a time into this program's own fitting. The
            // assigned object is not kept, so it must also implement IDictionary<int,
            // IFittingPoint>.
            foreach (var fp in ((IDictionary<int, IFittingPoint>)value).Values)
                Fitting.SetPoint(fp);
        }
    }

    /// <summary>
    /// Applies an Enhancement to the HearingAid's programs in accordance with the following rules:
    /// <para>For each program:</para>
    /// <para>GAIN values are applied into the approriate Eulear properties 
    /// If the GAIN intended is a subset of the overall GAIN response, the subset is applied into all known appropriate places</para>
    /// <para>MPOs and Max Gains are applied into all Eulear properties which equal the old Max value</para>
    /// <para>Compression Starts are applied into all threshold properties individually</para>
    /// Max Gains and MPOs are constrained between [-20, 24dB*ref bin count / the number of FFT bins in the current PP8+ DSP]
    /// Compression Starts are constrained between [0,110 dB]
    /// </param>
    public void ApplyEnhancement(ProgramEnhancement e)
    {
        // Each enhancement step reads the current fitting and writes the resulting point before
        // the next step runs, so the steps build on each other.
        foreach (var enhancement in e)
            Fitting.SetPoint(enhancement.Apply(Fitting));

        // Only the latest enhancement is remembered. Applying two in a row means removal undoes
        // only the second.
        AppliedEnhancement = e;        
    }

    public int BiggestMaxGain { 
        get
        {
            return (Fitting as EulearFitting).BiggestMaxGain;
        }
    }

    public int BiggestMOL
    {
        get
        {
            //This can be a huge number so return an equivalent without bin-width compensation
            return (Fitting as EulearFitting).BiggestMol;
        }
    }

    public ProgramEnhancement AppliedEnhancement
    {
        get
        {
            return _appliedEnhancement;
        }
        set { _appliedEnhancement = value; }
    }

    /// <summary>
    /// Removes the currently applied enhancement, returning the program to the state it was in prior to fitting the enhancement
    /// </summary>
    public void RemovePrevEnhancement()
    {
        // The inverse is applied through ApplyEnhancement, which sets AppliedEnhancement to the
        // inverse. The following line clears it again.
        if (AppliedEnhancement != null)
            ApplyEnhancement(AppliedEnhancement.GetInverse());

        AppliedEnhancement = null;
    }

    /// <summary>
    /// Writes the program to the Eulear Device via the amplifier module action: AMP.ACTION.30
    /// The program must first be selected into position with a call to HearingAid.SelectProgram
    /// </summary>
    internal void WriteToEEPROM()
    {
        Write(WriteProgramAndStartupDelayActionIds.Action, WriteProgramAndStartupDelayActionIds.ProgramIndexToWrite);
    }

    /// <summary>
    /// Writes the program to the Eulear Device via the amplifier module action: AMP.ACTION.32
    /// The program must first be selected into position with a call to HearingAid.SelectProgram
    /// </summary>
    internal void WriteToRAM()
    {
        Write(WriteProgramToRamActionIds.Action, WriteProgramToRamActionIds.ProgramIndexToWrite);
    }

    void Write(string writeActionIdentifier, string indexAction)
    {
        // Programs on every marketing model except Tinnitus have AutoSwitchProgramIndex reset to
        // "0" before each write.
        if (Parent.PlatformModel.MarketingModel != MarketingModel.Tinnitus)
            Parent.EulearDevice.Properties[StandardPropertyItemIds.Programs][StandardPropertyItemIds.AutoSwitchProgramIndex].SetById("0");

        var writeProgramAction = Parent.EulearDevice.Actions[writeActionIdentifier];
        // The action takes a 0-based index. For example, program 1 writes index 0.
        writeProgramAction[indexAction].AsNumeric().Value = ProgramNumber - 1;
        Parent.ExecuteEulearAction(writeProgramAction.Identifier);
    }

    public IEnumerable<KeyValuePair<string, PropertyItem>> GetEulearProperties(bool includeRootIdentifier)
    {
        // Flattened keys are prefixed with "Programs.<index>" only when a root identifier is
        // requested.
        return ProgramPropertyItem.Flatten(includeRootIdentifier ? (StandardPropertyItemIds.Programs + "." + ProgramPropertyItem.Identifier) : string.Empty);
    }

    private IEnumerable<ProfileDataPoint> GetModuleParams(SessionXML serialiser)
    {
        return serialiser.SerialiseProgramProperties(ProgramPropertyItem);
    }

    /// <summary>
    /// Serialise the Program and create a ProfileDataset instance which can be persisted
    /// </summary>
    /// <param name="serialiser">
    /// The SessionXML instance to use for file format serialisation. MUST be the same instance which was used to 
    /// file format deserialise the program being serialised into the ProfileDataset instance into which it is inserted
    /// </param>
    /// <returns></returns>
    public ProfileDataset AsProfileDataset(SessionXML serialiser)
    {
        return new ProfileDataset()
        {
            Ear = Ear,
            
            ProfileLabel = ProgramCode, 
            ProfileNumber = ProgramNumber-1, 
            TubeCode = Parent.Tube.TubeId, 
            
            Items = fitting.Value.GetSerialisableCasProperties().Select(SessionXML.SerialiseCasPropertyAsProfileDataPoint).Aggregate((prev,cur)=> prev.Concat(cur)).Concat(GetModuleParams(serialiser)).ToArray()
        };
    }
    
    /// <summary>
    /// Interface to allow all CAS properties to be accessed
    /// </summary>
    class EulearFitting : IFitting, IDictionary<int, IFittingPoint>
    {
        readonly BinCompensationCalculator CompensationCalculator;
        PointsPropertyItem AudibilityTargetsProperty;
        PointsPropertyItem ComfortTargetsProperty;
        PointsPropertyItem MaximumOutputLimitProperty;
        PointsPropertyItem MaximumGainProperty;
        PointsPropertyItem MinimumGainProperty;

        Func<ProgramCode> PurposeAccessor = () => ProgramCode.Fit;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="casModule">The container modue for the CAS parameters</param>
        /// <param name="purposeAccessor">
        /// An accessor to access the instance's associated ProgramCode property. 
        /// The prgram purpose is a circular dependency on this interface, and as a result the object needed to be injected to resolve this circular dependency.
        /// </param>
        /// <param name="numberOfFftBinCount"></param>
        public EulearFitting(PropertyItem casModule, Func<ProgramCode> purposeAccessor, int numberOfFftBinCount)
        {
            if(purposeAccessor == null)
                throw new ArgumentNullException("purposeAccessor");
            if(casModule==null)
                throw new ArgumentNullException("casModule");

            try
            {
                // The accessor is called once so that a throwing delegate fails here instead of on
                // the first use of FittingPurpose.
                purposeAccessor();
            }
            catch (Exception e)
            {
                throw new ArgumentException("EulearFitting was instantiated with a purposeAccessor which throws", e);
            }
            PurposeAccessor = purposeAccessor;

            AudibilityTargetsProperty = casModule[CasPropertyItemIds.AudibilityTargets_dBSPL].AsPoints();
            ComfortTargetsProperty = casModule[CasPropertyItemIds.ComfortTargets_dBSPL].AsPoints();
            MaximumOutputLimitProperty = casModule[CasPropertyItemIds.MaximumOutputLimits_dBSPL].AsPoints();
            MaximumGainProperty = casModule[CasPropertyItemIds.MaximumGains_dB].AsPoints();
            MinimumGainProperty = casModule[CasPropertyItemIds.MinGains_dB].AsPoints();
            
            // AsPoints yields null when an item is not a points property. All five vectors must
            // exist for SetPoint and TryGetValue to index them.
            if(AudibilityTargetsProperty == null || ComfortTargetsProperty == null || MaximumOutputLimitProperty == null ||  MaximumGainProperty == null || MinimumGainProperty == null)
                throw new InvalidOperationException("Could not obtain CAS parameters from Eulear");

            // Targets and output limits are stored at the device's bin width, and
            // CompensationCalculator converts between that width and the reference bin width used
            // by this API. Gains are not converted.
            CompensationCalculator = BinCompensationCalculator.FromCasModule(casModule, numberOfFftBinCount);
        }

        public ProgramCode FittingPurpose { get { return PurposeAccessor(); } }

        public IFitting AsDifferentPurpose(ProgramCode purpose)
        {
            throw new NotSupportedException();
        }

        IReadOnlyDictionary<int, int> IFitting.AudibilityTargets
        {
            get { return this.ToDictionary(kv=>kv.Key, kv=>kv.Value.AudibilityTarget); }
        }

        IReadOnlyDictionary<int, int> IFitting.ComfortTargets
        {
            get { return this.ToDictionary(kv => kv.Key, kv => kv.Value.ComfortTarget); }
        }

        IReadOnlyDictionary<int, int> IFitting.MaxGains
        {
            get { return this.ToDictionary(kv => kv.Key, kv => kv.Value.MaximumGain); }
        }

        IReadOnlyDictionary<int, int> IFitting.MaxOutputLimits
        {
            get { return this.ToDictionary(kv => kv.Key, kv => kv.Value.MaximumOutputLimit); }
        }

        IReadOnlyDictionary<int, int> IFitting.MinGains
        {
            get { return this.ToDictionary(kv => kv.Key, kv => kv.Value.MinimumGain); }
        }

        public int BiggestMaxGain
        {
            get
            {
                // Max gains are not bin-width compensated, so the raw maximum is returned,
                // truncated toward zero.
                return (int)MaximumGainProperty.Value.Max(p => p.Y);
            }
        }

        public int BiggestMol
        {
            get
            {
                // Each output limit is converted to the reference bin width before taking the
                // maximum, so the result is comparable with the values TryGetValue returns.
                return MaximumOutputLimitProperty.Value.Max(p => CompensationCalculator.ToReferenceBinWidth((int)p.X, p.Y));
            }
        }

        public void SetPoint(IFittingPoint value)
        {
            // IndexOf returns -1 for a frequency that is not a fitting frequency, and the indexing
            // below then fails. Each points vector must be ordered the same way as
            // FittingFrequencies.
            var idx = DORRAVEL.InfoPredict.Fitting.FittingFrequencies.IndexOf(value.Frequency);
            AudibilityTargetsProperty.Value[idx].Y = CompensationCalculator.ToSourceBinWidth(value.Frequency, value.AudibilityTarget);
            ComfortTargetsProperty.Value[idx].Y = CompensationCalculator.ToSourceBinWidth(value.Frequency, value.ComfortTarget);
            MaximumOutputLimitProperty.Value[idx].Y = CompensationCalculator.ToSourceBinWidth(value.Frequency, value.MaximumOutputLimit);
            // Gains are stored as given, without bin-width conversion.
            MinimumGainProperty.Value[idx].Y = value.MinimumGain;
            MaximumGainProperty.Value[idx].Y = value.MaximumGain;
        }


        public bool ContainsKey(int key)
        {
            return Keys.Contains(key);
        }

        public ICollection<int> Keys
        {
            get { return DORRAVEL.InfoPredict.Fitting.FittingFrequencies; }
        }

        public bool TryGetValue(int key, out IFittingPoint value)
        {
            var idx = DORRAVEL.InfoPredict.Fitting.FittingFrequencies.IndexOf(key);

            if (idx < 0)
            {
                value = null;
                return false;
            }

            //Remove bin-width compensation required to use this API within with Eulear internals
            value = new FittingPoint(key, 
                CompensationCalculator.ToReferenceBinWidth(key, AudibilityTargetsProperty.Value[idx].Y), 
                CompensationCalculator.ToReferenceBinWidth(key, ComfortTargetsProperty.Value[idx].Y), 
                (int)MaximumGainProperty.Value[idx].Y, 
                CompensationCalculator.ToReferenceBinWidth(key, MaximumOutputLimitProperty.Value[idx].Y), FittingPurpose,
                (int)MinimumGainProperty.Value[idx].Y);

            return true;
        }
        
        /// <summary>
        /// Serialise a snapshot of the underlying data items as PointsPropertyItems.
        /// Serialisation of the underlying data items themselves is not supported due to the way the polled API state model works
        /// </summary>
        /// <returns></returns>
        public IEnumerable<PointsPropertyItem> GetSerialisableCasProperties()
        {   //Internal consistency of bin counts is guaranteed, so we don't need to compensate now
            // New collections are built so the snapshot does not share vectors with the live
            // properties. The gain properties are returned as the live items themselves.
            PointsPropertyItem targets = new PointsPropertyItem(AudibilityTargetsProperty.Identifier, new PointCollection());
            PointsPropertyItem comforts = new PointsPropertyItem(ComfortTargetsProperty.Identifier, new PointCollection());
            PointsPropertyItem mol = new PointsPropertyItem(MaximumOutputLimitProperty.Identifier, new PointCollection());
            
            foreach (var v in this.Values)
            {
                // Values are already converted to the reference width by TryGetValue, so they are
                // stored without further compensation.
                targets.Value.Add(new Point2D(v.Frequency, v.AudibilityTarget));
                comforts.Value.Add(new Point2D(v.Frequency, v.ComfortTarget));
                mol.Value.Add(new Point2D(v.Frequency, v.MaximumOutputLimit));
            }
            return new [] { targets, comforts, mol, MaximumGainProperty, MinimumGainProperty };
        }

        /// <summary>
        /// Updates the supplied instance's property values with the supplied values. The values are assumed to have been systematically adjusted to their desired values</val>
        /// </summary>
        /// <param name="casParameters"></param>
        internal void SetPropertyValues(IEnumerable<PointsPropertyItem> casParameters)
        {
            //When setting the value, the instance was created by deserialising the XML.
            //Eulear uses byRef accessors/setters to ensure that the vectors stored within a points property item's Value as properly used references somewhere within the property value collection. This framework does not.
            //To update this association, we need to copy the values across into it.
            foreach (var targetValues in new[] { AudibilityTargetsProperty, ComfortTargetsProperty, MaximumOutputLimitProperty })
            {
                // Single throws unless exactly one supplied item has each identifier, so all five
                // CAS vectors must be present in casParameters.
                var deserialisedValues = casParameters.Single(item => item.Identifier == targetValues.Identifier);
                // Clearing and refilling keeps the same collection instance that the amplifier
                // module references, instead of replacing it.
                targetValues.Value.Clear();
                // Supplied values are at the reference width and are converted to the device
                // width. X and Y are truncated to int first.
                targetValues.Value.AddRange(deserialisedValues.Value.Select(p => new Point2D(p.X, CompensationCalculator.ToSourceBinWidth((int)p.X, (int)p.Y))));
            }

            foreach (var targetValues in new[] { MaximumGainProperty, MinimumGainProperty })
            {
                var deserialisedValues = casParameters.Single(item => item.Identifier == targetValues.Identifier);
                targetValues.Value.Clear();
                targetValues.Value.AddRange(deserialisedValues.Value);
            }
        }

        public ICollection<IFittingPoint> Values
        {
            get
            {
                // A fresh list is built on every call, so edits to it do not reach the device.
                return Keys.Select(freq => this[freq]).ToList();
            }
        }

        public IFittingPoint this[int key]
        {
            get 
            {
                IFittingPoint p;
                if (!TryGetValue(key, out p))
                    throw new KeyNotFoundException();
                return p;
            }
            set 
            {
                // The key must equal the point's frequency, so a point cannot be written under
                // another frequency.
                if(key != value.Frequency)
                    throw new ArgumentException("Specified index does not agree with the value's Frequency property");
                
                SetPoint(value);
            }
        }

        public void CopyTo(KeyValuePair<int, IFittingPoint>[] array, int arrayIndex)
        {
            // The copy is a snapshot taken through the enumerator, one entry per fitting
            // frequency.
            this.ToArray().CopyTo(array, arrayIndex);
        }

        public int Count { get { return Keys.Count; } }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public IEnumerator<KeyValuePair<int, IFittingPoint>> GetEnumerator()
        {
            foreach (var freq in Keys)
                yield return new KeyValuePair<int, IFittingPoint>(freq, this[freq]);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        bool ICollection<KeyValuePair<int, IFittingPoint>>.Contains(KeyValuePair<int, IFittingPoint> item)
        {
            // Equality depends on how IFittingPoint implements Equals, because each lookup builds
            // a new point.
            return ContainsKey(item.Key) && this[item.Key].Equals(item.Value);
        }

        void ICollection<KeyValuePair<int, IFittingPoint>>.Add(KeyValuePair<int, IFittingPoint> item)
        {
            // The key set is fixed to the fitting frequencies, so adding, removing and clearing
            // are refused.
            throw new NotImplementedException("Collection is immutable");
        }

        void IDictionary<int, IFittingPoint>.Add(int key, IFittingPoint value)
        {
            throw new NotImplementedException("Collection is immutable");
        }

        void ICollection<KeyValuePair<int, IFittingPoint>>.Clear()
        {
            throw new NotImplementedException("Collection is immutable");
        }

        bool ICollection<KeyValuePair<int, IFittingPoint>>.Remove(KeyValuePair<int, IFittingPoint> item)
        {
            throw new NotImplementedException("Collection is immutable");
        }

        bool IDictionary<int, IFittingPoint>.Remove(int key)
        {
            throw new NotImplementedException("Collection is immutable");
        }
    }
}
}
