/*
 * Turns marketing models and tube types into display labels, using fixed labels for listed models
 * and tube families and the value's ToString otherwise.
 */
using DORRAVEL.Models.Device;
using DORRAVEL.Models.Fitting;

namespace DORRAVEL.IHearYou4.Core.Helpers.Extensions
{
	public static class UIStrings
	{
		public static string UIString(this MarketingModel marketingModel)
		{
			switch (marketingModel)
			{
				case MarketingModel.E10: return "SIE-10";
				case MarketingModel.X3A: return "BTE-64";
				case MarketingModel.E64: return "SIE-64";
				case MarketingModel.E64Plus: return "SIE-64 Plus";
				case MarketingModel.E32: return "SIE-32";
                case MarketingModel.X6A_Retail: return "Opus";
				default: return marketingModel.ToString();
			}
		}

		/// <summary>
		/// Family labels are used only when groupReceiverInEarCodes is true; otherwise, or for a
		/// family not listed, the individual tube's ToString is shown.
		/// </summary>
		public static string UIString(this Tube tube, bool groupReceiverInEarCodes)
		{
			if (groupReceiverInEarCodes)
			{
                switch (tube.Family)
                {
                    case TubeFamily.HF: return "HF (0-4)";
                    case TubeFamily.N: return "N2 / N3";
					case TubeFamily.P: return "P (0-3)";
                    case TubeFamily.F: return "(0-2) FP";
                    case TubeFamily.M: return "(0-2) M";
                    case TubeFamily.B: return "(0-2) B";
					default: return tube.ToString();
				}
			}

			return tube.ToString();
		}
	}
}
