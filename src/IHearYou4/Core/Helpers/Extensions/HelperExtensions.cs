/*
 * Derives volumes from fittings and writes volume changes to a hearing aid's live program. Changes
 * are made by mapping every fitting value through the live profile's validation context, building
 * a new fitting with the same purpose and writing it to RAM.
 */
using DORRAVEL.InfoPredict;
using DORRAVEL.InfoPredict.Adjustment;
using DORRAVEL.IHearYou.Core.DataModel;
using System.Linq;
using DORRAVEL.Models.Fitting;
using System;

namespace DORRAVEL.IHearYou4.Core.Helpers.Extensions
{
	public static class HelperExtensions
	{
		public static int Volume(this IFitting fitting)
		{
			// Volume is the highest comfort target across the fitting's values; Max throws on an
			// empty fitting.
			return fitting.Values.Max(p => p.ComfortTarget);
		}

		public static int MinVolume(this HearingAid hearingAid)
		{
			return hearingAid.LiveProfile.GreatestPossibleVolume(-1);
		}

		public static int MaxVolume(this HearingAid hearingAid)
		{
			return hearingAid.LiveProfile.GreatestPossibleVolume(1);
		}

		/// <summary>
		/// The step is applied to originalFitting, not the current live fitting, so repeated calls
		/// with growing change values do not add up. The same amount goes into both fields of the
		/// adjustment.
		/// </summary>
		public static void MakeUpdatesToVolume(this HearingAid hearingAid, IFitting originalFitting, int change)
		{
			hearingAid.UpdateWithFitting(originalFitting.AdjustedFittingForAdjustment(new FittingAdjustment(change, change),
				hearingAid.LiveProfile.FittingValidationContext));
		}

		public static void UpdateWithFitting(this HearingAid hearingAid, IFitting newFitting)
		{
            // The live profile must hold the new fitting before the write, because
            // WriteProgramToRAM is given the live profile.
            hearingAid.LiveProfile.Fitting = newFitting;
            hearingAid.WriteProgramToRAM(hearingAid.LiveProfile);
		}

		static IFitting AdjustedFittingForAdjustment(this IFitting fitting, FittingAdjustment adjustment, FittingValidationContext validationContext)
		{
			return new Fitting(fitting.Values.Select(p => validationContext.PerformAdjustment(p, adjustment)), fitting.FittingPurpose);
		}

		static int GreatestPossibleVolume(this ProgramData program, int sign)
		{
            // Math.Sign reduces any positive sign to +1000 and any negative to -1000; a zero sign
            // gives no change, so the current volume is returned. The result is the volume after
            // that large step has passed through PerformAdjustment.
            var change = Math.Sign(sign) * 1000;

            return program.Fitting.AdjustedFittingForAdjustment(new FittingAdjustment(change, change), program.FittingValidationContext).Volume();
		}
	}
}
