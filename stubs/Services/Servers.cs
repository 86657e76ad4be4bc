// Stand-in for the merchant's purchase/discount services, the BigShot token/order service and an SMTP server, used by the tests and by hand.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServices
{
    /// <summary>One mail received by the SMTP sink; To holds every RCPT TO address (bcc included).</summary>
    public class MailMessageRecord
    {
        public string From;
        public List<string> To = new List<string>();
        public string Subject;
        public string Body;
    }

    /// <summary>HTTP stand-in (purchase, discount, token, order) and SMTP sink, both on 127.0.0.1.</summary>
    public class Servers : IDisposable
    {
        private readonly int httpPort, smtpPort;
        private readonly string user, password;
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly Dictionary<string, decimal[]> rates = new Dictionary<string, decimal[]>(StringComparer.OrdinalIgnoreCase);
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private HttpListener http;
        private TcpListener smtp;
        private volatile bool running;

        public List<MailMessageRecord> Messages { get; } = new List<MailMessageRecord>();

        public Servers(int httpPort, int smtpPort, string user, string password)
        {
            this.httpPort = httpPort; this.smtpPort = smtpPort; this.user = user; this.password = password;
            foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "discounts.csv")))
            {
                string[] f = line.Split(',');
                if (f.Length < 4 || line.StartsWith("#") || f[0] == "Articulo") continue;
                rates[f[0].Trim()] = f.Skip(1).Take(3).Select(v => decimal.Parse(v.Trim(), CultureInfo.InvariantCulture)).ToArray();
            }
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Start()
        {
            running = true;
            http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
            http.Start();
            smtp = new TcpListener(IPAddress.Loopback, smtpPort);
            smtp.Start();
            new Thread(HttpLoop) { IsBackground = true, Name = "stand-in http" }.Start();
            new Thread(SmtpLoop) { IsBackground = true, Name = "stand-in smtp" }.Start();
        }

        public void Dispose()
        {
            running = false;
            try { http?.Close(); } catch (Exception) { }
            try { smtp?.Stop(); } catch (Exception) { }
            lock (clients) { foreach (TcpClient c in clients) c.Dispose(); clients.Clear(); }
        }

        // ---------------------------------------------------------------- HTTP

        private void HttpLoop()
        {
            while (running)
            {
                HttpListenerContext ctx;
                try { ctx = http.GetContext(); } catch (Exception) { if (running) continue; return; }
                Task.Run(() => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            int status = 200; string type = "application/json", text;
            try
            {
                string body;
                using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
                switch (ctx.Request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant())
                {
                    case "/purchase": text = Purchase(body); break;
                    case "/discount": text = Discount(body); break;
                    case "/token": type = "text/plain"; text = Token(ctx.Request.QueryString, ref status); break;
                    case "/order": text = Order(ctx.Request, body); break;
                    default: status = 404; type = "text/plain"; text = "not found: " + ctx.Request.Url.AbsolutePath; break;
                }
            }
            catch (Exception ex) { status = 500; type = "text/plain"; text = ex.Message; }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = type + "; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception) { } // client went away
        }

        private static string Answer(bool ok, string messages, string value) =>
            new JObject { ["Ok"] = ok, ["Messages"] = messages, ["Value"] = value }.ToString(Formatting.None);

        private static JObject ParseObject(string body, string what, out string error)
        {
            error = null;
            try { if (JToken.Parse(body) is JObject o) return o; error = what + " is not a JSON object"; }
            catch (JsonException ex) { error = "malformed " + what + ": " + ex.Message; }
            return null;
        }

        private static string Purchase(string body)
        {
            JObject p = ParseObject(body, "purchase", out string error);
            if (p == null) return Answer(false, error, null);
            if (string.IsNullOrEmpty((string)p["UserId"])) return Answer(false, "purchase without user", null);
            if (!(p["Details"] is JArray lines) || lines.Count == 0) return Answer(false, "purchase without lines", null);
            return Answer(true, "", null);
        }

        private string Discount(string body)
        {
            JObject req = ParseObject(body, "discount request", out string error);
            if (req == null) return Answer(false, error, null);
            if (!(req["ListaArticulos"] is JArray items) || items.Count == 0) return Answer(false, "no articles", null);
            var result = new JArray();
            foreach (JToken item in items)
            {
                string sku = (string)item["Articulo"] ?? "";
                decimal[] r = rates.TryGetValue(sku, out decimal[] found) ? found : new decimal[3];
                result.Add(new JObject { ["Articulo"] = sku, ["DescConvenio"] = r[0], ["DescCorporativo"] = r[1], ["DescProveedor"] = r[2] });
            }
            return Answer(true, "", result.ToString(Formatting.None));
        }

        private string Token(System.Collections.Specialized.NameValueCollection query, ref int status)
        {
            if (query["user"] != user || query["password"] != password) { status = 401; return "wrong user or password"; }
            string token = Guid.NewGuid().ToString("N");
            lock (tokens) tokens.Add(token);
            return token;
        }

        private string Order(HttpListenerRequest request, string body)
        {
            string auth = request.Headers["Authorization"] ?? "";
            string token = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : "";
            bool valid;
            lock (tokens) valid = tokens.Contains(token);
            if (!valid) return new JObject { ["RESULT"] = "INVALID TOKEN" }.ToString(Formatting.None);
            JToken orden = null;
            try
            {
                string raw = request.QueryString["orden"];
                if (raw == null && body.Trim().Length > 0) orden = JToken.Parse(body)["orden"];
                else if (raw != null) orden = JToken.Parse(raw);
                if (orden?.Type == JTokenType.String) orden = JToken.Parse((string)orden);
            }
            catch (JsonException) { orden = null; }
            bool ok = orden is JArray a && a.Count > 0;
            return new JObject { ["RESULT"] = ok ? "OK" : "NO LINES" }.ToString(Formatting.None);
        }

        // ---------------------------------------------------------------- SMTP

        private void SmtpLoop()
        {
            while (running)
            {
                TcpClient client;
                try { client = smtp.AcceptTcpClient(); } catch (Exception) { if (running) continue; return; }
                lock (clients) clients.Add(client);
                Task.Run(() => { try { Converse(client); } catch (Exception) { } finally { lock (clients) clients.Remove(client); client.Dispose(); } });
            }
        }

        private void Converse(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.UTF8);
            var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
            var mail = new MailMessageRecord();
            writer.WriteLine("220 stand-in SMTP");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Each line is dispatched on its first word alone, and commands are never checked
                // for order, so RCPT before MAIL or DATA with no recipient is accepted and an
                // unknown verb gets 250; an RFC 5321 server answers a bad order with 503 and an
                // unknown command with 500.
                string verb = line.Split(' ')[0].ToUpperInvariant();
                // EHLO gets a single 250 line that lists no extensions, so this sink offers no
                // AUTH, STARTTLS or SIZE, which servers commonly advertise in that reply.
                if (verb == "EHLO") writer.WriteLine("250 localhost");
                else if (verb == "MAIL" && line.ToUpperInvariant().StartsWith("MAIL FROM:")) { mail.From = Address(line.Substring(10)); writer.WriteLine("250 ok"); }
                else if (verb == "RCPT" && line.ToUpperInvariant().StartsWith("RCPT TO:")) { mail.To.Add(Address(line.Substring(8))); writer.WriteLine("250 ok"); }
                else if (verb == "RSET") { mail = new MailMessageRecord(); writer.WriteLine("250 ok"); }
                else if (verb == "QUIT") { writer.WriteLine("221 bye"); return; }
                else if (verb == "DATA")
                {
                    writer.WriteLine("354 end with .");
                    var data = new StringBuilder();
                    while ((line = reader.ReadLine()) != null && line != ".") data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                    if (line == null) return;
                    ParseMessage(data.ToString(), mail);
                    lock (Messages) Messages.Add(mail);
                    mail = new MailMessageRecord();
                    writer.WriteLine("250 ok");
                }
                else writer.WriteLine("250 ok"); // HELO, NOOP and anything else
            }
        }

        private static string Address(string arg)
        {
            arg = arg.Trim();
            int lt = arg.IndexOf('<'), gt = arg.IndexOf('>');
            return lt >= 0 && gt > lt ? arg.Substring(lt + 1, gt - lt - 1) : arg.Split(' ')[0];
        }

        private static void ParseMessage(string data, MailMessageRecord mail)
        {
            int split = data.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            string head = split < 0 ? data : data.Substring(0, split), body = split < 0 ? "" : data.Substring(split + 4);
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string h in Regex.Replace(head, @"\r\n(?=[ \t])", "").Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                int colon = h.IndexOf(':');
                if (colon > 0) headers[h.Substring(0, colon).Trim()] = h.Substring(colon + 1).Trim();
            }
            mail.Subject = headers.TryGetValue("Subject", out string subject) ? DecodeWords(subject) : "";
            headers.TryGetValue("Content-Transfer-Encoding", out string cte);
            // Only the top-level Content-Transfer-Encoding is undone, and the body bytes are read
            // as UTF-8 whatever charset Content-Type names; a multipart message keeps its parts,
            // part headers and encodings raw in Body, where a full MIME reader would split and
            // decode each part.
            switch ((cte ?? "").Trim().ToLowerInvariant())
            {
                case "base64": mail.Body = Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Replace(body, @"\s", ""))); break;
                case "quoted-printable": mail.Body = QuotedPrintable(body.Replace("=\r\n", ""), false); break;
                default: mail.Body = body; break;
            }
        }

        // RFC 2047 encoded words; whitespace between adjacent encoded words is dropped.
        private static string DecodeWords(string text) =>
            Regex.Replace(Regex.Replace(text, @"(\?=)\s+(?==\?)", "$1"), @"=\?([^?]+)\?([BbQq])\?([^?]*)\?=", m =>
            {
                Encoding enc;
                try { enc = Encoding.GetEncoding(m.Groups[1].Value); } catch (ArgumentException) { enc = Encoding.UTF8; }
                return m.Groups[2].Value.ToUpperInvariant() == "B"
                    ? enc.GetString(Convert.FromBase64String(m.Groups[3].Value))
                    : QuotedPrintable(m.Groups[3].Value, true, enc);
            });

        // Decodes =XX escapes as bytes (and '_' as space in encoded words), then the bytes as text.
        private static string QuotedPrintable(string text, bool underscoreIsSpace, Encoding enc = null)
        {
            var bytes = new List<byte>();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '=' && i + 2 < text.Length && Uri.IsHexDigit(text[i + 1]) && Uri.IsHexDigit(text[i + 2]))
                { bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16)); i += 2; }
                else if (text[i] == '_' && underscoreIsSpace) bytes.Add((byte)' ');
                else bytes.AddRange(Encoding.UTF8.GetBytes(text[i].ToString()));
            }
            return (enc ?? Encoding.UTF8).GetString(bytes.ToArray());
        }
    }

    public class Program
    {
        public static void Main(string[] args)
        {
            var opt = new Dictionary<string, string> { ["--http"] = "5100", ["--smtp"] = "2525", ["--user"] = "user", ["--password"] = "password" };
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (!opt.ContainsKey(args[i])) { Console.Error.WriteLine("usage: --http N --smtp N --user U --password P"); Environment.ExitCode = 2; return; }
                opt[args[i]] = args[i + 1];
            }
            int httpPort = int.Parse(opt["--http"], CultureInfo.InvariantCulture), smtpPort = int.Parse(opt["--smtp"], CultureInfo.InvariantCulture);
            var stop = new ManualResetEvent(false);
            using (var servers = new Servers(httpPort, smtpPort, opt["--user"], opt["--password"]))
            {
                servers.Start();
                Console.WriteLine("HTTP  http://127.0.0.1:" + httpPort + "/  (purchase, discount, token, order)");
                Console.WriteLine("SMTP  127.0.0.1:" + smtpPort);
                Console.WriteLine("Press Enter or Ctrl+C to stop.");
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                new Thread(() => { if (Console.ReadLine() != null) stop.Set(); }) { IsBackground = true }.Start();
                stop.WaitOne();
            }
        }
    }
}
