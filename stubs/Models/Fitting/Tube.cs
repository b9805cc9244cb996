// Stand-in for the maker's DORRAVEL.Models library (not served): tubes (family and size) and the table of sizes per family.
using System;
using System.Collections.Generic;

namespace DORRAVEL.Models.Fitting
{
    /// <summary>
    /// Tube or receiver family. <see cref="Unknown"/> is 0, so <c>default(Tube)</c> is an unknown tube.
    /// </summary>
    public enum TubeFamily
    {
        Unknown = 0,
        BiggsBored,
        BiggsDispBored,
        BoschBacklessCircular,
        VSTTBacklessCircular,
        FinalPhaseV6,
        EarHook,
        EarHook50,
        Receiver16Star,
        NoFit,
        NoExternalTube,
        CP100,
        HF,
        N,
        P,
        F,
        M,
        B
    }

    /// <summary>
    /// Tube size, declared in physical order so that the difference of two sizes is a distance.
    /// </summary>
    public enum TubeSize
    {
        XS,
        S,
        M,
        L,
        RIC13,
        RIC32
    }

    /// <summary>
    /// One tube: a family and a size. A value type with value equality.
    /// </summary>
    public struct Tube : IEquatable<Tube>
    {
        public Tube(TubeFamily family, TubeSize size)
        {
            Family = family;
            Size = size;
        }

        public TubeFamily Family { get; }

        public TubeSize Size { get; }

        /// <summary>
        /// A number identifying the tube on the server: family times 100 plus size.
        /// </summary>
        public int TubeId => (int)Family * 100 + (int)Size;

        /// <summary>
        /// The inverse of <see cref="TubeId"/>.
        /// </summary>
        internal static Tube FromTubeId(int tubeId)
        {
            return new Tube((TubeFamily)(tubeId / 100), (TubeSize)(tubeId % 100));
        }

        public bool Equals(Tube other)
        {
            return Family == other.Family && Size == other.Size;
        }

        public override bool Equals(object obj)
        {
            return obj is Tube other && Equals(other);
        }

        public override int GetHashCode()
        {
            return TubeId;
        }

        public static bool operator ==(Tube left, Tube right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Tube left, Tube right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// The label of the tube, e.g. "BiggsBored M".
        /// </summary>
        public override string ToString()
        {
            return Family + " " + Size;
        }
    }

    /// <summary>
    /// The sizes each tube family comes in.
    /// </summary>
    public static class TubeFamilyExtensions
    {
        private static readonly TubeSize[] BiggsSizes = { TubeSize.XS, TubeSize.S, TubeSize.M, TubeSize.L };
        private static readonly TubeSize[] ReceiverSizes = { TubeSize.RIC13, TubeSize.RIC32 };
        private static readonly TubeSize[] ThinTubeSizes = { TubeSize.S, TubeSize.M, TubeSize.L };
        private static readonly TubeSize[] OneSize = { TubeSize.M };

        /// <summary>
        /// Never empty. BiggsBored comes in XS, S, M and L; Receiver16Star in RIC13 and RIC32.
        /// </summary>
        public static IEnumerable<TubeSize> AvailableSizes(this TubeFamily family)
        {
            switch (family)
            {
                case TubeFamily.BiggsBored:
                    return BiggsSizes;
                case TubeFamily.Receiver16Star:
                    return ReceiverSizes;
                case TubeFamily.BiggsDispBored:
                case TubeFamily.BoschBacklessCircular:
                case TubeFamily.VSTTBacklessCircular:
                case TubeFamily.FinalPhaseV6:
                    return ThinTubeSizes;
                default:
                    return OneSize;
            }
        }
    }
}
