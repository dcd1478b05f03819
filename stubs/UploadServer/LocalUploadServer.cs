/*
 * Stand-in for the upload server, which is not part of this code: a small HttpListener server on
 * 127.0.0.1 for both upload clients. REST: POST api/v1/upload/InitializeTransfer and TransferBytes
 * with BSON bodies, JSON replies and Basic authentication. SOAP: InitializeTransfer4 and
 * TransferBytes2 at any path ending in ".asmx". A finished upload is written to
 * <storage>/<UniqueID>/<FileName> and served at GET download/<UniqueID>/<FileName>. Requests are
 * handled one at a time on a background thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using VelneLio.SharedClientRuntime.UploadModels;

namespace VelneLio.UploadServer
{
    public sealed class LocalUploadServer : IDisposable
    {
        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string ServiceNamespace = "http://tempuri.org/";
        private const string TextType = "text/plain; charset=utf-8";

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Upload> _uploads = new Dictionary<string, Upload>();
        private readonly string _credentials;
        private int _losePacketNumber;
        private Thread _thread;

        private sealed class Upload
        {
            public UploadTransferConfiguration Configuration;
            public readonly List<byte[]> Packets = new List<byte[]>();
            public UploadTransferBytesInformationResult FinishedResult;
        }

        /// <summary>
        /// losePacketNumber is a packet number to drop once, the first time it arrives, or -1.
        /// </summary>
        public LocalUploadServer(int port, string apiKey, string apiSecret, string storageFolder, int losePacketNumber)
        {
            BaseAddress = "http://127.0.0.1:" + port + "/";
            StorageFolder = storageFolder;
            _credentials = apiKey + ":" + apiSecret;
            _losePacketNumber = losePacketNumber;
            _listener.Prefixes.Add(BaseAddress);
        }

        public string BaseAddress { get; }

        public string StorageFolder { get; }

        public void Start()
        {
            Directory.CreateDirectory(StorageFolder);
            _listener.Start();
            _thread = new Thread(listen) { IsBackground = true, Name = "LocalUploadServer" };
            _thread.Start();
            Console.WriteLine("Upload server listening on " + BaseAddress + " (files go to " + StorageFolder + ")");
        }

        public void Stop()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
            _thread?.Join(5000);
        }

        public void Dispose()
        {
            Stop();
        }

        private void listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context = null;
                try
                {
                    context = _listener.GetContext();
                    handle(context);
                }
                catch (Exception ex)
                {
                    try
                    {
                        reply(context, 500, TextType, ex.ToString());
                    }
                    catch (Exception)
                    {
                        // No request (the listener stopped), or its client is gone.
                    }
                }
            }
        }

        private void handle(HttpListenerContext context)
        {
            var method = context.Request.HttpMethod;
            var path = context.Request.RawUrl.Split('?')[0];
            var segments = path.Split('/');
            var lower = path.TrimEnd('/').ToLowerInvariant();
            if (method == "POST" && lower.EndsWith(".asmx"))
            {
                handleSoap(context);
            }
            else if (method == "POST" && (lower.EndsWith("/api/v1/upload/initializetransfer") || lower.EndsWith("/api/v1/upload/transferbytes")))
            {
                handleRest(context, lower.EndsWith("initializetransfer"));
            }
            else if (method == "GET" && segments.Length >= 3 && segments[segments.Length - 3].ToLowerInvariant() == "download")
            {
                handleDownload(context, segments[segments.Length - 2], Uri.UnescapeDataString(segments[segments.Length - 1]));
            }
            else
            {
                reply(context, 404, TextType, "Not found: " + method + " " + context.Request.RawUrl);
            }
        }

        private void handleRest(HttpListenerContext context, bool initialize)
        {
            var authorization = context.Request.Headers["Authorization"] ?? "";
            string credentials = null;
            try
            {
                credentials = authorization.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))) : null;
            }
            catch (FormatException)
            {
                // Not Base64: not authorized.
            }
            if (credentials != _credentials)
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"upload\"");
                reply(context, 401, TextType, "The API key or secret is wrong.");
                return;
            }
            // BSON as BsonMediaTypeFormatter writes it (byte[] as binary, dates as BSON dates).
            using (var reader = new BsonDataReader(context.Request.InputStream) { DateTimeKindHandling = DateTimeKind.Local, CloseInput = false })
            {
                var serializer = new JsonSerializer();
                object result;
                if (initialize)
                {
                    result = initializeTransfer(serializer.Deserialize<UploadTransferConfiguration>(reader));
                }
                else
                {
                    var information = serializer.Deserialize<UploadTransferBytesInformation>(reader);
                    result = transferBytes(information);
                    if (result == null)
                    {
                        reply(context, 400, TextType, "Unknown upload UniqueID '" + information.UniqueID + "'.");
                        return;
                    }
                }
                reply(context, 200, "application/json; charset=utf-8", JsonConvert.SerializeObject(result));
            }
        }

        /// <summary>
        /// Reads the document/literal wrapped call in the SOAP 1.1 body and answers with its
        /// {call}Response/{call}Result element, or with a soap:Fault.
        /// </summary>
        private void handleSoap(HttpListenerContext context)
        {
            string faultCode = "soap:Client", message;
            try
            {
                var document = new XmlDocument();
                document.Load(context.Request.InputStream);
                var names = new XmlNamespaceManager(document.NameTable);
                names.AddNamespace("soap", SoapNamespace);
                names.AddNamespace("t", ServiceNamespace);
                var call = document.SelectSingleNode("/soap:Envelope/soap:Body/t:*", names);
                var info = call?.SelectSingleNode("t:info", names);
                object result = null;
                message = "Unknown call: expected InitializeTransfer4 or TransferBytes2 with an info element.";
                if (info != null && call.LocalName == "InitializeTransfer4")
                {
                    result = initializeTransfer((UploadTransferConfiguration)xmlSerializer(typeof(UploadTransferConfiguration), "info").Deserialize(new XmlNodeReader(info)));
                }
                else if (info != null && call.LocalName == "TransferBytes2")
                {
                    var information = (UploadTransferBytesInformation)xmlSerializer(typeof(UploadTransferBytesInformation), "info").Deserialize(new XmlNodeReader(info));
                    result = transferBytes(information);
                    message = "Unknown upload UniqueID '" + information.UniqueID + "'.";
                }
                if (result != null)
                {
                    var serializer = xmlSerializer(result.GetType(), call.LocalName + "Result");
                    reply(context, 200, "text/xml; charset=utf-8", soapEnvelope(writer =>
                    {
                        var namespaces = new XmlSerializerNamespaces();
                        namespaces.Add("", ServiceNamespace);
                        writer.WriteStartElement(call.LocalName + "Response", ServiceNamespace);
                        serializer.Serialize(writer, result, namespaces);
                        writer.WriteEndElement();
                    }));
                    return;
                }
            }
            catch (Exception ex)
            {
                faultCode = "soap:Server";
                message = ex.ToString();
            }
            reply(context, 500, "text/xml; charset=utf-8", soapEnvelope(writer =>
            {
                writer.WriteStartElement("soap", "Fault", SoapNamespace);
                writer.WriteElementString("faultcode", faultCode);
                writer.WriteElementString("faultstring", message);
                writer.WriteElementString("detail", "");
                writer.WriteEndElement();
            }));
        }

        /// <summary>
        /// Made for each call: Mono serializes by reflection until one instance is used often.
        /// </summary>
        private static XmlSerializer xmlSerializer(Type type, string rootName)
        {
            return new XmlSerializer(type, new XmlRootAttribute(rootName) { Namespace = ServiceNamespace });
        }

        private static byte[] soapEnvelope(Action<XmlWriter> writeBody)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("soap", "Envelope", SoapNamespace);
                    writer.WriteStartElement("soap", "Body", SoapNamespace);
                    writeBody(writer);
                }
                return stream.ToArray();
            }
        }

        private UploadTransferConfigurationResult initializeTransfer(UploadTransferConfiguration configuration)
        {
            var id = Guid.NewGuid().ToString();
            _uploads[id] = new Upload { Configuration = configuration ?? throw new InvalidDataException("No configuration was sent.") };
            return new UploadTransferConfigurationResult { UniqueID = id };
        }

        /// <summary>
        /// Stores the packet only if it is the one the upload needs next (WantPacketNumber -1); any
        /// other packet gets WantPacketNumber = the needed one. The packet to lose is answered as
        /// stored, once, without storing it. Returns null for an unknown UniqueID.
        /// </summary>
        private UploadTransferBytesInformationResult transferBytes(UploadTransferBytesInformation information)
        {
            Upload upload;
            if (information?.UniqueID == null || !_uploads.TryGetValue(information.UniqueID, out upload))
            {
                return null;
            }
            if (upload.FinishedResult != null)
            {
                return upload.FinishedResult;
            }
            var wanted = upload.Packets.Count;
            if (information.PacketNumber != wanted)
            {
                return new UploadTransferBytesInformationResult { WantPacketNumber = wanted };
            }
            if (wanted == _losePacketNumber)
            {
                _losePacketNumber = -1;
                return new UploadTransferBytesInformationResult { WantPacketNumber = -1 };
            }
            upload.Packets.Add(information.Bytes ?? new byte[0]);
            if (upload.Packets.Count < upload.Configuration.TotalNumberOfPackets)
            {
                return new UploadTransferBytesInformationResult { WantPacketNumber = -1 };
            }
            upload.FinishedResult = finish(upload, information.UniqueID);
            return upload.FinishedResult;
        }

        private UploadTransferBytesInformationResult finish(Upload upload, string id)
        {
            var configuration = upload.Configuration;
            var fileName = Path.GetFileName(configuration.FileName ?? "");
            if (fileName == "" || fileName == "..")
            {
                fileName = "upload.bin";
            }
            var filePath = Path.Combine(StorageFolder, id, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using (var stream = File.Create(filePath))
            {
                foreach (var packet in upload.Packets)
                {
                    stream.Write(packet, 0, packet.Length);
                }
                Console.WriteLine("Finished upload: " + fileName + ", " + stream.Length + " bytes, to " +
                                  string.Join(", ", configuration.EMailReceiverAddresses ?? new string[0]) +
                                  ", subject \"" + configuration.EMailSubject + "\"");
            }
            upload.Packets.Clear();
            return new UploadTransferBytesInformationResult
            {
                WantPacketNumber = -1,
                FinishedUploading = true,
                DownloadUrl = BaseAddress + "download/" + id + "/" + Uri.EscapeDataString(fileName),
                DownloadUrlExpirationDate = configuration.DoesExpire ? configuration.ExpirationDate : DateTime.Now.AddDays(7)
            };
        }

        private void handleDownload(HttpListenerContext context, string id, string fileName)
        {
            Guid guid;
            var filePath = Guid.TryParse(id, out guid) && fileName == Path.GetFileName(fileName) ? Path.Combine(StorageFolder, guid.ToString(), fileName) : "";
            if (File.Exists(filePath))
            {
                reply(context, 200, "application/octet-stream", File.ReadAllBytes(filePath));
            }
            else
            {
                reply(context, 404, TextType, "No such download.");
            }
        }

        private static void reply(HttpListenerContext context, int status, string contentType, string text)
        {
            reply(context, status, contentType, Encoding.UTF8.GetBytes(text));
        }

        private static void reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            // What is left of the body is read first, so that the client is not cut off while it
            // still sends.
            context.Request.InputStream.CopyTo(Stream.Null);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            // Each request gets its own connection: Mono's listener may drop a kept-alive one
            // while the client reuses it.
            context.Response.KeepAlive = false;
            context.Response.Close(body, false);
        }
    }
}
