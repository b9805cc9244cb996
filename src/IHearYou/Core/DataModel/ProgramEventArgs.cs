/*
 * Event data that carries a program's number and program code, and can also be built empty and
 * filled in through its settable properties.
 */
namespace DORRAVEL.IHearYou.Core.DataModel
{
    using System;
    using DORRAVEL.Models.Fitting;

    public class ProgramEventArgs : EventArgs
    {
        public ProgramEventArgs()
        {
        }

        public ProgramEventArgs(int programNumber, ProgramCode programType)
        {
            this.ProgramNumber = programNumber;
            this.ProgramType = programType;
        }

        public int ProgramNumber { get; set; }

        public ProgramCode ProgramType { get; set; }
    }
}
