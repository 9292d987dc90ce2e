// STAND-IN for the ElreTro server, which can't be had: a small HTTP server on 127.0.0.1 that
// answers the client's requests (testConnection, the forms/inbox fetch, submission uploads,
// submitGpsData, display queries and file downloads) from its data folder, and keeps what it
// receives in a folder of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ElreTroServer
{
    public class Server : IDisposable
    {
        private readonly HttpListener m_Listener = new HttpListener();
        private readonly string m_DataFolder;
        private int m_Received;

        public string FormsCommand = "getForms";
        public string SubmitCommand = "submitData";
        /// <summary>The attribute of DataSubmission that names the form (the client's applicationIdString).</summary>
        public string ApplicationIdAttribute = "applicationId";

        public int Port { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }
        /// <summary>Where each received submission and GPS upload is kept.</summary>
        public string ReceivedFolder { get; private set; }

        public Server(string DataFolder, string ReceivedFolder, int Port)
        {
            m_DataFolder = DataFolder;
            this.ReceivedFolder = ReceivedFolder;
            Directory.CreateDirectory(ReceivedFolder);
            this.Port = Port == 0 ? FreePort() : Port;
            m_Listener.Prefixes.Add(BaseUrl + "/");
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Start()
        {
            m_Listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            m_Listener.Close();
        }

        private void Listen()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                HttpListenerRequest request = context.Request;
                string body;
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                string command = request.QueryString["command"];
                string path = request.Url.AbsolutePath;

                if (path.StartsWith("/files/"))
                    SendFile(context.Response, Path.Combine(m_DataFolder, "files", Path.GetFileName(Path.GetDirectoryName(path)), Path.GetFileName(Uri.UnescapeDataString(path))));
                else if (path == "/query")
                    SendFile(context.Response, Query(request));
                else if (command == "testConnection")
                    Send(context.Response, "<Response><SuccessfulConnection/></Response>");
                else if (command == FormsCommand)
                    Send(context.Response, Inbox().ToString());
                else if (command == SubmitCommand)
                    Send(context.Response, Submission(request.QueryString["submissionId"], body));
                else if (command == "submitGpsData")
                    Send(context.Response, Keep("gps", body) ? "<Response><Success/></Response>" : "<Response><ProcessingError>Empty GPS data</ProcessingError></Response>");
                else
                    Send(context.Response, "<Response><errorMessage>Unknown command</errorMessage></Response>");
            }
            catch (Exception e)
            {
                try
                {
                    context.Response.StatusCode = 500;
                    Send(context.Response, e.Message);
                }
                catch (Exception)
                {
                    // The client went away, or the server is closing.
                }
            }
        }

        /// <summary>
        /// The answer for the key a display field sends (in its keyQueryParameter, whatever that
        /// is named): query/&lt;key&gt;.xml, or query.xml when there is no file for the key.
        /// </summary>
        private string Query(HttpListenerRequest Request)
        {
            foreach (string name in Request.QueryString.AllKeys)
            {
                string file = Path.Combine(m_DataFolder, "query", Path.GetFileName(Request.QueryString[name] ?? "") + ".xml");
                if (File.Exists(file))
                    return file;
            }
            return Path.Combine(m_DataFolder, "query.xml");
        }

        /// <summary>
        /// inbox.xml (user, languages, categories, news, configuration values) with the forms of
        /// forms/ and the files of files/&lt;category id&gt;/ added.
        /// </summary>
        private XDocument Inbox()
        {
            XDocument doc = XDocument.Load(Path.Combine(m_DataFolder, "inbox.xml"));
            XElement forms = new XElement("Forms");
            foreach (string file in Directory.GetFiles(Path.Combine(m_DataFolder, "forms"), "*.xml").OrderBy(f => f))
                forms.Add(XElement.Load(file));
            doc.Root.Add(forms);

            XElement files = new XElement("UploadedFiles");
            int id = 1;
            foreach (string file in Directory.GetFiles(Path.Combine(m_DataFolder, "files"), "*", SearchOption.AllDirectories).OrderBy(f => f))
            {
                FileInfo info = new FileInfo(file);
                string category = info.Directory.Name;
                files.Add(new XElement("File",
                    new XAttribute("id", id++),
                    new XAttribute("categoryId", category),
                    new XAttribute("title", Path.GetFileNameWithoutExtension(file)),
                    new XAttribute("fileExtension", info.Extension.TrimStart('.')),
                    new XAttribute("fileLength", info.Length),
                    new XAttribute("timestamp", info.LastWriteTimeUtc.Ticks),
                    new XAttribute("downloadUrl", BaseUrl + "/files/" + category + "/" + Uri.EscapeDataString(info.Name))));
            }
            doc.Root.Add(files);
            return doc;
        }

        /// <summary>
        /// Keeps a submission whose form this server knows; anything else is refused with an
        /// errorMessage, which leaves it in the client's outbox.
        /// </summary>
        private string Submission(string SubmissionId, string Body)
        {
            XElement submission;
            try
            {
                submission = XDocument.Parse(Body).Descendants("DataSubmission").FirstOrDefault();
            }
            catch (Exception)
            {
                return "<Response><errorMessage>The submission is not well-formed XML.</errorMessage></Response>";
            }
            string formId = submission == null ? null : (string)submission.Attribute(ApplicationIdAttribute);
            bool known = formId == "10" || Directory.GetFiles(Path.Combine(m_DataFolder, "forms"), "*.xml")
                .Any(f => (string)XElement.Load(f).Attribute("id") == formId);
            if (!known)
                return "<Response><errorMessage>Unknown form " + formId + ".</errorMessage></Response>";
            Keep("submission_" + SubmissionId, Body);
            return "<Response><ProcessingResult><Message>Received " + SubmissionId + "</Message></ProcessingResult></Response>";
        }

        private bool Keep(string Name, string Body)
        {
            if (string.IsNullOrEmpty(Body))
                return false;
            int n = Interlocked.Increment(ref m_Received);
            File.WriteAllText(Path.Combine(ReceivedFolder, n.ToString("D4") + "_" + Name + ".xml"), Body);
            return true;
        }

        private static void Send(HttpListenerResponse Response, string Text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(Text);
            Response.ContentType = "text/xml";
            Response.ContentLength64 = bytes.Length;
            Response.OutputStream.Write(bytes, 0, bytes.Length);
            Response.Close();
        }

        private static void SendFile(HttpListenerResponse Response, string FileName)
        {
            if (!File.Exists(FileName))
            {
                Response.StatusCode = 404;
                Response.Close();
                return;
            }
            byte[] bytes = File.ReadAllBytes(FileName);
            Response.ContentLength64 = bytes.Length;
            Response.OutputStream.Write(bytes, 0, bytes.Length);
            Response.Close();
        }
    }

    public static class Program
    {
        /// <summary>
        /// dotnet run --project stubs/server -- [port] [data folder] [received folder]
        /// </summary>
        public static void Main(string[] args)
        {
            string here = AppContext.BaseDirectory;
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string data = args.Length > 1 ? args[1] : Path.Combine(here, "data");
            string received = args.Length > 2 ? args[2] : Path.Combine(Path.GetTempPath(), "elretro-received");
            using (Server server = new Server(data, received, port))
            {
                server.Start();
                Console.WriteLine("ElreTro server stand-in on " + server.BaseUrl + "/clientInterface; received: " + received);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
