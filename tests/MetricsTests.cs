/*
 * Tests the metrics client against a MetricsServer started on a local port. The server is started
 * once for the whole class by the static field initializer. Post sends a form with fixed game and
 * level fields, then extra name/value pairs, and returns the reply text. NewSession asks the
 * server for a session id and posts each sample under it. The recording test plays a level with a
 * tracker. The loading tests seed the server first, then build an editor scene in which
 * MetricsDensityMap loads the sessions and renders a texture onto a "Density Map" projector.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class MetricsTests : GameTest
{
    /// <summary>
    /// One server is shared by every test in the class; each test tracks a different object name,
    /// so their sessions do not mix.
    /// </summary>
    private static readonly string Url = StartServer();

    private static string StartServer()
    {
        // Binding to port 0 lets the system choose a free port. The probe is stopped and that port
        // number is handed to MetricsServer.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        MetricsServer.Start(port);
        return "http://127.0.0.1:" + port + "/";
    }

    private static string Post(params string[] fields)
    {
        WWWForm form = new WWWForm();
        form.AddField("game", "Game");
        form.AddField("level", "");
        // The fields are read as name/value pairs, so callers must pass an even number of strings.
        for (int i = 0; i < fields.Length; i += 2) form.AddField(fields[i], fields[i + 1]);
        WWW www = new WWW(Url + "metrics", form);
        // A failed request fails the test here, before any reply text is parsed.
        Assert.Null(www.error);
        return www.text;
    }

    private static string NewSession(string objectName, params string[][] samples)
    {
        string sid = Post("service", "newsession");
        foreach (string[] sample in samples)
            Post(new[] { "service", "track", "object", objectName, "sid", sid }.Concat(sample).ToArray());
        return sid;
    }

    /// <summary>An editor scene with the metrics client and a tracked object of that name, loading from the server.</summary>
    private static MetricsDensityMap Editor(string objectName)
    {
        // These flags make the scene run as in the editor rather than in play mode before the map
        // is built.
        Application.isPlaying = false;
        Application.isEditor = true;
        MetricsDensityMap map = null;
        Engine.Build(() =>
        {
            Scenes.Make("Metrics", Vector3.zero).AddComponent<Metrics>().ServerAdress = Url;
            map = Scenes.Make(objectName, Vector3.zero).AddComponent<MetricsDensityMap>();
        });
        Engine.Step(3);
        return map;
    }

    [Fact]
    public void RecordingPostsEachIntervalsSamplesToTheServer()
    {
        MetricsTracker tracker = null;
        Level(() =>
        {
            GameObject metrics = Scenes.Make("Metrics", Vector3.zero);
            metrics.AddComponent<Metrics>().ServerAdress = Url;
            metrics.AddComponent<MetricsGetNewSessionID>();
            GameObject box = Scenes.Make("Recorded", new Vector3(0, 2, 0));
            Rigidbody rb = box.AddComponent<Rigidbody>();
            rb.useGravity = false;
            rb.velocity = new Vector3(5, 0, 0);
            tracker = box.AddComponent<MetricsTracker>();
            tracker.TrackVelocity = true;
        });
        // The three typed values are stored once, before the first interval is sent.
        tracker.StoreValue("event", "jump");
        tracker.StoreValue("score", 3);
        tracker.StoreValue("spot", new Vector3(1, 2, 3));
        Seconds(1);
        // The objectsessions reply reads "sid:count". One second of play is expected to send 9 or
        // 10 samples.
        string[] session = Post("service", "objectsessions", "object", "Recorded").Split(':');
        Assert.InRange(int.Parse(session[1]), 9, 10);
        // The objectdata reply is split on ';' and its first part is skipped. Each row is a name
        // followed by comma-separated base64 values, decoded with Metrics.DecodeBase64.
        Dictionary<string, string[]> rows = Post("service", "objectdata", "object", "Recorded", "sid", session[0]).Split(';').Skip(1)
            .ToDictionary(r => r.Split(',')[0], r => r.Split(',').Skip(1).Select(Metrics.DecodeBase64).ToArray());
        Assert.Equal(session[0], rows["sid"][0]);
        // Positions travel as x_y_z. The box starts at height 2 and moves along x at 5 per second,
        // so the first sample is near x = 0.5 and the last is between 4 and 5.1.
        Assert.EndsWith("_2_0", rows["td_pos"][0]);
        Assert.InRange(float.Parse(rows["td_pos"][0].Split('_')[0]), 0.4f, 0.6f);
        Assert.InRange(float.Parse(rows["td_pos"].Last().Split('_')[0]), 4f, 5.1f);
        Assert.Equal("5_0_0", rows["td_vel"][0]);
        Assert.Equal("jump", rows["td_str_event"][0]);
        // A stored string appears only in the interval it was stored in; the next sample's value
        // is empty.
        Assert.Equal("", rows["td_str_event"][1]);
        Assert.Equal("3", rows["td_int_score"][0]);
        Assert.Equal("1_2_3", rows["td_vec_spot"][0]);
    }

    [Fact]
    public void LoadingBuildsTheDensityMapOverTheTrackedArea()
    {
        // Cells (4,4) and (4.5,4.5) share one cell, which holds the most samples.
        NewSession("Mapped",
            new[] { "tdt", "0.1", "td_pos", "0_0_0" },
            new[] { "tdt", "0.2", "td_pos", "16_0_16" },
            new[] { "tdt", "0.3", "td_pos", "4_0_4" },
            new[] { "tdt", "0.4", "td_pos", "4.5_0_4.5" });
        // Editor returns after three frames, by which time the map is expected to have loaded the
        // session list from the server.
        MetricsDensityMap map = Editor("Mapped");
        Assert.Single(map.TrackingSessions);
        Assert.Equal(4, map.TrackingSessionsDataCount[0]);
        // Only selected sessions are drawn, so the one loaded session is selected before
        // rendering.
        map.SelectedTrackingSessions[0] = true;
        map.RenderDensityMap();
        Engine.Step();
        Projector projector = GameObject.Find("Density Map").GetComponent<Projector>();
        Texture2D texture = (Texture2D)projector.material.mainTexture;
        Assert.Equal(32, texture.width);
        // Colour runs from green at zero samples to red at the most. Cell (4,4) holds 2 of 2 and
        // is red, cell (16,16) holds 1 of 2 and is the halfway mix, and empty cell (8,8) is green.
        Assert.Equal(Color.red.ToString(), texture.GetPixel(4, 4).ToString());
        Assert.Equal((Color.red * 0.5f + Color.green * 0.5f).ToString(), texture.GetPixel(16, 16).ToString());
        Assert.Equal(Color.green.ToString(), texture.GetPixel(8, 8).ToString());
        // A half-size of 16 centred at (16, 1, 16) spans the 0 to 32 area that the 32-pixel
        // texture covers.
        Assert.Equal(16f, projector.orthographicSize);
        Assert.Equal(new Vector3(16, 1, 16), projector.transform.position);
    }

    [Fact]
    public void AStripGetsSquareCellsAndACountOfNothingTheMinimumColour()
    {
        NewSession("Strip", new[] { "tdt", "0.1", "td_pos", "0_0_0" }, new[] { "tdt", "0.2", "td_pos", "12_0_2" });
        MetricsDensityMap map = Editor("Strip");
        map.SelectedTrackingSessions[0] = true;
        map.RenderDensityMap();
        Engine.Step();
        Projector projector = GameObject.Find("Density Map").GetComponent<Projector>();
        Texture2D texture = (Texture2D)projector.material.mainTexture;
        // For a 12 by 2 strip the cells stay square: the texture's height times MapResolution
        // equals the projector's full size.
        Assert.Equal(2 * projector.orthographicSize, texture.height * map.MapResolution);
        // The single sample at (12,2) is the largest count, so it is red.
        Assert.Equal(Color.red.ToString(), texture.GetPixel(12, 2).ToString());
        map.dataType = MetricsDensityMap.DataType.Event;
        map.RenderDensityMap();
        Engine.Step();
        // With Event data chosen and no event set, the same cell counts nothing and takes the
        // minimum colour, green.
        Assert.Equal(Color.green.ToString(), ((Texture2D)projector.material.mainTexture).GetPixel(12, 2).ToString());
    }

    [Fact]
    public void TheHeatMapOfAnEventBrushesOnlyWhereItHappened()
    {
        // Only the first sample has what = jump. The second has a different value and the third
        // has no field, so both stay green.
        NewSession("Heated",
            new[] { "tdt", "0.1", "td_pos", "0_0_0", "td_str_what", "jump" },
            new[] { "tdt", "0.2", "td_pos", "20_0_20", "td_str_what", "fall" },
            new[] { "tdt", "0.3", "td_pos", "10_0_10" });
        MetricsDensityMap map = Editor("Heated");
        map.mapType = MetricsDensityMap.MapType.Heat;
        map.dataType = MetricsDensityMap.DataType.Event;
        map.EventFieldName = "what";
        map.EventName = "jump";
        map.SelectedTrackingSessions[0] = true;
        map.RenderDensityMap();
        Engine.Step();
        Texture2D texture = (Texture2D)GameObject.Find("Density Map").GetComponent<Projector>().material.mainTexture;
        Assert.Equal(Color.red.ToString(), texture.GetPixel(0, 0).ToString());
        // The brush fades with distance from the event, so (1,1) is redder than (2,2).
        Assert.True(texture.GetPixel(1, 1).r > texture.GetPixel(2, 2).r);
        Assert.Equal(Color.green.ToString(), texture.GetPixel(20, 20).ToString());
        Assert.Equal(Color.green.ToString(), texture.GetPixel(10, 10).ToString());
    }

    [Fact]
    public void MalformedValuesLoadAsZeroWithAWarningAndEverySessionIsListed()
    {
        List<string> log = new List<string>();
        // The listener collects log lines so the warnings can be checked; it is cleared again
        // after loading.
        Debug.Listener = log.Add;
        // Session one carries a two-part position, a non-numeric float and a string containing the
        // reply's own ',' and ';' separators. The base64 encoding keeps that string whole.
        string first = NewSession("Parsed", new[] { "tdt", "0.5", "td_pos", "1_2", "td_flt_speed", "fast", "td_int_hits", "7", "td_str_name", "a,b;c" });
        string second = NewSession("Parsed", new[] { "tdt", "2.5", "td_pos", "1_1_1" }, new[] { "tdt", "3.5", "td_pos", "2_2_2" });
        MetricsTracker tracker = Editor("Parsed").GetComponent<MetricsTracker>();
        Engine.Step(2);
        Debug.Listener = null;
        // DataCount is the number of samples in each session. Playtime matches each session's last
        // timestamp: 0.5, then 3.5.
        Assert.Equal(new[] { 1, 2 }, tracker.SessionsOnServerInfo.Select(s => s.DataCount).ToArray());
        Assert.Equal(new[] { 0.5f, 3.5f }, tracker.SessionsOnServerInfo.Select(s => s.Playtime).ToArray());
        Assert.Equal(2, tracker.SessionData.Count);
        MetricsTracker.TrackDataSession bad = tracker.SessionData.Single(s => s.id == long.Parse(first));
        // The malformed position and float load as zero, and each logs a "malformed data from
        // server" warning naming the bad value.
        Assert.Equal(Vector3.zero, bad.Positions[0]);
        Assert.Equal(0f, bad.Other.Single(d => d.Name == "speed").FloatData[0]);
        Assert.Equal(7, bad.Other.Single(d => d.Name == "hits").IntegerData[0]);
        Assert.Equal("a,b;c", bad.Other.Single(d => d.Name == "name").StringData[0]);
        Assert.Contains(log, l => l.Contains("malformed data from server") && l.Contains("fast"));
        Assert.Contains(log, l => l.Contains("malformed data from server") && l.Contains("1_2"));
        Assert.Equal(new[] { 0.5f }, bad.TimeStamps);
        Assert.Equal(new Vector3(2, 2, 2), tracker.SessionData.Single(s => s.id == long.Parse(second)).Positions[1]);
        // A third sample is added to session two and the data ordered again; the listed counts
        // still read 1 and 2 after two more frames.
        Post("service", "track", "object", "Parsed", "sid", second, "tdt", "4.5", "td_pos", "3_3_3");
        tracker.OrderTrackingData();
        Engine.Step(2);
        Assert.Equal(new[] { 1, 2 }, tracker.SessionsOnServerInfo.Select(s => s.DataCount).ToArray());
    }
}
