// Stand-in for the maker's DORRAVEL.Models library (not served): the error of a control-server request that got an
// answer other than success, plus the namespaces the app imports without using anything from them.
using System.Net;
using System.Net.Http;

namespace DORRAVEL.Models
{
    /// <summary>
    /// A request to the control server was answered with an error status.
    /// </summary>
    public class DORRAVELHttpRequestException : HttpRequestException
    {
        public DORRAVELHttpRequestException(string message, int statusCode)
            : base(message, null, (HttpStatusCode)statusCode)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// The HTTP status code, e.g. 404.
        /// </summary>
        public new int StatusCode { get; }
    }
}

namespace DORRAVEL.Models.Consts
{
}

namespace DORRAVEL.Models.Response
{
}
