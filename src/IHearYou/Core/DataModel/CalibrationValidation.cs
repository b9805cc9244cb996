using System;
using System.Collections.Generic;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.Utilities;
using PropertyItemIds = TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds;

namespace DORRAVEL.IHearYou.Core.DataModel
{
    /// <summary>
    /// Represents the results of validating some Calibration data
    /// </summary>
    public abstract class CalibrationValidation
    {
        /// <summary>
        /// This is true only when every check for the detected chip family passes.
        /// </summary>
        public abstract bool IsCalibrationValid { get; }
        /// <summary>
        /// This is null when the data is valid. Otherwise it names the first value found out of
        /// range.
        /// </summary>
        public abstract string CalibrationValidationFailureMessage { get; }

        /// <summary>
        /// Represents a failed CalibrationValidation
        /// </summary>
        public class CalibrationValidationException : Exception
        {
            /// <summary>
            /// The constructor is internal, so code outside this assembly gets these exceptions
            /// only through CreateException.
            /// </summary>
            internal CalibrationValidationException(CalibrationValidation validation)
                : base(validation.CalibrationValidationFailureMessage)
            { }
        }

        /// <summary>
        /// The constructor is private, so only the nested implementations can derive from this
        /// class. Validate is therefore the only way callers get an instance.
        /// </summary>
        private CalibrationValidation(PropertyGroup calibrationProperty)
        {
            ModuleProperty = calibrationProperty;
        }

        /// <summary>
        /// The exception takes the current failure message. If this is called on a valid result,
        /// that message is null.
        /// </summary>
        public CalibrationValidationException CreateException() => new CalibrationValidationException(this);

        /// <summary>
        /// The calibration property group being validated
        /// </summary>
        protected PropertyGroup ModuleProperty { get; }

        #region Implementations

        /// <summary>
        /// Validation for Wolverine (and Malamute) calibration data
        /// </summary>
        private class WolverineCalibrationValidation : CalibrationValidation
        {
            public WolverineCalibrationValidation(PropertyGroup calibrationProperty)
                : base(calibrationProperty)
            {
            }

            /// <summary>
            /// The error between the measured output gains and the cal references should be small
            /// </summary>
            private bool IsOutputCalValid => OutputCals.All(cal => Math.Abs(cal) < 50m);

            /// <summary>
            /// The error between the measured gain gains and the cal references should be small
            /// </summary>
            private bool IsGainCalValid => GainCals.All(cal => Math.Abs(cal) < 50m);

            /// <summary>
            /// The output cal reference value should be within a certain range
            /// </summary>
            private bool IsOutputCalReferenceValid => OutputCalReference > -150m && OutputCalReference < -50m;

            /// <summary>
            /// The gain cal reference value should be within a certain range
            /// </summary>
            private bool IsGainCalReferenceValid => GainCalReference > -50m && GainCalReference < 50m;

            /// <summary>
            /// The micDelay value should be within a certain range
            /// </summary>
            private bool IsMicDelayValid => IsMicDelayWithinRange(MicDelay_us);

            /// <summary>
            /// The mic sensitivity difference value should be within a certain range
            /// </summary>
            private bool IsMicSensitivityValid => MicSensitivityDifference > -10m && MicSensitivityDifference < 10m;

            /// <summary>
            /// The telecoil sensitivity value should be within a certain range
            /// </summary>
            private bool IsTelecoilSensitivityValid => IsTelecoilSensitivityWithinRange(TelecoilSensitivity);

            /// <summary>
            /// The feedback canceller bulk delay value should be within a certain range
            /// </summary>
            private bool IsFbcBulkDelayValid => FeedbackCancellerBulkDelay > 0;

            /// <summary>
            /// The checks run in the same order as the failure message checks and stop at the first
            /// false. Keep the two lists in step, so an invalid result always has a message. Each
            /// property re-reads the property group on every access.
            /// </summary>
            public override bool IsCalibrationValid =>
                   IsOutputCalValid
                && IsGainCalValid
                && IsOutputCalReferenceValid
                && IsGainCalReferenceValid
                && IsMicDelayValid
                && IsMicSensitivityValid
                && IsTelecoilSensitivityValid
                && IsFbcBulkDelayValid;

            public override string CalibrationValidationFailureMessage
            {
                get
                {
                    // The first failing check decides the message, so later failures are not
                    // reported. The message is null only when every check passes. A failing output
                    // cal is named before a failing gain cal.
                    if (!IsOutputCalValid) return "An output calibration value is out of range";
                    if (!IsGainCalValid) return "A gain calibration value is out of range";
                    if (!IsOutputCalReferenceValid) return GetErrorMessage("Output calibration reference", OutputCalReference);
                    if (!IsGainCalReferenceValid) return GetErrorMessage("Gain calibration reference", GainCalReference);
                    // MicDelay_us is the stored value divided by 10, so a stored 455 reads as 45.5
                    // and the message shows "45.5µs". The range check in IsMicDelayWithinRange
                    // sees the same scaled value.
                    if (!IsMicDelayValid) return GetErrorMessage("Mic-delay", MicDelay_us.ToString() + "\u00b5s");
                    // MicSensitivityDifference is also the stored value divided by 10. A stored
                    // -85 reads as -8.5, which lies inside the open range -10 to 10.
                    if (!IsMicSensitivityValid) return GetErrorMessage("Mic sensitivity difference", MicSensitivityDifference);
                    if (!IsTelecoilSensitivityValid) return GetErrorMessage("Telecoil sensitivity", TelecoilSensitivity);
                    // This check has only a lower bound. Any positive number of samples passes,
                    // and zero fails.
                    if (!IsFbcBulkDelayValid) return GetErrorMessage("Feedback canceller bulk delay", FeedbackCancellerBulkDelay);
                    else return null;
                }
            }

            #region Cal data

            /// <summary>
            /// The output cal data as numeric values
            /// </summary>
            public IEnumerable<decimal> OutputCals => ModuleProperty["1"].AsNumericCollection().Values;

            /// <summary>
            /// The gain cal data as numeric values
            /// </summary>
            public IEnumerable<decimal> GainCals => ModuleProperty["2"].AsNumericCollection().Values;

            /// <summary>
            /// The cal reference value (Vrms)
            /// </summary>
            public decimal OutputCalReference => ModuleProperty["3"].AsNumericCollection().Values[0];

            /// <summary>
            /// The gain reference value (dB)
            /// </summary>
            public decimal GainCalReference => ModuleProperty["4"].AsNumericCollection().Values[0];
            
            /// <summary>
            /// The mic delay value (in units of 0.1us)
            /// </summary>
            public decimal MicDelay_us => ModuleProperty["5"].AsNumericCollection().Values[0] / 10;
            
            /// <summary>
            /// The mic sensitivity difference value (in units of 0.1dB)
            /// </summary>
            public decimal MicSensitivityDifference => ModuleProperty["6"].AsNumericCollection().Values[0] / 10;
            
            /// <summary>
            /// The telecoil sensitivity value (in units of dB)
            /// </summary>
            public decimal TelecoilSensitivity => ModuleProperty["7"].AsNumericCollection().Values[0];
            
            /// <summary>
            /// The feedback canceller bulk delay (in units of samples)
            /// </summary>
            public decimal FeedbackCancellerBulkDelay => ModuleProperty["9"].AsNumericCollection().Values[0];

            #endregion
        }

        /// <summary>
        /// Validation for Ezairo calibration data
        /// </summary>
        private class EzairoCalibrationValidation : CalibrationValidation
        {
            public EzairoCalibrationValidation(PropertyGroup calibrationProperty)
                : base(calibrationProperty)
            {
            }

            /// <summary>
            /// The difference between the pairs of front input cal and output cal values should be small (<100)
            /// </summary>
            private bool IsCalDifferenceValid => FrontInputCals.Zip(OutputCals, (front, output) => front.Y + output.Y).All(difference => Math.Abs(difference) < 100m);

            /// <summary>
            /// The telecoil sensitivity value should be within a certain range
            /// </summary>
            private bool IsTelecoilSensitivityValid => IsTelecoilSensitivityWithinRange(TelecoilSensitivity);

            /// <summary>
            /// The micDelay value should be within a certain range
            /// </summary>
            private bool IsMicDelayValid => IsMicDelayWithinRange(MicDelay_us);

            /// <summary>
            /// The feedback canceller bulk delay value should be within a certain range
            /// </summary>
            private bool IsFbcBulkDelayValid => FbcBulkDelay_us > 0 && FbcBulkDelay_us < 1000;

            /// <summary>
            /// The cal difference pairs the front input and output points by position, using Zip.
            /// Extra points in the longer collection are never checked. If either collection is
            /// empty, the check passes. Each pair adds the two Y values, so 60 and -45 give 15,
            /// which passes because its magnitude is below 100.
            /// </summary>
            public override bool IsCalibrationValid =>
                   IsCalDifferenceValid
                && IsTelecoilSensitivityValid
                && IsMicDelayValid
                && IsFbcBulkDelayValid;

            public override string CalibrationValidationFailureMessage
            {
                get
                {
                    // This message does not say which pair failed or by how much. It is reported
                    // before every other Ezairo check.
                    if (!IsCalDifferenceValid) return "The difference between input- and output-cals was too large";
                    if (!IsTelecoilSensitivityValid) return GetErrorMessage("Telecoil sensitivity", TelecoilSensitivity);
                    if (!IsMicDelayValid) return GetErrorMessage("Mic delay", MicDelay_us.ToString() + "\u00b5s");
                    // The bulk delay here is in microseconds and must be strictly between 0 and
                    // 1000. The Wolverine check, by contrast, counts samples and has no upper
                    // bound.
                    if (!IsFbcBulkDelayValid) return GetErrorMessage("Feedback canceller bulk delay", FbcBulkDelay_us.ToString() + "\u00b5s");
                    else return null;
                }
            }

            #region Cal data

            /// <summary>
            /// The front input power-stage cal data as numeric string values of the form "x:y" (x is database value, y is cal value)
            /// </summary>
            public IEnumerable<Point2D> FrontInputCals => ModuleProperty[PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.FrontInput_dB].AsPoints().Value;

            /// <summary>
            /// The output power-stage cal data as numeric string values of the form "x:y" (x is database value, y is cal value)
            /// </summary>
            public IEnumerable<Point2D> OutputCals => ModuleProperty[PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.Output_dB].AsPoints().Value;

            /// <summary>
            /// The rear input cal data as a single numeric value
            /// </summary>
            public decimal RearInput => ModuleProperty[PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.RearInput_dB].AsNumeric().Value;

            /// <summary>
            /// The mic delay value (us)
            /// </summary>
            public decimal MicDelay_us => ModuleProperty[PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.MicDelay_us].AsNumeric().Value;

            /// <summary>
            /// The telecoil sensitivity value (dB)
            /// </summary>
            public decimal TelecoilSensitivity => ModuleProperty[PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.TelecoilSensitivity_dB].AsNumeric().Value;

            /// <summary>
            /// The feedback canceller bulk delay (us)
            /// </summary>
            public decimal FbcBulkDelay_us => ModuleProperty[PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.FbcBulkDelay_us].AsNumeric().Value;

            #endregion
        }

        #endregion

        /// <summary>
        /// Validate the provided <see cref="PropertyGroup" /> to verify that it represents
        /// valid calibration data
        /// </summary>
        /// <param name="calibrationProperty">the property for the IHY app-level Calibration group, found in the root module's children</param>
        /// <returns></returns>
        public static CalibrationValidation Validate(PropertyGroup calibrationProperty)
        {
            // Null is rejected before the identifier is read, because the identifier check
            // dereferences the group.
            if (calibrationProperty == null) throw new ArgumentNullException();
            // Only the calibration module group is accepted. Any other group fails here, before
            // the format is detected.
            if (calibrationProperty.Identifier != PropertyItemIds.Framework.StandardPropertyItemIds.CalibrationModule)
                throw new ArgumentException($"Property group had the identifier \"{calibrationProperty.Identifier}\" rather than the expected {PropertyItemIds.Framework.StandardPropertyItemIds.CalibrationModule}");

            // Wolverine (and Malamute), use '1' for the output cal
            if (calibrationProperty.HasChildPropertyItem("1"))
            {
                // Wolverine is tested first. A group that has both "1" and FrontInput_dB is
                // therefore validated as Wolverine data.
                return new WolverineCalibrationValidation(calibrationProperty);
            }

            // Ezairo, uses 'FrontInput_dB' for the front input cal
            if (calibrationProperty.HasChildPropertyItem(PropertyItemIds.Framework.CalibrationScheme2PropertyItemIds.FrontInput_dB))
            {
                // Ezairo is chosen only when "1" is absent and the front input item is present.
                return new EzairoCalibrationValidation(calibrationProperty);
            }

            // A calibration group holding neither marker item is rejected rather than treated as
            // valid.
            throw new ArgumentException("The calibration property was not of a recognised format");
        }

        #region Common helpers

        /// <summary>
        /// The mic delay measurements seem to vary to some extent, so use some extra tolerance on the limits
        /// </summary>
        protected static bool IsMicDelayWithinRange(decimal micDelay_us) => micDelay_us > 0 && micDelay_us < 200;

        /// <summary>
        /// The telecoil sensitivity should be between -10 and +100 dB
        /// </summary>
        protected static bool IsTelecoilSensitivityWithinRange(decimal telecoilSensitivity_dB) => telecoilSensitivity_dB > -10 && telecoilSensitivity_dB < 100;

        /// <summary>
        /// Build an out-of-range message for a property value
        /// </summary>
        /// <returns>An error message</returns>
        private string GetErrorMessage(string property, decimal value) => GetErrorMessage(property, value.ToString());
        /// <summary>
        /// The message has the form: Telecoil sensitivity value "120" is out of range. Decimal
        /// values are formatted with the current culture's ToString.
        /// </summary>
        private string GetErrorMessage(string property, string value) => property + " value \"" + value + "\" is out of range";

        #endregion

        public class CalibrationException : Exception
        {
            /// <summary>
            /// A null or empty message falls back to a fixed text, so the exception always carries
            /// some description.
            /// </summary>
            public CalibrationException(string message) : base(string.IsNullOrEmpty(message) ? "Calibration was not valid" : message) { }
        }
    }

    /// <summary>
    /// Encapsulates the calibration offset for the output and gain
    /// </summary>
    public struct CalOffset
    {
        /// <summary>
        /// construct a new calibration descriptor
        /// </summary>
        /// <param name="output"></param>
        /// <param name="gain"></param>
        public CalOffset(int output, int gain)
        {
            // Any int is accepted for either offset, with no range check.
            Output = output;
            Gain = gain;
        }

        /// <summary>
        /// The output offset, in dB
        /// </summary>
        public int Output { get; }

        /// <summary>
        /// The gain offset, in dB
        /// </summary>
        public int Gain { get; }
        
        /// <summary>
        /// The input offset, derived as <see cref="Gain"/> minus <see cref="Output"/>
        /// </summary>
        public int Input => Gain - Output;

        /// <inheritdoc/>
        public override string ToString() => $"Output:{Output}, Gain:{Gain}";

        /// <summary>
        /// Add the respective properties of two <see cref="CalOffset"/> objects
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static CalOffset operator +(CalOffset x, CalOffset y) => new CalOffset(x.Output + y.Output, x.Gain + y.Gain);

        /// <summary>
        /// Negate a <see cref="CalOffset"/>
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static CalOffset operator -(CalOffset x) => new CalOffset(-x.Output, -x.Gain);

        /// <summary>
        /// Subtract the respective properties of two <see cref="CalOffset"/> objects
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static CalOffset operator -(CalOffset x, CalOffset y) => x + -y;

        /// <summary>
        /// Is every part of <paramref name="x"/> exactly the same as <paramref name="y"/>
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static bool operator ==(CalOffset x, CalOffset y) => x.Output == y.Output && x.Gain == y.Gain;

        /// <summary>
        /// Is any part of <paramref name="x"/> different from the same part of <paramref name="y"/>
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static bool operator !=(CalOffset x, CalOffset y) => !(x == y);

        /// <summary>
        /// Whether the provided object is a <see cref="CalOffset"/> equal to this instance
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Both null and objects of other types compare unequal. The type test also guards the
            // unboxing cast below.
            if (obj == null) return false;
            if (!(obj is CalOffset)) return false;
            // Equality compares Output and Gain only. Input is derived from them, so it needs no
            // separate comparison.
            return this == (CalOffset)obj;
        }

        /// <summary>
        /// A hash code for this instance
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode() => (Output * 256 + Gain).GetHashCode();
    }
}
