/*
 * File dialogs that return open or save paths for a directory and filter, or open the chosen file
 * as a reader or writable stream.
 */
using System.IO;

namespace DORRAVEL.IHearYou.Helpers
{
    public interface IOpenSaveFile
    {
        string GetOpenFileName(string defaultDirectory, string filter);
        string GetSaveFileName(string defaultDirectory, string filter);
        StreamReader OpenFile(string defaultDirectory, string filter);
        Stream SaveFile(string defaultDirectory, string filter);
    }
}
