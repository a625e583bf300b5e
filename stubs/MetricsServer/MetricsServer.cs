// Stand-in for the metrics server (the web script behind Metrics.ServerAdress + ServerScript), not
// the server itself: a small HTTP server on this machine that creates session ids, keeps the
// tracking data that Metrics posts in memory, and answers objectsessions and objectdata in the
// form that MetricsTracker parses. Usage: dotnet run --project stubs/MetricsServer [PORT]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

public static class MetricsServer
{
    private class Session
    {
        public string game, created;
        public Dictionary<string, List<Dictionary<string, string>>> samples = new Dictionary<string, List<Dictionary<string, string>>>();
    }

    private static readonly Dictionary<long, Session> sessions = new Dictionary<long, Session>();
    private static long lastId;
    public static Action<string> Log = line => { };

    public static int Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
        Log = Console.WriteLine;
        Start(port);
        Console.WriteLine("metrics server stand-in listening on http://127.0.0.1:" + port + "/");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    /// <summary>Serves on 127.0.0.1 at the port, on a background thread.</summary>
    public static HttpListener Start(int port)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() => Serve(listener)) { IsBackground = true }.Start();
        return listener;
    }

    private static void Serve(HttpListener listener)
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (HttpListenerException) { return; }
            catch (ObjectDisposedException) { return; }
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            string reply;
            lock (sessions)
            {
                try { reply = Answer(HttpUtility.ParseQueryString(body)); }
                catch (Exception e) when (e is FormatException || e is KeyNotFoundException || e is ArgumentNullException)
                {
                    context.Response.StatusCode = 400;
                    reply = "ERROR " + e.Message;
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    private static string Base64(string s) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(s)); }
    private static float Time(Dictionary<string, string> sample) { return float.Parse(sample["tdt"], CultureInfo.InvariantCulture); }

    private static string Answer(NameValueCollection form)
    {
        string key = form["level"] + "/" + form["object"];
        switch (form["service"])
        {
            case "newsession":
                sessions[++lastId] = new Session { game = form["game"], created = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") };
                Log("new session " + lastId + " for " + form["game"]);
                return lastId.ToString();
            case "track":
                Session session = sessions[long.Parse(form["sid"])];
                if (!session.samples.ContainsKey(key))
                {
                    session.samples[key] = new List<Dictionary<string, string>>();
                    Log("session " + form["sid"] + ": receiving data for " + key);
                }
                float.Parse(form["tdt"], CultureInfo.InvariantCulture); // a sample without a time is refused
                session.samples[key].Add(form.AllKeys.Where(k => k == "tdt" || k.StartsWith("td_")).ToDictionary(k => k, k => form[k]));
                return "OK";
            case "objectsessions":
                Log("sessions asked for " + key);
                return string.Join(",", sessions.Where(s => s.Value.game == form["game"] && s.Value.samples.ContainsKey(key)).Select(s =>
                {
                    List<Dictionary<string, string>> samples = s.Value.samples[key];
                    string playtime = samples.Max(x => Time(x)).ToString(CultureInfo.InvariantCulture);
                    return s.Key + ":" + samples.Count + ":" + playtime + ":" + Base64(s.Value.created);
                }));
            case "objectdata":
                long sid = long.Parse(form["sid"]);
                Log("data asked for " + key + " in session " + sid);
                List<Dictionary<string, string>> rows = sessions[sid].samples[key].OrderBy(Time).ToList();
                List<string> names = rows.SelectMany(r => r.Keys).Distinct().ToList();
                return "OK;sid," + Base64(sid.ToString()) + ";" + string.Join(";", names.Select(n =>
                    (n == "tdt" ? "tdt" : n) + "," + string.Join(",", rows.Select(r => Base64(r.ContainsKey(n) ? r[n] : "")))));
            default:
                throw new FormatException("unknown service " + form["service"]);
        }
    }
}
