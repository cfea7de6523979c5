// Stand-in for the ThunderCloud server: the web host on 127.0.0.1, the in-memory state, and how a
// request is read (the encrypted key, a raw zip body or a multipart upload) and answered.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Garvelin.ThunderCloud.Client;
using Garvelin.ThunderCloud.WebService.Classes;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ThunderCloudServer
{
    public partial class Server : IDisposable
    {
        readonly object _lock = new object();
        readonly ServerData _data;
        readonly Dictionary<string, Func<Call, Reply>> _handlers;
        WebApplication _web;

        public int WebPort { get; private set; }
        public string ServiceUrl => $"http://127.0.0.1:{WebPort}/";

        /// <summary>What the calls have left behind, for a look from outside.</summary>
        public Dictionary<string, byte[]> UploadedLogs { get; } = new Dictionary<string, byte[]>();
        public List<string> Startups { get; } = new List<string>();

        public Server(ServerData data)
        {
            _data = data;
            _handlers = CreateHandlers();
        }

        /// <summary>
        /// Starts the web handlers and both live services on 127.0.0.1; a port of 0 takes a free one.
        /// </summary>
        public static Server Start(ServerData data, int webPort, int locationPort, int whiteboardPort)
        {
            var server = new Server(data);
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, webPort));
            server._web = builder.Build();
            server._web.Run(server.HandleAsync);
            server._web.StartAsync().GetAwaiter().GetResult();
            server.WebPort = new Uri(server._web.Urls.First()).Port;
            server.StartLiveServices(locationPort, whiteboardPort);
            return server;
        }

        /// <summary>Returns when the process is asked to stop (Ctrl+C or SIGTERM).</summary>
        public void WaitForShutdown() => _web.WaitForShutdown();

        public void Dispose()
        {
            StopLiveServices();
            _web?.StopAsync().GetAwaiter().GetResult();
        }

        async Task HandleAsync(HttpContext context)
        {
            var name = context.Request.Path.Value.TrimStart('/');
            Reply reply;
            if (!_handlers.TryGetValue(name, out var handler))
            {
                reply = Reply.Text("Unknown handler " + name, 404);
            }
            else
            {
                var call = await Call.ReadAsync(context.Request);
                lock (_lock)
                {
                    reply = handler(call);
                }
            }
            context.Response.StatusCode = reply.Status;
            context.Response.ContentLength = reply.Body.Length;
            await context.Response.Body.WriteAsync(reply.Body);
        }

        ServerUser Authenticate(Call call)
        {
            return _data.Users.FirstOrDefault(u => u.Username == call["username"] && u.Password == call["password"]);
        }

        ServerUser FindUser(int id) => _data.Users.FirstOrDefault(u => u.Id == id);

        string GroupName(int groupId) => _data.Groups.FirstOrDefault(g => g.Id == groupId)?.Name ?? "";

        const string BadLogin = "Invalid username or password";
    }

    /// <summary>One request: the values of its key, its clear query and its raw or uploaded bytes.</summary>
    public class Call
    {
        public NameValueCollection Values { get; private set; } = new NameValueCollection();
        public IQueryCollection Query { get; private set; }
        public byte[] Body { get; private set; } = new byte[0];

        public string this[string name] => Values[name];

        public int Int(string name) => int.TryParse(Values[name], out var value) ? value : 0;

        public static async Task<Call> ReadAsync(HttpRequest request)
        {
            var call = new Call { Query = request.Query };
            string key = request.Query["key"];
            if (request.HasFormContentType)
            {
                var form = await request.ReadFormAsync();
                if (form.ContainsKey("key")) key = form["key"];
                if (form.Files.Count > 0)
                {
                    using (var stream = new MemoryStream())
                    {
                        await form.Files[0].CopyToAsync(stream);
                        call.Body = stream.ToArray();
                    }
                }
            }
            else
            {
                using (var stream = new MemoryStream())
                {
                    await request.Body.CopyToAsync(stream);
                    call.Body = stream.ToArray();
                }
            }
            if (!string.IsNullOrEmpty(key)) call.Values = Crypto.DecodeQueryParams(key);
            return call;
        }

        /// <summary>The name and text of the first entry of the uploaded zip.</summary>
        public (string Name, string Text) Unzip()
        {
            using (var zip = new ZipInputStream(new MemoryStream(Body)))
            {
                var entry = zip.GetNextEntry();
                using (var reader = new StreamReader(zip, Encoding.UTF8))
                {
                    return (entry.Name, reader.ReadToEnd());
                }
            }
        }
    }

    public class Reply
    {
        public byte[] Body { get; private set; }
        public int Status { get; private set; } = 200;

        public static Reply Text(string text, int status = 200) => new Reply { Body = Encoding.UTF8.GetBytes(text), Status = status };

        public static Reply Bytes(byte[] bytes) => new Reply { Body = bytes };

        /// <summary>XML without a BOM and without namespace declarations.</summary>
        public static Reply Xml<T>(T value) => new Reply { Body = Encoding.UTF8.GetBytes(ToXml(value)) };

        /// <summary>A zip whose one entry holds the XML, as the client's UnzipContent reads it.</summary>
        public static Reply Zip<T>(T value) => Zip(ToXml(value));

        public static Reply Zip(string text) => new Reply { Body = TextZipper.ZipContent(text, "xml") };

        public static Reply Ok(bool zipped) => zipped ? Zip(new ThunderCloudResponse { Status = "OK" }) : Xml(new ThunderCloudResponse { Status = "OK" });

        public static Reply Error(string error, bool zipped) => zipped ? Zip(new ThunderCloudResponse { Error = error }) : Xml(new ThunderCloudResponse { Error = error });

        public static string ToXml<T>(T value, string root = null)
        {
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", "");
            var serializer = root == null ? new XmlSerializer(typeof(T)) : new XmlSerializer(typeof(T), new XmlRootAttribute(root));
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                serializer.Serialize(writer, value, namespaces);
            }
            return text.ToString();
        }
    }
}
