// Stand-in for the maker's DORRAVEL.Models library (not served): the result of a speech perception test, its text
// form (the result key) and fetching that text from the control server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace DORRAVEL.Models.Audiology
{
    /// <summary>
    /// The result of one speech perception test. Its text form, the result key, is
    /// <c>SPT1:&lt;Left|Right|Both&gt;:&lt;aided|unaided&gt;:&lt;no responses&gt;:&lt;Hz&gt;=&lt;dB HL&gt;,…</c>,
    /// e.g. <c>SPT1:Both:unaided:1:500=30,1000=35,2000=45,4000=60</c>: the ears tested, whether the
    /// listener wore aids, how many items got no response, and the thresholds the test estimated.
    /// </summary>
    public class SpeechPerceptionTest
    {
        /// <summary>
        /// The ears the test sound was played to.
        /// </summary>
        public enum AudioCondition
        {
            Left,
            Right,
            Both
        }

        private const string KeyPrefix = "SPT1";

        /// <summary>
        /// A test with more items left unanswered than this is not reliable enough to fit from.
        /// </summary>
        internal const int MaximumNoResponsesForFitting = 3;

        /// <summary>
        /// Environment variable that, when set to an absolute URL, replaces the control server
        /// address given to <see cref="FetchAsync"/> (e.g. the local server stand-in).
        /// </summary>
        public const string ControlServerVariable = "CONTROL_SERVER_URL";

        /// <summary>
        /// Environment variable with the port of a control server on this machine, used when
        /// <see cref="ControlServerVariable"/> is not set.
        /// </summary>
        public const string ControlServerPortVariable = "CONTROL_SERVER_PORT";

        /// <summary>
        /// Path, relative to the control server address, under which a result key is fetched.
        /// </summary>
        internal const string ResultPath = "api/speechtest/";

        private SpeechPerceptionTest(AudioCondition condition, bool isAided, int noResponses, IReadOnlyDictionary<int, int> thresholds)
        {
            TestAudioCondition = condition;
            IsAided = isAided;
            NoResponses = noResponses;
            EstimatedThresholds = thresholds;
        }

        public AudioCondition TestAudioCondition { get; }

        public bool IsAided { get; }

        /// <summary>
        /// Number of test items the listener did not respond to.
        /// </summary>
        public int NoResponses { get; }

        public bool IsReliableForFitting => NoResponses <= MaximumNoResponsesForFitting;

        /// <summary>
        /// Hearing thresholds (Hz to dB HL) that the test estimated.
        /// </summary>
        internal IReadOnlyDictionary<int, int> EstimatedThresholds { get; }

        /// <summary>
        /// Reads a result key. False for any other text, e.g. a key that must be fetched.
        /// </summary>
        public static bool TryParse(string text, out SpeechPerceptionTest spt)
        {
            spt = null;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            var parts = text.Trim().Split(':');
            if (parts.Length != 5 || parts[0] != KeyPrefix)
            {
                return false;
            }

            if (!Enum.GetNames(typeof(AudioCondition)).Contains(parts[1]))
            {
                return false;
            }

            var condition = (AudioCondition)Enum.Parse(typeof(AudioCondition), parts[1]);
            bool isAided;
            if (parts[2] == "aided")
            {
                isAided = true;
            }
            else if (parts[2] == "unaided")
            {
                isAided = false;
            }
            else
            {
                return false;
            }

            if (!int.TryParse(parts[3], NumberStyles.None, CultureInfo.InvariantCulture, out var noResponses))
            {
                return false;
            }

            var thresholds = new SortedDictionary<int, int>();
            foreach (var pair in parts[4].Split(','))
            {
                var fl = pair.Split('=');
                if (fl.Length != 2
                    || !int.TryParse(fl[0], NumberStyles.None, CultureInfo.InvariantCulture, out var frequency)
                    || !int.TryParse(fl[1], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var level)
                    || frequency < 125 || frequency > 8000 || level < -10 || level > 120
                    || thresholds.ContainsKey(frequency))
                {
                    return false;
                }

                thresholds[frequency] = level;
            }

            spt = new SpeechPerceptionTest(condition, isAided, noResponses, thresholds);
            return true;
        }

        /// <summary>
        /// The control server's root named by <see cref="ControlServerVariable"/>, else at 127.0.0.1 on the port in
        /// <see cref="ControlServerPortVariable"/>; null when neither is set.
        /// </summary>
        public static Uri ConfiguredControlServer()
        {
            var address = Environment.GetEnvironmentVariable(ControlServerVariable);
            var port = Environment.GetEnvironmentVariable(ControlServerPortVariable);
            if (string.IsNullOrWhiteSpace(address) && !string.IsNullOrWhiteSpace(port))
            {
                address = "http://127.0.0.1:" + port.Trim() + "/";
            }

            return string.IsNullOrWhiteSpace(address) ? null : new Uri(address.Trim().TrimEnd('/') + "/");
        }

        /// <summary>
        /// Gets the result key for <paramref name="urlOrResultKey"/> from the control server
        /// (<c>GET api/speechtest/&lt;key&gt;</c> under <paramref name="baseAddress"/>, or under the
        /// address in <see cref="ControlServerVariable"/>, or at 127.0.0.1 on the port in
        /// <see cref="ControlServerPortVariable"/>, when set). A URL is reduced to its last path
        /// segment. Throws <see cref="DORRAVELHttpRequestException"/> for an error status or an
        /// answer that is not a result key, and <see cref="HttpRequestException"/> when the server
        /// cannot be reached.
        /// </summary>
        public static async Task<SpeechPerceptionTest> FetchAsync(string urlOrResultKey, Uri baseAddress)
        {
            var key = urlOrResultKey.Trim();
            if (Uri.TryCreate(key, UriKind.Absolute, out var url) && (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps))
            {
                key = url.Segments.Last().Trim('/');
            }

            baseAddress = ConfiguredControlServer() ?? baseAddress;

            using (var client = new HttpClient(new HttpClientHandler { UseProxy = false }) { BaseAddress = baseAddress })
            {
                using (var response = await client.GetAsync(ResultPath + Uri.EscapeDataString(key)).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new DORRAVELHttpRequestException($"The control server answered {(int)response.StatusCode} for the speech test {key}", (int)response.StatusCode);
                    }

                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!TryParse(text, out var spt))
                    {
                        throw new DORRAVELHttpRequestException($"The control server's answer for the speech test {key} is not a result key", (int)response.StatusCode);
                    }

                    return spt;
                }
            }
        }

        /// <summary>
        /// The result key, which <see cref="TryParse"/> reads back.
        /// </summary>
        public override string ToString()
        {
            return string.Join(":",
                KeyPrefix,
                TestAudioCondition.ToString(),
                IsAided ? "aided" : "unaided",
                NoResponses.ToString(CultureInfo.InvariantCulture),
                string.Join(",", EstimatedThresholds.OrderBy(t => t.Key).Select(t => t.Key.ToString(CultureInfo.InvariantCulture) + "=" + t.Value.ToString(CultureInfo.InvariantCulture))));
        }
    }
}
