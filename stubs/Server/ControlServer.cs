// Stand-in for the control server and its two SOAP services (none is reachable here): a loopback HTTP server that keeps
// in memory what it is sent and answers from it: the online backup upload (api/fitting), speech-test results
// (api/speechtest/{key}), the calibration warehouse (get, count, insert) and the error e-mail service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace ServerStandIn
{
    /// <summary>
    /// Listens on 127.0.0.1 only. A request with a SOAPAction header is a SOAP 1.1 call whatever its path; any other
    /// request is routed by its path under api/.
    /// </summary>
    public class ControlServer : IDisposable
    {
        private const string Text = "text/plain; charset=utf-8";
        private const string Json = "application/json; charset=utf-8";
        private const string Xml = "text/xml; charset=utf-8";
        private const string CalibrationContract = "http://tempuri.org/ICalibrationDataService/";
        private const string ErrorEmailAction = "http://tempuri.org/IService1/SendIHearYouErrorEmail";

        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Tempuri = "http://tempuri.org/";
        private static readonly XNamespace Warehouse = "http://schemas.datacontract.org/2004/07/FittingWarehouseWcfServices";
        private static readonly XNamespace Arrays = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>The members of a calibration, in the order the client's deserializer requires.</summary>
        private static readonly string[] CalibrationMembers =
        {
            "FBC_BulkDelay", "GainCals", "GainReference", "MicDelay", "MicSensitivity",
            "OutputCals", "OutputReference", "SerialNumber", "TelecoilSensitivity", "Tube"
        };

        private static readonly string[] ArrayMembers = { "GainCals", "OutputCals" };

        private static readonly (int Status, string Type, string Body) OneWay = (202, null, "");

        private static readonly JsonSerializerOptions ReadableJson =
            new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private readonly object _gate = new object();
        private readonly List<string> _fittings = new List<string>();
        private readonly List<string> _errorEmails = new List<string>();
        private readonly List<XElement> _calibrations = new List<XElement>();
        private readonly Dictionary<string, string> _speechTests = new Dictionary<string, string>();
        private HttpListener _listener;

        /// <summary>Raised once per request answered, with a line saying what came in and the status sent back.</summary>
        public event Action<string> Received;

        /// <summary>The port listened on (valid after <see cref="Start"/>).</summary>
        public int Port { get; private set; }

        /// <summary>The base address, e.g. http://127.0.0.1:5080/.</summary>
        public string Address => $"http://127.0.0.1:{Port}/";

        /// <summary>The JSON bodies posted to api/fitting, oldest first.</summary>
        public IReadOnlyList<string> Fittings
        {
            get { lock (_gate) { return _fittings.ToArray(); } }
        }

        /// <summary>The body texts sent through SendIHearYouErrorEmail, oldest first.</summary>
        public IReadOnlyList<string> ErrorEmails
        {
            get { lock (_gate) { return _errorEmails.ToArray(); } }
        }

        /// <summary>Starts listening on 127.0.0.1:<paramref name="port"/>; 0 picks a free port.</summary>
        public void Start(int port)
        {
            for (int attempt = 0; _listener == null; attempt++)
            {
                try
                {
                    Listen(port != 0 ? port : FreePort());
                }
                catch (HttpListenerException) when (port == 0 && attempt < 5)
                {
                    // The free port was taken again before the listener bound it: try another.
                }
            }

            var listener = _listener;
            Task.Run(() => AcceptLoop(listener));
        }

        /// <summary>Stops listening; what was stored stays readable.</summary>
        public void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Stop();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Listen(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Port = port;
            _listener = listener;
        }

        private async Task AcceptLoop(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string soapAction = request.Headers["SOAPAction"]?.Trim('"');
            string body;
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
            {
                body = reader.ReadToEnd();
            }

            (int Status, string Type, string Body) reply;
            try
            {
                reply = soapAction != null ? SoapCall(soapAction, body) : ApiCall(request.HttpMethod, request.Url.AbsolutePath, body);
            }
            catch (Exception e)
            {
                // A request the server cannot read (bad XML, JSON or number) is the caller's fault.
                reply = soapAction != null ? Fault(e.Message) : (400, Text, e.Message);
            }

            Received?.Invoke($"{request.HttpMethod} {request.Url.AbsolutePath}"
                             + (soapAction != null ? $" SOAPAction {soapAction}" : "")
                             + $" -> {reply.Status}" + (body.Length > 0 ? $": {body}" : ""));

            var response = context.Response;
            byte[] bytes = Encoding.UTF8.GetBytes(reply.Body);
            response.StatusCode = reply.Status;
            if (reply.Type != null)
            {
                response.ContentType = reply.Type;
            }

            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        /// <summary>POST/GET api/fitting, PUT/POST/GET api/speechtest/{key}, GET api/errors.</summary>
        private (int Status, string Type, string Body) ApiCall(string method, string path, string body)
        {
            string[] segments = path.Trim('/').Split('/');
            string resource = segments.Length >= 2 && segments[0].Equals("api", StringComparison.OrdinalIgnoreCase)
                ? segments[1].ToLowerInvariant()
                : null;

            if (resource == "fitting" && segments.Length == 2 && method == "POST")
            {
                JsonDocument.Parse(body).Dispose();
                lock (_gate)
                {
                    _fittings.Add(body);
                }

                return (201, Text, "");
            }

            if (resource == "fitting" && segments.Length == 2 && method == "GET")
            {
                return (200, Json, "[" + string.Join(",", Fittings) + "]");
            }

            if (resource == "speechtest" && segments.Length >= 3)
            {
                string key = Uri.UnescapeDataString(string.Join("/", segments.Skip(2)));
                lock (_gate)
                {
                    if (method == "PUT" || method == "POST")
                    {
                        _speechTests[key] = body;
                        return (200, Text, "");
                    }

                    if (method == "GET")
                    {
                        return _speechTests.TryGetValue(key, out string result)
                            ? (200, Text, result)
                            : (404, Text, $"no speech-test result under '{key}'");
                    }
                }
            }

            if (resource == "errors" && segments.Length == 2 && method == "GET")
            {
                return (200, Json, JsonSerializer.Serialize(ErrorEmails, ReadableJson));
            }

            return (404, Text, $"nothing at {method} {path}");
        }

        /// <summary>Dispatches on the SOAPAction; shapes as the generated clients write and read them.</summary>
        private (int Status, string Type, string Body) SoapCall(string action, string body)
        {
            XElement call = XDocument.Parse(body).Root?.Element(Soap + "Body")?.Elements().FirstOrDefault()
                            ?? throw new XmlException("no operation element in the SOAP body");
            switch (action)
            {
                case CalibrationContract + "InsertCalibration":
                    XElement stored = StoredCalibration(call.Element(Tempuri + "c") ?? throw new XmlException("no <c> element"));
                    lock (_gate)
                    {
                        _calibrations.Add(stored);
                    }

                    return OneWay;

                case CalibrationContract + "GetCalibrationsBySerialNumber":
                    int serial = SerialNumber(call);
                    XElement[] found;
                    lock (_gate)
                    {
                        found = _calibrations.Where(c => (int?)c.Element(Warehouse + "SerialNumber") == serial)
                                             .Select(c => new XElement(c)).ToArray();
                    }

                    return Envelope(new XElement(Tempuri + "GetCalibrationsBySerialNumberResponse",
                        new XElement(Tempuri + "GetCalibrationsBySerialNumberResult",
                            new XAttribute(XNamespace.Xmlns + "a", Warehouse),
                            new XAttribute(XNamespace.Xmlns + "i", Xsi),
                            found)));

                case CalibrationContract + "CountCalibrationsBySerialNumber":
                    int counted = SerialNumber(call);
                    int count;
                    lock (_gate)
                    {
                        count = _calibrations.Count(c => (int?)c.Element(Warehouse + "SerialNumber") == counted);
                    }

                    return Envelope(new XElement(Tempuri + "CountCalibrationsBySerialNumberResponse",
                        new XElement(Tempuri + "CountCalibrationsBySerialNumberResult", count)));

                case ErrorEmailAction:
                    lock (_gate)
                    {
                        _errorEmails.Add((string)call.Element(Tempuri + "bodyText") ?? "");
                    }

                    return OneWay;

                default:
                    return Fault($"unknown SOAPAction '{action}'");
            }
        }

        private static int SerialNumber(XElement call)
        {
            return XmlConvert.ToInt32((string)call.Element(Tempuri + "serialNumber")
                                      ?? throw new XmlException("no <serialNumber> element"));
        }

        /// <summary>
        /// Rebuilds a received calibration with its members in contract order: nil stays nil, arrays keep their items,
        /// an absent member stays absent (the client then leaves it at its default).
        /// </summary>
        private static XElement StoredCalibration(XElement c)
        {
            return new XElement(Warehouse + "Calibration",
                CalibrationMembers.Select(name => c.Element(Warehouse + name)).Where(e => e != null).Select(e =>
                    (bool?)e.Attribute(Xsi + "nil") == true
                        ? new XElement(e.Name, new XAttribute(Xsi + "nil", "true"))
                        : ArrayMembers.Contains(e.Name.LocalName)
                            ? new XElement(e.Name, new XAttribute(XNamespace.Xmlns + "b", Arrays),
                                e.Elements(Arrays + "int").Select(i => new XElement(Arrays + "int", XmlConvert.ToInt32(i.Value))))
                            : new XElement(e.Name, XmlConvert.ToInt32(e.Value))));
        }

        private static (int Status, string Type, string Body) Envelope(XElement content)
        {
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap),
                new XElement(Soap + "Body", content));
            return (200, Xml, envelope.ToString(SaveOptions.DisableFormatting));
        }

        private static (int Status, string Type, string Body) Fault(string message)
        {
            var (_, type, body) = Envelope(new XElement(Soap + "Fault",
                new XElement("faultcode", "s:Client"),
                new XElement("faultstring", message)));
            return (500, type, body);
        }
    }
}
