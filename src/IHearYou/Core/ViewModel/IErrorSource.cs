/*
 * Raises ErrorReported with ErrorEventArgs each time its source reports an error.
 */
using System;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public interface IErrorSource
    {
        event EventHandler<ErrorEventArgs> ErrorReported;
    }
}
