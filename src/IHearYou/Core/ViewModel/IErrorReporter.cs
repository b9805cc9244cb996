/*
 * Accepts an error message as plain text for reporting.
 */
namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public interface IErrorReporter
    {
        void ReportError(string error);
    }
}
